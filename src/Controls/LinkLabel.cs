/*
 * Makes a label act as a tappable link. The constructor attaches a tap gesture recognizer whose
 * handler calls OnTapped. OnTapped raises the Tapped event and then runs the bound TappedCommand
 * with TappedCommandParameter. The label starts underlined and blue.
 */
using MivoTro.Utility;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    public class LinkLabel : ExtendedLabel
    {
        //
        // TappedCommandProperty
        //
        public static BindableProperty TappedCommandProperty =
            BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(LinkLabel), default(ICommand), BindingMode.OneWay);

        //
        // TappedCommandParameterProperty
        //
        public static BindableProperty TappedCommandParameterProperty = 
            BindableProperty.Create("TappedCommandParameter", typeof(object), typeof(LinkLabel), default(object), BindingMode.OneWay);

        /// <summary>
        /// Holds the Tapped subscribers; the event's add and remove accessors forward to this
        /// source instead of a compiler-generated delegate field.
        /// </summary>
        private WeakEvent<EventArgs>.Source _tappedEvent = new WeakEvent<EventArgs>.Source();

        // Event that is raised when the link has been tapped.
        public event EventHandler<EventArgs> Tapped
        {
            add { _tappedEvent.Add(value); }
            remove { _tappedEvent.Remove(value); }
        }

        // Gets or sets the commands to invoke whenever the link has been tapped.
        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }
        
        // Gets or sets the comand parameter to pass into the tapped command.
        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }

        public LinkLabel()
        {
            this.IsUnderline = true;
            this.TextColor = Color.Blue;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGesture_Tapped;
            this.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Subclasses may override this. Subscribers are notified before the command runs, and they
        /// are notified even when no command is set or CanExecute returns false.
        /// </summary>
        protected virtual void OnTapped()
        {
            _tappedEvent.RaiseEvent(this, EventArgs.Empty);
            // Reads both bindable values into locals once, so CanExecute and Execute see the same
            // command and parameter.
            var tappedCommand = TappedCommand;
            if (tappedCommand != null)
            {
                var parameter = TappedCommandParameter;
                if (tappedCommand.CanExecute(parameter))
                {
                    tappedCommand.Execute(parameter);
                }
            }
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            OnTapped();
        }
    }
}
