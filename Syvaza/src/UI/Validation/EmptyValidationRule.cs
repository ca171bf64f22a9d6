/*
 * Fails null, empty or whitespace-only input with a "<name> is required" message.
 */
namespace Syvaza.UI.Validation
{
    public class EmptyValidationRule : ValidationRule
    {
        public override string IsValid(string input, string proprtyName)
        {
            return !string.IsNullOrWhiteSpace(input) ? null : $"{proprtyName} is required";
        }
    }
}
