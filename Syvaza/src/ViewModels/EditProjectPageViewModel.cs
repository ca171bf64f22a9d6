/*
 * Edits a project's name, scan name prefix and scan start number on a page opened with the Project
 * to edit. Init keeps a clone as the unchanged baseline and builds the name rule from the
 * project's Id. The next command stamps the date and validates name, prefix and start in that
 * order; when all pass, it saves through the project service and returns to the root page. Leaving
 * by the back command or the hardware back button asks for confirmation only when the project no
 * longer equals the baseline.
 */
using System;
using System.Windows.Input;
using Syvaza.Data;
using Syvaza.Services;
using Syvaza.UI.Validation;
using Xamarin.Forms;

namespace Syvaza.ViewModels
{
    public class EditProjectPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Clone taken in Init. BackHome compares the edited Project against it with Equals to
        /// decide whether to warn about unsaved changes.
        /// </summary>
        private Project _initial;
        private readonly INavigationService navigationService;
        private readonly IRepository repository;
        private readonly IProjectService projectService;
        private readonly IMapService mapService;
        private ValidationItem nameValidationItem;
        private ValidationItem startValidationItem;
        private ValidationItem prefixValidationItem;
        private Project project;
        private bool isNameSelected;
        private bool isStartSelected;
        private bool isPrefixSelected;

        public ValidationItem NameValidationItem
        {
            get { return nameValidationItem; }
            set
            {
                if (Equals(nameValidationItem, value))
                {
                    return;
                }

                nameValidationItem = value;
                OnPropertyChanged(nameof(NameValidationItem));
            }
        }

        public ValidationItem StartValidationItem
        {
            get { return startValidationItem; }
            set
            {
                if (Equals(startValidationItem, value))
                {
                    return;
                }

                startValidationItem = value;
                OnPropertyChanged(nameof(StartValidationItem));
            }
        }

        public ValidationItem PrefixValidationItem
        {
            get { return prefixValidationItem; }
            set
            {
                if (Equals(prefixValidationItem, value))
                {
                    return;
                }

                prefixValidationItem = value;
                OnPropertyChanged(nameof(PrefixValidationItem));
            }
        }

        public Project Project
        {
            get => project;
            set
            {
                if (Equals(project, value))
                {
                    return;
                }

                project = value;
                OnPropertyChanged(nameof(Project));
            }
        }

        public ICommand NextProjectClicked { get; }
        public ICommand BackProjectClicked { get; }

        public bool IsNameSelected
        {
            get => isNameSelected;
            set
            {
                if (isNameSelected == value)
                {
                    return;
                }

                isNameSelected = value;
                OnPropertyChanged(nameof(IsNameSelected));
            }
        }

        public bool IsStartSelected
        {
            get => isStartSelected;
            set
            {
                if (isStartSelected == value)
                {
                    return;
                }

                isStartSelected = value;
                OnPropertyChanged(nameof(IsStartSelected));

            }
        }

        public bool IsPrefixSelected
        {
            get => isPrefixSelected;
            set
            {
                if (isPrefixSelected == value)
                {
                    return;
                }

                isPrefixSelected = value;
                OnPropertyChanged(nameof(IsPrefixSelected));
            }
        }

        public EditProjectPageViewModel(INavigationService navigationService, IRepository repository, IProjectService projectService, IMapService mapService)
        {
            this.navigationService = navigationService;
            this.repository = repository;
            this.projectService = projectService;
            this.mapService = mapService;

            // The prefix and start rules depend on nothing from the project, so they are built
            // here. The name rule waits for Init because it needs Project.Id.
            PrefixValidationItem = new ValidationItem()
            {
                Rules = new System.Collections.Generic.List<ValidationRule>
                {
                    new EmptyValidationRule(),
                },
                PropertyName = "Scan name prefix"
            };
            StartValidationItem = new ValidationItem()
            {
                Rules = new System.Collections.Generic.List<ValidationRule>
                {
                    new EmptyValidationRule(),
                    new IsNumberValidationRule()
                },
                PropertyName = "Scan number start"
            };

            // Placeholder project with an empty name and prefix, used until Init replaces it with
            // the argument.
            Project = new Project
            {
                Name = string.Empty,
                Prefix = string.Empty,
            };
            NextProjectClicked = new Command(AddProject);
            BackProjectClicked = new Command(BackHome);
        }

        public override void Init(object arg)
        {
            base.Init(arg);
            // The argument must be a Project; the cast throws InvalidCastException for any other
            // type.
            Project = (Project)arg;
            _initial = Project.Clone() as Project;
            NameValidationItem = new ValidationItem()
            {
                Rules = new System.Collections.Generic.List<ValidationRule>
                {
                    new EmptyValidationRule(),
                    new EqualProjectValidationRule(repository, Project.Id)
                },
                PropertyName = "Project name"
            };
        }

        /// <summary>
        /// Requires Init to have run, since NameValidationItem is only set there.
        /// </summary>
        private async void AddProject()
        {
            // The date is stamped in day-month-two-digit-year form before validation, so it is set
            // on Project even if a check below fails.
            Project.Date = DateTime.Now.ToString("dd-MM-yy");

            // Each check stops at the first failure: the alert is shown, the matching field is
            // flagged as selected, and nothing is saved.
            var message = NameValidationItem.IsValid(Project.Name);
            if (message != null)
            {
                await navigationService.DisplayAlert("Error", message, "OK");
                IsNameSelected = true;
                return;
            }


            message = PrefixValidationItem.IsValid(Project.Prefix);
            if (message != null)
            {
                await navigationService.DisplayAlert("Error", message, "OK");
                IsPrefixSelected = true;
                return;
            }

            // Start must be non-empty and pass IsNumberValidationRule.
            message = StartValidationItem.IsValid(Project.Start);
            if (message != null)
            {
                await navigationService.DisplayAlert("Error", message, "OK");
                IsStartSelected = true;
                return;
            }

            projectService.SaveProject(Project);
            await navigationService.PopToRoot();
        }

        /// <summary>
        /// Always returns true after handing the press to BackHome, which does any navigation
        /// itself.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            BackHome();
            return true;
        }

        /// <summary>
        /// With no changes since Init it returns straight to the root page. Otherwise it leaves
        /// only after the user confirms discarding the changes; choosing Cancel keeps the page
        /// open.
        /// </summary>
        private async void BackHome()
        {
            if (!Project.Equals(_initial))
            {
                if (await navigationService.DisplayPromt("Warning",
                    "All unsaved changes will be lost. Are you sure you want to leave this page?", "Yes", "Cancel"))
                {
                    await navigationService.PopToRoot();
                }
                else
                {
                    return;
                }
            }
            else
            {
                await navigationService.PopToRoot();
            }
        }
    }
}
