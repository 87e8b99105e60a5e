using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WRA
{
    /// <summary>
    /// Raises ValueChanged once the user has stopped typing, after the Text binding has updated its
    /// source. The event's OriginalSource is the text before the change.
    /// </summary>
    public class DelayedTextBox : TextBox
    {
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DelayedTextBox));

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
        private string previousText = "";

        public DelayedTextBox()
        {
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Shows the text without raising ValueChanged.
        /// </summary>
        public void SetText(string text)
        {
            Text = text;
            previousText = text;
            timer.Stop();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Only typing (the box has the focus) raises the event; a text set by a binding does not.
            if (IsKeyboardFocusWithin)
            {
                timer.Stop();
                timer.Start();
            }
            else
                previousText = Text;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            GetBindingExpression(TextProperty)?.UpdateSource();
            string oldText = previousText;
            previousText = Text;
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, oldText));
        }
    }
}
