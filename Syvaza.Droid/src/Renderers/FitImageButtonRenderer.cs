/*
 * Renders FitImageButton as a native ImageButton that scales its image to fit inside, has a
 * transparent background, and applies padding converted from dp to pixels. OnElementChanged builds
 * the button, loads the image from app resources by file name, and hands the button to the
 * renderer. OnElementPropertyChanged reloads the image or reapplies padding when those change. A
 * click runs the element's command with its parameter, then raises its Clicked event.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Syvaza.Droid;
using Syvaza.Droid.Renderers;
using Syvaza.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using ImageButton = Android.Widget.ImageButton;

[assembly: ExportRenderer(typeof(FitImageButton), typeof(FitImageButtonRenderer))]
namespace Syvaza.Droid.Renderers
{
    public class FitImageButtonRenderer : ViewRenderer<FitImageButton, ImageButton>
    {
        /// <summary>
        /// Holds the most recently loaded image and is replaced on each image change.
        /// </summary>
        private Android.Graphics.Drawables.Drawable drawable;

        private FitImageButton FitImageButton => Element;

        public FitImageButtonRenderer(Context context) : base(context)
        {
        }
        private ImageButton ImageButton { get; set; }

        /// <summary>
        /// A new native button is built for every new element; a detach builds nothing.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<FitImageButton> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            ImageButton = new ImageButton(Context);
            // Adjusting view bounds lets the button resize to keep the image's aspect ratio.
            ImageButton.SetAdjustViewBounds(true);
            ImageButton.Click += ImageButton_Click;
            string imageName = FitImageButton?.Image?.File;
            if (imageName != null)
            {
                drawable = ResourceManager.GetDrawable(Context, imageName);
                ImageButton.SetImageDrawable(drawable);
            }
            ImageButton.SetBackgroundColor(Color.Transparent);
            ImageButton.SetScaleType(ImageView.ScaleType.FitCenter);

            SetNativeControl(ImageButton);
            UpdatePadding();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            
            // Matches the literal property name "Image". With no image file, the previous drawable
            // stays shown.
            if (e.PropertyName == "Image")
            {
                string imageName = FitImageButton?.Image?.File;
                if (imageName != null)
                {
                    drawable = ResourceManager.GetDrawable(Context, imageName);
                    ImageButton.SetImageDrawable(drawable);
                }
            }

            if (e.PropertyName == Xamarin.Forms.Button.PaddingProperty.PropertyName)
            {
                UpdatePadding();
            }
        }

        void UpdatePadding()
        {
            // Each side is cast to whole dp before conversion, so a padding of 4.7 at density 2
            // gives 8 px.
            ImageButton.SetPadding(
                ((int)FitImageButton.Padding.Left).ToPx(),
                ((int)FitImageButton.Padding.Top).ToPx(),
                ((int)FitImageButton.Padding.Right).ToPx(),
                ((int)FitImageButton.Padding.Bottom).ToPx()
            );
        }

        private void ImageButton_Click(object o, EventArgs e1)
        {
            // The command runs before Clicked is raised, and a null command is skipped.
            Element.Command?.Execute(Element.CommandParameter);
            FitImageButton.RaiseClicked();
        }
    }
}
