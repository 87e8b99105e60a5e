using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace WRA
{
    /// <summary>
    /// Loads data\images\folder\name.png, the name being the parts joined with "-". A missing part
    /// or file gives null.
    /// </summary>
    public static class ConverterImage
    {
        public static BitmapImage Load(string folder, params object[] parts)
        {
            if (parts.Any(x => x == null || x == DependencyProperty.UnsetValue))
                return null;
            return WRACalc.LoadImageFromURI(folder + "\\" + string.Join("-", parts), ".png");
        }
    }

    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public abstract class OneWayMultiConverter : IMultiValueConverter
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// values: achievement ID, rank (0 = unranked).
    /// </summary>
    public class AchievementToIMGConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double rank = System.Convert.ToDouble(values[1]);
            return (rank > 0) ? ConverterImage.Load("achievements", values[0], rank) : ConverterImage.Load("achievements", values[0]);
        }
    }

    public class TierToIMGConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Average grids pass fractional tiers.
            return ConverterImage.Load("tiers", Math.Round(System.Convert.ToDouble(value)));
        }
    }

    public class TankClassToIMGConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterImage.Load("classes", value);
        }
    }

    /// <summary>
    /// values: nation ID, tank ID.
    /// </summary>
    public class TankIDToSmallIMGConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterImage.Load("vehicles\\small", values);
        }
    }

    /// <summary>
    /// values: nation ID, tank ID.
    /// </summary>
    public class TankIDToContourIMGConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterImage.Load("vehicles\\contour", values);
        }
    }

    public class NationIDToIMGConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConverterImage.Load("nations", value);
        }
    }

    public class MasteryBadgeIDToIMGConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 0 is no badge; average grids pass fractional values.
            double badge = Math.Round(System.Convert.ToDouble(value));
            return (badge > 0) ? ConverterImage.Load("masterybadges", badge) : null;
        }
    }

    /// <summary>
    /// values: name, clan. Gives "Name [Clan]", or the name alone without a clan.
    /// </summary>
    public class PlayerClanToWotNameFormatConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(values[1] as string) ? values[0] : string.Format("{0} [{1}]", values[0], values[1]);
        }
    }

    /// <summary>
    /// TimeSpan to mm:ss, with the hours in front when there are any (1:05:07).
    /// </summary>
    public class LifetimeToStringConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan))
                return "";
            TimeSpan time = (TimeSpan)value;
            return (time.TotalHours >= 1 ? (int)time.TotalHours + ":" : "") + time.ToString("mm\\:ss");
        }
    }

    /// <summary>
    /// parameter: the unit text, Strings.Text_KB or Strings.Text_MB.
    /// </summary>
    public class FileSizeToStringConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return WRACalc.GetFileSizeFromDouble(System.Convert.ToDouble(value), (string)parameter);
        }
    }

    /// <summary>
    /// values: use short names (may be unset at first), name, short name.
    /// </summary>
    public class TankNameConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return (values[0] is bool && (bool)values[0]) ? values[2] : values[1];
        }
    }
}
