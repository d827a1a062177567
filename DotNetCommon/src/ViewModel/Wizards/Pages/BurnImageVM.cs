/*
 * Collects the image file to burn with its password and the verify, finalize and RMPS options, on
 * a DeviceInfo base fixed in burn mode, so only drives with write speeds and their write speeds
 * are offered. Setting ImagePath feeds the file's size into PlannedSpace, and that size drives the
 * base class's space figures. CanMoveToNextPage checks the path, then the burn target, then
 * whether the image fits.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Localization;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The image to burn, its password and the burn options; the image must fit on the disc.
    /// </summary>
    public class BurnImageVM : DeviceInfo, IBrowseImageFileModel
    {
        private RelayCommand _browse;
        private string _imagePath;
        private string _password = "";
        private bool _verify;
        private bool _burnRMPSData;

        public BurnImageVM(DTWizardBase wizard) : base(wizard, true)
        {
            // Finalize starts from a stored registry value, where any nonzero number turns it on.
            Finalize = Convert.ToBoolean(RegistryHelper.GetValue("GuiNamespace", "BurnImageFinalize", 1));
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (!SetProperty(ref _imagePath, value, "ImagePath"))
                    return;
                // This is the file's length in bytes, or 0 when no file exists at the path; going
                // through the PlannedSpace setter refreshes the exceeded space and the space
                // texts.
                PlannedSpace = File.Exists(value) ? new FileInfo(value).Length : 0;
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Password of a protected image; empty for none.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value, "Password"); }
        }

        public bool Verify
        {
            get { return _verify; }
            set { SetProperty(ref _verify, value, "Verify"); }
        }

        public bool BurnRMPSData
        {
            get { return _burnRMPSData; }
            set { SetProperty(ref _burnRMPSData, value, "BurnRMPSData"); }
        }

        public ICommand BrowseCommand
        {
            get { return _browse ?? (_browse = new RelayCommand(Browse)); }
        }

        private void Browse()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = EngineHelper.GetReadImageMask(ImagesType.BurnEditAvailiableImages);
            if (dialog.ShowDialog() == true)
                ImagePath = dialog.FileName;
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // While the wizard is neither unlocked nor fully unlocked, no field is checked and the
            // page may always move on.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            if (!WizardPageValidations.IsPathParamsForExistingImageValid(this))
                return false;

            if (!WizardPageValidations.IsBurnToDiscValid(this))
                return false;

            // A disc that is erased first offers all its space.
            if (PlannedSpace > (NeedErase ? MaxSpace : FreeSpace))
            {
                // For example, a 500 MB image with 400 MB free fails here when no erase is chosen;
                // with NeedErase and a 700 MB maximum it passes.
                ErrorText.TranslationId = (int)LocalizationStrIds.TSL_STR_DATA_PROJECT_EXCEEDED_THE_DISC_SPACE;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override void SetDefaultValues()
        {
            // The null path also resets PlannedSpace to 0 through the setter, since
            // File.Exists(null) is false.
            ImagePath = null;
            Password = "";
            base.SetDefaultValues();
        }
    }
}
