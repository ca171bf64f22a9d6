/*
 * Draws a rounded, bordered background behind a Forms element from the attached FrameEffect
 * property values. The background is rebuilt when the effect attaches and again after every
 * element property change. UpdateControl reads the radius, visibility, colour, gradient flag and
 * border, builds one GradientDrawable, and puts that same drawable on both the native control and
 * its container. When the frame is off, the drawable stays null, so both backgrounds are cleared.
 */
using System.ComponentModel;
using Android.Graphics.Drawables;
using Syvaza.Droid;
using Syvaza.Droid.Effects;
using Syvaza.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Syvaza")]
[assembly: ExportEffect(typeof(Syvaza.Droid.Effects.FrameRoutingEffect), "FrameEffect")]
namespace Syvaza.Droid.Effects
{
    public class FrameRoutingEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Any exception while reading the properties or building the drawable is swallowed, so
            // attaching never throws.
            try
            {
                UpdateControl();
            }
            catch
            { 
            }
        }

        protected override void OnDetached()
        {
        }
        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            try
            {
                UpdateControl();
            }
            catch
            {
            }
        }

        private void UpdateControl()
        {
            int radius = FrameEffect.GetRadius(Element);
            bool isFrameShowing = FrameEffect.GetIsFrameShowing(Element);
            Android.Graphics.Color color = FrameEffect.GetBackgroundColor(Element).ToAndroid();

            GradientDrawable frameDrawable = null;

            if (isFrameShowing)
            {

                if (FrameEffect.GetHasGradient(Element))
                {
                    // The gradient path uses two fixed colours running left to right and ignores
                    // the BackgroundColor value.
                    frameDrawable = new GradientDrawable(GradientDrawable.Orientation.LeftRight,
                   new int[]{
                        (int)new Android.Graphics.Color(43,146,210),
                        (int)new Android.Graphics.Color(135,30,122)
                   });
                    frameDrawable.SetShape(ShapeType.Rectangle);
                    // Eight values give an x and a y radius for each of the four corners, and all
                    // of them are equal here.
                    frameDrawable.SetCornerRadii(new float[] { radius, radius, radius, radius, radius, radius, radius, radius });
                    frameDrawable.SetStroke(FrameEffect.GetBorderWidth(Element), FrameEffect.GetBorderColor(Element).ToAndroid());
                }

                else
                {
                    frameDrawable = new GradientDrawable();
                    frameDrawable.SetShape(ShapeType.Rectangle);
                    frameDrawable.SetColor(color);
                    frameDrawable.SetCornerRadii(new float[] { radius, radius, radius, radius, radius, radius, radius, radius });
                    frameDrawable.SetStroke(FrameEffect.GetBorderWidth(Element), FrameEffect.GetBorderColor(Element).ToAndroid());
                }
            }

            if (Control != null)
            {
                Control.Background = frameDrawable;
                // Horizontal padding becomes 10 dp in pixels, for example 20 px at density 2. Top
                // and bottom keep their current values.
                Control.SetPadding(10.ToPx(), Control.PaddingTop, 10.ToPx(), Control.PaddingBottom);
            }

            if (Container != null)
            {
                Container.Background = frameDrawable;
            }
        }
    }
}
