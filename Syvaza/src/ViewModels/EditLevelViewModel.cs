/*
 * Drives a level editor used in three modes, chosen by the argument passed to Init. A Project
 * starts the first level of a new project, a Level edits that existing level, and null creates
 * another level in the project the project service currently holds. The mode flags pick the
 * captions, the name rules, and where Save, Cancel and delete navigate. A background image from
 * the camera or photo library is copied into a file through IFileService. Its returned name is
 * stored on Level.Image and the preview is refreshed from it, falling back to a bundled
 * background.
 */
using System;
using System.Windows.Input;
using Syvaza.Data;
using Syvaza.Services;
using Syvaza.UI.Validation;
using Xamarin.Forms;
using IOFile = System.IO.File;

namespace Syvaza.ViewModels
{
    public class EditLevelViewModel : BaseViewModel
    {
        private readonly IProjectService projectService;
        private readonly INavigationService navigationService;
        private readonly IRepository repository;
        private readonly IMapService mapService;
        /// <summary>
        /// The project the level belongs to. It comes from the Init argument in first-level mode,
        /// otherwise from the project service.
        /// </summary>
        private Project project;
        private Level level;
        private ImageSource previewImageName;
        /// <summary>
        /// True only when Init received a Project. In that mode Save also saves the project, and
        /// Cancel steps back in the navigation stack instead of closing the popup.
        /// </summary>
        private bool firstLevelMode;
        /// <summary>
        /// True when Init created a new Level (Project or null argument); false when an existing
        /// level is being edited.
        /// </summary>
        private bool createMode;
        private ValidationItem nameValidationItem;
        private string title;
        private string cancelImage;
        private string cancelText;
        private string okText;
        private bool isNameSelected;
        private bool isChangeBackgroundEnabled;
        private ICommand photoLibraryCommand;
        private ICommand takePhotoCommand;
        private ICommand deleteCommand;
        private ICommand cancelCommand;
        private ICommand okCommand;

