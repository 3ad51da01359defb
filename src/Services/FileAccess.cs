/*
 * File access modes; ReadWrite's value of 3 equals Read (1) combined with Write (2).
 */
namespace MivoTro.Services
{
    public enum FileAccess
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }
}
