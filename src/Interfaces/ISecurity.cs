/*
 * Declares string encryption, optionally with an explicit key, and two forms of decryption.
 */
namespace MivoTro.Interfaces
{
    public interface ISecurity
    {
        string Encrypt (string plainText);

        string Encrypt(string plainText, string key);

        string Decrypt(string cipherText);

        string SafeDecrypt (string cipherText, bool showMessage);
    }
}
