/*
 * Gathers the images to convert, the target format, the destination folder, and the split,
 * password and clear-sector options, and shares one set of options across the images. Browsing or
 * setting ImagePath appends to SourceItemsCollection, skipping duplicates, and the list is only
 * emptied by SetDefaultValues. Choosing a format raises the properties that depend on it, since
 * the ISO choice disables both splitting and the password. CanMoveToNextPage checks the images,
 * the folder, splitting, the password and the clear-sector range in that order and stops at the
 * first failure. MoveNextPageCommandExecute runs a license check, then a feature check, before the
 * page may advance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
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
    /// An image to convert.
    /// </summary>
    public class ConvertSourceItem
    {
        public ConvertSourceItem(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// The images to convert and what they become: format, destination folder, compression,
    /// splitting, password and a range of sectors to clear. Every image gets the same options.
    /// </summary>
    public class ConverterParamsVM : DTWizardPageBaseVM, IBrowseImageFileModel, ISplitFileControls, IClearSectorsControls, IPasswordSetModel
    {
        private readonly ObservableCollection<ConvertSourceItem> _sourceItemsCollection = new ObservableCollection<ConvertSourceItem>();
        /// <summary>
        /// These three entries are the formats offered; the first, MDX, becomes the default in the
        /// constructor.
        /// </summary>
        private readonly ObservableCollection<ViewModelItem<ImageType>> _availableImageTypes = new ObservableCollection<ViewModelItem<ImageType>>
        {
            new ViewModelItem<ImageType>("MDX", ImageType.MDX),
            new ViewModelItem<ImageType>("MDS", ImageType.MDS),
            new ViewModelItem<ImageType>("ISO", ImageType.ISO)
        };
        /// <summary>
        /// Must not be null, because DestExtension and IsSplitFileEnabled read its Value directly.
        /// </summary>
        private ViewModelItem<ImageType> _currentImageType;
        private RelayCommand _browse;
        private string _destinationImagePath;
        private int _isCompressDataEnabled;
        private bool _isSplitFileChecked;
        private uint _splitSize;
        private string _password = "";
        private string _passwordConfirm = "";
        private bool _isClearSectorsChecked;
        private uint _startSector;
        private uint _endSector;
        private bool _isAddToICEnabled;

        public ConverterParamsVM(DTWizardBase wizard) : base(wizard)
        {
            // These defaults come from stored settings: splitting is on when the stored value is
            // nonzero, and adding to IC follows the engine's "AddToIC" setting being nonzero.
            _currentImageType = _availableImageTypes[0];
            _isSplitFileChecked = Convert.ToBoolean(RegistryHelper.GetValue("GuiNamespace", "ConvertSplit", 0));
            _splitSize = (uint)RegistryHelper.GetValue("GuiNamespace", "ConvertSplitSize", 4000);
            _isAddToICEnabled = EngineHelper.DaemonEngine.GetSettings().GetInt("AddToIC", "", 1) != 0;
        }

        #region Images

        public ObservableCollection<ConvertSourceItem> SourceItemsCollection
        {
            get { return _sourceItemsCollection; }
        }

        /// <summary>
        /// Setting a path adds that image to the ones to convert; reading gives the last one added.
        /// </summary>
        public string ImagePath
        {
            // Null when the list is empty.
            get { return _sourceItemsCollection.Select(item => item.Path).LastOrDefault(); }
            set
            {
                // Null or empty paths and exact repeats are ignored, and the comparison is
                // case-sensitive, so the same file picked twice gives one entry; nothing is ever
                // removed here.
                if (string.IsNullOrEmpty(value) || _sourceItemsCollection.Any(item => item.Path == value))
                    return;
                _sourceItemsCollection.Add(new ConvertSourceItem(value));
                // ImagePath is raised after the add because its getter now returns this new last
                // entry.
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public ICommand BrowseCommand
        {
            get { return _browse ?? (_browse = new RelayCommand(Browse)); }
        }

        private void Browse()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = EngineHelper.GetReadImageMask(ImagesType.AllDiscImages);
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                foreach (string fileName in dialog.FileNames)
                    ImagePath = fileName;
            }
        }

        /// <summary>
        /// The folder the converted images are written to.
        /// </summary>
        public string DestinationImagePath
        {
            get { return _destinationImagePath; }
            set
            {
                if (SetProperty(ref _destinationImagePath, value, "DestinationImagePath"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        private void SetDefaultDestination()
        {
            // The custom images folder is used when custom folders are on; otherwise the last-used
            // images folder.
            DestinationImagePath = Settings.IsCustomFoldersChecked ? Settings.ImagesCustomFolder : Settings.ImagesLastFolder;
        }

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
                // Format-dependent values are raised so the split and password controls and the
                // extension follow the new format.
                OnPropertyChanged("DestExtension");
                OnPropertyChanged("IsSplitFileEnabled");
                OnPropertyChanged("IsSetPasswordEnabled");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// The extension of the chosen format with its dot, e.g. ".mdx".
        /// </summary>
        public string DestExtension
        {
            // For example, ImageType.ISO gives ".iso".
            get { return "." + CurrentImageType.Value.ToString().ToLowerInvariant(); }
        }

        public bool IsAddToICEnabled
        {
            get { return _isAddToICEnabled; }
            set { SetProperty(ref _isAddToICEnabled, value, "IsAddToICEnabled"); }
        }

        #endregion

        #region Options

        /// <summary>
        /// 1 to compress the converted images, 0 not to.
        /// </summary>
        public int IsCompressDataEnabled
        {
            get { return _isCompressDataEnabled; }
            set { SetProperty(ref _isCompressDataEnabled, value, "IsCompressDataEnabled"); }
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
        /// ISO images are neither split nor protected.
        /// </summary>
        public bool IsSplitFileEnabled
        {
            // IsSetPasswordEnabled returns this same value, so choosing ISO disables splitting and
            // the password together.
            get { return CurrentImageType.Value != ImageType.ISO; }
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

        /// <summary>
        /// The password field is always there; an empty password gives images without one.
        /// </summary>
        public bool IsSetPasswordOptional
        {
            // Together with IsSetPasswordChecked always returning true, this keeps the password
            // input always active for the password interface; the setter below discards writes.
            get { return false; }
        }

        public bool IsSetPasswordChecked
        {
            get { return true; }
            set { }
        }

        public bool IsSetPasswordEnabled
        {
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

        public bool IsClearSectorsChecked
        {
            get { return _isClearSectorsChecked; }
            set
            {
                if (SetProperty(ref _isClearSectorsChecked, value, "IsClearSectorsChecked"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// The clear-sector option is offered for every format.
        /// </summary>
        public bool IsClearSectorsEnabled
        {
            get { return true; }
        }

        public uint StartSector
        {
            get { return _startSector; }
            set
            {
                if (SetProperty(ref _startSector, value, "StartSector"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public uint EndSector
        {
            get { return _endSector; }
            set
            {
                if (SetProperty(ref _endSector, value, "EndSector"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        #endregion

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            // An empty list stops the page before any other check.
            if (_sourceItemsCollection.Count == 0)
            {
                ErrorText.TranslationId = 8725;
                ErrorMessageImage = MessageBoxImage.Exclamation;
                return false;
            }

            // Every path is checked; the first nonzero validator result becomes the error text's
            // translation id.
            foreach (ConvertSourceItem item in _sourceItemsCollection)
            {
                int result = Validators.ValidateExistingImagePath(item.Path);
                if (result != 0)
                {
                    ErrorText.TranslationId = result;
                    ErrorDescription.TranslationId = 8728;
                    ErrorMessageImage = MessageBoxImage.Exclamation;
                    return false;
                }
            }

            if (!WizardPageValidations.IsDirectoryPathParamsValid(this, DestinationImagePath))
                return false;

            // Split settings are checked only for formats that allow splitting, so an ISO target
            // passes with any split values.
            if (IsSplitFileEnabled && !WizardPageValidations.IsSplitParamsValid(this))
                return false;

            // The password is checked for every format, ISO included.
            if (!WizardPageValidations.IsPasswordParamsValid(this, false))
                return false;

            if (!WizardPageValidations.IsClearSectorsParamsValid(this))
                return false;

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override bool MoveNextPageCommandExecute()
        {
            // The license is checked first, and the page does not advance when CheckFeatureState
            // returns false.
            BaseApp.m_License.CheckLicense(false, false);
            if (!Wizard.CheckFeatureState())
                return false;

            return base.MoveNextPageCommandExecute();
        }

        public override void SetDefaultValues()
        {
            // Images, destination, password and the clear-sector choice are reset here; format,
            // compression and split settings keep their values.
            _sourceItemsCollection.Clear();
            SetDefaultDestination();
            Password = "";
            PasswordConfirm = "";
            IsClearSectorsChecked = false;
            base.SetDefaultValues();
        }
    }
}
