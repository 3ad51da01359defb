/*
 * Provides shared font sizes as static read-only doubles; the Stackem caption and the text editor
 * both use Normal (17).
 */
using Xamarin.Forms;

namespace MivoTro.Controls.ApolloStyle
{
    public static class ApolloFontSizes
    {
        public static readonly double Large = 50;
        public static readonly double Title = 34;
        public static readonly double SubTitle = 28;
        public static readonly double Normal = 17;
        public static readonly double Small = 10;
    } 
}
