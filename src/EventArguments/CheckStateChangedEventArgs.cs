/*
 * Event data carrying one checked-or-unchecked flag, fixed at construction and exposed read-only.
 */
using System;

namespace MivoTro.EventArguments
{
    public class CheckStateChangedEventArgs : EventArgs
    {
        private readonly bool _isChecked;
        public bool IsChecked { get { return _isChecked; } }

        public CheckStateChangedEventArgs(bool IsChecked)
        {
            _isChecked = IsChecked;
        }
    }
}
