/*
 * Hosts the set of wizards keyed by ProjectType and tracks which one is on screen. The dictionary
 * is built lazily by the derived class's CreateWizards on the first read of Wizards. Each
 * Create…Wizard entry point picks a wizard, checks CanClose where it does, points it at its first
 * page, preloads data and then shows the panel by clearing IsHideWizardPanel. CurrentWizard and
 * IsHideWizardPanel are coupled: their setters flip IsCurrentWizardActive on the wizards, and
 * hiding the panel clears CurrentWizard. A disc erase runs asynchronously beside the wizards;
 * IsEraseInProgress is raised when it starts, cleared by the EraseDisc operation-finished event,
 * and both blocks a second erase and is consulted by RequestClose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.App;
using DotNetCommon.Enums;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using DotNetCommon.Utils;

namespace DotNetCommon.ViewModel.Wizards
{
    public abstract class DTWizardHostBase : JalraLia.NET.Common.Utils.Clases.NotifyPropertyChangedObject
    {
        /// <summary>
        /// Filled by CreateWizards; null until Wizards is first read.
        /// </summary>
        protected Dictionary<ProjectType, DTWizardBase> _wizards;
        #region PublicPropertiesSection

        /// <summary>
        /// Builds the dictionary on first read. CreateWizards must assign _wizards, otherwise this
        /// returns null and calls CreateWizards again on every read.
        /// </summary>
        public Dictionary<ProjectType, DTWizardBase> Wizards
        {
            get
            {
                if (_wizards == null)
                {
                    CreateWizards();
                }
                return _wizards;
            }
        }

        protected abstract void CreateWizards();

        private DTWizardBase _currentWizard;

        /// <summary>
        /// Assigning the same wizard does nothing. A non-null new wizard is marked active and
        /// announced to EventAggregator by its WizardType name; assigning null only deactivates the
        /// old wizard and raises the change notification.
        /// </summary>
        public DTWizardBase CurrentWizard
        {
            get { return _currentWizard; }
            set
            {
                if (value == _currentWizard)
                {
                    return;
                }
                // The wizard switched away from is no longer active.
                if (_currentWizard != null)
                {
                    _currentWizard.IsCurrentWizardActive = false;
                }
                _currentWizard = value;
                if (_currentWizard != null)
                {
                    _currentWizard.IsCurrentWizardActive = true;
                    EventAggregator.FireWizardChanged(_currentWizard.WizardType.ToString());
                    if (_currentWizard == null)
                    {
                        _currentWizard = value;
                    }
                }
                OnPropertyChanged("CurrentWizard");
            }
        }

        private bool _isHideWizardPanel;

        /// <summary>
        /// Hiding the panel deactivates the current wizard and then sets CurrentWizard to null;
        /// showing it reactivates that wizard. The setter reads _currentWizard directly, so a
        /// wizard must already be current when the panel is shown, and the entry points below
        /// assign CurrentWizard before clearing this flag.
        /// </summary>
        public bool IsHideWizardPanel
        {
            get { return _isHideWizardPanel; }
            set
            {
                if (value == _isHideWizardPanel)
                {
                    return;
                }
                _isHideWizardPanel = value;
                _currentWizard.IsCurrentWizardActive = !value;
                if (_isHideWizardPanel)
                {
                    CurrentWizard = null;
                }
                OnPropertyChanged("IsHideWizardPanel");
                OnPropertyChanged("VisibilityWizardPanel");
            }
        }

        /// <summary>
        /// Progress page of the running erase. It is replaced on each new erase and checked by
        /// OnWizardOperationFinished.
        /// </summary>
        protected ProgressPageVM eraseProgressPageVM;

        private bool _isEraseInProgress;

        /// <summary>
        /// Changes also raise TrayToolTipText, so anything bound to it reads the value again.
        /// </summary>
        public bool IsEraseInProgress
        {
            get => _isEraseInProgress;
            set
            {
                if (_isEraseInProgress == value) return;
                _isEraseInProgress = value;
                OnPropertyChanged(nameof(IsEraseInProgress));
                OnPropertyChanged("TrayToolTipText");
            }
        }

        RelayCommand _erase;
        /// <summary>
        /// Created once on first access; whether it can run follows EraseCanExecute.
        /// </summary>
        public ICommand EraseCommand => _erase ?? (_erase = new RelayCommand(Erase, EraseCanExecute));
        /// <summary>
        /// Requires the current wizard's current page model to be a DeviceInfo, because the cast
        /// throws otherwise. A disc that is not rewritable shows a message and stops, and declining
        /// the confirmation also stops before any state changes.
        /// </summary>
        void Erase()
        {
            DeviceInfo device = (DeviceInfo)CurrentWizard.CurrentPage.Model;

            if (!EngineHelper.IsRWDisc(device.CurrentDiskType))
            {
                DTMessageBox.Show(DTLocalization.GetString(8731), MessageBoxButton.OK);
                return;
            }

            if (DTMessageBox.Show(Application.Current.MainWindow, DTLocalization.GetString(4379), null, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            // A new progress page tagged EraseDisc receives the engine's log and lets
            // OnWizardOperationFinished recognise the end of the erase.
            eraseProgressPageVM = new ProgressPageVM(CurrentWizard, ProjectType.EraseDisc);

            // Set before the erase is submitted, so the command stays disabled for the whole
            // operation.
            IsEraseInProgress = true;

            EngineLib.IMediaManager mgr = EngineHelper.DaemonEngine.GetMediaManager();
            EngineLib.IEraseParameters erase_pars;
            mgr.CreateEraseParameters(out erase_pars);

            erase_pars.SetDevice(device.CurrentPhysicalDevice.Value);
            // The erase is asynchronous; Erase returns before the disc is erased, and
            // IsEraseInProgress stays true until its progress page reports the end.
            erase_pars.SetAsynchronous(1);
            // A quick erase is run on the page's selected physical device.
            erase_pars.SetEraseType(EngineLib.EraseDiskType.edQuick);
            erase_pars.SetLogHandler(eraseProgressPageVM);
            mgr.Erase(erase_pars);

            // The operation-started event fires only after the erase has been submitted.
            EventAggregator.FireWizardOperationStarted();
        }

        bool EraseCanExecute()
        {
            // A second erase would replace the progress page of the one still running.
            return !IsEraseInProgress;
        }

        /// <summary>
        /// Subscribed in the constructor. Other project types, a missing progress page, or a page
        /// that has not finished all leave the flag set.
        /// </summary>
        void OnWizardOperationFinished(ProjectType projectType, bool isCanceling, int result)
        {
            if (projectType == ProjectType.EraseDisc && eraseProgressPageVM != null && eraseProgressPageVM.IsOperationFinished)
                IsEraseInProgress = false;
        }
        #endregion

        /// <summary>
        /// The panel starts hidden, set on the field so no wizard is touched before one exists.
        /// </summary>
        public DTWizardHostBase()
        {
            _isHideWizardPanel = true;
            EventAggregator.OnWizardOperationFinished += OnWizardOperationFinished;
        }

        #region PublicMethodsSection

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException if the type has no wizard. A wizard
        /// with no page yet starts at its first page, and OnOpenWizard runs after the panel is
        /// shown.
        /// </summary>
        public void ActivateExistingWizard(ProjectType projectType)
        {
            CurrentWizard = Wizards[projectType];
            if (CurrentWizard.CurrentPage == null)
            {
                CurrentWizard.CurrentPage = CurrentWizard.Pages[0];
            }
            IsHideWizardPanel = false;
            CurrentWizard.OnOpenWizard();
        }



        /// <summary>
        /// Same as the ProjectType overload but for a wizard instance already in hand, and without
        /// calling OnOpenWizard.
        /// </summary>
        public void ActivateExistingWizard(DTWizardBase wizard)
        {
            CurrentWizard = wizard;
            if (CurrentWizard.CurrentPage == null)
            {
                CurrentWizard.CurrentPage = CurrentWizard.Pages[0];
            }
            IsHideWizardPanel = false;
        }

        /// <summary>
        /// Switches to the burn wizard only if its CanClose allows it; otherwise a localized
        /// warning naming that wizard is shown and nothing changes.
        /// </summary>
        public void CreateBurnWizard(string imagePath)
        {
            DTWizardBase burnWizard = Wizards[ProjectType.BurnImage];

            if (burnWizard.CanClose())
            {
                CurrentWizard = burnWizard;
                // The burn wizard always restarts at its first page, whereas
                // ActivateExistingWizard keeps a page that is already set.
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                // The path is set once the view loads. The handler removes itself, so a later
                // load, or a later call with another path, does not run it again.
                RoutedEventHandler setImagePath = null;
                setImagePath = delegate
                {
                    ((BurnImageVM) CurrentWizard.FirstPage.Model).ImagePath = imagePath;
                    burnWizard.FirstPage.View.Loaded -= setImagePath;
                };
                CurrentWizard.FirstPage.View.Loaded += setImagePath;
                IsHideWizardPanel = false;
            }
            else
            {
                DTMessageBox.Show(DTLocalization.GetString(8825).Replace("{0}",
                    DTLocalization.GetString(8054)), MessageBoxButton.OK, MessageBoxImage.Exclamation, 
                    null, false);
            }

        }

        /// <summary>
        /// Uses the same CanClose gate as CreateBurnWizard, with no data to preload.
        /// </summary>
        public void CreateScanThisPCWizard()
        {
            DTWizardBase scanThisPCWizard = this.Wizards[ProjectType.ScanThisPC];
            
            if (scanThisPCWizard.CanClose())
            {                
                CurrentWizard = scanThisPCWizard;
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;                
                IsHideWizardPanel = false;
            }
            else
            {
                DTMessageBox.Show(DTLocalization.GetString(8825).Replace("{0}",
                    DTLocalization.GetString(9040)), MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    null, false);
            }
        }

        /// <summary>
        /// Under the CanClose gate, empties the converter's source list, then assigns ImagePath
        /// once per given path in order; an empty collection leaves only the cleared list.
        /// </summary>
        public void CreateConvertWizard(StringCollection imagesPath)
        {
            DTWizardBase convertWizard = Wizards[ProjectType.ConvertImage];
            
            if (convertWizard.CanClose())
            {
                CurrentWizard = convertWizard;
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                
                ((ConverterParamsVM)CurrentWizard.FirstPage.Model).SourceItemsCollection.Clear();
                    foreach (string imagePath in imagesPath)
                    {
                        ((ConverterParamsVM)CurrentWizard.FirstPage.Model).ImagePath = imagePath;
                    }                
                IsHideWizardPanel = false;
            }
            else
            {
                DTMessageBox.Show(DTLocalization.GetString(8825).Replace("{0}",
                   DTLocalization.GetString(8602)), MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    null, false);
            }
        }

        /// <summary>
        /// Under the CanClose gate, picks the physical device whose drive letter begins letter,
        /// ignoring case; for example "e:\" matches a device whose GetLetter code is 'E'. Devices
        /// with a null Value are skipped.
        /// </summary>
        public void CreateGrabDiskWizard(string letter)
        {
            DTWizardBase grabDiskWizard = Wizards[ProjectType.GrabImage];
            
            if (grabDiskWizard.CanClose())
            {                
                CurrentWizard = grabDiskWizard;
                var grabPage = (MakeDiscImageVM)CurrentWizard.FirstPage.Model;
                // The drive with the given letter is chosen before the page shows; without one the
                // current drive stays.
                grabPage.CurrentPhysicalDevice = grabPage.PhysicalDevices.FirstOrDefault(device => device.Value != null
                    && letter.StartsWith(Char.ConvertFromUtf32(device.Value.GetLetter()), StringComparison.OrdinalIgnoreCase)) ?? grabPage.CurrentPhysicalDevice;
                // The page is made current only after the device has been chosen.
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                IsHideWizardPanel = false;
            }
            else
            {
                DTMessageBox.Show(DTLocalization.GetString(8825).Replace("{0}",
                    DTLocalization.GetString(8868)), MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    null, false);
            }
        }
        #region [Create Image]
        /// <summary>
        /// When the wizard is a CreateDataImageWizard, resets the data project, rebuilds its file
        /// system collection and adds the given paths. OnShowPage on the page model runs after the
        /// panel is shown.
        /// </summary>
        public void CreateCreateImageWizard(StringCollection imagesPath)
        {
            DTWizardBase createImageWizard = Wizards[ProjectType.CreateDataImage];
            if (createImageWizard.CanClose())
            {
                CurrentWizard = createImageWizard;
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                if (createImageWizard is CreateDataImageWizard)
                {
                    var data = CurrentWizard as CreateDataImageWizard;
                    data.WriteDataProjectVM.Clear();
                    data.WriteDataProjectVM.CreateFileSystemCollection();
                    data.WriteDataProjectVM.AddFiles(imagesPath);
                }
                
                IsHideWizardPanel = false;
                CurrentWizard.CurrentPage.Model.OnShowPage();
            }
            else
            {
                DTMessageBox.Show(DTLocalization.GetString(8825).Replace("{0}",
                    DTLocalization.GetString(8868)), MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    null, false);
            }
        }
        #endregion

        #region [Edit Image]
        /// <summary>
        /// Reads the image first to choose the wizard: an audio length of 0 selects the data
        /// editor, and anything else selects the audio editor. This lookup happens before CanClose
        /// is checked.
        /// </summary>
        public void CreateEditImageWizard(string imagePath)
        {
            EngineLib.IImageInfo ii;
            EngineHelper.DaemonEngine.GetImageInfo(imagePath, out ii);
            var editImageWizard = ii.GetMediaInfo().GetAudioLen() == 0 ? Wizards[ProjectType.EditDataImage] : Wizards[ProjectType.EditAudioImage];

            if (editImageWizard.CanClose())
            {
                CurrentWizard = editImageWizard;
                CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
                if (editImageWizard is CreateDataImageWizard)
                {
                    var data = CurrentWizard as CreateDataImageWizard;
                    data.WriteDataProjectVM.Clear();
                    // The image is imported into the cleared data project, and the output path
                    // becomes the source path with its extension changed to the advanced options'
                    // current image type.
                    data.WriteDataProjectVM.OnImageImport(imagePath, true);
                    var options = (EditImageAdvancedOptionsVM)CurrentWizard.CurrentPage.Model.LinkedViewModelVM;

                    options.ImagePath = EngineHelper.AddChangeExtension(imagePath, options.CurrentImageTypeStr);
                }
                if (editImageWizard is CreateAudioImageWizard)
                {
                    var data = CurrentWizard as CreateAudioImageWizard;
                    // The audio project is cleared and the image is added as its only item at
                    // position 0, with the same output-path rule as the data branch.
                    var strColl = new StringCollection() {imagePath};
                    data._audioProjectVM.Clear();
                    data._audioProjectVM.AddFiles(0, strColl);
                    var options = (EditImageAdvancedOptionsVM)CurrentWizard.CurrentPage.Model.LinkedViewModelVM;
                    options.ImagePath = EngineHelper.AddChangeExtension(imagePath, options.CurrentImageTypeStr);
                }

                IsHideWizardPanel = false;
                CurrentWizard.CurrentPage.Model.OnShowPage();
            }
            else
            {
                DTMessageBox.Show(DTLocalization.GetString(8825).Replace("{0}",
                    DTLocalization.GetString(8826)), MessageBoxButton.OK, MessageBoxImage.Exclamation,
                    null, false);
            }
        }
        #endregion

        /// <summary>
        /// There is no CanClose check here: the RAM-disc wizard becomes current, the panel is
        /// shown, then TryCreateRamSilent runs with the path. The cast throws if the entry is not a
        /// CreateRAMDiscWizard.
        /// </summary>
        public void CreateRamWizard(string imagePath)
        {
            var wizard = (CreateRAMDiscWizard) this.Wizards[ProjectType.CreateRAMDisc];
            CurrentWizard = wizard;
            IsHideWizardPanel = false;
            wizard.TryCreateRamSilent(imagePath);
        }

        /// <summary>
        /// There is no CanClose check. OnShowPage runs on the first page before SetImagePath, and
        /// the panel is shown last.
        /// </summary>
        public void CreateBootableUSBWizard(string imagePath)
        {
            CurrentWizard = Wizards[ProjectType.WriteImageUSB];
            CurrentWizard.CurrentPage = CurrentWizard.FirstPage;

            CurrentWizard.OnShowPage(CurrentWizard.CurrentPage);
            ((WriteBootImageToUSBWizard) CurrentWizard).SetImagePath(imagePath);
            IsHideWizardPanel = false;
        }
        /// <summary>
        /// Opens the settings wizard on its first page, running OnShowPage before the panel is
        /// shown.
        /// </summary>
        public void CreateFileSharingSettingsWizard()
        {
            CurrentWizard = Wizards[ProjectType.CatchSettings];
            CurrentWizard.CurrentPage = CurrentWizard.FirstPage;
            CurrentWizard.OnShowPage(CurrentWizard.CurrentPage);
            IsHideWizardPanel = false;
        }
        #endregion

        #region PublicCommandsSection
        /// <summary>
        /// Allows closing when no wizard was ever built or the dictionary is empty, and in that
        /// case neither builds the wizards nor consults IsEraseInProgress. Otherwise every non-null
        /// wizard must allow closing and no erase may be running.
        /// </summary>
        public bool RequestClose()
        {
            if (_wizards != null && _wizards.Count>0 )
            {
                return _wizards.Values.All(dtWizard => dtWizard == null || dtWizard.CanClose())
                    && !IsEraseInProgress;
            }
            return true;
        }

        #endregion

        #region ServiceMethodsSection

        /// <summary>
        /// Does nothing while no wizard is current.
        /// </summary>
        public void RefreshCurrentWizard()
        {
            if (CurrentWizard != null)
            {
                CurrentWizard.RefreshCurrentPage();
            }
        }

        #endregion
        
    }
}
