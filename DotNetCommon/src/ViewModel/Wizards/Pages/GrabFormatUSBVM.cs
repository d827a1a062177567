/*
 * Wizard page view model for a USB device in one of two modes: grab, which needs an .img output
 * path, or format, which needs a file system and a drive label. SetDefaultValues fills the path
 * and mode from settings. CanMoveToNextPage gates the Next button with device, read-only, label,
 * size, admin-rights and path checks. MoveNextPageCommandExecute then turns the path into a unique
 * .img file name before the base page goes on. Each editable property re-raises NextIsEnabled so
 * the button state is checked again.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.AdminRightsFeatures;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using Microsoft.Win32;


namespace DotNetCommon.ViewModel.Wizards.Pages
{
    public class GrabFormatUSBVM : USBDeviceBaseVM, IBrowseImageFileModel
    {
        #region fields
        private bool _isGrab;
        private bool _isFormat;
        private ObservableCollection<HDDFS> _fileSystems;
        private string _imagePath;
        /// <summary>
        /// Starts as an empty string rather than null, so the Count() length checks in
        /// CanMoveToNextPage have a string to measure before anything is typed.
        /// </summary>
        private string _driveLabel = "";
        private RelayCommand _browseFile;
        #endregion

        #region public properties
        public bool IsGrab
        {
            get { return _isGrab; }
            set
            {
                // NextIsEnabled is raised only when SetProperty reports a change; nothing here
                // clears IsFormat when IsGrab is set, or the other way round.
                if (SetProperty(ref _isGrab, value, "IsGrab"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool IsFormat
        {
            get { return _isFormat; }
            set
            {
                if (SetProperty(ref _isFormat, value, "IsFormat"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public ObservableCollection<HDDFS> FileSystems
        {
            // Built once from every HDDFS value in declaration order; SetDefaultValues picks the
            // first as the default. ctDEF, which makes no file system, is left out.
            get { return _fileSystems ?? (_fileSystems = new ObservableCollection<HDDFS>(Enum.GetValues(typeof(HDDFS)).Cast<HDDFS>().Where(fs => fs != HDDFS.ctDEF))); }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // Both notifications fire on every set, even when the value is unchanged.
                _imagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public override bool NextButtonUacRequired
        {
            // Moving on from this page always asks for elevation.
            get { return true;}
        }

        public string DriveLabel
        {
            get { return _driveLabel; }
            set
            {
                // Ordinal comparison, so a label that differs only in case still counts as a
                // change; the setter raises NextIsEnabled but not DriveLabel.
                if (string.Equals(_driveLabel, value, StringComparison.Ordinal))
                    return;
                _driveLabel = value;
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        public GrabFormatUSBVM(DTWizardBase wizard): base(wizard)
        {
            
        }

        #region page overriden methods
        public override void SetDefaultValues()
        {
            // Sets the field directly so the folder alone is never announced. The folder is used
            // as a plain prefix: "C:\Images\" gives "C:\Images\NewImage.img" before the
            // unique-name correction.
            _imagePath = Settings.IsCustomFoldersChecked ? Settings.ImagesCustomFolder : Settings.ImagesLastFolder;
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(_imagePath + "NewImage.img", false);
            IsGrab = true;
            // FileSystems[0] is the first HDDFS value after ctDEF.
            FileSystem = FileSystems[0];
            base.SetDefaultValues();
        }

        public override bool MoveNextPageCommandExecute()
        {
            // The license and feature checks run before the path is touched, so a failed feature
            // check leaves ImagePath as it was.
            BaseApp.m_License.CheckLicense(false, false);

            if (!Wizard.CheckFeatureState())
                return false;

            if (IsGrab)
            {
                // The extension is forced to img before the folder and file are created; if that
                // creation fails, the wizard stays on this page.
                ImagePath = EngineHelper.AddChangeExtension(ImagePath, "img");
                if (!DSUtils.TryCreateFolderAndFile(ImagePath))
                    return false;
                // The name is corrected again, this time passing true where SetDefaultValues
                // passes false.
                ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(EngineHelper.AddChangeExtension(ImagePath, "img"), true);
            }

            return base.MoveNextPageCommandExecute();
        }

        public override bool CanMoveToNextPage(bool resetErrorState=true, bool notifyLinkedModel = true)
        {
            #region bypass checking
            // A wizard that is neither unlocked nor fully unlocked skips every check below and
            // always allows Next.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked) // do not check if wizard is locked
                return true;
            #endregion

            #region checking Physical Device
            // With no device, the error depends on WMI: one text when WMI works, and another text
            // with a description when it does not.
            if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
            {
                if (IsWmiAvailiable)
                {
                    ErrorText.TranslationId = 8324;
                    ErrorMessageImage = MessageBoxImage.Error;
                }
                else
                {
                    ErrorText.TranslationId = 8799;
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorDescription.TranslationId = 8800;
                }
                return false;
            }
            #endregion

            if ( IsFormat )
            {
                #region checking RO
                if (CurrentPhysicalDevice.Value.IsReadOnly)
                {
                    ErrorText.TranslationId = 6298;
                    ErrorMessageImage = MessageBoxImage.Warning;
                    return false;
                }
                #endregion

                #region Validate  label
                // A non-zero code from the validator is used directly as the translation id of the
                // error text.
                var code = Validators.ValidateVHDLabel(DriveLabel);
                if(code != 0)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = code;
                    return false;
                }
                #endregion

                #region labels for FS
                // FAT32 is refused on large devices; for example, a device with a TotalSize of
                // 64,000,000,000 bytes fails here.
                if (FileSystem == HDDFS.FAT32 && CurrentPhysicalDevice.Value.TotalSize > 34340000000)
                {
                    ErrorMessageImage = MessageBoxImage.Warning;
                    ErrorText.TranslationId = 8789;
                    return false;
                }

                // Count() counts UTF-16 chars, so a 12-char label passes the NTFS limit of 32 but
                // fails the FAT32 limit of 11.
                if (FileSystem == HDDFS.NTFS && DriveLabel.Count() > 32)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8715;
                    return false;
                }

                if (FileSystem == HDDFS.FAT32 && DriveLabel.Count() > 11)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8716;
                    return false;
                }
                #endregion
            }

            #region check admin rights for w8 below and uac off
            // Blocks only when all three hold: the user is not an administrator, Windows is older
            // than 8, and UAC is off.
            if (!UACHelper.IsAdministrator && !UACHelper.IsWindows8OrHigher() && !UACHelper.IsUACTurnedOn())
            {
                ErrorText.TranslationId = 10040;
                ErrorMessageImage = MessageBoxImage.Warning;
                ErrorDescription.TranslationId = 8773;
                return false;
            }
            #endregion
			
			#region check image path
            // The image path is checked only in grab mode; in format mode it is ignored.
            if (IsGrab && !WizardPageValidations.IsPathParamsValid(this))
                return false;
            #endregion


            // The base checks run only after every page-specific check has passed.
            return base.CanMoveToNextPage(resetErrorState,notifyLinkedModel);
        }
        #endregion

        #region IBrowseImageFileModel commands
        public ICommand BrowseCommand
        {
            // Created once on first access; BrowseFileCanExecute always allows it.
            get { return _browseFile ?? (_browseFile = new RelayCommand(BrowseFile, BrowseFileCanExecute)); }
        }

        private void BrowseFile()
        {
            var sfd = new SaveFileDialog();
            sfd.FileName = ImagePath;
            sfd.Filter = EngineHelper.GetSingleReadMaskByExtension("img");

            FileInfo info;
            // The FileInfo constructor throws on an empty or malformed path, and the dialog then
            // opens with the default file name.
            try
            {
                info = new FileInfo(ImagePath);
                if (info.Directory != null && info.Directory.Exists)
                    sfd.InitialDirectory = info.Directory.FullName;
                sfd.FileName = info.Name;
            }
            catch (Exception)
            {
                sfd.FileName = "NewImage.img";
            }

            // ShowDialog returns a nullable bool, so Cancel or a closed dialog leaves ImagePath
            // unchanged.
            if (sfd.ShowDialog() == true)
            {
                ImagePath = sfd.FileName;
            }
        }

        private bool BrowseFileCanExecute()
        {
            return true;
        }
        #endregion
    }
}
