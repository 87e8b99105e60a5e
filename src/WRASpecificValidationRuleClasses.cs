/*
 * WPF binding validation rules. One accepts an existing folder path; the others accept format
 * strings checked by a shared helper. A rejection returns localized tooltip text as the error
 * content.
 */
using System.Windows.Controls;
using WRA.Properties;

namespace WRA
{
    public class FolderValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            // The cast expects the bound value to be a string. Any other type throws
            // InvalidCastException, while null passes through as null.
            string f_str = (string)value;

            // A null or empty path is accepted, so the field may be left blank. Any other text
            // must name a directory that exists at the moment validation runs.
            if (System.IO.Directory.Exists(f_str) || string.IsNullOrEmpty(f_str))
                return new ValidationResult(true, null);
            else
                return new ValidationResult(false, Strings.ToolTip_Error_FolderNotExisting);
        }
    }

    public class DateTimeFormatStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            string f_str = (string)value;

            // The helper decides validity from the text alone; the cultureInfo argument is not
            // consulted.
            if (WRACalc.IsValidDateTimeFormatString(f_str))
                return new ValidationResult(true, null);
            else
                return new ValidationResult(false, Strings.ToolTip_Error_InvalidFormattingString);
        }
    }

    public class TimeSpanFormatStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            string f_str = (string)value;

            if (WRACalc.IsValidDateTimeFormatString(f_str))
                return new ValidationResult(true, null);
            else
                return new ValidationResult(false, Strings.ToolTip_Error_InvalidFormattingString);
        }
    }
}
