/*
 * Page filled by a single web view whose source is bound to the binding context's WebSource
 * property.
 */
using Xamarin.Forms;

namespace MivoTro.Views
{
    public class GeneralWebView : BasePage
    {
        public GeneralWebView()
        {
            //Binable controls
            var webView = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "uxWebView"
            };

            //Stack order setup
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { webView }
            };


            // The web view shows nothing until a binding context supplying WebSource is set.
            Content = stackLayout;


            //Bindings
            webView.SetBinding(WebView.SourceProperty, "WebSource");
        }
    }
}
