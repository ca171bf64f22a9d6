/*
 * Rules return null for valid input, otherwise the message to show.
 */
namespace Syvaza.UI.Validation
{
    public abstract class ValidationRule
    {
        public abstract string IsValid(string input, string proprtyName);
    }
}
