/*
 * Passes only text that int.TryParse accepts: "12" passes, while "1.5", empty text or values
 * beyond the int range fail.
 */
namespace Syvaza.UI.Validation
{
    public class IsNumberValidationRule : ValidationRule
    {
        public override string IsValid(string input, string proprtyName)
        {
            return !int.TryParse(input, out var _) ? $"{proprtyName} is not valid" : null;
        }
    }
}
