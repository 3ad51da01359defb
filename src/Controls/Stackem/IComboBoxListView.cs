/*
 * Exposes only an ItemTapped event, which carries Xamarin.Forms ItemTappedEventArgs.
 */
using System;

using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public interface IComboBoxListView
    {
        event EventHandler<ItemTappedEventArgs> ItemTapped;
    }
}
