/*
 * Backs the popup that renames one scan or target. Init takes the point to edit and builds a
 * single not-empty rule for its name, labelled by whether the point is a scan or a target. OK
 * checks Scan.Name against that rule. On an error it shows the message and keeps the popup open;
 * otherwise it saves the point through the map service. A successful OK and Cancel both clear the
 * navigation service's popup and put the map back into EditScan or EditTarget to match the point's
 * type.
 */
namespace Syvaza.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Services;
    using UI.Validation;
    using Xamarin.Forms;

    public class EditScanPopupViewModel : BaseViewModel
    {
        private readonly IProjectService projectService;

        private readonly INavigationService navigationService;

        private readonly IRepository repository;

        private readonly IMapService mapService;

        private ValidationItem nameValidationItem;

        private bool isNameSelected;

        private ICommand cancelCommand;

        private ICommand okCommand;

        private Data.Scan scan;

        private string description;

        public ValidationItem NameValidationItem
        {
            get => this.nameValidationItem;
            set => this.Set(ref this.nameValidationItem, value);
        }

        public bool IsNameSelected
        {
            get => this.isNameSelected;
            set => this.Set(ref this.isNameSelected, value);
        }

        public ICommand CancelCommand
        {
            get => this.cancelCommand;
            set => this.Set(ref this.cancelCommand, value);
        }

        public ICommand OkCommand
        {
            get => this.okCommand;
            set => this.Set(ref this.okCommand, value);
        }

        public Data.Scan Scan
        {
            get => this.scan;
            set => this.Set(ref this.scan, value);
        }

        public string Description
        {
            get => this.description;
            set => this.Set(ref this.description, value);
        }

        public EditScanPopupViewModel(IProjectService projectService, INavigationService navigationService, IRepository repository, IMapService mapService)
        {
            this.repository = repository;
            this.projectService = projectService;
            this.navigationService = navigationService;
            this.mapService = mapService;

            this.OkCommand = new Command(this.Save);
            this.CancelCommand = new Command(this.Cancel);
        }

        public override void Init(object arg)
        {
            base.Init(arg);
            // The argument must be a Data.Scan: any other type throws InvalidCastException, and
            // null leaves Scan null, so the IsScan reads below throw NullReferenceException.
            this.Scan = (Data.Scan) arg;

            this.Description = this.Scan.IsScan ? "Scan name" : "Target name";

            this.NameValidationItem = new ValidationItem
                                      {
                                          Rules = new List<ValidationRule>() { new EmptyValidationRule() },
                                          PropertyName = this.Scan.IsScan ? "Scan name" : "Target name"
                                      };
        }

        public async void Save()
        {
            // A non-null string from IsValid is the error message; null means the name passed the
            // empty check.
            string error = this.NameValidationItem.IsValid(this.Scan.Name);

            if (error != null)
            {
                await this.navigationService.DisplayAlert("Error", error, "OK");
                // Flags the name field and returns without saving, so the popup stays open and
                // Scan keeps the rejected name.
                this.IsNameSelected = true;
                return;
            }

            this.mapService.SaveScan(this.Scan);
            this.navigationService.Popup = null;
            this.mapService.SetMapMode(this.Scan.IsScan ? MapMode.EditScan : MapMode.EditTarget);
        }

        /// <summary>
        /// Leaves the point unsaved but restores the same edit mode that a successful save does.
        /// </summary>
        public void Cancel()
        {
            this.navigationService.Popup = null;
            this.mapService.SetMapMode(this.Scan.IsScan ? MapMode.EditScan : MapMode.EditTarget);
        }
    }
}
