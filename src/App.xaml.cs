/*
 * Application root whose constructor loads the components declared in its XAML.
 */
using Xamarin.Forms;

namespace MivoTro
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
