using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// View cell of the app's list views (the base of their row cells).
    /// </summary>
    public class CustomViewCell : ViewCell
    {
    }
}
