using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Date picker styled by the platform renderers.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
    }
}
