/*
 * Extracts values from simple XML responses by text replacement rather than parsing. Each method
 * drops everything up to the first '>', strips the known tags case-insensitively, and converts
 * what is left.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace MivoTro.Utility
{
    public static class FreedomApiConvert
    {
        /// <summary>
        /// Example:
        /// "&lt;ArrayOfString&gt;&lt;string&gt;a&lt;/string&gt;&lt;string&gt;b&lt;/string&gt;&lt;/ArrayOfString&gt;"
        /// becomes "a\r\nb\r\n" after the replacements and splits to ["a","b"]. Empty items are
        /// dropped by the split, and an item containing CR or LF is broken into several.
        /// </summary>
        public static string[] XmlArrayToStringArray(string xmlArray)
        {
            // With no '>' in the input, IndexOf gives -1, so the whole string is kept.
            var startIndex = xmlArray.IndexOf('>') + 1;
            var temp = xmlArray.Substring(startIndex, xmlArray.Length - startIndex);
            temp = Regex.Replace(temp, "</arrayofstring>", "", RegexOptions.IgnoreCase);
            temp = Regex.Replace(temp, "<string>", "", RegexOptions.IgnoreCase);
            temp = Regex.Replace(temp, "</string>", "\r\n", RegexOptions.IgnoreCase);
            return temp.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public static int[] XmlArrayToIntArray(string xmlArray)
        {
            var startIndex = xmlArray.IndexOf('>') + 1;
            var temp = xmlArray.Substring(startIndex, xmlArray.Length - startIndex);
            temp = Regex.Replace(temp, "</arrayofint>", "", RegexOptions.IgnoreCase);
            temp = Regex.Replace(temp, "<int>", "", RegexOptions.IgnoreCase);
            temp = Regex.Replace(temp, "</int>", "\r\n", RegexOptions.IgnoreCase);
            // int.Parse throws FormatException if any item is not an integer.
            return temp.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Select(stringValue => int.Parse(stringValue)).ToArray();            
        }

        public static string XmlToString(string xml)
        {
            var startIndex = xml.IndexOf('>') + 1;
            var temp = xml.Substring(startIndex, xml.Length - startIndex);
            temp = Regex.Replace(temp, "<string>", "", RegexOptions.IgnoreCase);
            temp = Regex.Replace(temp, "</string>", "", RegexOptions.IgnoreCase);
            return temp;
        }

        public static bool XmlToBoolean(string xml)
        {
            var startIndex = xml.IndexOf('>') + 1;
            var temp = xml.Substring(startIndex, xml.Length - startIndex);
            temp = Regex.Replace(temp, "</boolean>", "", RegexOptions.IgnoreCase);
            // Any text other than "true" in any letter case, including text with surrounding
            // whitespace, gives false.
            return temp.ToLower().Equals("true");
        }

        public static int XmlToInt(string xml)
        {
            var startIndex = xml.IndexOf('>') + 1;
            var temp = xml.Substring(startIndex, xml.Length - startIndex);
            temp = Regex.Replace(temp, "</int>", "", RegexOptions.IgnoreCase);
            return int.Parse(temp);
        }

        public static long XmlToLong(string xml)
        {
            var startIndex = xml.IndexOf('>') + 1;
            var temp = xml.Substring(startIndex, xml.Length - startIndex);
            temp = Regex.Replace(temp, "</long>", "", RegexOptions.IgnoreCase);
            return long.Parse(temp);
        }
    }
}
