/*
 * Backs the level list popup. Init wraps each project level in a LevelListItem, and the commands
 * close the popup, switch the map's active level or open the level editor. Adding and editing open
 * the same editor popup with no argument. They differ only in the project service's EditingLevel,
 * which is null for a new floor and holds the chosen level for an edit.
 */
namespace Syvaza.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Data;
    using Services;
    using UI.Components;
    using Xamarin.Forms;

    public class LevelListViewModel : BaseViewModel
    {
        private readonly INavigationService navigationService;

        private readonly IProjectService projectService;

        private readonly IMapService mapService;

        private ICommand closeCommand;

        private ICommand addFloorCommand;

        private ICommand itemSelectedCommand;

        private ICommand editCommand;

        private List<LevelListItem> itemSource;

        public ICommand CloseCommand
        {
            get => this.closeCommand;
            set => this.Set(ref this.closeCommand, value);
        }

        public ICommand AddFloorCommand
        {
            get => this.addFloorCommand;
            set => this.Set(ref this.addFloorCommand, value);
        }

        public ICommand ItemSelectedCommand
        {
            get => this.itemSelectedCommand;
            set => this.Set(ref this.itemSelectedCommand, value);
        }

        public ICommand EditCommand
        {
            get => this.editCommand;
            set => this.Set(ref this.editCommand, value);
        }

        public List<LevelListItem> ItemSource
        {
            get => this.itemSource;
            set => this.Set(ref this.itemSource, value);
        }

        public LevelListViewModel(INavigationService navigationService, IProjectService projectService, IMapService mapService)
        {
            this.navigationService = navigationService;
            this.projectService = projectService;
            this.mapService = mapService;

            this.CloseCommand = new Command(this.Close);
            this.AddFloorCommand = new Command(this.AddFloor);
            this.ItemSelectedCommand = new Command<SelectedItemChangedEventArgs>(this.ItemSelected);
            this.EditCommand = new Command<LevelListItem>(this.Edit);
        }

        public override void Init(object args)
        {
            // A bool argument sets whether rows are editable; null or any non-bool argument falls
            // back to true.
            bool isEditable = (args as bool?) ?? true;
            // Every row shares this model's EditCommand and starts unselected.
            this.ItemSource = projectService.GetLevels().Select(x => new LevelListItem { EditCommand = this.EditCommand, IsSelected = false, Level = x, IsEditable = isEditable}).ToList();
        }

        public void Close()
        {
            // Closing clears the navigation service's popup without changing the active level.
            this.navigationService.Popup = null;
        }

        public void AddFloor()
        {
            // Clearing EditingLevel is what sets adding apart from Edit below, which opens the
            // same popup.
            this.projectService.EditingLevel = null;
            this.navigationService.Popup = this.navigationService.ResolveView(NavigationId.EditLevelPopupId, null);
        }

        public void ItemSelected(SelectedItemChangedEventArgs args)
        {
            // A cleared selection (no LevelListItem) is ignored.
            if (!(args.SelectedItem is LevelListItem item))
                return;
            // The popup closes before the active level switches, and the switch uses the level's
            // Id.
            this.navigationService.Popup = null;
            this.mapService.SetActiveLevel(item.Level.Id);
        }

        public void Edit(LevelListItem item)
        {
            // The item is dereferenced directly, so a null command parameter throws
            // NullReferenceException.
            this.projectService.EditingLevel = item.Level;
            this.navigationService.Popup = this.navigationService.ResolveView(NavigationId.EditLevelPopupId, null);
        }
    }
}
