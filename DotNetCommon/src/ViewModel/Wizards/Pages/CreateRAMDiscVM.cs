/*
 * Collects the size, file system and label for a new RAM disk, plus an optional VHD path the disk
 * is kept in sync with. Setters store through SetProperty and raise notices for the properties
 * derived from the value, so IsFormatting, IsSizeSelectionEnabled and NextIsEnabled follow the VHD
 * choice. Picking a path to an existing file passes its length to SetSize and turns formatting
 * off. CanMoveToNextPage checks the size, then the VHD path and free space, then the label;
 * MoveNextPageCommandExecute gives a new VHD its extension before the base step.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.Utils.Extensions;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Size, file system and label of a RAM disk, optionally kept in sync with a VHD file. An
    /// existing VHD brings its content and size, so the disk is then neither sized nor formatted.
    /// </summary>
    public class CreateRAMDiscVM : DTWizardPageBaseVM, ISizeSelectionControls, IDriveFormatting, IBrowseImageFileModel
    {
        /// <summary>
        /// Laid out in declaration order for the native call. It is a class rather than a struct,
        /// so the [In, Out] parameter passes it by reference and the call fills this same instance;
        /// field order and widths must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class MEMORYSTATUSEX
        {
            /// <summary>
            /// The native call needs this length filled in before it runs, so each new instance is
            /// ready to pass.
            /// </summary>
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX buffer);

        private RelayCommand _browse;
        private HDDFS _fileSystem;
        private string _driveLabel;
        private string _imagePath;
        private bool _isSyncVHD;
        private uint _size = 512;
        private SizeMeasurement _sizeMeasurement = SizeMeasurement.MB;

        public CreateRAMDiscVM(DTWizardBase wizard) : base(wizard)
        {
            // Stored GuiNamespace values, falling back to NTFS and "RamDisk"; the stored file
            // system is an int cast straight to HDDFS.
            _fileSystem = (HDDFS)RegistryHelper.GetValue("GuiNamespace", "RAMFS", (int)HDDFS.NTFS);
            _driveLabel = RegistryHelper.GetString("GuiNamespace", "RAMLabel", "RamDisk");
        }

        #region Size and format

        public uint Size
        {
            get { return _size; }
            set
            {
                if (SetProperty(ref _size, value, "Size"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public SizeMeasurement SizeMeasurement
        {
            get { return _sizeMeasurement; }
            set
            {
                if (SetProperty(ref _sizeMeasurement, value, "SizeMeasurement"))
                {
                    // The recommendation is expressed in the current unit, so it must be re-read
                    // whenever the unit changes.
                    OnPropertyChanged("ReccommendedRAM");
                    OnPropertyChanged("NextIsEnabled");
                }
            }
        }

        public bool IsSizeSelectionEnabled
        {
            get { return IsFormatting; }
        }

        /// <summary>
        /// Half the free physical memory, in the unit of SizeMeasurement.
        /// </summary>
        public uint ReccommendedRAM
        {
            get
            {
                MEMORYSTATUSEX status = new MEMORYSTATUSEX();
                if (!GlobalMemoryStatusEx(status))
                    return 0;
                // The unit's enum value is the power of 1024. E.g. 8589934592 bytes free with a
                // unit whose value is 2: 8589934592 / 2 = 4294967296, then / 1048576 = 4096.
                // Integer division drops any remainder.
                return (uint)(status.ullAvailPhys / 2 / (ulong)Math.Pow(1024, (int)SizeMeasurement));
            }
        }

        public bool IsFormatting
        {
            // False only when syncing is on and the file already exists; with syncing on and a
            // path to a missing file, the disk is still sized and formatted.
            get { return !(IsSyncVHD && SyncVHDExists); }
        }

        public HDDFS FileSystem
        {
            get { return _fileSystem; }
            set
            {
                if (SetProperty(ref _fileSystem, value, "FileSystem"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public string DriveLabel
        {
            get { return _driveLabel; }
            set
            {
                if (SetProperty(ref _driveLabel, value, "DriveLabel"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        #endregion

        #region VHD

        /// <summary>
        /// Keep the disk's content in the VHD at ImagePath.
        /// </summary>
        public bool IsSyncVHD
        {
            get { return _isSyncVHD; }
            set
            {
                if (SetProperty(ref _isSyncVHD, value, "IsSyncVHD"))
                    OnVHDChanged();
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // An unchanged path returns here, so the file length is not read again and no
                // notices are sent.
                if (!SetProperty(ref _imagePath, value, "ImagePath"))
                    return;
                // An existing VHD gives the disk its size.
                if (SyncVHDExists)
                    this.SetSize(new FileInfo(value).Length);
                OnVHDChanged();
            }
        }

        public bool SyncVHDExists
        {
            get { return !string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath); }
        }

        public ICommand BrowseCommand
        {
            get { return _browse ?? (_browse = new RelayCommand(Browse)); }
        }

        private void Browse()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = EngineHelper.GetSingleReadMaskByExtension("vhd");
            // No overwrite warning, since choosing an existing VHD is a valid outcome: the
            // ImagePath setter then passes its length to SetSize.
            dialog.OverwritePrompt = false;
            dialog.FileName = Path.GetFileName(ImagePath);
            if (dialog.ShowDialog() == true)
                ImagePath = dialog.FileName;
        }

        private void SetDefaultImagePath()
        {
            string folder = Settings.IsCustomFoldersChecked ? Settings.VHDCustomFolder : Settings.VHDLastFolder;
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(folder + "RamDisk.vhd", false);
        }

        private void OnVHDChanged()
        {
            OnPropertyChanged("SyncVHDExists");
            OnPropertyChanged("IsFormatting");
            OnPropertyChanged("IsSizeSelectionEnabled");
            OnPropertyChanged("NextIsEnabled");
        }

        #endregion

        private long SizeInBytes
        {
            // Size times 1024 to the power of the unit's enum value, computed as a double and cast
            // to long. E.g. 512 with a unit value of 2 gives 512 * 1048576 = 536870912 bytes.
            get { return (long)(Size * Math.Pow(1024, (int)SizeMeasurement)); }
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // When the wizard is neither unlocked nor fully unlocked, every check below is skipped
            // and true is returned.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            if (Size == 0)
            {
                ErrorText.TranslationId = 8505;
                ErrorMessageImage = MessageBoxImage.Error;
                return false;
            }

            if (IsSyncVHD)
            {
                if (!WizardPageValidations.IsPathParamsValid(this))
                    return false;
                // Free space equal to SizeInBytes is checked only while the VHD does not exist
                // yet.
                if (!SyncVHDExists && !WizardPageValidations.IsFileSaveAlowedSpaceValidation(this, SizeInBytes))
                    return false;
            }

            if (IsFormatting)
            {
                // Label checks run only when the disk will be formatted; a non-zero result is the
                // resource id of the message to show.
                int errorMessageResourceId = Validators.ValidateVHDLabel(DriveLabel);
                if (errorMessageResourceId != 0)
                {
                    ErrorMessageImage = MessageBoxImage.Hand;
                    ErrorText.TranslationId = errorMessageResourceId;
                    return false;
                }
                // Label limits: 32 characters for NTFS, 11 for FAT32.
                if (DriveLabel != null && DriveLabel.Count() > (FileSystem == HDDFS.FAT32 ? 11 : 32))
                {
                    // Any file system other than FAT32 is held to the 32-character limit and gets
                    // that message.
                    ErrorMessageImage = MessageBoxImage.Hand;
                    ErrorText.TranslationId = FileSystem == HDDFS.FAT32 ? 8716 : 8715;
                    return false;
                }
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override bool MoveNextPageCommandExecute()
        {
            if (!Wizard.CheckFeatureState())
                return false;

            // Only a VHD still to be created gets the .vhd extension. The new path goes through
            // the ImagePath setter, so if a file already exists under it, its length is passed to
            // SetSize as for any existing VHD.
            if (IsSyncVHD && !SyncVHDExists)
                ImagePath = EngineHelper.AddChangeExtension(ImagePath, "vhd");

            return base.MoveNextPageCommandExecute();
        }

        public override void SetDefaultValues()
        {
            // Syncing is switched off before the default path is generated, and the base defaults
            // run last.
            IsSyncVHD = false;
            SetDefaultImagePath();
            base.SetDefaultValues();
        }
    }
}
