/*
 * A labelled text entry that keeps its text in the two-way Caption property and colours the
 * entry's background by what ValidationItem returns for that text. Setting IsSelected to true
 * focuses the entry, and losing focus sets it back to false. Pressing return selects NextEditable,
 * so a view model can walk the user through a form by binding IsSelected. Every change of Caption,
 * ValidationItem or either colour recomputes the background.
 */
using Syvaza.UI.Validation;
using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// A captioned entry. Caption is the text, coloured by ValidationItem; IsSelected focuses it
    /// and drops when it loses the focus; Completed hands the focus to NextEditable.
    /// </summary>
    public class EditableBlue : StackLayout
    {
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(EditableBlue),
            propertyChanged: (bindable, oldValue, newValue) => ((EditableBlue)bindable).description.Text = (string)newValue);
        /// <summary>
        /// Two-way, so text typed into the entry reaches the bound view model. The entry is bound
        /// to Caption in the constructor.
        /// </summary>
        public static readonly BindableProperty CaptionProperty = BindableProperty.Create(nameof(Caption), typeof(string), typeof(EditableBlue), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((EditableBlue)bindable).UpdateColor());
        /// <summary>
        /// Only the exact string "Numeric" gives a numeric keyboard. Any other value, including
        /// null, gives the text keyboard.
        /// </summary>
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(string), typeof(EditableBlue), "Text",
            propertyChanged: (bindable, oldValue, newValue) => ((EditableBlue)bindable).entry.Keyboard = (string)newValue == "Numeric" ? Keyboard.Numeric : Keyboard.Text);
        public static readonly BindableProperty ValidationItemProperty = BindableProperty.Create(nameof(ValidationItem), typeof(ValidationItem), typeof(EditableBlue),
            propertyChanged: (bindable, oldValue, newValue) => ((EditableBlue)bindable).UpdateColor());
        /// <summary>
        /// Two-way, so the drop to false on Unfocused reaches the view model. The callback acts
        /// only on true, so clearing it never takes the focus away.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(EditableBlue), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((EditableBlue)bindable).OnIsSelectedChanged());
        /// <summary>
        /// Has no callback. It is read only when the entry's Completed event fires.
        /// </summary>
        public static readonly BindableProperty NextEditableProperty = BindableProperty.Create(nameof(NextEditable), typeof(EditableBlue), typeof(EditableBlue));
        public static readonly BindableProperty DefaultBackgroundColorProperty = BindableProperty.Create(nameof(DefaultBackgroundColor), typeof(Color), typeof(EditableBlue), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((EditableBlue)bindable).UpdateColor());
        public static readonly BindableProperty InvalidBackgroundColorProperty = BindableProperty.Create(nameof(InvalidBackgroundColor), typeof(Color), typeof(EditableBlue), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((EditableBlue)bindable).UpdateColor());

        private readonly Label description = new Label { FontSize = 18 };
        private readonly CustomEntry entry = new CustomEntry { FontSize = 20 };

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public string Type
        {
            get => (string)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public ValidationItem ValidationItem
        {
            get => (ValidationItem)GetValue(ValidationItemProperty);
            set => SetValue(ValidationItemProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public EditableBlue NextEditable
        {
            get => (EditableBlue)GetValue(NextEditableProperty);
            set => SetValue(NextEditableProperty, value);
        }

        public Color DefaultBackgroundColor
        {
            get => (Color)GetValue(DefaultBackgroundColorProperty);
            set => SetValue(DefaultBackgroundColorProperty, value);
        }

        public Color InvalidBackgroundColor
        {
            get => (Color)GetValue(InvalidBackgroundColorProperty);
            set => SetValue(InvalidBackgroundColorProperty, value);
        }

        public EditableBlue()
        {
            Spacing = 2;
            // The style key is chosen once, from the platform at construction. A later change of
            // the named resource still restyles the entry.
            entry.SetDynamicResource(StyleProperty, Device.RuntimePlatform == Device.iOS ? "EntryStyleIOS" : "EntryStyleAndroid");
            // This control is the source, so the entry's text and Caption stay in step both ways
            // whatever the control's BindingContext is.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Caption), BindingMode.TwoWay, source: this));
            entry.Unfocused += (sender, e) => IsSelected = false;
            entry.Completed += (sender, e) =>
            {
                if (NextEditable != null)
                {
                    NextEditable.IsSelected = true;
                }
            };
            Children.Add(description);
            Children.Add(entry);
        }

        private void OnIsSelectedChanged()
        {
            if (IsSelected)
            {
                entry.Focus();
            }
        }

        private void UpdateColor()
        {
            // The default colour is used when there is no ValidationItem or when IsValid returns
            // null; any other result gives the invalid colour. For example, with no ValidationItem
            // set, every caption shows DefaultBackgroundColor.
            entry.BackgroundColor = ValidationItem?.IsValid(Caption) == null ? DefaultBackgroundColor : InvalidBackgroundColor;
        }
    }
}
