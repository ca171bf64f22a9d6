using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// An image that knows the pixel size of its loaded picture; the platform renderer sets
    /// ImageSize once the picture is loaded.
    /// </summary>
    public class CustomImage : Image
    {
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(Size), typeof(CustomImage), Size.Zero);

        public Size ImageSize
        {
            get => (Size)GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }
    }
}
