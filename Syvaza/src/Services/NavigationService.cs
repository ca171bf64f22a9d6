/*
 * Maps string ids to view and view-model pairs resolved from the app's Autofac container, and
 * swaps, pushes or pops pages on App.Instance.MainPage. ResolveItem is the single lookup used by
 * SetMainPage, Push and ResolveView. Each resolved view model that is a BaseViewModel gets the
 * caller's parameter through Init before it becomes the view's BindingContext. The class also
 * wraps MainPage's alerts and action sheets, lays a grey busy overlay over the current page's
 * layout, and broadcasts the current popup through MessagingCenter.
 */
using Autofac;
using System.Threading.Tasks;
using Syvaza.UI.Components;
using Syvaza.UI.Pages;
using Syvaza.UI.Popup;
using Syvaza.ViewModels;
using Xamarin.Forms;

namespace Syvaza.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Unwraps a NavigationPage to its top page, so callers get the page actually shown.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                var mainPage = App.Instance.MainPage;
                var navigationPage = mainPage as NavigationPage;
                if (navigationPage != null)
                    return navigationPage.CurrentPage;
                return mainPage;
            }
        }

        public void SetMainPage(string id, object parameter = null, bool wrapInNavigationPage = false)
        {
            var newPage = (Page)ResolveItem(id, parameter);
            // Replacing MainPage discards the previous page and any navigation stack it held.
            App.Instance.MainPage = wrapInNavigationPage ?
                new NavigationPage(newPage) { BarTextColor = Color.Black, BarBackgroundColor = Color.White } : newPage;
        }

        public void Push(string id, object parameter = null)
        {
            var newPage = (Page)ResolveItem(id, parameter);
            // Needs a MainPage with a navigation stack, such as the NavigationPage that
            // SetMainPage builds when wrapInNavigationPage is true. The push is not awaited, so
            // this returns before the page appears.
            App.Instance.MainPage.Navigation.PushAsync(newPage);
        }

        public object ResolveView(string id, object parameter = null)
        {
            // The cast throws InvalidCastException when the id maps to a Page instead of a View.
            return (View)ResolveItem(id, parameter);
        }

        public object ResolveItem(string id, object parameter)
        {
            switch (id)
            {
                case NavigationId.MainPageId:
                    return ResolveView<HomePage, HomePageViewModel>(parameter);
                case NavigationId.NewProjectId:
                    return ResolveView<Syvaza.UI.Pages.NewProjectPage, Syvaza.ViewModels.NewProjectPageViewModel>(parameter);
                case NavigationId.EditProjectId:
                    return ResolveView<Syvaza.UI.Pages.EditProjectPage, Syvaza.ViewModels.EditProjectPageViewModel>(parameter);
                case NavigationId.EditLevelPageId:
                    return ResolveView<Syvaza.UI.Pages.EditLevelPage, object>(parameter);
                case NavigationId.EditLevelViewId:
                    return ResolveView<Syvaza.UI.Pages.EditLevelView, EditLevelViewModel>(parameter);
                case NavigationId.EditLevelPopupId:
                    return ResolveView<Syvaza.UI.Popup.EditLevelPopup, object>(parameter);
                case NavigationId.FloorPageId:
                    return ResolveView<Syvaza.UI.Pages.FloorPage, Syvaza.ViewModels.FloorPageViewModel>(parameter);
                case NavigationId.LevelListViewId:
                    return ResolveView<Syvaza.UI.Components.LevelListPopup, Syvaza.ViewModels.LevelListViewModel>(parameter);
                case NavigationId.EditScanPopup:
                    return ResolveView<Syvaza.UI.Components.EditScanPopup, EditScanPopupViewModel>(parameter);
            }

            // An id with no case reaches this line, so an unknown id throws instead of returning
            // null.
            throw new System.InvalidOperationException();
        }

        private object ResolveView<TView, TViewModel>(object parameter)
        {
            // Init runs before the BindingContext is set, so the bindings first read a view model
            // that has already been initialized.
            var view = App.Instance.Container.Resolve<TView>();
            var vm = App.Instance.Container.Resolve<TViewModel>();
            (vm as BaseViewModel)?.Init(parameter);
            (view as BindableObject).BindingContext = vm;

            return view;
        }

		public async Task<bool> DisplayPromt(string title, string message, string accept = null, string cancel = null)
		{
			// Resolves to true when the accept button is tapped and false for cancel.
			return await App.Instance.MainPage.DisplayAlert(title, message, accept, cancel);
		}

        public async Task<string> DisplayActionSheet(string title, string message, params string[] buttons)
        {
            // The message is passed as the sheet's title, with a fixed Cancel button and no
            // destructive button; the result is the text of the tapped button.
            return await App.Instance.MainPage.DisplayActionSheet(message, "Cancel", null, buttons);
        }

		public async Task Pop()
		{
			await App.Instance.MainPage.Navigation.PopAsync();
		}

        public async Task DisplayAlert(string title, string message, string cancel = "OK")
		{
            await App.Instance.MainPage.DisplayAlert(title, message, cancel);
        }

		public async Task PopToRoot()
		{
			await App.Instance.MainPage.Navigation.PopToRootAsync();
		}

        private Xamarin.Forms.Grid activityIndicatorLayout; 
        public void ShowProgressDialog()
        {
            // At most one overlay exists at a time, and repeat calls are ignored until
            // HideProgressDialog clears the field.
            if (activityIndicatorLayout != null)
                return;

            View mainView = (CurrentPage as ContentPage).Content;

            var activityIndicatorView = new ActivityIndicator()
            {
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true
            };

            activityIndicatorLayout = new Xamarin.Forms.Grid
            {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Gray,
				Opacity = 0.7
			};
			activityIndicatorLayout.Children.Add(activityIndicatorView);

			if (mainView is Xamarin.Forms.Grid grid)
			{
				grid.Children.Add(activityIndicatorLayout);
				// Spanning every row and column makes the overlay cover the whole grid; Max keeps
				// the span at least 1 for a grid that has no definitions.
				Xamarin.Forms.Grid.SetColumnSpan(activityIndicatorLayout, System.Math.Max(1, grid.ColumnDefinitions.Count));
				Xamarin.Forms.Grid.SetRowSpan(activityIndicatorLayout, System.Math.Max(1, grid.RowDefinitions.Count));
			}
			else if(mainView is RelativeLayout relativeLayout)
            {
                // Each constraint ties the overlay to one of the parent's bounds, so it covers the
                // parent.
                relativeLayout.Children.Add(activityIndicatorLayout,
					Constraint.RelativeToParent((parent) => { return parent.X; }),
					Constraint.RelativeToParent((parent) => { return parent.Y; }),
					Constraint.RelativeToParent((parent) => { return parent.Width; }),
					Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
			else if(mainView is AbsoluteLayout absoluteLayout)
            {
				absoluteLayout.Children.Add(activityIndicatorLayout);
				// The overlay has no measured size yet when added, so it is sized in proportion
				// to the layout: the whole of it.
				AbsoluteLayout.SetLayoutBounds(activityIndicatorLayout, new Rectangle(0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags(activityIndicatorLayout, AbsoluteLayoutFlags.All);
            }
        }

        public void HideProgressDialog()
        {
            // Removal assumes the current page is the one the overlay was added to; content that
            // is not a Layout<View> never got the overlay.
            if (activityIndicatorLayout == null)
                return;

			((CurrentPage as ContentPage).Content as Layout<View>)?.Children.Remove(activityIndicatorLayout);
            // Cleared even if removal found nothing, so the next ShowProgressDialog builds a new
            // overlay.
            activityIndicatorLayout = null;
        }

        private object popup;
        public object Popup
        {
            get { return popup; }
            set
            {
                // Every assignment, including null, is broadcast as PopupChanged with the new
                // value.
                popup = value;
                MessagingCenter.Send<object, object>(this, MessageId.PopupChanged, value);
            }
        }
    }
}
