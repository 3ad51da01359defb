using System.Collections.Generic;
using MivoTro.Core;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// The views shown on the right of a custom navigation bar.
    /// </summary>
    public class BarItemCollection : List<View>
    {
        // Gets the navigation page whose bar shows the items.
        public CustomNavigationView Owner { get; }

        /// <summary>
        /// Owner is fixed at construction; the items stay freely editable as a List.
        /// </summary>
        public BarItemCollection(CustomNavigationView owner)
        {
            Owner = owner;
        }
    }
}
