namespace MivoTro.Views
{
  using System.Threading.Tasks;
  using MivoTro.Controls;
  using MivoTro.Interfaces;
  using Xamarin.Forms;

  /// <summary>
  /// Special <see cref="T:Xamarin.Forms.ContentView"/> to display the <see cref="ServerConnectionStatus"/> as ToolbarItem Icon.
  /// </summary>
  /// <seealso cref="Xamarin.Forms.ContentView" />
  internal class ServerConnectionStatusToolbarItemView : ContentView
  {
    /// <summary>
    /// The bindable property for <see cref="ConnectionStatus"/>.
    /// </summary>
    public readonly BindableProperty ConnectionStatusProperty;

    /// <summary>
    /// Gets the Icon.
    /// </summary>
    /// <value>
    /// The <see cref="RoundedBox"/> which shows the network status.
    /// </value>
    private RoundedBox uxIcon;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerConnectionStatusToolbarItemView"/> class.
    /// </summary>
    public ServerConnectionStatusToolbarItemView()
    {
      ConnectionStatusProperty = BindableProperty.Create(
        "ConnectionStatus",
        typeof(ServerConnectionStatus),
        typeof(ServerConnectionStatusToolbarItemView),
        ServerConnectionStatus.Undefined,
        BindingMode.OneWay,
        null,
        (bindable, oldValue, newValue) => ((ServerConnectionStatusToolbarItemView)bindable).OnConnectionStatusChanged((ServerConnectionStatus)newValue));

      // A corner radius of 7 is half the 14 size, so the box draws as a circle.
      var uxIcon = new RoundedBox()
      {
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        WidthRequest = 14,
        HeightRequest = 14,
        CornerRadius = 7,
        BackgroundColor = Color.Gray,
        BorderColor = Color.White,
        BorderWidth = 1.0
      };
      // The field must be set before any status value arrives, because the change callback
      // recolors this icon.
      this.uxIcon = uxIcon;
      this.Content = uxIcon;

      // Follows "Status" on the binding context one way; while the value stays at the Undefined
      // default, no change callback runs and the icon keeps its gray.
      this.SetBinding(ConnectionStatusProperty, "Status");
    }

    /// <summary>
    /// Gets or sets the <see cref="ServerConnectionStatus"/>.
    /// </summary>
    /// <value>
    /// The connection status.
    /// </value>
    public ServerConnectionStatus ConnectionStatus
    {
      get
      {
        return (ServerConnectionStatus)this.GetValue(ConnectionStatusProperty);
      }

      set
      {
        this.SetValue(ConnectionStatusProperty, value);
      }
    }

    /// <summary>
    /// Should be called when the connectionstatus did change.
    /// </summary>
    /// <param name="newStatus">The new connection status.</param>
    private void OnConnectionStatusChanged(ServerConnectionStatus newStatus)
    {
      // Every state other than Processing sets a fixed color, which also ends any running blink
      // loop at its next check.
      switch (newStatus)
      {
        case ServerConnectionStatus.Processing:
          // Not awaited, so the callback returns at once.
          this.BeginBlinkAnimation();
          break;
        case ServerConnectionStatus.Online:
          this.uxIcon.BackgroundColor = Color.LimeGreen;
          break;
        case ServerConnectionStatus.Offline:
          this.uxIcon.BackgroundColor = Color.Red;
          break;
        default:
          this.uxIcon.BackgroundColor = Color.Gray;
          break;
      }
    }

    /// <summary>
    /// Starts the blink animation.
    /// </summary>
    private async void BeginBlinkAnimation()
    {
      try
      {
        var blinkState = false;
        // Each color lasts 100 ms, so one full blink cycle takes 200 ms.
        while (this.ConnectionStatus == ServerConnectionStatus.Processing)
        {
          if (blinkState)
          {
            this.uxIcon.BackgroundColor = Color.LimeGreen;
          }
          else
          {
            this.uxIcon.BackgroundColor = Color.PaleGreen;
          }

          blinkState = !blinkState;
          await Task.Delay(100);
        }
      }
      catch 
      {
        // Nothing to do. Perhaps the application is terminating.
      }
    }
  }
}
