/*
 * Switches a view between a base style and its highlighted variant in the application resources as
 * IsHighlighted changes. While attached, the behavior mirrors the view's binding context so
 * IsHighlighted can be bound to view-model data, and it reapplies the style whenever that context
 * changes.
 */
using System;
using Xamarin.Forms;

namespace Syvaza.UI
{
    public class HighlightBehavior : Behavior<View>
    {
        public const string HighlightId = "Highlighted";
        /// <summary>
        /// Any change, whether from a binding or from the setter, calls UpdateStyles through this
        /// callback.
        /// </summary>
        public static readonly BindableProperty IsHighlightedProperty = BindableProperty.Create(nameof(IsHighlighted), typeof(bool), typeof(HighlightBehavior), false, BindingMode.TwoWay, null, (bindable, oldvalue, newvalue) => (bindable as HighlightBehavior)?.UpdateStyles());

        View _view;

        public bool IsHighlighted
        {
            get => (bool)GetValue(IsHighlightedProperty);

            set
            {
                if (IsHighlighted == value)
                    return;

                SetValue(IsHighlightedProperty, value);

                OnPropertyChanged(nameof(IsHighlighted));
            }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            _view = bindable;

            // Copying the context lets bindings on IsHighlighted resolve against the same data as
            // the view.
            BindingContext = _view.BindingContext;
            bindable.BindingContextChanged += Bindable_BindingContextChanged;
        }

        private void UpdateStyles()
        {
            // Before the behavior is attached there is no view to restyle yet.
            if (_view == null)
                return;

            Style currentStyle = _view.Style;

            // Finds the resource key of the style the view currently uses; for key
            // "ButtonHighlighted" the base key is "Button", and the highlighted key is that plus
            // "Highlighted". A style not stored in the application resources leaves the view
            // unchanged.
            foreach (var kvp in Application.Current.Resources)
            {
                if (kvp.Value.Equals(currentStyle))
                {
                    string nonHighlightStyle = kvp.Key.Replace(HighlightId, string.Empty);
                    _view.SetDynamicResource(View.StyleProperty, nonHighlightStyle);

                    if (IsHighlighted)
                    {
                        _view.SetDynamicResource(View.StyleProperty, $"{nonHighlightStyle}{HighlightId}");
                    }
                }
            }
        }

        protected override void OnDetachingFrom(View bindable)
        {
            base.OnDetachingFrom(bindable);

            _view = null;
            bindable.BindingContextChanged -= Bindable_BindingContextChanged;
        }

        private void Bindable_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
            UpdateStyles();
        }
    }
}
