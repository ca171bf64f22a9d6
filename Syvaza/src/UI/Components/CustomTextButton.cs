using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// A text button whose Padding the platform renderer applies.
    /// </summary>
    public class CustomTextButton : Button
    {
    }
}