        public Level Level
        {
            get => level;
            set
            {
                if (Equals(level, value))
                {
                    return;
                }

                level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        /// <summary>
        /// Set only through UpdatePreview, which resolves the stored file name and substitutes the
        /// bundled background when no usable file exists.
        /// </summary>
        public ImageSource PreviewImageName
        {
            get => previewImageName;
            set
            {
                if (Equals(previewImageName, value))
                {
                    return;
                }

                previewImageName = value;
                OnPropertyChanged(nameof(PreviewImageName));
            }
        }

        public bool FirstLevelMode
        {
            get => firstLevelMode;
            set
            {
                if (firstLevelMode == value)
                {
                    return;
                }

                firstLevelMode = value;
                OnPropertyChanged(nameof(FirstLevelMode));
            }
        }

        public bool CreateMode
        {
            get => createMode;
            set
            {
                if (createMode == value)
                {
                    return;
                }

                createMode = value;
                OnPropertyChanged(nameof(CreateMode));
            }
        }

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

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string CancelImage
        {
            get => cancelImage;
            set
            {
                if (string.Equals(cancelImage, value, StringComparison.Ordinal))
                {
                    return;
                }

                cancelImage = value;
                OnPropertyChanged(nameof(CancelImage));
            }
        }

        public string CancelText
        {
            get => cancelText;
            set
            {
                if (string.Equals(cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        public string OkText
        {
            get => okText;
            set
            {
                if (string.Equals(okText, value, StringComparison.Ordinal))
                {
                    return;
                }

                okText = value;
                OnPropertyChanged(nameof(OkText));
            }
        }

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

        public bool IsChangeBackgroundEnabled
        {
            get => isChangeBackgroundEnabled;
            set
            {
                if (isChangeBackgroundEnabled == value)
                {
                    return;
                }

                isChangeBackgroundEnabled = value;
                OnPropertyChanged(nameof(IsChangeBackgroundEnabled));
            }
        }

        public ICommand PhotoLibraryCommand
        {
            get => photoLibraryCommand;

            set
            {
                if (Equals(photoLibraryCommand, value))
                {
                    return;
                }

                photoLibraryCommand = value;
                OnPropertyChanged(nameof(PhotoLibraryCommand));
            }
        }
        
        public ICommand TakePhotoCommand
        {
            get => takePhotoCommand;

            set
            {
                if (Equals(takePhotoCommand, value))
                {
                    return;
                }

                takePhotoCommand = value;
                OnPropertyChanged(nameof(TakePhotoCommand));
            }
        }

        public ICommand DeleteCommand
        {
            get => deleteCommand;
            set
            {
                if (Equals(deleteCommand, value))
                {
                    return;
                }

                deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        public ICommand CancelCommand
        {
            get => cancelCommand;
            set
            {
                if (Equals(cancelCommand, value))
                {
                    return;
                }

                cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        public ICommand OkCommand
        {
            get => okCommand;
            set
            {
                if (Equals(okCommand, value))
                {
                    return;
                }

                okCommand = value;
                OnPropertyChanged(nameof(OkCommand));
            }
        }

        /// <summary>
        /// Commands are created once here. Every command except Cancel reads Level or
        /// NameValidationItem, which only Init assigns, so Init has to run before they are used.
        /// </summary>
        public EditLevelViewModel(IProjectService projectService, INavigationService navigationService, IRepository repository, IMapService mapService)
        {
            this.repository = repository;
            this.projectService = projectService;
            this.navigationService = navigationService;
            this.mapService = mapService;
            PhotoLibraryCommand = new Command(PickImageAsync);
            TakePhotoCommand = new Command(TakePhotoAsync);
            DeleteCommand = new Command(DeleteExecute);
            OkCommand = new Command(Save);
            CancelCommand = new Command(Cancel);
        }

        public override void Init(object arg)
        {
            base.Init(arg);
            // Changing the background is allowed by default; only the Level branch below can turn
            // it off.
            IsChangeBackgroundEnabled = true;
            switch (arg)
            {
                // A new project: this level becomes its first one. The level-name rule gets null
                // where the edit branch passes the level's own Id.
                case Project project:
                    {
                        this.project = project;
                        Level = new Level();
                        FirstLevelMode = true;
                        CreateMode = true;
                        NameValidationItem = new ValidationItem()
                        {
                            Rules = new System.Collections.Generic.List<ValidationRule>()
                            {
                                new EmptyValidationRule(),
                                new EqualLevelValidationRule(projectService, null)
                            },
                            PropertyName = "Level name",
                        };
                        break;
                    }

                // Editing an existing level: the project comes from the project service, and
                // Level.Id must have a value. The background may only be changed while the level
                // has no scans; for example, a level with 2 scans gets IsChangeBackgroundEnabled
                // false.
                case Level level:
                    {
                        this.project = this.projectService.Project;
                        this.Level = level;

                        FirstLevelMode = false;
                        CreateMode = false;
                        IsChangeBackgroundEnabled = repository.GetScans(Level.Id.Value, null).Count == 0;
                        NameValidationItem = new ValidationItem()
                        {
                            Rules = new System.Collections.Generic.List<ValidationRule>()
                            {
                                new EmptyValidationRule(),
                                new EqualLevelValidationRule(projectService, Level.Id)
                            },
                            PropertyName = "Level name",
                        };
                        break;
                    }

                // No argument: another level for the project already held by the project service.
                // Like the edit case, Save and Cancel leave it through navigationService.Popup. An
                // argument of any other type matches no case and leaves the level fields as they
                // were.
                case null:
                    {
                        this.project = projectService.Project;
                        Level = new Level();
                        FirstLevelMode = false;
                        CreateMode = true;
                        NameValidationItem = new ValidationItem()
                        {
                            Rules = new System.Collections.Generic.List<ValidationRule>()
                            {
                                new EmptyValidationRule(),
                                new EqualLevelValidationRule(projectService, null)
                            },
                            PropertyName = "Level name",
                        };
                        break;
                    }
            }


            // Captions follow the mode: first-level mode shows Previous and Next with
            // previous.png, the other modes show Cancel and Save with cancel.png.
            Title = FirstLevelMode ? "Project set-up - default level" : "Level settings";
            CancelImage = FirstLevelMode ? "previous.png" : "cancel.png";
            CancelText = FirstLevelMode ? "Previous" : "Cancel";
            OkText = FirstLevelMode ? "Next" : "Save";
            // Shows the level's current image, or the fallback background when it has none.
            UpdatePreview(DependencyService.Get<IFileService>().GetFullPath(Level.Image));
        }

        /// <summary>
        /// Does nothing unless the device reports a camera that can take photos. A busy dialog
        /// covers the capture; a null result (no photo returned) hides it and leaves the level
        /// unchanged.
        /// </summary>
        internal async void TakePhotoAsync()
        {
            if (Plugin.Media.CrossMedia.Current.IsCameraAvailable &&
    Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                navigationService.ShowProgressDialog();
                // A Custom size of 30 asks the media plugin for a reduced photo, which is also
                // saved to the device album. Its file name is built from the current local time.
                var res = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                    CustomPhotoSize = 30,
                    SaveToAlbum = true,
                    Directory = "Sample",
                    Name = $"{DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss")}.jpg"
                });

                if (res == null)
                {
                    navigationService.HideProgressDialog();
                    return;
                }

                // The photo is copied into memory before the plugin's stream and media file are
                // disposed. IFileService then stores the copy and returns the file name that is
                // kept in Level.Image.
                var inputStream = res.GetStream();
                var outputStream = new System.IO.MemoryStream();
                inputStream.CopyTo(outputStream);
                inputStream.Dispose();
                res.Dispose();
                var fileName = DependencyService.Get<IFileService>().Save(outputStream);
                Level.Image = fileName;
                // Only the in-memory Level changes here; the level itself is not saved until Save
                // runs.
                navigationService.HideProgressDialog();
                UpdatePreview(DependencyService.Get<IFileService>().GetFullPath(Level.Image));
            }
        }

        /// <summary>
        /// Follows the same flow as TakePhotoAsync, but picks from the photo library and limits the
        /// larger side of the image to 3200 pixels.
        /// </summary>
        public async void PickImageAsync()
        {
            if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                navigationService.ShowProgressDialog();
                var res = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 3200,

                });

                if (res == null)
                {
                    navigationService.HideProgressDialog();
                    return;
                }

                var inputStream = res.GetStream();
                var outputStream = new System.IO.MemoryStream();
                inputStream.CopyTo(outputStream);
                inputStream.Dispose();
                res.Dispose();
                var fileName = DependencyService.Get<IFileService>().Save(outputStream);
                Level.Image = fileName;
                navigationService.HideProgressDialog();
                UpdatePreview(DependencyService.Get<IFileService>().GetFullPath(Level.Image));
            }
        }


        /// <summary>
        /// Receives a full path from GetFullPath and passes it through GetFilePath. An empty
        /// result, the "$defaultBackground$" marker, or a path with no file on disk shows the
        /// bundled mapBackground.png, converted to an ImageSource by the Xamarin.Forms implicit
        /// string conversion. Otherwise the file itself is shown.
        /// </summary>
        private void UpdatePreview(string imageSource)
        {
            imageSource = DependencyService.Get<IFileService>().GetFilePath(imageSource, false);
            PreviewImageName = string.IsNullOrEmpty(imageSource) || imageSource == "$defaultBackground$"
                               || !IOFile.Exists(imageSource)
                                   ? (ImageSource)"mapBackground.png"
                                   : Xamarin.Forms.ImageSource.FromFile(imageSource);
        }

        /// <summary>
        /// Validates the name first. On failure it shows an alert, marks the name field as selected
        /// and saves nothing.
        /// </summary>
        public async void Save()
        {
            var message = NameValidationItem.IsValid(Level.Name);
            if (message != null)
            {
                await navigationService.DisplayAlert("Error", message, "OK");
                IsNameSelected = true;
                return;
            }

            // In first-level mode the new project is saved before the level, because the next line
            // reads project.Id.Value, which throws if the project has no Id.
            if (this.FirstLevelMode)
            {
                repository.SaveProject(this.project);
            }

            this.Level.ProjectId = project.Id.Value;
            projectService.SaveLevel(Level);
            // Where the editor goes after saving: first-level mode replaces the main page with the
            // floor page, a newly created level becomes the active map level and the popup closes,
            // and an edited level returns the popup to the level list.
            if (FirstLevelMode)
            {
                navigationService.SetMainPage(NavigationId.FloorPageId, null, true);
            }
            else
            {
                if(CreateMode)
                {
                    mapService.SetActiveLevel(Level.Id);
                    navigationService.Popup = null;
                }
                else
                {
                    navigationService.Popup = navigationService.ResolveView(NavigationId.LevelListViewId, null);
                }
            }
        }

        /// <summary>
        /// Saves nothing. In first-level mode this pops back to the previous page, which is why the
        /// button reads Previous; otherwise it closes the popup.
        /// </summary>
        public void Cancel()
        {
            if (FirstLevelMode)
            {
                navigationService.Pop();
            }
            else
            {
                navigationService.Popup = null;
            }
        }

        /// <summary>
        /// Refuses when the project service reports exactly one level, so this path never removes a
        /// project's last level. Otherwise it deletes this level by Id and shows the level list
        /// popup.
        /// </summary>
        public async void DeleteExecute()
        {
            if (projectService.GetLevels().Count == 1)
            {
                await navigationService.DisplayAlert("Error", "You cannot delete the last level in project.", "OK");
                return;
            }

            projectService.DeleteLevel(Level.Id.Value);
            navigationService.Popup = navigationService.ResolveView(NavigationId.LevelListViewId, null);
        }
    }
}
