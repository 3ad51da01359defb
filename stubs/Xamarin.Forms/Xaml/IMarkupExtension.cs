// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
using System;

namespace Xamarin.Forms.Xaml
{
    /// <summary>A XAML markup extension ({prefix:Name Prop=Value}); XamlLoader uses the value it provides.</summary>
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }
}
