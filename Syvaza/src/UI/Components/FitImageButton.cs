/*
 * Bindable state for an image button: the image, its command and parameter, and padding and border
 * settings. The class draws nothing and has no logic of its own beyond RaiseClicked. RaiseClicked
 * is the way code outside the class fires Clicked.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// An image that acts as a button; the platform renderer draws Image scaled to fit and, on a
    /// tap, runs Command with CommandParameter and then raises Clicked.
    /// </summary>
    public class FitImageButton : View
    {
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(FileImageSource), typeof(FitImageButton));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(FitImageButton));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(FitImageButton));
        /// <summary>
        /// Defaults are zero padding, a Color.Default border and a radius of 0.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(FitImageButton), default(Thickness));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(FitImageButton), Color.Default);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(int), typeof(FitImageButton), 0);

        public event EventHandler Clicked;

        public FileImageSource Image
        {
            get => (FileImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public int BorderRadius
        {
            get => (int)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        /// <summary>
        /// Public because a C# event can only be raised from inside its own class. Outside callers
        /// use this to fire Clicked. With no subscribers it does nothing.
        /// </summary>
        public void RaiseClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
