/*
 * Code-behind for a XAML page derived from BasePage, with its markup compiled at build time.
 */
#pragma warning disable CC0021 // Use nameof
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syvaza.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditProjectPage : BasePage
	{
		public EditProjectPage()
		{
			// Creates the elements declared in XAML, so code using them must come after this call.
			InitializeComponent();
		}
	}
}
#pragma warning restore CC0021 // Use nameof
