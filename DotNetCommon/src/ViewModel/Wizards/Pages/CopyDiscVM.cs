/*
 * Chooses the source drive, which comes from DeviceInfo in read mode, a destination drive that can
 * write, the temporary image path and the copy options. The destination list is built from the
 * base class's drive list, so it is rebuilt after each base refresh and keeps the chosen drive by
 * display name. CanMoveToNextPage checks the source disc, then a real destination drive, and, only
 * when not copying on the fly, the image path and the free space for an image as large as the
 * source's used space.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Source and destination drive of a disc copy. Without copying on the fly the disc goes
    /// through an image file first, which is deleted after the copy when ClearOnFinish is set.
    /// </summary>
    public class CopyDiscVM : DeviceInfo, IBrowseImageFileModel
    {
        /// <summary>
        /// Holds new items that wrap the same device objects as the source list, or one placeholder
        /// with a null Value when no drive can write.
        /// </summary>
        private readonly ObservableCollection<ViewModelItemIPhysicalDevice> _destPhysicalDevices = new ObservableCollection<ViewModelItemIPhysicalDevice>();
        private ViewModelItemIPhysicalDevice _currentDestPhysicalDevice;
        private RelayCommand _browse;
        private string _imagePath;
        private int _copyOnFly;
        private int _clearOnFinish = 1;
        private int _numberOfCopies = 1;

        /// <summary>
        /// The base constructor has already listed the drives, so the destination list can be
        /// derived from them here.
        /// </summary>
        public CopyDiscVM(DTWizardBase wizard) : base(wizard)
        {
            RefreshDestDevices();
        }

        public ObservableCollection<ViewModelItemIPhysicalDevice> DestPhysicalDevices
        {
            get { return _destPhysicalDevices; }
        }

        public ViewModelItemIPhysicalDevice CurrentDestPhysicalDevice
        {
            get { return _currentDestPhysicalDevice; }
            set
            {
                if (SetProperty(ref _currentDestPhysicalDevice, value, "CurrentDestPhysicalDevice"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public int CopyOnFly
        {
            get { return _copyOnFly; }
            set
            {
                if (SetProperty(ref _copyOnFly, value, "CopyOnFly"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public int ClearOnFinish
        {
            get { return _clearOnFinish; }
            set { SetProperty(ref _clearOnFinish, value, "ClearOnFinish"); }
        }

        /// <summary>
        /// The image file the disc is read into before it is written.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (SetProperty(ref _imagePath, value, "ImagePath"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public int NumberOfCopies
        {
            get { return _numberOfCopies; }
            set { SetProperty(ref _numberOfCopies, value, "NumberOfCopies"); }
        }

        public int GetNumberOfCopies()
        {
            // Values below 1 count as one copy, so 0 or -2 both give 1.
            return Math.Max(1, NumberOfCopies);
        }

        public ICommand BrowseCommand
        {
            get { return _browse ?? (_browse = new RelayCommand(Browse)); }
        }

        private void Browse()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // A save dialog limited to the mds extension, pre-filled with the current file name.
            dialog.Filter = EngineHelper.GetSingleReadMaskByExtension("mds");
            dialog.FileName = Path.GetFileName(ImagePath);
            if (dialog.ShowDialog() == true)
                ImagePath = dialog.FileName;
        }

        private void SetDefaultImagePath()
        {
            // The name starts as CopyDisc.mds in the temporary folder, and the helper supplies a
            // unique file name for it.
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(Path.Combine(Path.GetTempPath(), "CopyDisc.mds"), false);
        }

        private void RefreshDestDevices()
        {
            string selectedName = CurrentDestPhysicalDevice != null ? CurrentDestPhysicalDevice.DisplayName : null;
            _destPhysicalDevices.Clear();
            // Only real drives that report write speeds qualify; the source list's placeholder is
            // skipped because its Value is null.
            foreach (ViewModelItemIPhysicalDevice device in PhysicalDevices.Where(device => device.Value != null && device.Value.GetDeviceInfo().GetSpeedsCount(1) > 0))
                _destPhysicalDevices.Add(new ViewModelItemIPhysicalDevice(device.DisplayName, device.Value));
            if (_destPhysicalDevices.Count == 0)
                _destPhysicalDevices.Add(new ViewModelItemIPhysicalDevice(8324, null));
            // Index 0 always exists because of the placeholder added above.
            CurrentDestPhysicalDevice = _destPhysicalDevices.FirstOrDefault(device => device.DisplayName == selectedName) ?? _destPhysicalDevices[0];
        }

        public override void Refresh()
        {
            // The base refresh runs first, so PhysicalDevices is current before the destination
            // list is rebuilt from it.
            base.Refresh();
            RefreshDestDevices();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            if (!WizardPageValidations.IsSourceDiscValid(this))
                return false;

            // The placeholder has a null Value, so when no drive can write the page stops here,
            // using the same id that labels the placeholder.
            if (CurrentDestPhysicalDevice == null || CurrentDestPhysicalDevice.Value == null)
            {
                ErrorText.TranslationId = 8324;
                ErrorMessageImage = MessageBoxImage.Error;
                return false;
            }

            // The source disc's used space is the size the image file needs, so it is passed as
            // the space to find at the image path.
            if (CopyOnFly == 0 && (!WizardPageValidations.IsPathParamsValid(this) || !WizardPageValidations.IsFileSaveAlowedSpaceValidation(this, UsedSpace)))
                return false;

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override void SetDefaultValues()
        {
            // Each reset produces a fresh unique temporary image path.
            SetDefaultImagePath();
            base.SetDefaultValues();
        }
    }
}
