/*
 * File open modes numbered 1 to 6; no member has the value zero.
 */
namespace MivoTro.Services
{
    public enum FileMode
    {
        CreateNew = 1,
        Create = 2,
        Open = 3,
        OpenOrCreate = 4,
        Truncate = 5,
        Append = 6
    }
}
