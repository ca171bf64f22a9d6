/*
 * Declares a Xamarin.Forms content view whose constructor performs no setup.
 */
using Syvaza.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syvaza.UI.Components {

    public partial class NamesSw : ContentView {
        public NamesSw () {
        }
    }
}
