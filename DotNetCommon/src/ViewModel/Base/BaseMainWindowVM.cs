/*
 * Backs the main window by exposing lazily built commands for the main menu and the sidebar, and
 * routes each sidebar command to the shared wizard host. Sidebar handlers first ask WizardHost to
 * activate the wizard for one ProjectType, then ShowWizard clears the host's hide flag, tells the
 * current page it is shown and sends the first-page statistic. Hiding goes through HideWizard,
 * which sets the hide flag and broadcasts the current content through EventAggregator.
 * RequestHideWizard can also reset a wizard to its first page and mark its pages for default
 * values. Menu commands open the preferences, help, license, support, update and about actions
 * through BaseApp, the engine and the browser.
 */
using System.Diagnostics;
using System.Windows.Input;
using JalraLia.NET.Common;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.Controls.WaterMark;
using DotNetCommon.Licensing;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using DotNetCommon.ViewModel.Wizards;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;

namespace DotNetCommon.ViewModel.Base
{
    /// <summary>
    /// Handle data and provides general behavior for all MainWindowView HostWindow classes
    /// </summary>
    public class BaseMainWindowVM : NotifyPropertyChangedObject
    {
        /// <summary>
        /// The host whose current wizard, wizard table and hide flag every wizard method here
        /// reads; it must be assigned, which only this class or a derived one can do because the
        /// setter is protected, before any wizard command runs.
        /// </summary>
        private DTWizardHostBase _wizardHost;
        private object _currentContent;

        #region Main Menu BindingCommand

        /// <summary>
        /// Command fields start null and are created on the first read of their property, so every
        /// binding receives the same cached instance.
        /// </summary>
        private RelayCommand _showPreferences;
        private RelayCommand<string> _showHelp;
        private RelayCommand _showLicense;
        private RelayCommand _getSupport;
        private RelayCommand _goToHomePage;
        private RelayCommand _checkForUpdates;
        private RelayCommand _showAbout;
        #endregion

        #region SideBarButtons BindingCommand

        /// <summary>
        /// Sidebar commands follow the same lazy pattern, and most wrap a handler that activates
        /// one wizard type and then shows it.
        /// </summary>
        private RelayCommand _createVHD;
        private RelayCommand _createTrueCrypt;
        private RelayCommand _createRAM;
        private RelayCommand _scanPC;
        private RelayCommand _burnImage;
        private RelayCommand _writeImageUSBCommand;
        private RelayCommand _grabFormatUSBCommand;
        private RelayCommand _makeImage;
        private RelayCommand _convertImage;
        private RelayCommand _copyDisc;
        private RelayCommand _eraseDisc;
        private RelayCommand _burnDataDisc;
        private RelayCommand _writeProtectedData;
        private RelayCommand _burnAudioDisc;
        private RelayCommand _createDataImage;
        private RelayCommand _createAudioImage;
        private RelayCommand _mountAdvanced;
        private RelayCommand _hideWizard;
        private RelayCommand _refresh;
        private RelayCommand _writableROMCommand;
        private RelayCommand _networkDevices;
        #endregion


        private LicenseViewModel _licenseViewModel;

        #region Properties

        public DTWizardHostBase WizardHost
        {
            get { return _wizardHost; }
            protected set
            {
                // Skipping an equal value avoids raising PropertyChanged when nothing changed.
                if (_wizardHost == value)
                {
                    return;
                }

                _wizardHost = value;
                OnPropertyChanged(() => WizardHost);
            }
        }

        /// <summary>
        /// The object shown in the main area; HideWizard passes its ToString() to
        /// FireWizardChanged, so it must not be null whenever a wizard is hidden.
        /// </summary>
        public object CurrentContent
        {
            get { return _currentContent; }
            set
            {
                // The comparison is by reference because the field is typed object, so setting a
                // boxed value type again counts as a change and notifies.
                if (_currentContent == value)
                {
                    return;
                }

                _currentContent = value;
                OnPropertyChanged(() => CurrentContent);
            }
        }

        #region Main Menu BindingCommand

        public ICommand ShowPreferencesCommand
        {
            get
            {
                if (_showPreferences == null)
                {
                    _showPreferences = new RelayCommand(() => this.ShowPreferences());
                }

                return _showPreferences;
            }
        }

