/*
 * Returns the SHA-256 digest of a string; a SHA-256 digest is 32 bytes long.
 */
namespace MivoTro.Interfaces
{
    public interface ICryptographyService
    {
        byte[] ComputeSHA256(string plainText);
    }
}
