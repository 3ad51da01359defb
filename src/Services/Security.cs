using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MivoTro.Interfaces;

namespace MivoTro.Services
{
    /// <summary>
    /// Symmetric encryption shared with the Sage People server (QR codes, the PDF password):
    /// AES-256-CBC, PKCS7 padding, key = SHA-256 of the key text, a random 16-byte IV before the
    /// cipher bytes, all as Base64.
    /// </summary>
    public class Security : ISecurity
    {
        /// <summary>
        /// Both ends must use the same key text; changing it makes every existing cipher text
        /// undecryptable.
        /// </summary>
        public const string SharedKey = "MivoTro.Sage300People.Mobile";

        public string Encrypt(string plainText) => Encrypt(plainText, SharedKey);

        public string Encrypt(string plainText, string key)
        {
            using (var aes = CreateAes(key))
            {
                // A fresh IV on each call means the same plain text encrypts differently every
                // time.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV is written in clear ahead of the cipher bytes; Decrypt reads the
                    // first 16 bytes back as the IV.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Null is encrypted as if it were an empty string.
                        var plainBytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                        crypto.Write(plainBytes, 0, plainBytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Only SharedKey is used here, so output from Encrypt with any other key cannot be
        /// decrypted by this method.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            var cipherBytes = Convert.FromBase64String(cipherText?.Trim() ?? string.Empty);
            using (var aes = CreateAes(SharedKey))
            {
                var iv = new byte[16];
                // Sixteen bytes or fewer leaves no cipher block. Null and empty input decode to
                // zero bytes and also end up here.
                if (cipherBytes.Length <= iv.Length)
                    throw new CryptographicException("The cipher text is too short.");
                Array.Copy(cipherBytes, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plainBytes = decryptor.TransformFinalBlock(cipherBytes, iv.Length, cipherBytes.Length - iv.Length);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        /// <summary>
        /// Returns null for malformed Base64, input that is too short, a wrong key or bad padding.
        /// Any other exception still propagates.
        /// </summary>
        public string SafeDecrypt(string cipherText, bool showMessage)
        {
            try
            {
                return Decrypt(cipherText);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                if (showMessage)
                    System.Diagnostics.Debug.WriteLine("Unable to decrypt: " + ex.Message);
                return null;
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // Hashing yields a 32-byte key, which selects AES-256 whatever the length of the key
            // text.
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
