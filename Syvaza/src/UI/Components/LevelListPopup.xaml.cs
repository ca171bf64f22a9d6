/*
 * Code-behind for a compiled-XAML view whose content all comes from its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syvaza.UI.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LevelListPopup : ContentView
    {
        public LevelListPopup()
        {
            // Builds the markup's controls; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
