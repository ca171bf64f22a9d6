using System.ComponentModel;

namespace Syvaza
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void Init(object arg) { }
        /// <summary>
        /// Returning false leaves the back button unhandled.
        /// </summary>
        public virtual bool OnBackButtonPressed()
        {
            return false;
        }

        public virtual void OnAppearing() { }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copy to a local so an unsubscribe between the null check and the call cannot cause a
            // null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;

            handler?.Invoke(this, eventArgs);
        }
    }
}
