/*
 * Decodes a byte array to text through StreamReader, which honours a byte order mark and otherwise
 * assumes UTF-8.
 */
using System.IO;

namespace MivoTro.ExtensionMethods
{
    public static class ByteArrayExtension
    {
        public static string BytesToString(this byte[] bytes)
        {
            using MemoryStream memStream = new MemoryStream(bytes);
            using StreamReader reader = new StreamReader(memStream);
            return reader.ReadToEnd();
        }
    }
}
