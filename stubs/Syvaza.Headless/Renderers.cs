// Stand-in for the Android renderers' part that the app relies on (CustomImageRenderer,
// FitImageButtonRenderer): the pixel size of a CustomImage's picture, a touch on an image and a
// tap on a FitImageButton.
using SkiaSharp;
using Syvaza.Services;
using Syvaza.UI.Components;
using Xamarin.Forms;

namespace Syvaza.Headless;

public static class Renderers
{
    /// <summary>Sets ImageSize whenever the image's picture loads.</summary>
    public static void Attach(CustomImage image)
    {
        image.PropertyChanged -= OnImagePropertyChanged;
        image.PropertyChanged += OnImagePropertyChanged;
        UpdateImageSize(image);
    }

    /// <summary>A touch on an image: the point in dp relative to that image.</summary>
    public static void Touch(Image image, Point point)
    {
        MessagingCenter.Send<object, object>(image, MessageId.ImageClicked, point);
    }

    /// <summary>A tap on a FitImageButton runs its command with its parameter, then raises Clicked.</summary>
    public static void Tap(FitImageButton button)
    {
        button.Command?.Execute(button.CommandParameter);
        button.RaiseClicked();
    }

    static void OnImagePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == Image.SourceProperty.PropertyName)
        {
            UpdateImageSize((CustomImage)sender);
        }
    }

    /// <summary>A file, or else a picture bundled with the app under that name; nothing while neither loads.</summary>
    static void UpdateImageSize(CustomImage image)
    {
        if (image.Source is not FileImageSource source || source.File == null)
        {
            return;
        }

        using var stream = File.Exists(source.File) ? File.OpenRead(source.File) : typeof(App).Assembly.GetManifestResourceStream("Syvaza." + source.File);
        using var codec = stream == null ? null : SKCodec.Create(stream);
        if (codec != null)
        {
            image.ImageSize = new Size(codec.Info.Width, codec.Info.Height);
        }
    }
}
