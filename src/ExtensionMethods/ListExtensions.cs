/*
 * True for a null list or one with no items, tested with IsNull first and then Any.
 */
using System.Collections.Generic;
using System.Linq;
using MivoTro;

namespace MivoTro.ExtensionMethods
{
    public static class ListExtensions
    {
        public static bool IsNullOrEmpty<T>(this IList<T> listOfItems)
            => listOfItems.IsNull() || !listOfItems.Any();
    }
}
