/*
 * Drives the new-project page: it holds the Project being filled in and validates the name, scan
 * prefix and scan start number when the user continues. It then hands the project to the project
 * service before moving to the level editing page. Each field's ValidationItem stops at its first
 * failing rule, and the three Is*Selected flags tell the view which field to select after an
 * error. Leaving the page asks for confirmation unless the project still equals a freshly
 * constructed one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Syvaza.Data;
using Syvaza.Services;
using Syvaza.UI.Validation;
using Xamarin.Forms;

namespace Syvaza.ViewModels
{
    public class NewProjectPageViewModel : BaseViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IRepository repository;
        private readonly IProjectService projectService;

        private ValidationItem _nameValidationItem;
        private ValidationItem _startValidationItem;
        private ValidationItem _prefixValidationItem;

        public ValidationItem NameValidationItem
        {
            get => _nameValidationItem;
            set
            {
                if (Equals(_nameValidationItem, value))
                {
                    return;
                }

                _nameValidationItem = value;
                OnPropertyChanged(nameof(NameValidationItem));
            }
        }

        public ValidationItem StartValidationItem
        {
            get => _startValidationItem;
            set
            {
                if (Equals(_startValidationItem, value))
                {
                    return;
                }

                _startValidationItem = value;
                OnPropertyChanged(nameof(StartValidationItem));
            }
        }

        public ValidationItem PrefixValidationItem
        {
            get => _prefixValidationItem;
            set
            {
                if (Equals(_prefixValidationItem, value))
                {
                    return;
                }

                _prefixValidationItem = value;
                OnPropertyChanged(nameof(PrefixValidationItem));
            }
        }

        private Project _project;
        public Project Project
        {
            get => _project;
            set
            {
                if (Equals(_project, value))
                {
                    return;
                }

                _project = value;
                OnPropertyChanged(nameof(Project));
            }
        }

        public ICommand NextProjectClicked { get; }
        public ICommand BackProjectClicked { get; }

        public NewProjectPageViewModel(INavigationService navigationService, IRepository repository, IProjectService projectService)
        {
            this.navigationService = navigationService;
            this.repository = repository;
            this.projectService = projectService;

            // The name rule checks against every stored project, since a new project has no id to
            // exclude; the empty check comes first, so a blank name reports "Project name is
            // required".
            NameValidationItem = new ValidationItem()
            {
                Rules = new System.Collections.Generic.List<ValidationRule>
                {
                    new EmptyValidationRule(),
                    new EqualProjectValidationRule(repository, null)
                },
                PropertyName = "Project name"
            };

            PrefixValidationItem = new ValidationItem()
            {
                Rules = new System.Collections.Generic.List<ValidationRule>
                {
                    new EmptyValidationRule()
                },
                PropertyName = "Scan name prefix"
            };

            // Empty input fails the first rule, so only non-blank text reaches the integer check
            // and gets the "is not valid" message.
            StartValidationItem = new ValidationItem()
            {
                Rules = new System.Collections.Generic.List<ValidationRule>
                {
                    new EmptyValidationRule(),
                    new IsNumberValidationRule()
                },
                PropertyName = "Scan number start"
            };

            Project = new Project
            {
                Name = string.Empty,
                Prefix = string.Empty
            };

            // Both handlers are async void, so the commands start them and return at their first
            // await.
            NextProjectClicked = new Command(AddProject);
            BackProjectClicked = new Command(BackHome);
        }

        /// <summary>
        /// Task.Yield lets Init return to its caller before IsNameSelected is set, so the flag is
        /// raised only after that caller has continued.
        /// </summary>
        public override async void Init(object arg)
        {
            base.Init(arg);
            await Task.Yield();
            IsNameSelected = true;
        }

        private async void AddProject()
        {
            // The date is stamped before validation, so even a rejected attempt updates it; the
            // format is a two-digit day, month and year joined by hyphens.
            Project.Date = DateTime.Now.ToString("dd-MM-yy");            
            // Fields are checked in the order name, prefix, start; only the first failing field is
            // reported, and its flag is set so the view can select it.
            var nameInvalid = NameValidationItem.IsValid(Project.Name);
            if (nameInvalid != null)
            {
                await navigationService.DisplayAlert("Error", nameInvalid, "OK");
                // These setters notify only on change, so a flag that is already true, as
                // IsNameSelected is after Init, raises no notification here.
                IsNameSelected = true;
                return;
            }

            var prefixInvalid = PrefixValidationItem.IsValid(Project.Prefix);
            if (prefixInvalid != null)
            {
                await navigationService.DisplayAlert("Error", prefixInvalid, "OK");
                IsPrefixSelected = true;
                return;
            }

            var scanInvalid = StartValidationItem.IsValid(Project.Start);
            if (scanInvalid != null)
            {
                await navigationService.DisplayAlert("Error", scanInvalid, "OK");
                IsStartSelected = true;
                return;
            }
            
            // This point is reached only when all three fields pass; the service receives the
            // project before the level page is pushed with no argument.
            projectService.Init(Project);            
            navigationService.Push(NavigationId.EditLevelPageId, null);
        }

        public override bool OnBackButtonPressed()
        {
            // BackHome is not awaited, so true is returned before any confirmation prompt is
            // answered.
            BackHome();
            return true;
        }

        private async void BackHome()
        {
            // The result depends on Project's Equals; when it reports a difference the user must
            // confirm, and Cancel keeps the page open.
            if (!Project.Equals(new Project()))
            {
                var shouldLeave = await navigationService.DisplayPromt("Warning", "All unsaved changes will be lost. Are you sure you want to leave this page?", "Yes", "Cancel");

                if (shouldLeave)
                {
                    await navigationService.PopToRoot();
                }
            }
            else
            {
                await navigationService.PopToRoot();
            }
        }

        /// <summary>
        /// The three selection flags start false; the view reads them to choose the field to
        /// select.
        /// </summary>
        private bool isNameSelected;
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

        private bool isStartSelected;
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
        
        private bool isPrefixSelected;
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
    }
}
