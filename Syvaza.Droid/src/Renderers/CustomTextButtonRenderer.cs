using Android.Content;
using Syvaza.Droid;
using Syvaza.Droid.Renderers;
using Syvaza.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomTextButton), typeof(CustomTextButtonRenderer))]
namespace Syvaza.Droid.Renderers
{
    public class CustomTextButtonRenderer : ButtonRenderer
    {
        // To use a custom button with padding defined in code.
        public CustomTextButtonRenderer()
        {
        }

        /// <summary>
        /// Padding must be applied after the base call, since Control only exists once the base has
        /// created it.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // To update the padding when the control is rendered for the first time.
            UpdatePadding();
            // Clearing the transformation method shows the text as set instead of in capitals.
            Control.TransformationMethod = null;

        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Padding is reapplied for every property change because the base renderer can reset
            // it.
            base.OnElementPropertyChanged(sender, e);

            // Update the padding every time to the control when a property gets updated.
            UpdatePadding();
            // and workarounds for font padding and the ugly calm blue bg
            Control.SetMinWidth(0);
            Control.SetMinHeight(0);
            // Drops the extra space above and below the text reserved for accents.
            Control.SetIncludeFontPadding(false);

        }

        private void UpdatePadding()
        {
            Control.SetPadding(
                ((int)Element.Padding.Left).ToPx(),
                ((int)Element.Padding.Top).ToPx(),
                ((int)Element.Padding.Right).ToPx(),
                ((int)Element.Padding.Bottom).ToPx()
                );
        }
    }
}
