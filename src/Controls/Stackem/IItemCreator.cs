/*
 * Raises ItemCreated with plain EventArgs and offers IsAllowCreateItem as a settable switch.
 */
using System;

namespace MivoTro.Controls.Stackem
{
    public interface IItemCreator
    {
        event EventHandler<EventArgs> ItemCreated;

        bool IsAllowCreateItem { get; set; }
    }
}
