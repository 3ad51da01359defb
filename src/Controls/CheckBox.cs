/*
 * Draws a 24 by 24 box holding a tick image that is visible while Checked is true. A tap flips
 * Checked unless the box is disabled. Checked binds two-way by default, so a tap writes back to
 * its bound source.
 */
using System;
using MivoTro.Controls.ApolloStyle;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// A check box: shows a tick while Checked; tapping it toggles Checked.
    /// </summary>
    public class CheckBox : ContentView
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create("Checked", typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).uxTick.IsVisible = (bool)newValue);

        readonly Image uxTick;

        // Gets or sets a value indicating whether the box is checked.
        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public CheckBox()
        {
            WidthRequest = 24;
            HeightRequest = 24;
            Padding = 0;
            // InputTransparent lets taps on the tick fall through to the box's own tap recognizer.
            Content = uxTick = new Image
            {
                Source = ApolloImages.IconActionAcceptWhite,
                Aspect = Aspect.AspectFit,
                IsVisible = false,
                InputTransparent = true,
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                // A disabled box ignores taps, but code can still set Checked.
                if (IsEnabled)
                {
                    Checked = !Checked;
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
