namespace MivoTro.Views
{
  using MivoTro.Controls;
  using MivoTro.ViewModels;
  using Xamarin.Forms;
  using ZXing.Mobile;
  using ZXing.Net.Mobile.Forms;

  /// <summary>
  /// Page with the camera view for scanning QR codes.
  /// </summary>
  public class QRCodeScannerView : BasePage
  {
    /// <summary>
    /// ZXingScannerView instance
    /// </summary>
    private ZXingScannerView UxScannerView;

    /// <summary>
    /// The root grid of the page.
    /// </summary>
    private Grid UxGrid;

    /// <summary>
    /// Initializes a new instance of the <see cref="QRCodeScannerView" /> class.
    /// </summary>
    public QRCodeScannerView(QRCodeScannerViewModel viewModel)
    {
      // Row 0 holds the header, row 1 the camera, row 2 the cancel bar.
      UxGrid = new Grid
      {
        RowSpacing = 0,
        Padding = 0,
        RowDefinitions =
        {
				  new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Star },
          new RowDefinition { Height = GridLength.Auto }
        },
        ColumnDefinitions = 
        {
          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
        }
      };

      UxGrid.Children.Add(new StackLayout
      {
        Padding = new Thickness(10, 30),
        BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Start,
        Children =
        {
          new OverlayLabel { Text = "Scan QR Code", FontAttributes = FontAttributes.Bold },
          new OverlayLabel { Text = "Hold your phone close to the QR Code." }
        }
      }, 0, 0);
      var uxHelpImage = new Image
      {
        Margin = new Thickness(0, 0, 0, 10),
        Source = MivoTro.Controls.ApolloStyle.ApolloImages.IconHelp,
        HeightRequest = MivoTro.Controls.ApolloStyle.ApolloImageSizes.SmallButtonIcon,
        WidthRequest = 45,
        Aspect = Aspect.AspectFit,
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.End
      };
      // Shares row 0 with the header; End alignment on both axes pins it to that row's
      // bottom-right corner.
      UxGrid.Children.Add(uxHelpImage, 0, 0);
      var uxCancelButton = new ExtendedButton
      {
        Text = "Cancel",
        BackgroundColor = Color.FromRgba(1, 1, 1, 0.75),
        TextColor = MivoTro.Controls.ApolloStyle.ApolloColors.PrimaryDarkGray,
        BorderWidth = 0,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };
      UxGrid.Children.Add(new StackLayout
      {
        Padding = 10D,
        BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.End,
        Children =
        {
          uxCancelButton
        }
      }, 0, 2);

      Content = UxGrid;

      uxCancelButton.SetBinding(Button.CommandProperty, "CancelCommand");

      // The command comes from HelpCommand on the binding context.
      var helpTapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
      helpTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "HelpCommand");
      uxHelpImage.GestureRecognizers.Add(helpTapGestureRecognizer);

