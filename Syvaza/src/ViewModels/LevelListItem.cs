/*
 * Wraps one level for the level list popup, with selection and edit flags and a shared edit
 * command.
 */
namespace Syvaza.ViewModels
{
    using System.Windows.Input;
    using Data;

    public class LevelListItem
    {
        public Level Level { get; set; }

        public bool IsSelected { get; set; }

        public bool IsEditable { get; set; }

        public ICommand EditCommand { get; set; }
    }
}