        private void ShowPreferences()
        {
            // Preferences open modally through the factory on BaseApp, and the command does not
            // return until the dialog closes.
            var window = BaseApp.PreferencesWindowFactory.CreatePreferencesWindow();
            window.ShowDialog();
        }

        public ICommand ShowHelpCommand
        {
            get { return _showHelp ?? (_showHelp = new RelayCommand<string>(ShowHelp)); }
        }

        private void ShowHelp(string param)
        {
            // Help goes to the active wizard when the wizard panel is visible, the request is the
            // "global" one and a wizard is current; otherwise the general help page opens.
            if ((!WizardHost.IsHideWizardPanel && param == "global") && (WizardHost.CurrentWizard != null))
            {
                WizardHost.CurrentWizard.WizardHelpCommand.Execute(null);
            }
            else
            {
                // On the general help path, an analytics event is recorded before the help page
                // opens; its label is the current wizard's type name, or "Sidebar" when no wizard
                // is current.
                string name = "Sidebar";
                if (WizardHost.CurrentWizard != null)
                    name = WizardHost.CurrentWizard.WizardType.ToString();

                var sender = new SenderGoogleAnalytics();
                sender.SendMessageEvent("Wizards", name, "Help");

                DSUtils.GoUrl("http://help.example/");
            }
        }

        public ICommand ShowLicenseCommand
        {
            get
            {
                return _showLicense ?? (_showLicense = new RelayCommand(ShowLicense, ShowLicenseCanExecute));
            }
        }

        /// <summary>
        /// Virtual, so a derived main window can replace the license dialog.
        /// </summary>
        protected virtual void ShowLicense()
        {
            BaseApp.m_License.ShowLicenseDialog();
            
        }

        /// <summary>
        /// Always true, so the license command is never disabled.
        /// </summary>
        private bool ShowLicenseCanExecute()
        {
            return true;
        }


        public ICommand GetSupportCommand
        {
            get
            {
                return _getSupport ?? (_getSupport = new RelayCommand(GetSupport, GetSupportCanExecute));
            }
        }

        private void GetSupport()
        {
            // Builds the support page address as the process file name and then starts it. Query
            // parts are appended in a fixed order: product, os, hwkey, then serial.
            Process prcGetHelp = new Process();
            prcGetHelp.StartInfo.FileName = "https://www.vendor.example/contacts/producttechnicalsupport";
            prcGetHelp.StartInfo.FileName += "?&product=DAEMON Tools Lite%2010.8.0.0400";
            string osVersion = BaseApp.GetOSDisplayString();
            // The os part is left out when BaseApp returns null for the OS name.
            if (osVersion != null)
                prcGetHelp.StartInfo.FileName += "&os=" + osVersion;
            
            // Engine instance 0 supplies both the hardware id and the license data used in the
            // rest of the address.
            var instanceInfo = EngineHelper.DaemonEngine.GetInstanceInfo(0);
            
            {
                // The hwkey part is always added. The id is an array of ushort units: each
                // non-zero unit becomes one char and zeros are dropped, so {0x41, 0x42, 0, 0}
                // gives "AB".
                prcGetHelp.StartInfo.FileName += "&hwkey=";
                var sbHwKey = new System.Text.StringBuilder();
                foreach (ushort key in instanceInfo.HardwareId)
                    if (key != 0)
                        sbHwKey.Append((char)key);

                prcGetHelp.StartInfo.FileName += sbHwKey.ToString();
            }

            // The serial is sent only for a paid license whose verification state differs from the
            // enum's default value. It is built from the Serial array with the same zero-skipping
            // conversion.
            if (instanceInfo.License == EngineLib.LicenseType.ltPaid && instanceInfo.VerifiedLicense != default(EngineLib.LicenseVerificationType))
            {
                prcGetHelp.StartInfo.FileName += "&serial=";
                var sbSn = new System.Text.StringBuilder();
                foreach (ushort key in instanceInfo.Serial)
                    if (key != 0)
                        sbSn.Append((char)key);

                prcGetHelp.StartInfo.FileName += sbSn.ToString();
            }

            prcGetHelp.Start();
        }

        private bool GetSupportCanExecute()
        {
            return true;
        }

        public ICommand GoToHomePageCommand
        {
            get
            {
                return _goToHomePage ?? (_goToHomePage = new RelayCommand(GoToHomePage));
            }
        }

        private void GoToHomePage()
        {
            DSUtils.GoUrl( "https://www.vendor.example/products/dtLite");
        }

