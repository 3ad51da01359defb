using System.Security.Cryptography;
using System.Text;
using MivoTro.Interfaces;

namespace MivoTro.Services
{
    public class CryptographyService : ICryptographyService
    {
        public byte[] ComputeSHA256(string plainText)
        {
            // A null input hashes the same as an empty string.
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(plainText ?? string.Empty));
        }
    }
}
