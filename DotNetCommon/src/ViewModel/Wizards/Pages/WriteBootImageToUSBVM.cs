/*
 * Backs a wizard page that writes a bootable image file to a USB device. Setting ImagePath drives
 * the state: it resets the USB type to installation, asks the engine whether the image is Windows
 * and UEFI capable, reads its Windows editions, flags .img files as Raspberry images and records
 * the image size as PlannedSpace. These flags feed CheckFormatCondition, which picks the file
 * system and rebuilds the boot type list, and the Windows To Go switch, which reloads editions and
 * boot types. Before leaving the page, CanMoveToNextPage validates privileges, extension, boot
 * type, label and the engine's image check. MoveNextPageCommandExecute then rewrites mapped-drive
 * paths to UNC form, prompts for a password until the image opens and checks space.
 */
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.View.SecondaryWindows;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using JalraLia.NET.Common;
using JalraLia.NET.Common.AdminRightsFeatures;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DotNetCommon.View;
using EngineLib;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Relies on base-class state for the selected device (CurrentPhysicalDevice), file system,
    /// boot type list, space figures and error fields, and sets their values for boot images.
    /// </summary>
    public class WriteBootImageToUSBVM : USBCollectionDeviceBaseVM, IBrowseImageFileModel
    {
        // Fields
        public string Password;
        
        private string _imagePath;
        private bool _isLinuxImage;
        private bool _isWindowsToGo;

        /// <summary>
        /// Backing field of IsWindowImage; the constructor sets it true before any image is chosen,
        /// whereas _isWindows holds only the engine's answer for the current path.
        /// </summary>
        private bool _isWindowImage; //current path is windows image

        /// <summary>
        /// Flag is for selected rasp image, need to show message "Cookbook"
        /// </summary>
        private bool _isRaspImage;
        /// <summary>
        /// Set by CheckIsWindowsImage from the engine: _isWindowsUEFI blocks UEFI boot types during
        /// validation, and _isWindows10Image is true when the first edition found has major version
        /// 10 or higher.
        /// </summary>
        private bool _isWindows;
        private bool _isWindowsUEFI;
        private bool _isWindows10Image;
        private PartitionScheme _partitionScheme;

        private ViewModelItem<BootType> _bootType;

        private ViewModelItem<UsbType> _usbType;
        private ObservableCollection<ViewModelItem<UsbType>> _usbTypeEnum;

        /// <summary>
        /// Replaced by a new collection each time GetWindowsOsList receives a list from the engine;
        /// exposed through OSesList.
        /// </summary>
        private ObservableCollection<ViewModelItem<OSItem?>> _OSesList;
        private ViewModelItem<OSItem?> _selectedOS;

        /// <summary>
        /// Commands
        /// </summary>
        private RelayCommand _browseFile;

        /// <summary>
        /// Win32 call that maps a local device name such as "Z:" to the remote name it is connected
        /// to; it returns 0 on success, and length is the buffer size in characters, passed by
        /// reference.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern int WNetGetConnection
        ([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// Converts a path on a mapped network drive to UNC form. Example: "Z:\img\a.iso" with Z:
        /// mapped to \\srv\share gives root "Z:\", remainder "img\a.iso" and uncPath
        /// "\\srv\share\img\a.iso". Paths shorter than three characters, without a drive letter, or
        /// on drives the call does not resolve return false with uncPath null.
        /// </summary>
        public static bool GetUNCPath(string localMountPath, out string uncPath)
        {
            uncPath = null;
            StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;

            // look for the {LETTER}: combination ...
            if (localMountPath.Length > 2 && localMountPath[1] == ':')
            {
                // don't use char.IsLetter here - as that can be misleading
                // the only valid drive letters are a-z && A-Z.
                char c = localMountPath.ToLowerInvariant()[0];
                if (c >= 'a' && c <= 'z')
                {
                    // Only the two-character drive part is passed; the 512-character buffer size
                    // goes in through size and the call may update it.
                    int result = WNetGetConnection(localMountPath.Substring(0, 2), sb, ref size);
                    if (result == 0)
                    {
                        var pathRoot = Path.GetPathRoot(localMountPath);
                        // GetFullPath normalises relative segments before the root length is cut
                        // off, so the text below the drive root is appended to the share name.
                        var filePath = Path.GetFullPath(localMountPath).Substring(pathRoot.Length);
                        uncPath = Path.Combine(sb.ToString().TrimEnd(), filePath);
                        return true;
                    }
                }
            }

            return false;
        }

        #region Browse Command

        public ICommand BrowseCommand
        {
            // Created on first access and cached for later reads.
            get { return _browseFile ?? (_browseFile = new RelayCommand(BrowseFile, BrowseFileCanExecute)); }
        }

        /// <summary>
        /// On confirmation the chosen file is assigned through the ImagePath setter, so all image
        /// checks and the USB type reset run for it.
        /// </summary>
        private void BrowseFile()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.CheckFileExists = true; // Fix of bug #14708
            openFileDialog.Filter = EngineHelper.GetReadImageMask(ImagesType.BootableImages); //filter for read image mask
            try
            {
                //try to set InitialDirectory from current image path
                var fileInfo = new FileInfo(ImagePath);
                // The dialog opens in the current image's folder when that folder exists; a null,
                // empty or malformed ImagePath makes FileInfo throw, which the empty catch ignores
                // so the dialog opens in its default folder.
                if (fileInfo.Directory != null && fileInfo.Directory.Exists)
                {
                    openFileDialog.InitialDirectory = fileInfo.Directory.FullName;
                }
            }
            catch (Exception)
            {
            }

            //set image path if file was selected
            if (openFileDialog.ShowDialog() == true)
            {
                ImagePath = openFileDialog.FileName;
            }
        }

        private bool BrowseFileCanExecute()
        {
            return true;
        }

        #endregion Browse Command

        /// <summary>
        /// Built on first access with Installation first and Windows To Go second; the resets
        /// elsewhere in this class use index 0 to select Installation. The first access also
        /// selects that item, which sets IsWindowsToGo to false.
        /// </summary>
        public ObservableCollection<ViewModelItem<UsbType>> UsbTypeEnum
        {
            get
            {
                if (_usbTypeEnum == null)
                {
                    _usbTypeEnum = new ObservableCollection<ViewModelItem<UsbType>>
                    {
                        new ViewModelItem<UsbType>(DTLocalization.GetString(6283), UsbType.Installation),
                        new ViewModelItem<UsbType>(DTLocalization.GetString(6284), UsbType.WindowsToGo)
                    };

                    UsbTypeItem = _usbTypeEnum[0];
                }

                return _usbTypeEnum;
            }
        }

        public ViewModelItem<UsbType> UsbTypeItem
        {
            get { return _usbType; }
            set
            {
                if (_usbType == value) 
                    return;
                _usbType = value;

                // Switching the USB type toggles IsWindowsToGo, whose setter reloads the editions
                // and rebuilds the boot types.
                IsWindowsToGo = (_usbType.Value == UsbType.WindowsToGo);

                OnPropertyChanged("UsbTypeItem");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Every assignment, even of the same path, resets the USB type to Installation and reruns
        /// the Windows check, the Raspberry check and the size calculation against the new path
        /// before the bindings are notified.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;

                UsbTypeItem = UsbTypeEnum[0];

                CheckIsWindowsImage();
                CheckIsRaspImage();
                RecalculateImageSize();

                OnPropertyChanged("ImagePath");
                OnPropertyChanged("CanWindowsToGo");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// True only when the image is Windows, its first edition reports major version 10 or
        /// higher, and the running system is Windows 10 or later.
        /// </summary>
        public bool CanWindowsToGo
        {
            get { return _isWindowImage && _isWindows10Image && UACHelper.IsWindows10OrHigher(); }
        }

        public ViewModelItem<BootType> BootTypeItem
        {
            get { return _bootType; }
            set
            {
                if (_bootType == value) 
                    return;
                _bootType = value;

                OnPropertyChanged("BootTypeItem");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// CheckFormatCondition runs only when the value changes, so choosing one Windows image
        /// after another does not recompute the file system or boot types here.
        /// </summary>
        public bool IsWindowImage
        {
            get { return _isWindowImage; }
            set
            {
                if (_isWindowImage == value) 
                    return;

                _isWindowImage = value;

                CheckFormatCondition();

                OnPropertyChanged("IsWindowImage");
                OnPropertyChanged("CanWindowsToGo");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Method for check FileSystem etc
        /// </summary>
        public override void CheckFormatCondition()
        {
            //BUG 12178. If it is Linux, do not allow user to select NTFS
            if (IsLinuxImage)
            {
                // Linux images get FAT32, and the NTFS forcing at the end of this method is
                // skipped for them too.
                FileSystem = HDDFS.FAT32;
            }

            // Remembers the current boot type, GPTUEFI when none is selected yet, so it can be
            // restored after the list is rebuilt; if the rebuilt list lacks that type,
            // FirstOrDefault yields null and no boot type stays selected.
            var prevBootType = BootType.GPTUEFI;
            if (BootTypeItem != null)
            {
                prevBootType = BootTypeItem.Value;
            }

            if (_isWindowsToGo)
            {
                CreateBootTypeEnumForWinToGo();
            }
            else
            {
                CreateBootTypeEnum(false);

                BootTypeItem = BootTypeEnum.FirstOrDefault(item => item.Value == BootType.GPTUEFI);
            }

            BootTypeItem = BootTypeEnum.FirstOrDefault(item => item.Value == prevBootType);

            //Fix of bug #17186
            IsFat32Compatible = !(CurrentPhysicalDevice?.Value?.TotalSize > 34340000000L);

            //if selected device has size more than 4Gb (fat32 limit) and if linux image is not selected, force NTFS to be set
            if (!IsFat32Compatible && !IsLinuxImage)
            {
                // IsFat32Compatible, set just above, is false only when a device is selected and
                // its TotalSize exceeds 34,340,000,000 bytes; with no device the lifted comparison
                // against null is false, so it stays true and this branch is skipped.
                FileSystem = HDDFS.NTFS;
            }
        }

        /// <summary>
        /// Null until GetWindowsOsList has received a list from the engine.
        /// </summary>
        public ObservableCollection<ViewModelItem<OSItem?>> OSesList
        {
            get { return _OSesList; }
        }

        public ViewModelItem<OSItem?> SelectedOS
        {
            get { return _selectedOS; }
            set
            {
                if (_selectedOS == value)
                {
                    return;
                }
                _selectedOS = value;
                OnPropertyChanged("SelectedOS");
            }
        }

        /// <summary>
        /// A change reads the editions from the current image again and rebuilds the boot type
        /// list, defaulting to MBRUEFIBIOS in Windows To Go mode and GPTUEFI otherwise. FileSystem
        /// and DriveLabel are re-raised so bound fields and their validation see the new mode.
        /// </summary>
        public bool IsWindowsToGo
        {
            get { return _isWindowsToGo; }
            set
            {
                if (_isWindowsToGo == value) 
                    return;

                _isWindowsToGo = value;

                GetWindowsOsList();

                if (_isWindowsToGo)
                {
                    CreateBootTypeEnumForWinToGo();

                    BootTypeItem = BootTypeEnum.FirstOrDefault(item => item.Value == BootType.MBRUEFIBIOS);
                }
                else
                {
                    CreateBootTypeEnum(false);

                    BootTypeItem = BootTypeEnum.FirstOrDefault(item => item.Value == BootType.GPTUEFI);
                }

                OnPropertyChanged("IsWindowsToGo");
                OnPropertyChanged("IsVisibleControls");
                OnPropertyChanged("IsVisibleOSVersion");
                //BUG#9520 - also update FS, so the Label validation while go next page will work fine
                OnPropertyChanged("FileSystem");
                OnPropertyChanged("DriveLabel");
            }
        }

        public bool IsVisibleControls
        {
            get { return IsRaspImage; }
        }

        /// <summary>
        /// The edition picker shows only in Windows To Go mode and when at least one edition was
        /// read.
        /// </summary>
        public bool IsVisibleOSVersion
        {
            get { return IsWindowsToGo && OSesList != null && OSesList.Count > 0; }
        }

        public bool IsLinuxImage
        {
            get { return _isLinuxImage; }
            set
            {
                if (_isLinuxImage == value) 
                    return;

                _isLinuxImage = value;
                // Like the Raspberry flag, a change resets the USB type to Installation, leaving
                // Windows To Go mode.
                UsbTypeItem = UsbTypeEnum[0];
                //BUG 12178. If it is Linux, do not allow user to select NTFS
                CheckFormatCondition();

                OnPropertyChanged("IsLinuxImage");
                OnPropertyChanged("CanWindowsToGo");
                OnPropertyChanged("DriveLabel");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool IsRaspImage
        {
            get { return _isRaspImage; }
            set
            {
                if (_isRaspImage == value) 
                    return;

                _isRaspImage = value;
                UsbTypeItem = UsbTypeEnum[0];

                OnPropertyChanged("IsRaspImage");
                OnPropertyChanged("CanWindowsToGo");
                OnPropertyChanged("IsVisibleControls");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Because Linux images report an empty label, CheckLabel validates an empty string for
        /// them and the NTFS and FAT32 length limits cannot fail.
        /// </summary>
        public override string DriveLabel
        {
            get { return IsLinuxImage ? "" : base.DriveLabel; } //return empty string if selected image is - Linux. In others cases - return base implementation
            set { base.DriveLabel = value; }
        }

        // Constructors
        public WriteBootImageToUSBVM(DTWizardBase wizard)
            : base(wizard)
        {
            IsFormatting = true;
            // Set before the file system so CheckFormatCondition runs once during construction;
            // CheckIsWindowsImage later sets it from the chosen image.
            IsWindowImage = true; //set true here to set NTFS fs type initially for Windows images. Wait that init happens before CheckIsWindowsImage call
            FileSystem = HDDFS.NTFS;

            // GPTUEFI is the initial boot type; later image and mode changes may replace it.
            BootTypeItem = BootTypeEnum.FirstOrDefault(item => item.Value == BootType.GPTUEFI);
            Password = "";
        }

        #region Validation

        /// <summary>
        /// Runs the base checks first without resetting their error state, then the page rules,
        /// each setting ErrorText, and often ErrorMessageImage, before returning false. When the
        /// wizard is neither unlocked nor fully unlocked, no rule is checked and true is returned.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // if acceess or features is locked then do not validate wizard
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            if (!base.CanMoveToNextPage(notifyLinkedModel: notifyLinkedModel, resetErrorState: false))
            {
                return false;
            }

            // Run as admin should be checked in parent class
            // but Bug #19574 requires more strict validation, so check UAC here again too:
            if (!UACHelper.IsAdministrator && !UACHelper.IsWindows8OrHigher() && !UACHelper.IsUACTurnedOn())
            {
                // Blocks a non-administrator only when the system is older than Windows 8 and UAC
                // is off.
                ErrorText.TranslationId = 10040;
                ErrorMessageImage = MessageBoxImage.Exclamation;
                ErrorDescription.TranslationId = 8773;
                return false;
            }

            if (!WizardPageValidations.IsPathParamsForExistingImageValid<WriteBootImageToUSBVM>(this))
            {
                return false;
            }

            // validate image type
            string providedImageExtension = Path.GetExtension(_imagePath.Trim().ToLower());
            // The extension is compared trimmed and lower-cased: images flagged as Raspberry must
            // end in .img, all others in .iso. Since CheckIsRaspImage flags every .img, "A.ISO "
            // passes as .iso while "x.bin" fails.
            if (IsRaspImage && providedImageExtension != ".img"
                || !IsRaspImage && providedImageExtension != ".iso")
            {
                ErrorText.TranslationId = 6299;
                ErrorMessageImage = MessageBoxImage.Exclamation;
                return false;
            }

            // A Windows setup image the engine did not report as UEFI capable may not use GPTUEFI
            // or MBRUEFI; Windows To Go mode is exempt.
            if (IsWindowImage && _isWindowsUEFI == false && !IsWindowsToGo)
            {
                //BUG#16121 Disable UEFI booting for Windows setup image
                if (BootTypeItem.Value == BootType.GPTUEFI || BootTypeItem.Value == BootType.MBRUEFI)
                {
                    ErrorText.TranslationId = 6308;
                    ErrorMessageImage = MessageBoxImage.Exclamation;
                    return false;
                }
            }

            if (!CheckLabel())
                return false;

            // The engine checks the image against the device's free space. The loop repeats for
            // any result other than failure, success or invalid password; an invalid password
            // passes here because the password is asked for in MoveNextPageCommandExecute.
            long sz = CurrentPhysicalDevice.Value.TotalFreeSpace;
            MountResult checkResult = MountResult.mrFailed;

            do
            {
                EngineHelper.DaemonEngine.GetMediaManager().CheckImageFile(ImagePath, Password, sz, out checkResult);

                if (checkResult == MountResult.mrFailed)
                {
                    ErrorText.TranslationId = 8147;
                    return false;
                }
            } while (checkResult != MountResult.mrInvalidPassword && checkResult != MountResult.mrSuccess);

            // Past this point validation succeeds, so ErrorText carries an informational message
            // rather than an error.
            ErrorText.TranslationId = 6167;
            ErrorMessageImage = MessageBoxImage.Information;


            // 16 * 1000 * 1000 * 1000L is 16,000,000,000 bytes; a smaller device with a Windows
            // image in Windows To Go mode only turns the message into a warning and does not block
            // the page.
            if (CurrentPhysicalDevice.Value.TotalSize < 16 * 1000 * 1000 * 1000L && IsWindowImage
                && UsbTypeItem.Value == UsbType.WindowsToGo)
            {
                ErrorMessageImage = MessageBoxImage.Exclamation;
                ErrorText.TranslationId = 6297;
            }

            // The base check runs again, now notifying the linked model, while keeping the message
            // set above.
            return base.CanMoveToNextPage(notifyLinkedModel: true, resetErrorState: false);
        }

        /// <summary>
        /// Validates DriveLabel for all images except Raspberry ones. Validators returns 0 for a
        /// valid label, otherwise a translation id used as the error text. The length limit follows
        /// the file system: a 12-character label passes under NTFS, limit 32, but fails under
        /// FAT32, limit 11.
        /// </summary>
        private bool CheckLabel()
        {
            if (!IsRaspImage)
            {
                var result = Validators.ValidateVHDLabel(DriveLabel);
                if (result != 0)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = result;
                    return false;
                }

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
            }
            return true;
        }

        /// <summary>
        /// Runs when Next is pressed. The license and feature checks come first; a false feature
        /// state means the wizard has already closed.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense(false, false);
            if (!Wizard.CheckFeatureState()) return false; // If False -> Wizard closed

            MountResult OpenImageResult = MountResult.mrFailed;
            string newImagePath;
            // Check UNC path
            if (GetUNCPath(ImagePath, out newImagePath))
            {
                // The field is set, not the property: the setter would put the USB type and boot
                // type back to their defaults, losing the user's choices for the same image.
                _imagePath = newImagePath;
            }

            // Repeats the image check until it succeeds: failure shows an error and stays on the
            // page, an invalid password opens the password dialog and retries with the entered
            // password, and closing that dialog without OK stays on the page.
            do
            {
                long sz = CurrentPhysicalDevice.Value.TotalFreeSpace;
                EngineHelper.DaemonEngine.GetMediaManager().CheckImageFile(ImagePath, Password, sz, out OpenImageResult);

                if (OpenImageResult == MountResult.mrFailed)
                {
                    DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(8147), MessageBoxButton.OK, MessageBoxImage.Error, null);
                    return false;
                }

                if (OpenImageResult == MountResult.mrInvalidPassword)
                {
                    var devPasswordRequestWindow = new DevicePasswordRequest {Owner = Application.Current.MainWindow};
                    devPasswordRequestWindow.ShowDialog();

                    if (devPasswordRequestWindow != null && devPasswordRequestWindow.WindowResult != MessageBoxResult.OK)
                        return false;

                    Password = devPasswordRequestWindow.Password;
                }
            } while (OpenImageResult != MountResult.mrSuccess);

            // Space checks are skipped for Raspberry images; an exceeded-space panel state blocks
            // the page outright.
            if (!_isRaspImage && (InfoPanelStatus == DiscInfoPanelStatus.ExceededSpaceShow))
            {
                DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(4438), MessageBoxButton.OK, MessageBoxImage.Error, null);
                return false;
            }

            // Bug #13245
            if (!_isRaspImage && (PlannedSpace * 1.07 > MaxSpace))
            {
                // Asks for confirmation when the image plus 7% exceeds the available space:
                // PlannedSpace 10,000 MB gives 10,700 MB, so a MaxSpace of 10,500 MB raises the
                // question and answering No stays on the page.
                var result1 = DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(8798), MessageBoxButton.YesNo, MessageBoxImage.Question,
                   null);

                if (result1 == MessageBoxResult.No)
                    return false;
            }

            return base.MoveNextPageCommandExecute();
        }

        #endregion

        #region private

        /// <summary>
        /// Reads the Windows editions of the current ImagePath through the engine and wraps each as
        /// an OSItem labelled by its name. The first edition becomes SelectedOS; an empty list or
        /// no list leaves SelectedOS null.
        /// </summary>
        private void GetWindowsOsList()
        {
            EngineHelper.DaemonEngine.GetMediaManager().GetWindowsOsListFromImage(ImagePath, out IOSesList osesList);

            if (osesList != null)
            {
                _OSesList = new ObservableCollection<ViewModelItem<OSItem?>>();

                for(int i=0; i<osesList.Count; i++)
                {
                    string pName;
                    int pIndex;
                    int pMajor;
                    int pMinor;
                    osesList.GetItem(i, out pName, out pIndex, out pMajor, out pMinor);
                    _OSesList.Add(new ViewModelItem<OSItem?>(pName, new OSItem() { name = pName, index = pIndex, majorversion = pMajor, minorversion = pMinor }));
                }

                if (osesList.Count > 0)
                {
                    SelectedOS = _OSesList[0];
                }
                else
                {
                    SelectedOS = null;
                }
            }
            else
            {
                SelectedOS = null;
            }

            OnPropertyChanged("OSesList");
            OnPropertyChanged("IsVisibleOSVersion");
        }

        private void CheckIsWindowsImage()
        {
            // The engine reports both flags as integers, where any non-zero value means true.
            EngineHelper.DaemonEngine.GetMediaManager().IsWindowsImage(ImagePath, out int isWindows, out int isWindowsUEFI);

            _isWindows = (isWindows != 0);
            _isWindowsUEFI = (isWindowsUEFI != 0);

            _isWindows10Image = false;

            // Assigning IsWindowImage may run CheckFormatCondition; the edition list is then read
            // only for Windows images, and _isWindows10Image is judged from the first edition
            // alone.
            IsWindowImage = _isWindows;
            if (_isWindows)
            {
                GetWindowsOsList();
                if (_OSesList != null && _OSesList.Count > 0)
                {
                    if (_OSesList[0].Value.Value.majorversion >= 10)
                    {
                        _isWindows10Image = true;
                    }
                }
            }

        }

        private void CheckIsRaspImage()
        {
            // Any .img file is treated as a Raspberry Pi image; any other extension clears the flag.
            IsRaspImage = Path.GetExtension(_imagePath.Trim().ToLower()) == ".img";
        }

        /// <summary>
        /// Stores the image file size as PlannedSpace for the space checks in
        /// MoveNextPageCommandExecute. Any exception from the engine or from reading the info sets
        /// PlannedSpace to 0, which does not trigger the 7% space question.
        /// </summary>
        private void RecalculateImageSize()
        {
            IImageInfo imageInfo;
            try
            {
                EngineHelper.DaemonEngine.GetImageInfo(ImagePath, out imageInfo);

                if (imageInfo != null && imageInfo.ImageValidation == ImageValidation.ivNetImage)
                {
                    imageInfo.RefreshValidation(1); // calculate 1gb to speed up
                }

                PlannedSpace = imageInfo.FileSize;
            }
            catch (Exception)
            {
                PlannedSpace = 0;
            }

        }

        #endregion

        /// <summary>
        /// UAC is required for Next under the same unlock condition that makes CanMoveToNextPage
        /// validate at all.
        /// </summary>
        public override bool NextButtonUacRequired => Wizard.IsWizardUnlocked || Wizard.FullyUnlocked;
        #region Nested type: OSItem

        /// <summary>
        /// Equality compares name and index only, so two entries with the same name and index but
        /// different versions compare equal.
        /// </summary>
        public struct OSItem
        {
            public string name;
            public int index;
            public int majorversion;
            public int minorversion;

            public static bool operator ==(OSItem item1, OSItem item2)
            {
                return (item1.name == item2.name) && (item1.index == item2.index);
            }

            public static bool operator !=(OSItem item1, OSItem item2)
            {
                return (item1.name != item2.name) || (item1.index != item2.index);
            }
        }

        #endregion

        public bool IsCreatorsUpdateOrHigher()
        {
            return Environment.OSVersion.Version.Build >= 15063; // Windows 10 Creators Update
        }

        /// <summary>
        /// Both space legends stay hidden on this page whatever the state.
        /// </summary>
        public Visibility VisibilityUsedSpaceLegend => Visibility.Collapsed;

        public Visibility VisibilityFreeSpaceLegend => Visibility.Collapsed;
    }
}
