/*
 * Lays an image and a text block side by side and decides, from DisplayMode and whether Source is
 * set, which of the two is visible. Every registered property shares one change callback that
 * calls Refresh. Refresh rebuilds both children from the current property values, so the order in
 * which bindings set the properties does not matter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WRA
{
    /// <summary>
    /// Shows an image and/or a text. DisplayMode follows the order of WRAStatic.DisplayModes:
    /// 0 image and text, 1 image, 2 text. Without an image the text is shown.
    /// </summary>
    public class C_DisplayModeTextBlock : StackPanel
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(C_DisplayModeTextBlock), new PropertyMetadata("", OnChanged));
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(C_DisplayModeTextBlock), new PropertyMetadata(null, OnChanged));
        /// <summary>
        /// Typed as double, and Refresh compares it exactly with 1 and 2, so a value such as 1.5
        /// counts as neither and shows both parts.
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode", typeof(double), typeof(C_DisplayModeTextBlock), new PropertyMetadata(0.0, OnChanged));
        /// <summary>
        /// NaN is WPF's automatic size, so the image sizes from its source unless a height or width
        /// is given.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(C_DisplayModeTextBlock), new PropertyMetadata(double.NaN, OnChanged));
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(C_DisplayModeTextBlock), new PropertyMetadata(double.NaN, OnChanged));
        public static readonly DependencyProperty ImageStretchProperty = DependencyProperty.Register("ImageStretch", typeof(Stretch), typeof(C_DisplayModeTextBlock), new PropertyMetadata(Stretch.Uniform, OnChanged));

        private readonly Image image = new Image();
        private readonly TextBlock textBlock = new TextBlock { Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center };

        public C_DisplayModeTextBlock()
        {
            Orientation = Orientation.Horizontal;
            // The image is added first, so in the horizontal panel it sits to the left of the
            // text.
            Children.Add(image);
            Children.Add(textBlock);
            // Change callbacks fire only when a value changes, so without this call the defaults
            // would never reach the children.
            Refresh();
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((C_DisplayModeTextBlock)d).Refresh();
        }

        private void Refresh()
        {
            double mode = (double)GetValue(DisplayModeProperty);
            ImageSource source = (ImageSource)GetValue(SourceProperty);

            image.Source = source;
            image.Height = (double)GetValue(ImageHeightProperty);
            image.Width = (double)GetValue(ImageWidthProperty);
            image.Stretch = (Stretch)GetValue(ImageStretchProperty);
            // The image shows in modes 0 and 1 and in any other mode except 2, but only when there
            // is a source.
            image.Visibility = (source != null && mode != 2) ? Visibility.Visible : Visibility.Collapsed;

            textBlock.Text = (string)GetValue(TextProperty);
            // The text hides only in image-only mode with an image present. For example, mode 1
            // with no Source still shows the text, and mode 2 with a Source shows only the text.
            textBlock.Visibility = (source == null || mode != 1) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
