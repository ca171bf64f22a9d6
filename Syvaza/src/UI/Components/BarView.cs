/*
 * A horizontal bar 50 units high whose first child is the logo image. Views added to the bar
 * follow it, and IsLogoVisible hides or shows only the logo.
 */
using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// The top bar: the logo while IsLogoVisible, then the views placed inside it.
    /// </summary>
    public class BarView : StackLayout
    {
        /// <summary>
        /// Defaults to true, which matches the logo's initial visibility. The callback copies each
        /// new value onto the logo.
        /// </summary>
        public static readonly BindableProperty IsLogoVisibleProperty = BindableProperty.Create(nameof(IsLogoVisible), typeof(bool), typeof(BarView), true,
            propertyChanged: (bindable, oldValue, newValue) => ((BarView)bindable).logo.IsVisible = (bool)newValue);

        private readonly Image logo = new Image { Source = "logo.png", HorizontalOptions = LayoutOptions.StartAndExpand };

        public bool IsLogoVisible
        {
            get => (bool)GetValue(IsLogoVisibleProperty);
            set => SetValue(IsLogoVisibleProperty, value);
        }

        public BarView()
        {
            Orientation = StackOrientation.Horizontal;
            HeightRequest = 50;
            Padding = new Thickness(5);
            // The colour is a dynamic resource, so a later change of BarBackgroundColor recolours
            // the bar.
            SetDynamicResource(BackgroundColorProperty, "BarBackgroundColor");
            Children.Add(logo);
        }
    }
}
