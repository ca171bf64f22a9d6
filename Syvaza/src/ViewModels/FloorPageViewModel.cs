/*
 * Drives the floor map page: it holds the scans, links, active level image and current map mode
 * shown on the page, and turns taps and menu commands into calls on the map, project and
 * navigation services. The map service holds the shared state. Commands ask it to change mode,
 * save or delete points and links, and MessagingCenter messages about popups, mode, scans, links
 * and the active level flow back to refresh this model's properties. Selection and mode move
 * together: selecting a point enters its edit mode, and clearing the selection returns to Default.
 */
namespace Syvaza.ViewModels
{
    using System;
    using System.Linq;
    using Services.Interfaces;
    using UI.Components;
    using Xamarin.Forms;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Data;
    using Purchase;
    using Services;

    public class FloorPageViewModel : BaseViewModel
    {
        private readonly INavigationService navigationService;

        private readonly IProjectService projectService;

        private readonly IMapService mapService;

        private readonly IShareManager shareManager;

        private object popupView;

        private bool isMenuEnabled = true;

        private bool isLabelsEnabled = true;

        private ICommand levelListCommand;

        private List<Scan> scanList;

        private List<Link> linkList;

        private Scan selectedScan;

        private string imagePath;

        private MapMode currentMode;

        private ICommand positionSelectedCommand;

        private ICommand scanSelectedCommand;

        private ICommand scanUpdatedCommand;

        private ICommand deleteScanCommand;

        private ICommand editScanNameCommand;

        private ICommand shareCommand;

        public object PopupView
        {
            get => this.popupView;
            set => this.Set(ref this.popupView, value);
        }

        public ICommand LevelListCommand
        {
            get => this.levelListCommand;
            set => this.Set(ref this.levelListCommand, value);
        }

        public ICommand EditProjectCommand { get; }

        public ICommand SetModeCommand { get; }

        public ICommand UnlinkCommand { get; }

        public ICommand ShowLabelsCommand { get; }

        public ICommand HomeCommand { get; }

        public List<Scan> ScanList
        {
            get => this.scanList;
            set => this.Set(ref this.scanList, value);
        }

        public List<Link> LinkList
        {
            get => this.linkList;
            set => this.Set(ref this.linkList, value);
        }

        public Scan SelectedScan
        {
            get => this.selectedScan;
            set => this.Set(ref this.selectedScan, value);
        }

        public string ImagePath
        {
            get => this.imagePath;
            set => this.Set(ref this.imagePath, value);
        }

        public bool IsMenuEnabled
        {
            get => this.isMenuEnabled;
            set => this.Set(ref this.isMenuEnabled, value);
        }

        public bool IsLabelsEnabled
        {
            get => this.isLabelsEnabled;
            set => this.Set(ref this.isLabelsEnabled, value);
        }

        public MapMode CurrentMode
        {
            get => this.currentMode;
            set => this.Set(ref this.currentMode, value);
        }

        public ICommand PositionSelectedCommand
        {
            get => this.positionSelectedCommand;
            set => this.Set(ref this.positionSelectedCommand, value);
        }

        public ICommand ScanSelectedCommand
        {
            get => this.scanSelectedCommand;
            set => this.Set(ref this.scanSelectedCommand, value);
        }

        public ICommand ScanUpdatedCommand
        {
            get => this.scanUpdatedCommand;
            set => this.Set(ref this.scanUpdatedCommand, value);
        }

        public ICommand DeleteScanCommand
        {
            get => this.deleteScanCommand;
            set => this.Set(ref this.deleteScanCommand, value);
        }

        public ICommand EditScanNameCommand
        {
            get => this.editScanNameCommand;
            set => this.Set(ref this.editScanNameCommand, value);
        }

        public ICommand ShareCommand {
            get => this.shareCommand;
            set => this.Set(ref this.shareCommand, value);
        }

