/*
 * Hosts the same edit-level view as the page, but resolved for the level being edited rather than
 * the whole project.
 */
using Autofac;
using Syvaza.Services;
using Syvaza.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syvaza.UI.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLevelPopup : ContentView
    {
        public EditLevelPopup()
        {
            InitializeComponent();

            var view = App.Instance.Container.Resolve<INavigationService>().ResolveView(NavigationId.EditLevelViewId, App.Instance.Container.Resolve<IProjectService>().EditingLevel)
                as View;
            
            // The view is added to root without a position, unlike on the page.
            root.Children.Add(view);
        }
    }
}
