/*
 * Android renderer for CustomImage. It reports each touch position in dp through MessagingCenter
 * and copies the loaded bitmap's pixel size into the element's ImageSize. The size is taken when
 * the element is first set and again whenever Source changes, but only if a drawable is already
 * loaded.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Syvaza.Droid;
using Syvaza.Droid.Renderers;
using Syvaza.Services;
using Syvaza.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomImage), typeof(CustomImageRenderer))]
namespace Syvaza.Droid.Renderers
{
    /// <summary>
    /// Renders CustomImage only; plain Images keep the default renderer.
    /// </summary>
    public class CustomImageRenderer : ImageRenderer
    {

        public CustomImageRenderer(Context context) : base(context)
        {

        }

        public override bool OnTouchEvent(MotionEvent e)
        {

            // because this is native android code, we have to change px to dp
            MessagingCenter.Send<object, object>(this, MessageId.ImageClicked, new Point(LayoutUtils.ToDp(e.GetX()), LayoutUtils.ToDp(e.GetY())));
            // Returning the base result keeps default touch handling. The message goes out for
            // every touch event, not just taps.
            return base.OnTouchEvent(e);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            // Only a drawable that is already present gets measured. A later Source change
            // measures again.
            if (Control.Drawable != null)
            {
                // Set the Xamarin control _imageSize property
                UpdateImageSize();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Image.SourceProperty.PropertyName)
            {
                if (Control.Drawable != null)
                {
                    // Set the Xamarin control _imageSize property
                    UpdateImageSize();
                }
            }
        }

        /// <summary>
        /// The drawable must be a BitmapDrawable; the stored width and height are in bitmap pixels,
        /// not dp.
        /// </summary>
        private void UpdateImageSize()
        {
            (Element as CustomImage).ImageSize = new Size((Control.Drawable as Android.Graphics.Drawables.BitmapDrawable).Bitmap.Width,
            (Control.Drawable as Android.Graphics.Drawables.BitmapDrawable).Bitmap.Height);

        }
    }
}
