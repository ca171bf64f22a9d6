/*
 * Builds the level-editing page: the container's navigation service resolves the edit-level view
 * for the current project, and that view is placed inside the page's root layout.
 */
using Autofac;
using Syvaza.Services;
using Syvaza.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Syvaza.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLevelPage : BasePage
    {
        public EditLevelPage()
        {
            InitializeComponent();

            var view = App.Instance.Container.Resolve<INavigationService>().ResolveView(NavigationId.EditLevelViewId, App.Instance.Container.Resolve<IProjectService>().Project) as View;
            
            // InitializeComponent must run first so that root exists; the view goes in column 0,
            // row 1.
            root.Children.Add(view, 0, 1);
        }
    }
}