        public ICommand CheckForUpdatesCommand
        {
            get
            {
                return _checkForUpdates ?? (_checkForUpdates = new RelayCommand(CheckForUpdates));
            }
        }

        private void CheckForUpdates()
        {
            BaseApp.m_License.CheckForUpdate();
        }

        public ICommand ShowAboutCommand
        {
            get
            {
                return _showAbout ?? (_showAbout = new RelayCommand(ShowAbout, ShowAboutCanExecute));
            }
        }

        /// <summary>
        /// About opens non-modally, so each execution creates another window.
        /// </summary>
        private void ShowAbout()
        {
            (new AboutWindow()).Show();
        }

        private bool ShowAboutCanExecute()
        {
            return true;
        }
        #endregion

        #region Sidebar buttons
        public ICommand CreateVHDCommand
        {
            get
            {
                if (_createVHD == null) _createVHD = new RelayCommand(() => CreateVHD());
                return _createVHD;
            }
        }

        /// <summary>
        /// Each sidebar handler activates a wizard before calling ShowWizard, because ShowWizard
        /// dereferences CurrentWizard and its current page.
        /// </summary>
        private void CreateVHD()
        {
            WizardHost.ActivateExistingWizard(ProjectType.CreateVHD);
            this.ShowWizard();
        }

        public ICommand CreateTrueCryptCommand
        {
            get
            {
                if (_createTrueCrypt == null)
                    _createTrueCrypt = new RelayCommand(() => CreateTrueCryptImage());
                return _createTrueCrypt;
            }
        }

        private void CreateTrueCryptImage()
        {
            WizardHost.ActivateExistingWizard(ProjectType.CreateTrueCryptImage);
            // Unlike the other handlers, this one asks the current page to return to defaults if
            // its last operation finished, and does so before the page is shown again.
            WizardHost.CurrentWizard.CurrentPage.Model.ResetToDefaultIfCurrentOperationFinished();
            this.ShowWizard();
        }

        public ICommand CreateRAMCommand
        {
            get
            {
                if (_createRAM == null) _createRAM = new RelayCommand(() => CreateRAM());
                return _createRAM;
            }
        }

        private void CreateRAM()
        {
            WizardHost.ActivateExistingWizard(ProjectType.CreateRAMDisc);
            this.ShowWizard();
        }      

        public ICommand ScanPCCommand
        {
            get
            {
                if (_scanPC == null) _scanPC = new RelayCommand(() => ScanPC());
                return _scanPC;
            }
        }

        private void ScanPC()
        {
            WizardHost.ActivateExistingWizard(ProjectType.ScanThisPC);
            this.ShowWizard();
        }

        public ICommand BurnImageCommand
        {
            get
            {
                if (_burnImage == null) _burnImage = new RelayCommand(() => BurnImage());
                return _burnImage;
            }
        }

        private void BurnImage()
        {
            WizardHost.ActivateExistingWizard(ProjectType.BurnImage);
            this.ShowWizard();
        }

        public ICommand WriteImageUSBCommand
        {
            get { return _writeImageUSBCommand ?? (_writeImageUSBCommand = new RelayCommand(WriteImageUSB)); }
        }

        private void WriteImageUSB()
        {
            WizardHost.ActivateExistingWizard(ProjectType.WriteImageUSB);
            this.ShowWizard();
        }

        public ICommand GrabFormatUSBCommand
        {
            get { return _grabFormatUSBCommand ?? (_grabFormatUSBCommand = new RelayCommand(GrabFormatUSB)); }
        }

        private void GrabFormatUSB()
        {
            WizardHost.ActivateExistingWizard(ProjectType.GrabFormatUSB);
            this.ShowWizard();
        }

        public ICommand MakeImageCommand
        {
            get
            {
                if (_makeImage == null) _makeImage = new RelayCommand(() => MakeImage());
                return _makeImage;
            }
        }

        private void MakeImage()
        {
            WizardHost.ActivateExistingWizard(ProjectType.GrabImage);
            this.ShowWizard();
        }

        public ICommand ConvertImageCommand
        {
            get
            {
                if (_convertImage == null) _convertImage = new RelayCommand(() => ConvertImage());
                return _convertImage;
            }
        }

        private void ConvertImage()
        {
            WizardHost.ActivateExistingWizard(ProjectType.ConvertImage);
            this.ShowWizard();
        }

