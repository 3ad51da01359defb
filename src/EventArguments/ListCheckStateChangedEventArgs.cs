/*
 * Event data carrying a list's overall check state, set once at construction and read-only
 * afterwards.
 */
using System;

namespace MivoTro.EventArguments
{
    public class ListCheckStateChangedEventArgs : EventArgs
    {
        public ListCheckState State { get; private set; }

        public ListCheckStateChangedEventArgs(ListCheckState listState)
        {
            State = listState;
        }
    }
}
