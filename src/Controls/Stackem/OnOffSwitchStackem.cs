/*
 * Shows an on/off switch as the value view beside a caption and exposes its toggle state as Value.
 */
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Controls.Stackem
{
    public class OnOffSwitchStackem : SingleRowValueFieldStackem
    {
        public static readonly BindableProperty CaptionProperty = Label.TextProperty;
        /// <summary>
        /// Both static fields are existing Label and Switch properties reused under new names, not
        /// properties created for this type.
        /// </summary>
        public static readonly BindableProperty ValueProperty = Switch.IsToggledProperty;

        private Switch uxSwitch;

        /// <summary>
        /// The current state of the switch. True if toggled on, false if toggled off.
        /// </summary>
        public bool Value
        {
            // The toggle state is stored on the inner switch, so reads and writes go through
            // uxSwitch rather than this object.
            get { return (bool)uxSwitch.GetValue(ValueProperty); }
            private set { uxSwitch.SetValue(ValueProperty, value); }
        }
        public OnOffSwitchStackem()
        {
            ValueViews.Add(uxSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            });
        }
    }
}
