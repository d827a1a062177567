/*
 * Holds the options for reading a disc into an image: format and path, compression,
 * DeleteOnFailure, split and password, plus media locking, exclusive opening, retries and error
 * mode. The selected physical device is kept by the DeviceInfo base; this page overrides its
 * setter to re-raise the two drive flags that need a device. The constructor reads each option
 * from stored settings and creates an imaging profile through the engine's media manager; the
 * retry and error values reach that profile only when SetProfileParameters is called. Validation
 * here covers split and password, then defers to the base page.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using EngineLib;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Engine.Param;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The image and reading options of the make-image page: format and path of the image,
    /// compression, splitting, password, the drive options and the imaging profile. The options
    /// start as the last grab stored them (the GuiNamespace Make* values).
    /// </summary>
    public class MakeDiscImageAdvancedParamsVM : DeviceInfo, IBrowseImageFileModel, ISplitFileControls, IPasswordSetModel
    {
        /// <summary>
        /// Built on the first read of AvailableImageTypes, not in a field initializer.
        /// </summary>
        private ObservableCollection<ViewModelItem<ImageType>> _availableImageTypes;
        private ViewModelItem<ImageType> _currentImageType;
        /// <summary>
        /// Created once in the constructor by the engine; setters never touch it, and
        /// SetProfileParameters copies the read options into it.
        /// </summary>
        private readonly IImagingProfile _currentImagingProfile;
        private RelayCommand _browse;
        private string _imagePath;
        private int _compressImage;
        private int _deleteOnFailure;
        private bool _isSplitFileChecked;
        private uint _splitSize;
        private bool _isSetPasswordChecked;
        private string _password = "";
        private string _passwordConfirm = "";
        private int _lockMedia;
        private int _openDeviceExclusive;
        private int _numberOfRetries;
        private int _currentIgnoreErrorsMode;
        private bool _profilesEnabled;
        private bool _isAddToICEnabled;

        public MakeDiscImageAdvancedParamsVM(DTWizardBase wizard) : base(wizard)
        {
            // Reading AvailableImageTypes creates the list, so index 0 (MDX) is the default
            // format; RefreshExtension does nothing yet because ImagePath is still null.
            CurrentImageType = AvailableImageTypes[0];
            // Stored values go straight into the fields without change notices. Without stored
            // values: compression 0, MakeDeleteOnFail 1, split off with 4000 MB parts,
            // MakeLockMedia 1, MakeOpenExclusive 0, one retry and error mode 0.
            _compressImage = RegistryHelper.GetValue("GuiNamespace", "MakeCompress", 0);
            _deleteOnFailure = RegistryHelper.GetValue("GuiNamespace", "MakeDeleteOnFail", 1);
            // MakeSplit is stored as an int; any non-zero value means on.
            _isSplitFileChecked = Convert.ToBoolean(RegistryHelper.GetValue("GuiNamespace", "MakeSplit", 0));
            _splitSize = (uint)RegistryHelper.GetValue("GuiNamespace", "MakeSplitSize", 4000);
            _lockMedia = RegistryHelper.GetValue("GuiNamespace", "MakeLockMedia", 1);
            _openDeviceExclusive = RegistryHelper.GetValue("GuiNamespace", "MakeOpenExclusive", 0);
            _numberOfRetries = RegistryHelper.GetValue("GuiNamespace", "MakeNumberOfRetries", 1);
            _currentIgnoreErrorsMode = RegistryHelper.GetValue("GuiNamespace", "MakeIgnoreBad", 0);
            // AddToIC comes from the engine settings rather than GuiNamespace; non-zero, and 1 by
            // default, means on.
            _isAddToICEnabled = EngineHelper.DaemonEngine.GetSettings().GetInt("AddToIC", "", 1) != 0;
            // The engine hands the new profile back through the out parameter, which may fill the
            // readonly field because this is the constructor.
            EngineHelper.DaemonEngine.GetMediaManager().CreateImagingProfile(out _currentImagingProfile);
        }

        #region Image

        /// <summary>
        /// The list position of a format is its ImageType value; APE is added for audio discs.
        /// </summary>
        public ObservableCollection<ViewModelItem<ImageType>> AvailableImageTypes
        {
            get
            {
                // The list is made once and kept; later reads return the same collection.
                return _availableImageTypes ?? (_availableImageTypes = new ObservableCollection<ViewModelItem<ImageType>>
                {
                    new ViewModelItem<ImageType>("MDX", ImageType.MDX),
                    new ViewModelItem<ImageType>("MDS", ImageType.MDS),
                    new ViewModelItem<ImageType>("ISO", ImageType.ISO)
                });
            }
        }

        public ViewModelItem<ImageType> CurrentImageType
        {
            get { return _currentImageType; }
            set
            {
                if (!SetProperty(ref _currentImageType, value, "CurrentImageType"))
                    return;
                // The path's extension is rewritten to the new format before the dependent flags
                // are re-raised.
                RefreshExtension();
                OnPropertyChanged("CurrentImageTypeStr");
                OnPropertyChanged("CompressImageEnabled");
                OnPropertyChanged("IsSplitFileEnabled");
                OnPropertyChanged("IsSetPasswordEnabled");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// The file extension of the chosen format, e.g. "mdx".
        /// </summary>
        public string CurrentImageTypeStr
        {
            // Falls back to MDX while nothing is selected; the enum name is lowered, so
            // ImageType.ISO gives "iso".
            get { return (CurrentImageType != null ? CurrentImageType.Value : ImageType.MDX).ToString().ToLowerInvariant(); }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (SetProperty(ref _imagePath, value, "ImagePath"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Public, so callers can re-apply the format's extension to the path; a null path is left
        /// alone.
        /// </summary>
        public void RefreshExtension()
        {
            if (ImagePath != null)
                ImagePath = EngineHelper.AddChangeExtension(ImagePath, CurrentImageTypeStr);
        }

        public ICommand BrowseCommand
        {
            get { return _browse ?? (_browse = new RelayCommand(Browse)); }
        }

        private void Browse()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = EngineHelper.GetSingleReadMaskByExtension(CurrentImageTypeStr);
            try
            {
                // FileInfo throws for a null, empty or malformed path; the catch then offers a
                // default name with the format's extension.
                FileInfo info = new FileInfo(ImagePath);
                // The dialog starts in the image's folder only if that folder exists.
                if (info.Directory != null && info.Directory.Exists)
                    dialog.InitialDirectory = info.Directory.FullName;
                dialog.FileName = info.Name;
            }
            catch (Exception)
            {
                dialog.FileName = "NewImage." + CurrentImageTypeStr;
            }
            if (dialog.ShowDialog() == true)
                ImagePath = dialog.FileName;
        }

        public bool IsAddToICEnabled
        {
            get { return _isAddToICEnabled; }
            set { SetProperty(ref _isAddToICEnabled, value, "IsAddToICEnabled"); }
        }

        #endregion

        #region Compression, splitting, password

        public int CompressImage
        {
            get { return _compressImage; }
            set { SetProperty(ref _compressImage, value, "CompressImage"); }
        }

        /// <summary>
        /// Only MDX images are compressed.
        /// </summary>
        public bool CompressImageEnabled
        {
            // Compares the lowered extension, so it follows the current selection.
            get { return CurrentImageTypeStr == "mdx"; }
        }

        public int DeleteOnFailure
        {
            get { return _deleteOnFailure; }
            set { SetProperty(ref _deleteOnFailure, value, "DeleteOnFailure"); }
        }

        public bool IsSplitFileChecked
        {
            get { return _isSplitFileChecked; }
            set
            {
                if (SetProperty(ref _isSplitFileChecked, value, "IsSplitFileChecked"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// MDX and MDS images can be split and protected; ISO and APE cannot.
        /// </summary>
        public bool IsSplitFileEnabled
        {
            // Names the splittable formats outright, so any format other than MDX and MDS is off,
            // even one added to the list.
            get { return CurrentImageTypeStr == "mdx" || CurrentImageTypeStr == "mds"; }
        }

        /// <summary>
        /// Size of a part in MB.
        /// </summary>
        public uint SplitSize
        {
            get { return _splitSize; }
            set
            {
                if (SetProperty(ref _splitSize, value, "SplitSize"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool IsSetPasswordOptional
        {
            // Always true: a password may be set but is never required.
            get { return true; }
        }

        public bool IsSetPasswordChecked
        {
            get { return _isSetPasswordChecked; }
            set
            {
                if (SetProperty(ref _isSetPasswordChecked, value, "IsSetPasswordChecked"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool IsSetPasswordEnabled
        {
            // Password protection is offered exactly where splitting is.
            get { return IsSplitFileEnabled; }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (SetProperty(ref _password, value, "Password"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public string PasswordConfirm
        {
            get { return _passwordConfirm; }
            set
            {
                if (SetProperty(ref _passwordConfirm, value, "PasswordConfirm"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public string IsSetPasswordCheckBoxTooltip
        {
            get { return null; }
        }

        #endregion

        #region Drive and profile

        public int LockMedia
        {
            get { return _lockMedia; }
            set { SetProperty(ref _lockMedia, value, "LockMedia"); }
        }

        public bool LockMediaEnabled
        {
            // Needs a selected device entry that also carries a device object.
            get { return CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null; }
        }

        public int OpenDeviceExclusive
        {
            get { return _openDeviceExclusive; }
            set { SetProperty(ref _openDeviceExclusive, value, "OpenDeviceExclusive"); }
        }

        public bool OpenDeviceExclusiveEnabled
        {
            // Exclusive opening has the same need for a device as locking.
            get { return LockMediaEnabled; }
        }

        /// <summary>
        /// How often a bad sector is read again.
        /// </summary>
        public int NumberOfRetries
        {
            get { return _numberOfRetries; }
            set { SetProperty(ref _numberOfRetries, value, "NumberOfRetries"); }
        }

        public int CurrentIgnoreErrorsMode
        {
            get { return _currentIgnoreErrorsMode; }
            set { SetProperty(ref _currentIgnoreErrorsMode, value, "CurrentIgnoreErrorsMode"); }
        }

        /// <summary>
        /// Read with the imaging profile, which carries the retries and the error mode.
        /// </summary>
        public bool ProfilesEnabled
        {
            get { return _profilesEnabled; }
            set { SetProperty(ref _profilesEnabled, value, "ProfilesEnabled"); }
        }

        public IImagingProfile CurrentImagingProfile
        {
            get { return _currentImagingProfile; }
        }

        public void SetProfileParameters()
        {
            // Copies the current retry count and error mode into the profile; later changes to
            // those properties do not reach it until this runs again.
            _currentImagingProfile.SetReadRetries(NumberOfRetries);
            _currentImagingProfile.SetIgnoreReadErrors(CurrentIgnoreErrorsMode);
        }

        #endregion

        public override ViewModelItemIPhysicalDevice CurrentPhysicalDevice
        {
            get { return base.CurrentPhysicalDevice; }
            set
            {
                // The base setter runs first; the two drive flags are then raised on every
                // assignment, changed or not.
                base.CurrentPhysicalDevice = value;
                OnPropertyChanged("LockMediaEnabled");
                OnPropertyChanged("OpenDeviceExclusiveEnabled");
            }
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // Split and password values are validated only for formats that allow them; the rest
            // is left to the base page.
            if (IsSplitFileEnabled && !WizardPageValidations.IsSplitParamsValid(this))
                return false;

            if (IsSetPasswordEnabled && !WizardPageValidations.IsPasswordParamsValid(this))
                return false;

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override void SetDefaultValues()
        {
            // Only the password fields are reset here; path, format and drive options are not
            // touched before the base defaults run.
            IsSetPasswordChecked = false;
            Password = "";
            PasswordConfirm = "";
            base.SetDefaultValues();
        }
    }
}
