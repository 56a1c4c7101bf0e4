/*
 * A WPF validation rule that fails when the value's text form is empty or only whitespace and
 * passes otherwise.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ServerGUI.ValidationRules
{
    public class NotEmptyRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace(value.ToString()))
                return new ValidationResult(false, "ddddd");
            return new ValidationResult(true, null);
        }
    }
}
