/*
 * Gives view models property change notification, plus overridable hooks for initialization,
 * appearing and back navigation that do nothing by default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Syvaza
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void Init(object arg) { }
        public virtual bool OnBackButtonPressed()
        {
            return false;
        }

        public virtual void OnAppearing() { }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the event to a local first means a handler removed by another thread after
            // the null check cannot cause a null reference during the call.
            PropertyChangedEventHandler handler = PropertyChanged;

            handler?.Invoke(this, eventArgs);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and notifies for the calling property; an equal value changes nothing.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Default equality compares reference types by identity unless they override Equals.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            // When called from a property setter, CallerMemberName supplies that property's name,
            // so setting Title raises "Title".
            OnPropertyChanged(propertyName);
        }
    }
}
