/*
 * Exports a platform effect named TouchEffect whose attach and detach steps do nothing.
 */
using System;
using Android.Views;
using Syvaza.UI;
using Syvaza.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Syvaza.Droid.Effects;

[assembly: ExportEffect(typeof(Syvaza.Droid.Effects.TouchEffect), "TouchEffect")]
namespace Syvaza.Droid.Effects
{
    public class TouchEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
        }

        void Container_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            // Only the finger-lift action writes to the console; every other touch action is
            // ignored.
            if (e.Event.Action == MotionEventActions.Up)
            {
                Console.Write("TOUCH !");
            }
        }

        void Container_Click(object sender, EventArgs e)
        {
        }

        protected override void OnDetached()
        {
        }
    }
}
