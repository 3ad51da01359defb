/*
 * Flags for menu visibility states. LoggedOut | LoggedIn gives 3, which has no name.
 */
using System;

namespace MivoTro.Enums
{
    [Flags]
    public enum MenuVisibilityFlags
    {
        None = 0,
        LoggedOut = 1,
        LoggedIn = 2
    }
}