        public ICommand CopyDiscCommand
        {
            get
            {
                // CanCopyDisc always yields true, so this command is always enabled.
                if (_copyDisc == null) _copyDisc = new RelayCommand(() => CopyDisc(), () => CanCopyDisc);
                return _copyDisc;
            }
        }

        private void CopyDisc()
        {
            WizardHost.ActivateExistingWizard(ProjectType.CopyDisc);
            this.ShowWizard();
        }

        private bool CanCopyDisc { get { return true; } }

        public ICommand EraseDiscCommand
        {
            get
            {
                if (_eraseDisc == null) _eraseDisc = new RelayCommand(() => EraseDisc());
                return _eraseDisc;
            }
        }

        private void EraseDisc()
        {
            WizardHost.ActivateExistingWizard(ProjectType.EraseDisc);
            this.ShowWizard();
        }

        public ICommand BurnDataDiscCommand
        {
            get
            {
                if (_burnDataDisc == null) _burnDataDisc = new RelayCommand(() => BurnDataDisc());
                return _burnDataDisc;
            }
        }

        private void BurnDataDisc()
        {
            WizardHost.ActivateExistingWizard(ProjectType.BurnData);
            this.ShowWizard();
        }

        public ICommand WriteProtectedDataCommand
        {
            get { return _writeProtectedData ?? (_writeProtectedData = new RelayCommand(WriteProtectedData)); }
        }

        private void WriteProtectedData()
        {
            WizardHost.ActivateExistingWizard(ProjectType.WriteProtectedData);
            this.ShowWizard();
        }

        public ICommand BurnAudioDiscCommand
        {
            get
            {
                if (_burnAudioDisc == null) _burnAudioDisc = new RelayCommand(() => BurnAudioDisc());
                return _burnAudioDisc;
            }
        }

        private void BurnAudioDisc()
        {
            WizardHost.ActivateExistingWizard(ProjectType.BurnAudio);
            this.ShowWizard();
        }

        public ICommand CreateDataImageCommand
        {
            get { return _createDataImage ?? (_createDataImage = new RelayCommand(CreateDataImage)); }
        }

        private void CreateDataImage()
        {
            WizardHost.ActivateExistingWizard(ProjectType.CreateDataImage);
            this.ShowWizard();
        }

        public ICommand CreateAudioImageCommand
        {
            get { return _createAudioImage ?? (_createAudioImage = new RelayCommand(CreateAudioImage)); }
        }

        private void CreateAudioImage()
        {
            WizardHost.ActivateExistingWizard(ProjectType.CreateAudioImage);
            this.ShowWizard();
        }

        public ICommand MountAdvancedCommand
        {
            get
            {
                if (_mountAdvanced == null) _mountAdvanced = new RelayCommand(() => MountAdvanced());
                return _mountAdvanced;
            }
        }

        private void MountAdvanced()
        {
            WizardHost.ActivateExistingWizard(ProjectType.AdvancedMount);
            this.ShowWizard();
        }

        public ICommand HideWizardCommand
        {
            get
            {
                if (_hideWizard == null)
                    _hideWizard = new RelayCommand(() => HideWizardCmdExec());
                return _hideWizard;
            }
        }

        /// <summary>
        /// Virtual hook; by default it only hides the panel and does not fire WizardClosed.
        /// </summary>
        protected virtual void HideWizardCmdExec()
        {
            this.HideWizard();
        }

        public ICommand RefreshCommand
        {
            get
            {
                if (_refresh == null)
                    _refresh = new RelayCommand(() => Refresh());
                return _refresh;
            }
        }

        /// <summary>
        /// Virtual; by default it has the host refresh whichever wizard is current.
        /// </summary>
        protected virtual void Refresh()
        {
            WizardHost.RefreshCurrentWizard();
        }

        public ICommand WritableROMCommand
        {
            get { return _writableROMCommand ?? (_writableROMCommand = new RelayCommand(WritableROM)); }
        }

        private void WritableROM()
        {
            WizardHost.ActivateExistingWizard(ProjectType.WritableROM);
            this.ShowWizard();
        }

        public ICommand NetworkDevicesCommand
        {
            get { return _networkDevices ?? (_networkDevices = new RelayCommand(NetworkDevices)); }
        }

        private void NetworkDevices()
        {
            // The network devices button opens the CatchSettings wizard type.
            WizardHost.ActivateExistingWizard(ProjectType.CatchSettings);
            this.ShowWizard();
        }
        #endregion

