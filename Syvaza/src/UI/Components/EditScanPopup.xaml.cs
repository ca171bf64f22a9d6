/*
 * Code-behind for a Xamarin.Forms view whose layout comes from build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syvaza.UI.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditScanPopup : ContentView
    {
        public EditScanPopup()
        {
            // Loads the XAML-declared controls; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
