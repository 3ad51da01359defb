namespace MivoTro.Views
{
  using MivoTro.ViewModels;
  using MivoTro.Controls;
  using MivoTro.Interfaces;
  using Xamarin.Forms;

  /// <summary>
  /// Root page of the application.
  /// </summary>
  public class RootPage : ContentPage
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RootPage"/> class.
    /// </summary>
    public RootPage()
    {
    }
  }
}
