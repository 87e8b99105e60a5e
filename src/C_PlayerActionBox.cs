using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WRA
{
    /// <summary>
    /// Shows what a player did to or with the recording player: the count when Value01 is above 0,
    /// else a check mark when HasValue01 is set. Either makes the box active (green).
    /// </summary>
    public class C_PlayerActionBox : TextBlock
    {
        public static readonly DependencyProperty Value01Property = DependencyProperty.Register("Value01", typeof(double), typeof(C_PlayerActionBox), new PropertyMetadata(0.0, OnChanged));
        public static readonly DependencyProperty HasValue01Property = DependencyProperty.Register("HasValue01", typeof(bool), typeof(C_PlayerActionBox), new PropertyMetadata(false, OnChanged));

        public double Value01 { get { return (double)GetValue(Value01Property); } set { SetValue(Value01Property, value); } }
        public bool HasValue01 { get { return (bool)GetValue(HasValue01Property); } set { SetValue(HasValue01Property, value); } }

        public C_PlayerActionBox()
        {
            TextAlignment = TextAlignment.Right;
            Refresh();
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((C_PlayerActionBox)d).Refresh();
        }

        private void Refresh()
        {
            Text = (Value01 > 0) ? Value01.ToString("N0") : (HasValue01 ? "\u2713" : "-");
            Foreground = (Value01 > 0 || HasValue01) ? Brushes.Green : Brushes.Gray;
        }
    }
}