        public FloorPageViewModel(INavigationService navigationService, IProjectService projectService, IMapService mapService, IShareManager shareManager)
        {
            this.navigationService = navigationService;
            this.projectService = projectService;
            this.mapService = mapService;
            this.shareManager = shareManager;

            this.LevelListCommand = new Command(this.LevelListExecute);
            this.EditProjectCommand = new Command(this.EditProjectExecute);
            this.SetModeCommand = new Command<MapMode>(this.SetModeExecute);
            this.ScanSelectedCommand = new Command<Scan>(this.ScanSelectedExecute);
            this.PositionSelectedCommand = new Command<Point>(this.PositionSelectedExecute);
            this.EditScanNameCommand = new Command(this.EditScanNameCommandExecute);
            this.HomeCommand = new Command(this.HomeCommandExecute);
            this.ShowLabelsCommand = new Command(this.ShowLabelsCommandExecute);
            this.ShareCommand = new Command(this.ShareExecute);
            this.ScanUpdatedCommand = new Command<Scan>(this.ScanUpdatedExecute);
            this.DeleteScanCommand = new Command(this.DeleteScanExectute);
            this.UnlinkCommand = new Command(this.UnlinkCommandExecute);

            // Each subscription uses this instance as the subscriber and refreshes the matching
            // property when its message arrives; a mode change also re-filters ScanList.
            MessagingCenter.Subscribe<object, object>(this, MessageId.PopupChanged, this.OnUpdatePopup);
            MessagingCenter.Subscribe<object, object>(this, MessageId.MapModeChanged, this.OnMapModeChanged);
            MessagingCenter.Subscribe<object, object>(this, MessageId.ScanListChanged, this.OnScanListChanged);
            MessagingCenter.Subscribe<object, object>(this, MessageId.ActiveLevelChanged, (p, e) => this.OnUpdateImagePath());
            MessagingCenter.Subscribe<object, object>(this, MessageId.LinkListChanged, (p, e) => this.OnUpdateLinkList(p, e));

            // The initial load repeats what the message handlers do, so the page is filled before
            // any message arrives; LinkList is then replaced with the map service's full
            // GetLinkList result.
            this.OnUpdateImagePath();
            this.UpdateScanList();
            this.UpdateLinkList();

            this.LinkList = this.mapService.GetLinkList();

            // With no active level, the first project level is activated; if the project has no
            // levels, FirstOrDefault gives null and SetActiveLevel receives a null Id.
            if (this.mapService.ActiveLevel == null)
            {
                this.mapService.SetActiveLevel(this.projectService.GetLevels().FirstOrDefault()?.Id);
            }
        }

        private void ShowLabelsCommandExecute()
        {
            this.IsLabelsEnabled = !this.isLabelsEnabled;
        }

        private void HomeCommandExecute()
        {
            this.PromtExit();
        }

        private void UnlinkCommandExecute()
        {
            if (this.SelectedScan == null)
            {
                return;
            }

            // Id.Value requires the selected scan to have an Id; a scan whose Id is null throws
            // InvalidOperationException here.
            this.mapService.ClearLinks(this.SelectedScan.Id.Value);
        }

        /// <summary>
        /// Handles a tap on a point in three stages, checked in order. In EditScan or EditTarget,
        /// tapping the already selected point (same Id) deselects it and returns to Default. In
        /// Default or either edit mode, the tapped point becomes the selection and the mode follows
        /// its type: null gives Default, ScanTypeId gives EditScan, and anything else gives
        /// EditTarget. In Link mode, only a scan-type point is linked to the selected one, and then
        /// the map goes back to EditScan. Taps in other modes change nothing.
        /// </summary>
        private void ScanSelectedExecute(Scan scan)
        {
            if (this.CurrentMode == MapMode.EditScan || this.CurrentMode == MapMode.EditTarget)
            {
                if (scan != null && this.SelectedScan != null && scan.Id == this.SelectedScan.Id)
                {
                    this.SelectedScan = null;
                    this.mapService.SetMapMode(MapMode.Default);
                    this.UpdateLinkList();
                    return;
                }
            }

            if (this.CurrentMode == MapMode.Default || this.CurrentMode == MapMode.EditScan || this.CurrentMode == MapMode.EditTarget)
            {
                this.SelectedScan = scan;
                this.mapService.SetMapMode(this.SelectedScan == null ? MapMode.Default : this.SelectedScan.Type == Scan.ScanTypeId ? MapMode.EditScan : MapMode.EditTarget);
                this.UpdateLinkList();
                return;
            }

            if (this.CurrentMode == MapMode.Link && scan != null && scan.Type == Scan.ScanTypeId)
            {
                // SelectedScan is the point chosen before entering Link mode; OnMapModeChanged
                // also stored it as MultiLevelLinkRoot.
                this.mapService.AddLink(this.SelectedScan, scan);
                this.mapService.SetMapMode(MapMode.EditScan);
                this.UpdateLinkList();
                return;
            }
        }

