/*
 * Holds the shared palette as static read-only Xamarin.Forms colors, grouped as primary, secondary
 * and general ones. Controls such as the Stackem caption read a named field from here instead of
 * repeating RGB triples.
 */
using Xamarin.Forms;

namespace MivoTro.Controls.ApolloStyle
{
    public static class ApolloColors
    {
        // Primary colors
        public static readonly Color PrimaryMagenta = Color.FromRgb(237, 28, 95);
        public static readonly Color PrimaryGreen = Color.FromRgb(0, 127, 100);
        public static readonly Color PrimaryBrightGreen = Color.FromRgb(56, 199, 42);
        public static readonly Color PrimaryDarkGray = Color.FromRgb(77, 79, 83);
        public static readonly Color PrimaryMidGray = Color.FromRgb(154, 155, 156);
        public static readonly Color PrimarySilverGray = Color.FromRgb(235, 237, 239);
        public static readonly Color PrimaryLightGray = Color.FromRgb(230, 231, 227);
        public static readonly Color PrimaryBlue = Color.FromRgb(37, 91, 199);

        // Secondary colors
        public static readonly Color SecondaryPurple = Color.FromRgb(102, 57, 183);
        public static readonly Color SecondaryBlue = Color.FromRgb(0, 159, 218);
        public static readonly Color SecondaryOrange = Color.FromRgb(255, 88, 0);

        // General Stuff
        public static readonly Color MobileDrawerGray = Color.FromRgb(30, 30, 30);
        public static readonly Color MobileTitleBarGray = Color.FromRgb(65, 65, 65);
        /// <summary>
        /// Both background tints use alpha 0x1F (31 of 255, about 12% opacity), so they only tint
        /// whatever is drawn beneath them.
        /// </summary>
        public static readonly Color BackgroundWarning = Color.FromRgba(255, 255, 0, 0x1F);
        public static readonly Color BackgroundError = Color.FromRgba(255, 0, 0, 0x1F);
    }
}
