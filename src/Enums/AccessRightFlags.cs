/*
 * Permission bits combine with |; for example, Read | Modify is 5.
 */
using System;

namespace MivoTro.Enums
{
    /// <summary>
    /// A permission flag
    /// </summary>
    [Flags]
    public enum AccessRightFlags
    {
        None = 0,
        Read = 1,
        Create = 2,
        Modify = 4,
        Delete = 8,
        /// <summary>
        /// Full is 1 + 2 + 4 + 8 = 15.
        /// </summary>
        Full = Read | Create | Modify | Delete
    }
}
