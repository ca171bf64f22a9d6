using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// The app's text entry, styled by EntryStyleAndroid and EntryStyleIOS.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
