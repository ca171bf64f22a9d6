using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// A button drawn with the frame effect's gradient.
    /// </summary>
    public class GradientButton : Button
    {
        public GradientButton()
        {
            FrameEffect.SetHasGradient(this, true);
        }
    }
}
