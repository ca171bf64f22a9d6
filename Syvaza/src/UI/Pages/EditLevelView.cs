/*
 * A Xamarin.Forms content view whose layout comes entirely from compiled XAML markup.
 */
namespace Syvaza.UI.Pages {
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditLevelView : Xamarin.Forms.ContentView {
        
        public EditLevelView() {
            // Builds the XAML-defined children, so named elements stay null until this runs.
            this.InitializeComponent();
        }
    }
}
