using Xamarin.Forms;

namespace Syvaza.UI
{
    /// <summary>
    /// The platform effect registered as "Syvaza.LabelShadowEffect" reads the shadow values from
    /// these properties.
    /// </summary>
    public class ShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
        public ShadowEffect() : base("Syvaza.LabelShadowEffect")
        {
        }
    }
}
