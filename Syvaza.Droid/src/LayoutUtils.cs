/*
 * Extension methods that convert between dp and pixels using the system display density.
 */
using Android.Content.Res;

namespace Syvaza.Droid
{
    public static class LayoutUtils
    {

        public static int ToDp(this int px)
        {
            return ToDp((float)px);
        }

        public static int ToDp(this float px)
        {
            // The cast truncates, so 5 px at density 2 gives 2 dp.
            return (int)(px / Resources.System.DisplayMetrics.Density);
        }

        public static int ToPx(this int dp)
        {
            return (int)(dp * Android.Content.Res.Resources.System.DisplayMetrics.Density);
        }
    }
}
