/*
 * Converts between dp and pixels, and measures in dp the space a text takes by laying it out in
 * reusable off-screen TextViews.
 */
using Android.App;
using Android.Text;
using Android.Widget;
using Syvaza.Services.Interfaces;

namespace Syvaza.Droid.Services
{
    public class PlatformService : IPlatformService
    {
        public int ToDp(int px)
        {
            return LayoutUtils.ToDp(px);
        }

        public int ToPx(int dp)
        {
            return LayoutUtils.ToPx(dp);
        }


        /// <summary>
        /// Created once per service and reused by every measurement. Width and height each have
        /// their own view.
        /// </summary>
        TextView _widthTextView = new TextView(Application.Context);
        TextView _heightTextView = new TextView(Application.Context);

        public double MeasureTextWidth(string text, int fontSize, string fontName = null)
        {
            // The TextView setter takes the size in scaled pixels (sp).
            _widthTextView.TextSize = fontSize;
            _widthTextView.Text = text;
            // Measure(0, 0) passes unspecified specs, so the view reports its natural size with no
            // limit imposed.
            _widthTextView.Measure(0, 0);
            return LayoutUtils.ToDp(_widthTextView.MeasuredWidth);
        }

        public double MeasureTextHeight(string text, int size, string fontName = null)
        {
            _heightTextView.TextSize = size;
            _heightTextView.Text = text;
            _heightTextView.Measure(0, 0);
            return LayoutUtils.ToDp(_heightTextView.MeasuredHeight);
        }


    }
}
