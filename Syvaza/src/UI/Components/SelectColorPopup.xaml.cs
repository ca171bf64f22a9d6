using Xamarin.Forms;
using Xamarin.Forms.Xaml;



using SkiaSharp;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// Popup that asks the user to select a color.
    /// Show it as an overlay over the whole app (or at least the coordinates system) to have it cover the whole screen. 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class SelectColorPopup : ContentView
    {
        public SelectColorPopup()
        {
            InitializeComponent();
        }
    }
}
