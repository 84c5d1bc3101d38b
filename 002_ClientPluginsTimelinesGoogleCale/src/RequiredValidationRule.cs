/*
 * Marks a bound field invalid when its value is null or its string form is empty, and reports a
 * localized resource message.
 */
using System.Globalization;
using System.Windows.Controls;
using ClientPlugins.Timelines.GoogleCalendar.Properties;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Whitespace-only text has a nonzero length, so it passes.
            return value == null || value.ToString().Length <= 0 ? new ValidationResult(false, Resources.FieldCannotBeEmpty) : new ValidationResult(true, null);
        }
    }
}