        private void DeleteScanExectute()
        {
            if (this.SelectedScan != null)
            {
                // Requires a saved Id, as in UnlinkCommandExecute; the selection and mode are
                // reset only when a point was selected.
                this.mapService.DeleteScan(this.SelectedScan.Id.Value);
                this.SelectedScan = null;
                this.mapService.SetMapMode(MapMode.Default);
            }
        }

        private void ScanUpdatedExecute(Scan scan)
        {
            this.mapService.SaveScan(scan);
        }

        public void EditScanNameCommandExecute()
        {
            // Enters EditScanName before opening the popup and passes SelectedScan as the popup's
            // argument. The popup's Save and Cancel leave this mode by choosing EditScan or
            // EditTarget from the point's IsScan.
            mapService.SetMapMode(MapMode.EditScanName);
            this.navigationService.Popup = this.navigationService.ResolveView(NavigationId.EditScanPopup, this.SelectedScan);
        }

        private void PositionSelectedExecute(Point p)
        {
            // Only AddScan and AddTarget create a point. The int cast truncates the tap position,
            // so (12.7, 40.2) is stored as X 12, Y 40. Both branches drop back to Default after
            // one point, and other modes ignore the tap.
            if (this.CurrentMode == MapMode.AddScan)
            {
                this.mapService.SaveScan(new Scan
                                         {
                                             X = (int)p.X,
                                             Y = (int)p.Y,
                                             Name = this.projectService.CreateScanName(),
                                             Type = Scan.ScanTypeId
                                         });
                this.mapService.SetMapMode(MapMode.Default);
            }
            else if (this.CurrentMode == MapMode.AddTarget)
            {
                this.mapService.SaveScan(new Scan
                                         {
                                             X = (int)p.X,
                                             Y = (int)p.Y,
                                             Name = this.projectService.CreateTargetName(),
                                             Type = Scan.TargetTypeId
                                         });
                this.mapService.SetMapMode(MapMode.Default);
            }
        }

        private void SetModeExecute(MapMode mapMode)
        {
            this.mapService.SetMapMode(mapMode);
        }

        private void EditProjectExecute()
        {
            this.navigationService.Push(NavigationId.EditProjectId, this.projectService.GetProject(this.projectService.ProjectId.Value));
        }

        public void OnUpdatePopup(object sender, object popup)
        {
            // The menu is enabled only while no popup is shown.
            this.PopupView = popup;
            this.IsMenuEnabled = popup == null;
        }

        private void OnUpdateImagePath()
        {
            // The null-conditionals pass a null image path to GetFullPath when the map service or
            // its active level is missing.
            this.ImagePath = DependencyService.Get<IFileService>().GetFullPath(this.mapService?.ActiveLevel?.Image);
        }

        private void OnUpdateLinkList(object sender, object linkList)
        {
            this.UpdateLinkList();
        }

