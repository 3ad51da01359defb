/*
 * A page exposes its right-hand bar items as a read-only BarItemCollection property.
 */
using MivoTro.Controls;

namespace MivoTro.Core
{
    public interface ICustomBarItemPage
    {
        BarItemCollection BarRightItems { get; }
    }
}
