/*
 * Hooks a named event of the attached view through reflection and forwards it to Command. It keeps
 * the behavior's BindingContext equal to the view's, so Command can be bound on the view model.
 * EventName must name a public event of the view's type before the behavior is attached.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syvaza.UI
{
    /// <summary>
    /// Runs Command with the event's args whenever the view raises the event named EventName.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private View view;
        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            // The behavior binds against the same view model as its view.
            BindingContext = bindable.BindingContext;
            // Follows later changes of the view's context. The handler is removed again in
            // OnDetachingFrom.
            bindable.BindingContextChanged += OnBindingContextChanged;

            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // OnEvent takes EventArgs, so delegate variance lets it bind to any handler type whose
            // args derive from EventArgs.
            handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Removes the same delegate instance that was added, which is the one
            // RemoveEventHandler can match.
            eventInfo.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = view.BindingContext;
        }

        private void OnEvent(object sender, EventArgs args)
        {
            // The event's args are passed unchanged to CanExecute and Execute. With no command, or
            // one that refuses, the event is dropped.
            if (Command?.CanExecute(args) == true)
            {
                Command.Execute(args);
            }
        }
    }
}