        private void UpdateLinkList()
        {
            // With no selection the set of selected links is empty, so every link ends up
            // unselected.
            var selectedlinkList = this.SelectedScan != null ? this.mapService.GetLinkList(this.SelectedScan.Id.Value) : new List<Link>();

            if (mapService.LinkList != null)
            {
                // Marks each link in the map service's list in place: IsSelected is true when a
                // link with the same Id belongs to the selected scan. For example, if the selected
                // scan has links 3 and 5, only those two entries of the full list are flagged.
                foreach (var link in this.mapService.LinkList)
                {
                    link.IsSelected = selectedlinkList.Any(l => l.Id.Equals(link.Id));
                }
            }

            this.LinkList = this.mapService.LinkList;
        }

        public void OnMapModeChanged(object sender, object mode)
        {
            // The cast unboxes the message payload, which must be a MapMode. The selected point is
            // recorded as the link root before CurrentMode changes.
            if ((MapMode)mode == MapMode.Link)
            {
                this.mapService.MultiLevelLinkRoot = this.SelectedScan;
            }

            this.CurrentMode = (MapMode)mode;

            // Runs after CurrentMode is updated, so the scan filter sees the new mode.
            this.UpdateScanList();
        }

        public void OnScanListChanged(object sender, object scanList)
        {
            this.UpdateScanList();
        }

        private void UpdateScanList()
        {
            // In Link mode only scan-type points are listed, so targets drop out of the list while
            // linking. In other modes this model holds the map service's own list rather than a
            // filtered copy.
            this.ScanList = this.CurrentMode == MapMode.Link ? this.mapService.ScanList.Where(m => m.Type == Scan.ScanTypeId).ToList() : this.mapService.ScanList;
        }

        public void LevelListExecute()
        {
            // Passes false while linking and true otherwise; LevelListViewModel.Init reads a bool
            // argument as each row's IsEditable.
            this.navigationService.Popup = this.navigationService.ResolveView(NavigationId.LevelListViewId, this.mapService.CurrentMode != MapMode.Link);
        }

        public override bool OnBackButtonPressed()
        {
            // Each press of back steps out one layer, in this order: close the popup, clear the
            // selection, leave a non-Default mode, and only then ask to exit. Every path returns
            // true, reporting the press as handled.
            if (this.navigationService.Popup != null)
            {
                // Closing the rename popup returns to the edit mode of the point's type.
                if (this.navigationService.Popup is EditScanPopup)
                {
                    this.mapService.SetMapMode(this.SelectedScan.IsScan ? MapMode.EditScan : MapMode.EditTarget);
                }

                this.navigationService.Popup = null;
                return true;
            }

            if (this.SelectedScan != null)
            {
                this.SelectedScan = null;
                this.mapService.SetMapMode(MapMode.Default);
                return true;
            }

            if (this.CurrentMode != MapMode.Default)
            {
                this.mapService.SetMapMode(MapMode.Default);
                return true;
            }

            this.PromtExit();

            return true;
        }

        private async void PromtExit()
        {
            bool isPositive = await this.navigationService.DisplayPromt("Confirm Exit", "Are you sure you want to exit?", "Yes", "Cancel");

            // On confirmation the app returns to the main page, then clears the current project
            // and the active level; Cancel leaves everything as it is.
            if (isPositive)
            {
                this.navigationService.SetMainPage(NavigationId.MainPageId, true);
                this.projectService.Init(null);
                this.mapService.SetActiveLevel(null);
            }
        }

        private async void ShareExecute()
        {
            // Sharing requires a purchase; without one the purchase flow starts instead and
            // nothing is shared.
            if (App.IsBought())
            {
                navigationService.ShowProgressDialog();
                try
                {
                    // The progress dialog is hidden by the share callback, by the catch block on
                    // failure, and again after Task.Yield on either path. It is hidden at least
                    // once whether Share completes or throws.
                    await this.shareManager.Share(this.projectService.Project, () => {navigationService.HideProgressDialog(); });
                }
                catch (Exception)
                {
                    this.navigationService.HideProgressDialog();
                    await this.navigationService.DisplayAlert("Error", "Unexpected Error", "OK");
                }

                await Task.Yield();
                this.navigationService.HideProgressDialog();
            }
            else
            {
                await PurchaseManager.Instance().BuyAsync();
            }
        }
    }
}
