using Xamarin.Forms;

namespace Syvaza
{
    /// <summary>
    /// A page that hands its appearing and the back button to its BaseViewModel.
    /// </summary>
    public class BasePage : ContentPage
    {
        /// <summary>
        /// Binds a property of the page to a path of its view model.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, string path)
        {
            SetBinding(targetProperty, new Binding(path));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as BaseViewModel)?.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return (BindingContext as BaseViewModel)?.OnBackButtonPressed() == true || base.OnBackButtonPressed();
        }
    }
}
