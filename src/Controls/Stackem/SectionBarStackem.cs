using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Stackem for separating sections on a form.
    /// </summary>
    public class SectionBarStackem : Stackem
    {
        /// <summary>
        /// A caption-only bar with a white background and a bold caption.
        /// </summary>
        public SectionBarStackem() : base()
        {
            BackgroundColor = Color.White;

            uxCaption.FontAttributes = FontAttributes.Bold;
        }
    }
}
