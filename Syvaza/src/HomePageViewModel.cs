/*
 * Backs the home screen's project list. Each project from the repository is wrapped in a
 * ProjectListItem that carries the shared delete command. The list is rebuilt whenever the page
 * appears and after every delete attempt. Selecting a row hands its project to the project service
 * and swaps the main page to the floor page, while the add command pushes the new-project page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Syvaza.Data;
using Syvaza.Services;
using Syvaza.ViewModels;
using Xamarin.Forms;

namespace Syvaza
{
    public class HomePageViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly IRepository repository;
        private readonly IProjectService projectService;
        private readonly INavigationService navigationService;
        private readonly ProjectListItem selectedProject;
        private IEnumerable<ProjectListItem> items;

        public ICommand AddProjectClicked { get; }
        public ICommand ItemSelectedCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand DeleteProjectCommand { get; }

        /// <summary>
        /// The setter skips notification only when given the same list reference; UpdateItems
        /// always builds a new list, so each refresh raises PropertyChanged.
        /// </summary>
        public IEnumerable<ProjectListItem> ItemsSource
        {
            get { return items; }
            set
            {
                if (Equals(items, value))
                {
                    return;
                }

                items = value;
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public HomePageViewModel(IRepository repository, IProjectService projectService, INavigationService navigationService)
        {
            this.repository = repository;
            this.projectService = projectService;
            this.navigationService = navigationService;
            ItemsSource = new List<ProjectListItem>();
            AddProjectClicked = new Command(AddProject);
            // The delete command takes the row's ProjectListItem as its parameter, and UpdateItems
            // hands this same instance to every row.
            DeleteProjectCommand = new Command<ProjectListItem>(DeleteExecute);
            ItemSelectedCommand = new Command<SelectedItemChangedEventArgs>(ItemSelectedCommandExecute);
            HelpCommand = new Command(HelpCommandExecute);
        }

        /// <summary>
        /// Asks for confirmation, then deletes by the project's Id and reports any exception as a
        /// generic alert. The list is reloaded whether the user confirmed, cancelled or the delete
        /// failed.
        /// </summary>
        public async void DeleteExecute(ProjectListItem item)
        { 
            if (await navigationService.DisplayPromt("Delete", "Are you sure you want to delete this Project?", "Delete", "Cancel"))
            {
                try
                {
                    // Delete project from db
                    repository.DeleteProject(item.Project.Id.Value);
                }
                catch (Exception)
                {
                    await navigationService.DisplayAlert("Error", "Unexpected Error", "OK");
                }
            }

            UpdateItems();
        }

        void HelpCommandExecute()
        {
            Device.OpenUri(new Uri("https://support.example/kb/mobile/"));
        }

        internal void Init()
        {
        }

        private void ItemSelectedCommandExecute(SelectedItemChangedEventArgs item)
        {
            // A selection that is not a ProjectListItem, or one with no Project (for example a
            // selection cleared to null), is ignored.
            var projectItem = item.SelectedItem as ProjectListItem;
            var project = projectItem?.Project;
            if (project == null)
            {
                return;
            }

            // The project service is initialised with the chosen project before the main page is
            // switched.
            projectService.Init(project);
            navigationService.SetMainPage(NavigationId.FloorPageId, null, true);
        }

        private void AddProject()
        {
            App.Instance.Container.Resolve<INavigationService>().Push(NavigationId.NewProjectId, null);
        }

        private void ArrowClicked(object p)
        {

            App.Instance.Container.Resolve<INavigationService>().SetMainPage(NavigationId.FloorPageId, null, true);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            UpdateItems();
        }

        private void UpdateItems()
        {
            // ToList runs the query once, so the view binds to a fixed snapshot of the
            // repository's projects rather than re-running GetProjects on each enumeration.
            ItemsSource = repository.GetProjects()
                .Select(x => new ProjectListItem()
                {
                    Project = x,
                    DeleteProjectCommand = DeleteProjectCommand
                }).ToList();
        }
    }
}