        /// <summary>
        /// Only activates the wizard. Unlike the sidebar handlers, it neither clears the hide flag
        /// nor calls OnShowPage, so a hidden panel stays hidden.
        /// </summary>
        public void RequestShowWizard(ProjectType wizardType)
        {
            this.WizardHost.ActivateExistingWizard(wizardType);
        }

        /// <summary>
        /// Hides a wizard and, when resetWizard is true, also returns it to its first page; for the
        /// reset path, Wizards must contain an entry for wizardType.
        /// </summary>
        public void RequestHideWizard(ProjectType wizardType, bool resetWizard = false)
        {
            // When a reset is requested but the wizard refuses to close, the method returns
            // without hiding or resetting anything.
            if (resetWizard && !WizardHost.Wizards[wizardType].CanClose())
                return;

            // Only the wizard currently on screen is hidden; a background wizard can still be
            // reset below without touching the panel.
            var isCurrentWizard = WizardHost.CurrentWizard != null && WizardHost.CurrentWizard.WizardType == wizardType;
            if (isCurrentWizard)
            {
                // The page is told it is hidden before the panel flag changes. Passing resetWizard
                // makes HideWizard also fire WizardClosed for this wizard.
                WizardHost.CurrentWizard.CurrentPage.Model.OnHidePage();
                this.HideWizard(resetWizard);
            }

            if (resetWizard)
            {
                WizardHost.Wizards[wizardType].ResetWizard();
                WizardHost.Wizards[wizardType].CurrentPage = WizardHost.Wizards[wizardType].FirstPage;

                foreach (var page in WizardHost.Wizards[wizardType].Pages)
                {
                    // This is an exact type comparison: pages whose model is precisely
                    // ProgressPageVM keep their state, and every other page gets
                    // ShouldResetToDefaults set.
                    if (page.Model.GetType() != typeof(ProgressPageVM)) {
                        page.Model.ShouldResetToDefaults = true;
                    }

                }

                // The closed event carries the wizard type's name as a string.
                EventAggregator.FireWizardClosed(wizardType.ToString());
            }

        }

        /// <summary>
        /// Requires a current wizard. The order is: unhide the panel, call OnShowPage on the
        /// current page, then send the first-page statistic.
        /// </summary>
        public void ShowWizard()
        {
            WizardHost.IsHideWizardPanel = false;
            WizardHost.CurrentWizard.CurrentPage.Model.OnShowPage();
            WizardHost.CurrentWizard.SendStatByFirstPage();
        }

        public void ReopenWizard()
        {
            // Unlike ShowWizard, every page of the current wizard gets OnReopen before the current
            // page gets OnShowPage, and no statistic is sent.
            WizardHost.IsHideWizardPanel = false;

            foreach (var page in WizardHost.CurrentWizard.Pages)
            {
                page.Model.OnReopen();
            }

            WizardHost.CurrentWizard.CurrentPage.Model.OnShowPage();
        }

        public void HideWizard(bool removeWizardProgressBar = false)
        {
            // With removeWizardProgressBar set, WizardClosed is fired for the current wizard, if
            // there is one, before hiding; either way the panel ends up hidden.
            if (removeWizardProgressBar)
            {
                if (WizardHost.CurrentWizard != null)
                {
                    EventAggregator.FireWizardClosed(WizardHost.CurrentWizard.WizardType.ToString());
                }
                
                WizardHost.IsHideWizardPanel = true;
            }
            else
            {
                WizardHost.IsHideWizardPanel = true;
            }
            // Listeners are told the main content changed; this line throws if CurrentContent is
            // null.
            EventAggregator.FireWizardChanged(this.CurrentContent.ToString());
        }

        /// <summary>
        /// Empty by default; derived classes may override it.
        /// </summary>
        public virtual void SetFirstMainPage()
        {
        }

        /// <summary>
        /// Created on first access and refreshed once, features first and then license info. Later
        /// reads return the same instance without refreshing it again.
        /// </summary>
        public LicenseViewModel LicenseViewModel
        {
            get
            {
                if (_licenseViewModel == null)
                {
                    _licenseViewModel = new LicenseViewModel();
                    _licenseViewModel.RefreshFeatures();
                    _licenseViewModel.RefreshLicenseInfo();
                }
                return _licenseViewModel;
            }
        }
        #endregion
    }
}
