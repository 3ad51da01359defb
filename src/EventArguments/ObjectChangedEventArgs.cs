/*
 * Generic event data pairing an object's previous and current values, so handlers can compare
 * before and after.
 */
using System;

namespace MivoTro.EventArguments
{
    public class ObjectChangedEventArgs<T> : EventArgs
    {
        public T Previous { get; private set; }

        public T Current { get; private set; }

        public ObjectChangedEventArgs(T previous, T current)
        {
            Previous = previous;
            Current = current;
        }
    }
}
