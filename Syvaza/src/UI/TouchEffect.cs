using Syvaza;
using Xamarin.Forms;

namespace Syvaza.UI
{
    /// <summary>
    /// Resolves to the platform effect registered as "Syvaza.TouchEffect".
    /// </summary>
    public class TouchEffect : RoutingEffect
    {


        public TouchEffect() : base("Syvaza.TouchEffect")
        {
        }
    }
}
