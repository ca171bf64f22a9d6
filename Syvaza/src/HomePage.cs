/*
 * Closes the whole app, instead of navigating back, when the back button is pressed on the home
 * page.
 */
using Syvaza.UI.Components;
using Syvaza.UI;
using Xamarin.Forms;

namespace Syvaza
{
    public partial class HomePage : BasePage
    {
        protected override bool OnBackButtonPressed()
        {
            DependencyService.Get<ICloseApplication>()?.closeApplication();
            // Returning true marks the press as handled, so the page stays open even when no close
            // service is registered.
            return true;
        }
    }
}
