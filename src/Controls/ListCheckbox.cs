/*
 * Draws a tri-state checkbox: a 24-unit rounded box with an 18-unit tick image centred on it.
 * Checked is a two-way bindable property. Every change to it, from a tap or a binding, runs the
 * static property-changed callback. That callback shows or hides the tick, recolours the box and
 * raises CheckStateChanged. A tap only ever produces All or None, so Partial can come only from
 * code or a binding.
 */
using System;
using MivoTro.Controls.ApolloStyle;
using MivoTro.EventArguments;
using MivoTro.Utility;

using Xamarin.Forms;

namespace MivoTro.Controls
{
    public class ListCheckbox : AbsoluteLayout
    {
        //
        // CheckedProperty
        //
        public static readonly BindableProperty CheckedProperty = 
            BindableProperty.Create("Checked", typeof(ListCheckState), typeof(ListCheckbox), ListCheckState.None, BindingMode.TwoWay, null, CheckedPropertyBindingPropertyChanged);
        
        /// <summary>
        /// Runs after the new value is stored. Fill and border get the same state colour, so the
        /// box appears solid. For a value outside the three named states, the tick's visibility is
        /// left unchanged and the None colour is used.
        /// </summary>
        static void CheckedPropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var newState = (ListCheckState)newValue;
            Color color;
            switch (newState)
            {
                case ListCheckState.None:
                    ((ListCheckbox)bindable).uxTickImage.IsVisible = false;
                    color = StateColor.None;
                    break;
                case ListCheckState.Partial:
                    ((ListCheckbox)bindable).uxTickImage.IsVisible = true;
                    color = StateColor.Partial;
                    break;
                case ListCheckState.All:
                    ((ListCheckbox)bindable).uxTickImage.IsVisible = true;
                    color = StateColor.All;
                    break;
                default:
                    color = StateColor.None;
                    break;
            }
            ((ListCheckbox)bindable).uxRoundedBox.BorderColor = color;
            ((ListCheckbox)bindable).uxRoundedBox.BackgroundColor = color;
            ((ListCheckbox)bindable).OnRaiseCheckStateChanged(new ListCheckStateChangedEventArgs(newState));
        }

        /// <summary>
        /// Created in the constructor and reached by the static callback through the bindable
        /// instance.
        /// </summary>
        RoundedBox uxRoundedBox;
        Image uxTickImage;

        /// <summary>
        /// Holds CheckStateChanged subscribers; the event's accessors forward here.
        /// </summary>
        private WeakEvent<ListCheckStateChangedEventArgs>.Source _checkStateChangedEvent = new WeakEvent<ListCheckStateChangedEventArgs>.Source();

        // Gets or sets a value indicating whether this instance is checked.
        public ListCheckState Checked
        {
            get { return (ListCheckState)GetValue(CheckedProperty); }
            set
            {
                // Only calls SetValue on a real change, so assigning the current state again never
                // reaches the callback or raises CheckStateChanged.
                if ((ListCheckState)GetValue(CheckedProperty) != value)
                {
                    SetValue(CheckedProperty, value);
                }
            }
        }

        // Event that is raised whenever the check state property has changed.
        public event EventHandler<ListCheckStateChangedEventArgs> CheckStateChanged
        {
            add { _checkStateChangedEvent.Add(value); }
            remove { _checkStateChangedEvent.Remove(value); }
        }

        /// <summary>
        /// The box colours are set to the None colour by hand to match the property's default
        /// value.
        /// </summary>
        public ListCheckbox()
        {
            // create round box
            uxRoundedBox = new RoundedBox()
            {
                HeightRequest = 24,
                WidthRequest = 24,
                CornerRadius = 2,
                InputTransparent = true,
                BackgroundColor = StateColor.None,
                BorderColor = StateColor.None,
            };

            // Both children are input transparent so taps fall through to the recognizer on the
            // layout itself.
            uxTickImage = new Image()
            {
                WidthRequest = 18,
                HeightRequest = 18,
                Source = ApolloImages.IconActionAcceptWhite,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                InputTransparent = true,
            };

            // add controls
            Children.Add(uxRoundedBox, new Rectangle(.5, .5, 24, 24), AbsoluteLayoutFlags.PositionProportional);
            // PositionProportional with 0.5, 0.5 centres each child while keeping its size
            // absolute. That leaves (24 - 18) / 2 = 3 units of box visible on each side of the
            // tick.
            Children.Add(uxTickImage, new Rectangle(.5, .5, 18, 18), AbsoluteLayoutFlags.PositionProportional);

            // gestures
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            this.GestureRecognizers.Add(tapGestureRecognizer);
            Padding = 0;
        }

        /// <summary>
        /// Cycles the state through the Checked setter, so the callback and event fire. For
        /// example, Partial becomes All and All becomes None. Any unnamed value falls to None.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            switch (Checked)
            {
                case ListCheckState.None:
                case ListCheckState.Partial:
                    Checked = ListCheckState.All;
                    break;
                case ListCheckState.All:
                default:
                    Checked = ListCheckState.None;
                    break;
            }
        }

        void OnRaiseCheckStateChanged(ListCheckStateChangedEventArgs e)
        {
            _checkStateChangedEvent.RaiseEvent(this, e);
        }

        /// <summary>
        /// One colour per state, used by the callback and for the constructor's initial box
        /// colours.
        /// </summary>
        private static class StateColor
        {
            public static Color None = ApolloColors.PrimarySilverGray;
            public static Color Partial = ApolloColors.PrimaryMidGray;
            public static Color All = ApolloColors.PrimaryBrightGreen;
        }
    }
}
