/*
 * Runs a field's rules in list order and returns the first failure message, or null when every
 * rule passes or Rules is empty.
 */
using System.Collections.Generic;

namespace Syvaza.UI.Validation
{
    public class ValidationItem
    {
        public string PropertyName;
        public List<ValidationRule> Rules;

        public string IsValid(string input)
        {
            foreach (var validationRule in Rules)
            {
                var valid = validationRule.IsValid(input, PropertyName);

                if (valid != null)
                {
                    return valid;
                }
            }

            return null;
        }
    }
}
