// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    /// <summary>Thrown by XamlLoader when a XAML document cannot be applied; the message carries the position.</summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
        {
        }
    }
}
