/*
 * Applies a text shadow to a label's Android TextView once, when the effect attaches. It uses the
 * radius, offsets and colour of the ShadowEffect found among the element's effects.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using Syvaza.Droid;
using Syvaza.Droid.Effects;
using Syvaza.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(LabelShadowEffect), "LabelShadowEffect")]
namespace Syvaza.Droid.Effects
{
    public class LabelShadowEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                TextView nativeLabel = Control as TextView;

                // Only the first ShadowEffect is used. Without one, the label is left unchanged.
                ShadowEffect effect = (ShadowEffect)Element.Effects.FirstOrDefault(e => e is ShadowEffect);

                if (effect != null)
                {
                    float radius = effect.Radius;
                    float distanceX = effect.DistanceX;
                    float distanceY = effect.DistanceY;
                    Android.Graphics.Color color = effect.Color.ToAndroid();

                    // A control that is not a TextView leaves nativeLabel null; the exception that
                    // follows is caught and logged below.
                    nativeLabel.SetShadowLayer(radius, distanceX, distanceY, color);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
