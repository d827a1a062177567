/*
 * Holds the image options for saving a project: format, path, compression, splitting and password.
 * The format list has MDX and MDS, plus ISO for data projects; changing the format rewrites the
 * path's extension and re-raises the enabled flags that depend on it. Compression, split and
 * AddToIC values are read in the constructor, while SetDefaultValues builds a fresh path and
 * clears the password. CanMoveToNextPage validates path, free space, split and password in that
 * order; MoveNextPageCommandExecute then fixes the extension and creates the folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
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
    /// The image options of a project saved as an image: format and path, compression, splitting
    /// and password. It is the linked model of the project page, checked and moved on with it;
    /// the options start as the last save stored them (the GuiNamespace Edit* values).
    /// </summary>
    public class EditImageAdvancedOptionsVM : DTWizardPageBaseVM, IBrowseImageFileModel, ISplitFileControls, IPasswordSetModel
    {
        /// <summary>
        /// MDX stays at index 0, so the constructor's default format is MDX; ISO, when added, comes
        /// last.
        /// </summary>
        private readonly ObservableCollection<ViewModelItem<ImageType>> _availableImageTypes = new ObservableCollection<ViewModelItem<ImageType>>
        {
            new ViewModelItem<ImageType>("MDX", ImageType.MDX),
            new ViewModelItem<ImageType>("MDS", ImageType.MDS)
        };
        private ViewModelItem<ImageType> _currentImageType;
        private RelayCommand _browse;
        private string _imagePath;
        private int _compressImage;
        private bool _isSplitFileChecked;
        private uint _splitSize;
        private bool _isSetPasswordChecked;
        private string _password = "";
        private string _passwordConfirm = "";
        private bool _isAddToICEnabled;

        public EditImageAdvancedOptionsVM(DTWizardBase wizard) : base(wizard)
        {
            // An audio project is no ISO image.
            if (wizard.WizardType == ProjectType.CreateDataImage || wizard.WizardType == ProjectType.EditDataImage)
                _availableImageTypes.Add(new ViewModelItem<ImageType>("ISO", ImageType.ISO));
            // Set through the property, whose RefreshExtension does nothing yet because ImagePath
            // is still null; the path built by SetDefaultImagePath uses this format's extension.
            CurrentImageType = _availableImageTypes[0];
            // Stored values go into the fields directly, so no change notices are raised while
            // constructing.
            _compressImage = RegistryHelper.GetValue("GuiNamespace", "EditCompress", 0);
            // EditSplit is stored as an int, non-zero meaning on; without a stored value splitting
            // is off with 4000 MB parts.
            _isSplitFileChecked = Convert.ToBoolean(RegistryHelper.GetValue("GuiNamespace", "EditSplit", 0));
            _splitSize = (uint)RegistryHelper.GetValue("GuiNamespace", "EditSplitSize", 4000);
            // AddToIC is read from the engine's settings, not the GuiNamespace values; it defaults
            // to 1, and any non-zero value means on.
            _isAddToICEnabled = EngineHelper.DaemonEngine.GetSettings().GetInt("AddToIC", "", 1) != 0;
        }

        /// <summary>
        /// The project page whose planned size the image must find room for.
        /// </summary>
        public DeviceInfo DeviceInfoDataContext { get; set; }

        #region Image

        public ObservableCollection<ViewModelItem<ImageType>> AvailableImageTypes
        {
            get { return _availableImageTypes; }
        }

        public ViewModelItem<ImageType> CurrentImageType
        {
            get { return _currentImageType; }
            set
            {
                if (!SetProperty(ref _currentImageType, value, "CurrentImageType"))
                    return;
                // The path's extension is rewritten first, then the flags that depend on the
                // format are re-raised.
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
            // A null selection falls back to MDX; the enum name is lowered, so ImageType.ISO gives
            // "iso".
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

        private void RefreshExtension()
        {
            // Does nothing while there is no path; otherwise the path is passed to
            // AddChangeExtension with the format's extension.
            if (ImagePath != null)
                ImagePath = EngineHelper.AddChangeExtension(ImagePath, CurrentImageTypeStr);
        }

        private void SetDefaultImagePath()
        {
            string folder = Settings.IsCustomFoldersChecked ? Settings.ImagesCustomFolder : Settings.ImagesLastFolder;
            // The default name is "NewImage" with the current format's extension, appended to the
            // custom or last-used images folder with no separator added here; the helper returns
            // the path to use.
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(folder + "NewImage." + CurrentImageTypeStr, false);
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
                // FileInfo throws for a null, empty or malformed path; the catch then prefills a
                // default name instead.
                FileInfo info = new FileInfo(ImagePath);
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
            get { return CurrentImageTypeStr == "mdx"; }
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
        /// MDX and MDS images can be split and protected; ISO cannot.
        /// </summary>
        public bool IsSplitFileEnabled
        {
            // Anything but ISO counts as splittable, which with this list means MDX and MDS.
            get { return CurrentImageTypeStr != "iso"; }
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
            // Always true: the password is an option here, never required.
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
            // Password protection follows the split rule, so ISO turns both off.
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

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // The path is checked first; each failing check returns at once, so later checks do
            // not run.
            if (!WizardPageValidations.IsPathParamsValid(this))
                return false;

            // Room for the linked page's planned size is required only when a linked page is set.
            if (DeviceInfoDataContext != null && !WizardPageValidations.IsFileSaveAlowedSpaceValidation(this, DeviceInfoDataContext.PlannedSpace))
                return false;

            // Split and password values are validated only for formats that allow them; ISO skips
            // both.
            if (IsSplitFileEnabled && !WizardPageValidations.IsSplitParamsValid(this))
                return false;

            if (IsSetPasswordEnabled && !WizardPageValidations.IsPasswordParamsValid(this))
                return false;

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        /// <summary>
        /// The image gets the extension of its format and its folder is made before the save.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            RefreshExtension();
            // If the folder or file cannot be made, false is returned and the base step is not
            // run.
            if (!DSUtils.TryCreateFolderAndFile(ImagePath))
                return false;
            return base.MoveNextPageCommandExecute();
        }

        public override void SetDefaultValues()
        {
            // A fresh default path is built with the current format's extension; compression and
            // split are not touched here, while the password fields are cleared.
            SetDefaultImagePath();
            IsSetPasswordChecked = false;
            Password = "";
            PasswordConfirm = "";
            base.SetDefaultValues();
        }
    }
}
