/*
 * Lets XAML or code style a view's frame through attached properties: background and border
 * colour, radius, border width, a show flag and a gradient flag. It also makes sure the view
 * carries the routing effect that a platform implementation reads these values from. All six
 * properties share one change callback, which adds a single FrameRoutingEffect to the view the
 * first time any of them changes, so setting a property is the only step needed. The Get/Set pairs
 * follow the attached-property naming that XAML uses to read and write these values.
 */
using System.Linq;
using Xamarin.Forms;

namespace Syvaza.UI
{
    public class FrameRoutingEffect : RoutingEffect
    {
        /// <summary>
        /// Resolves to the platform effect registered under the id "Syvaza.FrameEffect"; a platform
        /// project must register an effect under this id for the frame values to be rendered.
        /// </summary>
        public FrameRoutingEffect() : base("Syvaza.FrameEffect")
        {

        }
    }

    public static class FrameEffect
    {
        /// <summary>
        /// The callback only runs when a value actually changes, so assigning a value equal to the
        /// default on a fresh view does not add the effect, for example Radius 1, BorderWidth 1 or
        /// IsFrameShowing true.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(FrameRoutingEffect), defaultValue: Color.Default, propertyChanged: EffectPropertyChanged);
        public static readonly BindableProperty RadiusProperty = BindableProperty.CreateAttached("Radius", typeof(int), typeof(FrameRoutingEffect), defaultValue: 1, propertyChanged: EffectPropertyChanged);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.CreateAttached("BorderWidth", typeof(int), typeof(FrameRoutingEffect), defaultValue: 1, propertyChanged: EffectPropertyChanged);
        /// <summary>
        /// IsFrameShowing and HasGradient bind two-way by default, unlike the other four
        /// properties.
        /// </summary>
        public static readonly BindableProperty IsFrameShowingProperty = BindableProperty.CreateAttached("IsFrameShowing", typeof(bool), typeof(FrameRoutingEffect), defaultValue: true, defaultBindingMode: BindingMode.TwoWay, propertyChanged: EffectPropertyChanged);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(FrameRoutingEffect), defaultValue: Color.Default, propertyChanged: EffectPropertyChanged);
        public static readonly BindableProperty HasGradientProperty = BindableProperty.CreateAttached("HasGradient", typeof(bool), typeof(FrameRoutingEffect), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: EffectPropertyChanged);

        /// <summary>
        /// Non-View bindables are ignored because only a View has an Effects list; the Any check
        /// keeps repeated property changes from stacking several effect instances on one view.
        /// </summary>
        private static void EffectPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
            {
                return;
            }

            if (!view.Effects.Any(ef => ef is FrameRoutingEffect))
            {
                view.Effects.Add(new FrameRoutingEffect());
            }
        }

        public static Color GetBorderColor(BindableObject view)
        {
            return (Color)view.GetValue(BorderColorProperty);
        }

        public static void SetBorderColor(BindableObject view, Color value)
        {
            view.SetValue(BorderColorProperty, value);
        }

        public static Color GetBackgroundColor(BindableObject view)
        {
            return (Color)view.GetValue(BackgroundColorProperty);
        }

        public static void SetBackgroundColor(BindableObject view, Color value)
        {
            view.SetValue(BackgroundColorProperty, value);
        }

        public static int GetRadius(BindableObject view)
        {
            return (int)view.GetValue(RadiusProperty);
        }

        public static void SetRadius(BindableObject view, int value)
        {
            view.SetValue(RadiusProperty, value);
        }

        public static int GetBorderWidth(BindableObject view)
        {
            return (int)view.GetValue(BorderWidthProperty);
        }

        public static void SetBorderWidth(BindableObject view, int value)
        {
            view.SetValue(BorderWidthProperty, value);
        }

        public static bool GetIsFrameShowing(BindableObject view)
        {
            return (bool)view.GetValue(IsFrameShowingProperty);
        }

        public static void SetIsFrameShowing(BindableObject view, bool value)
        {
            view.SetValue(IsFrameShowingProperty, value);
        }

        public static bool GetHasGradient(BindableObject view)
        {
            return (bool)view.GetValue(HasGradientProperty);
        }

        public static void SetHasGradient(BindableObject view, bool value)
        {
            view.SetValue(HasGradientProperty, value);
        }
    }
}
