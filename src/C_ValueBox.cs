/*
 * Formats a number into the box's own text with an optional prefix and suffix and, when
 * ColoredForeground is on, colours it by sign. Every registered property's change calls Refresh,
 * which rebuilds the text and the brush from all current values at once.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WRA
{
    public enum ValueBoxTypeEnum
    {
        None,
        Credits,
        XPModifer,
        FreeXP,
        XP,
        Gold,
        Resource
    }

    /// <summary>
    /// Shows Prefix, Value formatted in the current culture, and Suffix.
    /// </summary>
    public class C_ValueBox : TextBlock
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(C_ValueBox), new PropertyMetadata(0.0, OnChanged));
        /// <summary>
        /// Takes any numeric format string. The default N0 gives a whole number with group
        /// separators, so 1234.7 becomes 1,235 in an English culture.
        /// </summary>
        public static readonly DependencyProperty FormattingProperty = DependencyProperty.Register("Formatting", typeof(string), typeof(C_ValueBox), new PropertyMetadata("N0", OnChanged));
        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(ValueBoxTypeEnum), typeof(C_ValueBox), new PropertyMetadata(ValueBoxTypeEnum.None, OnChanged));
        public static readonly DependencyProperty ColoredForegroundProperty = DependencyProperty.Register("ColoredForeground", typeof(bool), typeof(C_ValueBox), new PropertyMetadata(false, OnChanged));
        public static readonly DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix", typeof(string), typeof(C_ValueBox), new PropertyMetadata("", OnChanged));
        public static readonly DependencyProperty SuffixProperty = DependencyProperty.Register("Suffix", typeof(string), typeof(C_ValueBox), new PropertyMetadata("", OnChanged));

        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public string Formatting { get { return (string)GetValue(FormattingProperty); } set { SetValue(FormattingProperty, value); } }
        public string Prefix { get { return (string)GetValue(PrefixProperty); } set { SetValue(PrefixProperty, value); } }
        public string Suffix { get { return (string)GetValue(SuffixProperty); } set { SetValue(SuffixProperty, value); } }

        public C_ValueBox()
        {
            TextAlignment = TextAlignment.Right;
            // Runs once with the defaults, since change callbacks do not fire for them.
            Refresh();
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((C_ValueBox)d).Refresh();
        }

        private void Refresh()
        {
            // The space before Suffix is always added, and TrimEnd drops it when Suffix is empty.
            // Prefix "+", Value 5 and Suffix "%" give "+5 %", while an empty Suffix gives "+5".
            Text = (Prefix + Value.ToString(Formatting, CultureInfo.CurrentCulture) + " " + Suffix).TrimEnd();

            // Clearing rather than setting a brush lets the foreground come from style or
            // inheritance again after an earlier coloured state. Zero is never coloured, positive
            // values are green and negative values red.
            if (!(bool)GetValue(ColoredForegroundProperty) || Value == 0)
                ClearValue(ForegroundProperty);
            else
                Foreground = (Value > 0) ? Brushes.Green : Brushes.Red;
        }
    }
}
