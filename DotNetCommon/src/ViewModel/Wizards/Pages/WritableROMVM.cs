/*
 * A wizard page view model that prepares the path and settings for a new writable image file of
 * type MDX or MDS, meant for a CD or DVD target. The constructor builds a unique default path from
 * the folder settings, and every change of image type rewrites the path's extension through
 * RefreshExtension. CanMoveToNextPage validates the path, the name shown when adding to IC and the
 * free space on the destination partition using two thresholds per disc type.
 * MoveNextPageCommandExecute then creates the folder and file and makes the path unique once more
 * before the base navigation runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Localization;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using Microsoft.Win32;
using System.IO;
using JalraLia.NET.Common.Utils;
using DotNetCommon.Utils;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    public class WritableROMVM : DTWizardPageBaseVM, IBrowseImageFileModel
    {
        private WritableDiscType _imageTargetDiscType = WritableDiscType.CD;
        private string _imageNameInIC;
        private string _pathInIC;
        private string _imagePath;
        private RelayCommand _browse;

        private ObservableCollection<ViewModelItem<WritableImageType>> _availableImageTypes;
        private ViewModelItem<WritableImageType> _currentImageType;

        #region Implemented interfaces
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // An equal value returns early; otherwise NextIsEnabled is raised too, since the
                // path is validated in CanMoveToNextPage.
                if (value == _imagePath)
                    return;
                _imagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public ICommand BrowseCommand
        {
            // The command is created on first access and reused afterwards.
            get { return _browse ?? (_browse = new RelayCommand(Browse, BrowseCanExecute)); }
        }

        private void Browse()
        {
            // The extension is synced first so the dialog's filter and suggested name match the
            // selected image type.
            RefreshExtension();
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = EngineHelper.GetSingleReadMaskByExtension(CurrentImageTypeStr.ToLower());
            FileInfo info;

            // FileInfo throws on a null, empty or malformed path; in that case only a default file
            // name is suggested and no initial folder is set.
            try
            {
                info = new FileInfo(ImagePath);
                if (info.Directory != null && info.Directory.Exists)
                    dlg.InitialDirectory = info.Directory.FullName;
                dlg.FileName = info.Name;
            }
            catch (Exception)
            {
                dlg.FileName = "NewWritable.mdx";
            }

            // A cancelled dialog leaves ImagePath unchanged.
            if (dlg.ShowDialog() == true)
                ImagePath = dlg.FileName;
        }

        private bool BrowseCanExecute()
        {
            return true;
        }
        #endregion implemented interface

        public WritableDiscType ImageTargetDiscType
        {
            get { return _imageTargetDiscType; }
            set
            {
                if (_imageTargetDiscType == value)
                    return;
                _imageTargetDiscType = value;
                OnPropertyChanged("ImageTargetDiscType");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string ImageNameInIC
        {
            get { return _imageNameInIC; }
            set
            {
                if (_imageNameInIC == value)
                    return;
                _imageNameInIC = value;
                OnPropertyChanged("ImageNameInIC");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string PathInIC
        {
            get
            {
                return _pathInIC;
            }
            set
            {
                if (_pathInIC == value)
                    return;
                _pathInIC = value;
                OnPropertyChanged("PathInIC");
            }
        }

        public int ShouldAddImageToIC
        {
            // Reads the integer setting AddToIC, defaulting to 1; any nonzero value counts as true
            // where Convert.ToBoolean is applied.
            get { return BaseApp.settings.GetInt("AddToIC", "", 1); }
        }

        public WritableROMVM(DTWizardBase wizard)
            : base(wizard)
        {
            ImageNameInIC = DTLocalization.GetString((int)DotNetCommonMediaLocalizationStrIds.RSH_STR_NEWWRITABLE);
            PathInIC = DTLocalization.GetString((int)LocalizationStrIds.TSL_STR_TXT_MYDOCUMENTFOLDER);
            // The folder comes from the custom folder when that option is checked, otherwise from
            // the last used folder; the default name is appended directly, so the folder string is
            // expected to end with a separator.
            ImagePath = Settings.IsCustomFoldersChecked ? Settings.VirtualBurnerCustomFolder : Settings.VirtualBurnerLastFolder;
            // No image type is selected yet here, so CurrentImageTypeStr yields mdx.
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath + "NewWritable." + CurrentImageTypeStr, false);
        }

        public void RefreshExtension()
        {
            // The extension is replaced with the current type's and the result is passed through
            // the unique-name helper, e.g. choosing MDS turns NewWritable.mdx into a
            // NewWritable.mds path.
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(EngineHelper.AddChangeExtension(ImagePath, CurrentImageTypeStr), true);
        }

        public override void OnShowPage()
        {
            // Refreshing on every show lets bindings re-read values that may have changed while
            // the page was hidden.
            Refresh();
            base.OnShowPage();
        }

        public override void SetDefaultValues()
        {
            ImagePath = Settings.IsCustomFoldersChecked ? Settings.VirtualBurnerCustomFolder : Settings.VirtualBurnerLastFolder;
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath + "NewWritable." + CurrentImageTypeStr, false);
            base.SetDefaultValues();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // A wizard that is neither unlocked nor fully unlocked skips every check and allows
            // Next.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            if (!WizardPageValidations.IsPathParamsValid(this))
                return false;

            // A blank or whitespace-only name blocks Next only when adding to IC is enabled; a
            // null name would throw at Trim.
            if (Convert.ToBoolean(ShouldAddImageToIC) && ImageNameInIC.Trim() == "")
            {
                ErrorMessageImage = MessageBoxImage.Warning;
                ErrorText.TranslationId = (int)LocalizationStrIds.TSL_STR_INVALID_ADD_IMG_TO_IC_NAME;
                return false;
            }

            long sizeInBytes = 0;
            long minRequiredSizeInBytes = 0;
            // Each disc type has a full size used for the warning and a smaller minimum used for
            // the hard error; any other type throws.
            switch (ImageTargetDiscType)
            {
                case WritableDiscType.CD:
                    sizeInBytes = CD_700_MB_IN_BYTES;
                    minRequiredSizeInBytes = LIMIT_100_MB_IN_BYTES;
                    break;
                case WritableDiscType.DVD:
                    sizeInBytes = DVD_4448_MB_IN_BYTES;
                    minRequiredSizeInBytes = LIMIT_1_GB_IN_BYTES;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            //error
            if (Validators.ValidateDestinationPartitionAvailiableSpace(ImagePath, minRequiredSizeInBytes) != 0)
            {
                ErrorText.TranslationId = (int)DotNetCommonLocalizationStrIds.RSH_STR_NOT_ENOUGH_SPACE;
                ErrorText.FormatString = EngineHelper.GetFileSizeString(sizeInBytes);
                ErrorDescription.TranslationId = (int)DotNetCommonLocalizationStrIds.RSH_STR_SELECT_ANOTHER_DESTINATION;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }

            //warning
            if (Validators.ValidateDestinationPartitionAvailiableSpace(ImagePath, sizeInBytes) != 0)
            {
                ErrorText.TranslationId = (int)DotNetCommonLocalizationStrIds.RSH_STR_NOT_ENOUGH_SPACE;
                ErrorText.FormatString = EngineHelper.GetFileSizeString(sizeInBytes);
                ErrorDescription.TranslationId = (int)DotNetCommonLocalizationStrIds.RSH_STR_SELECT_ANOTHER_DESTINATION;
                ErrorMessageImage = MessageBoxImage.Information;
                return base.CanMoveToNextPage(false);
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense(false, false);

            if (!Wizard.CheckFeatureState())
                return false;

            // The path is re-synced with the type before the file is created, so the created file
            // has the selected extension.
            RefreshExtension();
            // If the folder or file cannot be created, the page stays and the base navigation is
            // not reached.
            if (!DSUtils.TryCreateFolderAndFile(ImagePath))
                return false;

            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath, false);

            return base.MoveNextPageCommandExecute();
        }

        public string CurrentImageTypeStr
        {
            get
            {
                // Only an explicit MDS selection gives mds; a null selection falls back to mdx.
                if (CurrentImageType != null && CurrentImageType.Value == WritableImageType.MDS)
                    return "mds";

                return "mdx";
            }
        }

        public ObservableCollection<ViewModelItem<WritableImageType>> AvailableImageTypes
        {
            get
            {
                // The list is built on first read, which also selects the first entry.
                if (_availableImageTypes == null)
                    CreateAvailableImageTypes();
                return _availableImageTypes;
            }
        }

        public ViewModelItem<WritableImageType> CurrentImageType
        {
            get { return _currentImageType; }
            set
            {
                if (_currentImageType == value)
                    return;
                _currentImageType = value;
                OnPropertyChanged("CurrentImageType");

                // Every change of type rewrites ImagePath to the matching extension.
                RefreshExtension();
            }
        }

        private void CreateAvailableImageTypes()
        {
            if (_availableImageTypes == null)
                _availableImageTypes = new ObservableCollection<ViewModelItem<WritableImageType>>();

            _availableImageTypes.Clear();

            _availableImageTypes.Add(new ViewModelItem<WritableImageType>("MDX", WritableImageType.MDX));
            _availableImageTypes.Add(new ViewModelItem<WritableImageType>("MDS", WritableImageType.MDS));

            // MDX is added first, so it becomes the current type and triggers RefreshExtension
            // through the CurrentImageType setter.
            CurrentImageType = _availableImageTypes.ElementAt(0);
        }
    }
}