      BackgroundColor = Color.Black;
    }

    /// <summary>
    /// Create the Scanner
    /// </summary>
    public void CreateScanner()
    {
      // Check for the existing scanner that we don't have more than one instance.
      if (UxScannerView == null)
      {
        // Built here instead of in the constructor, so the camera starts only after the page
        // appears.
        UxScannerView = new ZXingScannerView()
        {
          HorizontalOptions = LayoutOptions.FillAndExpand,
          VerticalOptions = LayoutOptions.FillAndExpand,
          Options = new MobileBarcodeScanningOptions()
          {
            PossibleFormats = { ZXing.BarcodeFormat.QR_CODE }, // source: https://github.com/Redth/ZXing.Net.Mobile/wiki/Getting-Started
            AutoRotate = true
          }
        };

        UxScannerView.AutoFocus();
        UxScannerView.OnScanResult += UxScannerView_OnScanResult;

        // On iOS the scanner fills only the middle row; elsewhere it spans all three rows behind
        // the translucent header and cancel bar.
        if (Device.RuntimePlatform == Device.iOS)
        {
          // Arguments are left, right, top, bottom with exclusive ends: column 0, row 1 only.
          UxGrid.Children.Add(UxScannerView, 0, 1, 1, 2);
        }
        else
        {
          UxGrid.Children.Add(UxScannerView, 0, 1, 0, 3);
        }

        // Sends the scanner to the back of the z-order so the header, help icon and cancel bar
        // stay visible above it.
        UxGrid.LowerChild(UxScannerView);
      }

      if (UxScannerView == null)
      {
        return;
      }

      // Runs on every appearance, including when iOS kept the earlier instance.
      UxScannerView.IsScanning = true;
    }

    /// <summary>
    /// Dispose the scanner
    /// </summary>
    public void ReleaseScanner()
    {
      if (UxScannerView != null)
      {
        // Analysis stops before the camera does, so no scan result fires during teardown.
        UxScannerView.IsAnalyzing = false;
        UxScannerView.IsScanning = false;

        if (Device.RuntimePlatform == Device.iOS)
        {
          // Do not remove element out of the code behind, because view will leave the view hierarchy and not properly released; therefore dispose is not getting called.
          // Step 1: https://forums.xamarin.com/discussion/70287/ios-iphone-xamarin-forms-app-crashing-on-kcgimageretaincount
          // Step 2: https://forums.xamarin.com/discussion/71400/ios-name-registerforphotolibrarychangefilter-conflicts-with-a-property-name#latest
          return;
        }

        // Reached only off iOS; detaching the handler and clearing the field makes the next
        // CreateScanner build a fresh view.
        UxScannerView.OnScanResult -= UxScannerView_OnScanResult;
        UxGrid.Children.Remove(UxScannerView);
        UxScannerView = null;
      }
    }

    /// <summary>
    /// On Page is appearing.
    /// </summary>
    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Queued to the main thread, so creation runs after OnAppearing has returned.
      Device.BeginInvokeOnMainThread(() =>
      {
        CreateScanner();
      });
    }

    /// <summary>
    /// On Page is disappearing.
    /// </summary>
    protected override void OnDisappearing()
    {
      // Queued as well, so the release runs after base.OnDisappearing.
      Device.BeginInvokeOnMainThread(() =>
      {
        ReleaseScanner();
      });

      base.OnDisappearing();
    }

    /// <summary>
    /// Is called when a operation failed.
    /// </summary>
    /// <param name="operationName">The operation name.</param>
    /// <param name="operationMessage">The operation message.</param>
    /// <param name="operationArguments">An array of operation arguments that should passed to the alert. The last argument is the cancel button text.</param>
    /// <returns>
    /// A <see cref="Task" /> executed when the view model operation fails.
    /// </returns>
    public override async System.Threading.Tasks.Task OnViewModelOperationFailed(string operationName, string operationMessage, params object[] operationArguments)
    {
      // Call this at first; because the view model method Failed is freezing our scanner view. I think that it is a thread issue.
      await base.OnViewModelOperationFailed(operationName, operationMessage, "OK");

      // So when are resume the analyzing here our error alert is smooth. :)
      UxScannerView.IsAnalyzing = true;
    }

    /// <summary>
    /// Event delegate for the OnScanResult event of the scanner view.
    /// </summary>
    /// <param name="result">The scan result.</param>
    private void UxScannerView_OnScanResult(ZXing.Result result)
    {
      // We need to create it outside (reduce memory used by this anonymous delegate below)
      var localViewModel = this.ViewModel as QRCodeScannerViewModel;
      // Captured now so the queued callback uses this instance even if ReleaseScanner clears the
      // field first.
      var localScannerView = UxScannerView;

      Device.BeginInvokeOnMainThread(() =>
      {
        // We need to handle this. Otherwise it is possible, that the scanner app scans the same barcode multiple
        // times (before this page is getting closed).
        localScannerView.IsAnalyzing = false;

        // Analysis stays off from here until OnViewModelOperationFailed turns it back on.
        localViewModel.ScanResult(result.Text);
      });
    }

    /// <summary>
    /// Base class for the overlay labels in this page.
    /// </summary>
    private class OverlayLabel : Label
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="OverlayLabel" /> class.
      /// </summary>
      public OverlayLabel()
      {
        this.HorizontalTextAlignment = TextAlignment.Center;
        this.VerticalTextAlignment = TextAlignment.Center;
        this.TextColor = Color.White;
      }
    }
  }
}
