/*
 * Builds the home page from its XAML layout when it is constructed.
 */
using Syvaza.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Syvaza
{
	public partial class HomePage : BasePage
	{
		public HomePage ()
		{
			InitializeComponent ();
		}
	}
}
