/*
 * Wraps a project for display in a list, adding a selection flag and a per-item delete command;
 * each setter raises PropertyChanged with its own property name only when the stored value
 * actually changes, so bound views refresh without redundant notifications.
 */
using System.Windows.Input;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;

namespace Syvaza
{
    public class ProjectListItem : INotifyPropertyChanged
    {
        Syvaza.Data.Project project;
        public Syvaza.Data.Project Project {
            get {
                return project;
            }
            set {
                // The static object.Equals treats two nulls as equal and otherwise defers to the
                // project's own Equals, so assigning an equal project raises no event.
                if (Equals(project, value)) {
                    return;
                }

                project = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Project)));
            }
        }

        bool isSelected;
        public bool IsSelected {
            get {
                return isSelected;
            }
            set {
                if (isSelected == value) {
                    return;
                }

                isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        ICommand deleteProjectCommand;
        public ICommand DeleteProjectCommand {
            get {
                return deleteProjectCommand;
            }
            set {
                if (Equals(deleteProjectCommand, value)) {
                    return;
                }

                deleteProjectCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeleteProjectCommand)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ProjectListItem()
        {
        }

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Copying the handler to a local first means a subscriber removed on another thread
            // between the null check and the call cannot cause a null invocation.
            var propChanged = PropertyChanged;
            if (propChanged != null) {
                propChanged(this, eventArgs);
            }
        }
    }
}
