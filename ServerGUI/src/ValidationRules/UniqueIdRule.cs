/*
 * A WPF validation rule that fails on blank text, or on text that occurs more than once in the Ids
 * collection assigned by its user.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace ServerGUI.ValidationRules
{
    public class UniqueIdRule : ValidationRule
    {
        private IEnumerable<string> _ids;

        public IEnumerable<string> Ids
        {
            get => _ids;
            set => _ids = value;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace(value.ToString()))
                return new ValidationResult(false, "ddddd");
            // A value passes if it is in Ids at most once, so with Ids {a, a, b} the value a
            // counts 2 and fails, while with {a, b} it counts 1 and passes.
            if(Ids.Where(x => x == value.ToString()).Count() > 1)
                return new ValidationResult(false, "double");
            return new ValidationResult(true, null);
        }
    }
}
