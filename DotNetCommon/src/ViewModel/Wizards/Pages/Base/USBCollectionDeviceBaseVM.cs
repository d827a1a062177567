/*
 * View model for a wizard page that selects a USB drive, checks that it is usable, and drives a
 * disc-usage graphic. Selecting a device, changing IsFormatting or changing PlannedSpace each call
 * SetDiscInfoStatus. That method recomputes FreeSpace and UsedSpace and picks an InfoPanelStatus,
 * whose setter raises change notices for every display property through
 * RefreshDeviceGraphicalInfo. The Visibility and string properties hold no state: they are
 * computed on read from that status and the space values. CanMoveToNextPage gates the Next step
 * and can switch IsFormatting on as a side effect.
 */
using DotNetCommon.Enums;
using DotNetCommon.Interfaces;

using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DTLiteHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

namespace DotNetCommon.ViewModel.Wizards.Pages.Base
{
    public class USBCollectionDeviceBaseVM : USBDeviceBaseVM, IDeviceGraphicalInfo, INotifyPropertyChanged, IDriveFormatting
    {
        private bool _isFormatting;
        public bool IsFormatting
        {
            get
            {
                return _isFormatting;
            }
            // Raises NextIsEnabled and NextButtonUacRequired because the base class's answers
            // depend on this flag. It then recomputes the panel, because formatting counts the
            // used space as zero.
            set
            {
                if (_isFormatting == value)
                    return;
                _isFormatting = value;
                OnPropertyChanged("IsFormatting");
                OnPropertyChanged("NextIsEnabled");
                OnPropertyChanged("NextButtonUacRequired");
                SetDiscInfoStatus();
            }
        }

        private string _driveLabel;
        public virtual string DriveLabel
        {
            get
            {
                return _driveLabel;
            }
            set
            {
                if (_driveLabel == value)
                    return;
                _driveLabel = value;
                OnPropertyChanged("DriveLabel");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Both collections are built on first read and then reused, so bindings keep seeing the
        /// same instance until CreateBootTypeEnum or CreateBootTypeEnumForWinToGo replaces the boot
        /// list.
        /// </summary>
        private ObservableCollection<HDDFS> _fsAvailable;
        private ObservableCollection<ViewModelItem<BootType>> _bootTypeEnum;
        public IEnumerable<ViewModelItem<BootType>> BootTypeEnum
        {
            get
            {
                // The first read builds the full three-entry list; subclasses can call the Create
                // methods earlier to choose a different set.
                if (_bootTypeEnum == null)
                    CreateBootTypeEnum(false);
                return _bootTypeEnum;
            }
        }

        public IEnumerable<HDDFS> FSAvailable
        {
            get
            {
                // Lists every HDDFS value once and keeps the same collection for later bindings.
                // ctDEF, which makes no file system, is left out.
                return _fsAvailable ?? (_fsAvailable = new ObservableCollection<HDDFS>(Enum.GetValues(typeof(HDDFS)).Cast<HDDFS>().Where(fs => fs != HDDFS.ctDEF)));
            }
        }

        /// <summary>
        /// The getter reads the base field directly. The setter keeps the base behaviour and then
        /// refreshes the disc panel for the new device.
        /// </summary>
        public override ViewModelItem<UsbInfo> CurrentPhysicalDevice
        {
            set
            {
                base.CurrentPhysicalDevice = value;
                SetDiscInfoStatus();
            }
            get
            {
                return _currentPhysicalDevice;
            }
        }
        public USBCollectionDeviceBaseVM(DTWizardBase wizard)
            : base(wizard)
        {
            // The field starts as null, which differs from "", so this assignment runs the setter
            // and raises DriveLabel and NextIsEnabled.
            DriveLabel = "";
            // The usage sentence is built from a localized format string, so a language change
            // must re-raise it even when no sizes changed.
            JalraLia.NET.Common.Localization.TranslationManager.Instance.LanguageChanged += delegate { OnPropertyChanged("DT10YouAreUsingSpaceStr"); };
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // No selection, or an entry without a UsbInfo, blocks the page. The message depends on
            // whether WMI device detection is available.
            if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
            {
                if (IsWmiAvailiable)
                {
                    ErrorText.TranslationId = 8324; //"Please insert and select your USB device to Window To Go"
                    ErrorMessageImage = MessageBoxImage.Error;
                }
                else
                {
                    ErrorText.TranslationId = 8799; //"Automatic detection of the USB drive is currently not available. Please use advanced mode"
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorDescription.TranslationId = 8800; //It is auto detection mechanism is a part of a broken WMI component\nRemoving of the added advanced source will solve this issue.
                }
                return false;
            }

            if (CurrentPhysicalDevice.Value.IsReadOnly)
            {
                ErrorText.TranslationId = 6298; //"Device is locked from writing"
                ErrorMessageImage = MessageBoxImage.Exclamation;
                return false;
            }
            // A drive that is not ready, or is not already FAT32 or NTFS (compared
            // case-insensitively), must be formatted, so IsFormatting is forced on. Nothing here
            // turns it back off.
            if (!CurrentPhysicalDevice.Value.IsReady ||
                !(CurrentPhysicalDevice.Value.DriveFormat.ToLower() == "fat32" || CurrentPhysicalDevice.Value.DriveFormat.ToLower() == "ntfs"))
            {
                IsFormatting = true;
            }

            // The size limit applies only when the drive will be formatted as FAT32. The limit is
            // 34340000000 bytes of TotalSize, so a drive that stays NTFS, or is not being
            // formatted, skips this check.
            if (IsFormatting && this.FileSystem == HDDFS.FAT32 && CurrentPhysicalDevice.Value.TotalSize > 34340000000L)
            {

                ErrorMessageImage = MessageBoxImage.Exclamation;
                ErrorText.TranslationId = 8789;//2.2.8 drive size should be less or equal than 32 GB
                return false;
            }

            // Only after the device checks pass do the base class's own checks run, with the
            // caller's flags passed through.
            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        DiscInfoPanelStatus _discInfoPanelStatus;
        public DiscInfoPanelStatus InfoPanelStatus
        {
            get
            {
                return _discInfoPanelStatus;
            }
            // There is no equality check, so every assignment re-raises all display properties,
            // even when the status is unchanged.
            set
            {
                _discInfoPanelStatus = value;
                RefreshDeviceGraphicalInfo();
            }
        }


        /// <summary>
        /// Covers every property the disc graphic binds to. A new derived display property must be
        /// added here, or the view will not update when the status changes.
        /// </summary>
        public void RefreshDeviceGraphicalInfo()
        {
            OnPropertyChanged("VisibilityNoDeviceFill");
            OnPropertyChanged("VisibilityEmptyDeviceFill");
            OnPropertyChanged("VisibilityUsedSpaceFill");
            OnPropertyChanged("VisibilityPlannedSpaceFill");
            OnPropertyChanged("VisibilityExceededSpaceFill");
            OnPropertyChanged("VisibilityLegend");
            OnPropertyChanged("VisibilityFreeSpaceLegend");
            OnPropertyChanged("VisibilityUsedSpaceLegend");
            OnPropertyChanged("VisibilityPlannedSpaceLegend");
            OnPropertyChanged("VisibilityExceededSpaceLegend");
            OnPropertyChanged("PlannedSpacePercentage");
            OnPropertyChanged("UsedSpacePercentage");
            OnPropertyChanged("AvailableSpaceStr");
            OnPropertyChanged("UsedSpaceStr");
            OnPropertyChanged("PlannedSpaceStr");
            OnPropertyChanged("ExceededSpaceStr");
            OnPropertyChanged("MediaTypeStr");
            OnPropertyChanged("MediaSizeStr");
            OnPropertyChanged("FileSystemStr");
            OnPropertyChanged("DT10YouAreUsingSpaceStr");
        }

        /// <summary>
        /// A device entry whose DisplayName equals the localized text 8324 counts as no device, the
        /// same as a null entry.
        /// </summary>
        protected virtual void SetDiscInfoStatus()
        {
            if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null || CurrentPhysicalDevice.DisplayName == DTLocalization.GetString(8324))
            {
                InfoPanelStatus = DiscInfoPanelStatus.NoDisc;
                FreeSpace = 0;
                UsedSpace = 0;
            }
            else
            {
                UsbInfo currentDisc = CurrentPhysicalDevice.Value;
                FreeSpace = currentDisc.AvailableFreeSpace;
                // A drive that will be formatted loses its current contents, so it shows no used
                // space.
                if (IsFormatting)
                    UsedSpace = 0;
                else
                    UsedSpace = currentDisc.TotalSize - FreeSpace;
                // Branch order matters: empty wins, then overflow, then planned, then used.
                // Example: TotalSize 16 GB, 4 GB used, PlannedSpace 14 GB gives ExceededSpace 2
                // GB, so the status is ExceededSpaceShow even though PlannedSpace is also above
                // zero. When no branch matches, the previous status stays.
                if ((currentDisc.AvailableFreeSpace == currentDisc.TotalSize || IsFormatting) && PlannedSpace == 0)
                {
                    InfoPanelStatus = DiscInfoPanelStatus.EmptyDiscShow;
                }
                else if (ExceededSpace > 0)
                {
                    InfoPanelStatus = DiscInfoPanelStatus.ExceededSpaceShow;
                }
                else
                    if (PlannedSpace > 0)
                {
                    InfoPanelStatus = DiscInfoPanelStatus.PlannedShow;
                }
                else if (PlannedSpace == 0 && UsedSpace > 0)
                {
                    InfoPanelStatus = DiscInfoPanelStatus.UsedSpaceShow;
                }
            }
        }

        public Visibility VisibilityFinalized
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        public Visibility VisibilityNoDeviceFill
        {
            get
            {
                return InfoPanelStatus == DiscInfoPanelStatus.NoDisc ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public Visibility VisibilityCustomDeviceFill
        {
            get
            {
                return Visibility.Hidden;
            }
        }
        /// <summary>
        /// Draws the empty drive as the background layer under the used and planned fills. It is
        /// hidden only for NoDisc and for the exceeded state.
        /// </summary>
        public Visibility VisibilityEmptyDeviceFill
        {
            
            get
            {
                return InfoPanelStatus == DiscInfoPanelStatus.EmptyDiscShow ||
                InfoPanelStatus == DiscInfoPanelStatus.UsedSpaceShow ||
                InfoPanelStatus == DiscInfoPanelStatus.PlannedShow ? Visibility.Visible : Visibility.Hidden;
            }
        }
        /// <summary>
        /// While formatting, the planned view hides the used fill, because the existing data will
        /// be wiped.
        /// </summary>
        public Visibility VisibilityUsedSpaceFill
        {
            get
            {
                return InfoPanelStatus == DiscInfoPanelStatus.UsedSpaceShow ||
                (InfoPanelStatus == DiscInfoPanelStatus.PlannedShow && !IsFormatting) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility VisibilityPlannedSpaceFill
        {
            get
            {
                return InfoPanelStatus == DiscInfoPanelStatus.PlannedShow ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility VisibilityExceededSpaceFill
        {
            get
            {
                return InfoPanelStatus == DiscInfoPanelStatus.ExceededSpaceShow ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// The legend appears only when the wizard reports itself unlocked.
        /// </summary>
        public Visibility VisibilityLegend
        {
            get
            {
                return Wizard.IsWizardUnlocked ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility VisibilityFreeSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }
        public Visibility VisibilityUsedSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }
        public Visibility VisibilityPlannedSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }
        public Visibility VisibilityExceededSpaceLegend
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public string MediaTypeStr
        {
            get
            {
                if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
                    return null;
                // Falls back to a fixed label when the device has no friendly name.
                return CurrentPhysicalDevice.Value.FriendlyName == null ? "USB Unknown" : CurrentPhysicalDevice.Value.FriendlyName;
            }
        }

        public string MediaSizeStr
        {
            get
            {
                if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
                    return null;
                return EngineHelper.GetFileSizeString(MaxSpace);
            }
        }

        public string FileSystemStr
        {
            get
            {
                if (CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null)
                    return null;
                return CurrentPhysicalDevice.Value.DriveFormat;
            }
        }
        public virtual string AvailableSpaceStr
        {
            get
            {
                return EngineHelper.GetFileSizeString(AvailableSpace);
            }
        }

        public virtual string PlannedSpaceStr
        {
            get
            {
                return EngineHelper.GetFileSizeString(PlannedSpace);
            }
        }

        /// <summary>
        /// ExceededSpace is negative whenever the plan fits, so it is clamped to zero for display.
        /// </summary>
        public virtual string ExceededSpaceStr
        {
            get
            {
                long val = ExceededSpace;
                if (val < 0)
                    val = 0;
                return EngineHelper.GetFileSizeString(val);
            }
        }

        public virtual string UsedSpaceStr
        {
            get
            {
                return EngineHelper.GetFileSizeString(UsedSpace);
            }
        }

        /// <summary>
        /// Available space is what remains after the plan. A drive being formatted offers its full
        /// size; otherwise only its current free space counts. Example: formatting a 16 GB drive
        /// with 10 GB planned gives 6 GB. The result never goes below zero.
        /// </summary>
        public long AvailableSpace
        {
            get
            {
                long free = IsFormatting ? MaxSpace : FreeSpace;
                var res = free - PlannedSpace;
                if (res <= 0)
                    return 0;
                return res;
            }
        }

        long _plannedSpace;
        public virtual long PlannedSpace
        {
            get
            {
                return _plannedSpace;
            }
            set
            {
                if (_plannedSpace == value)
                    return;
                // The status is recomputed before the notices go out, so bindings that read
                // InfoPanelStatus-based properties see the new plan.
                _plannedSpace = value;
                SetDiscInfoStatus();
                OnPropertyChanged("PlannedSpace");
                OnPropertyChanged("PlannedSpaceStr");
                OnPropertyChanged("ExceededSpace");
                OnPropertyChanged("ExceededSpaceStr");
                OnPropertyChanged("AvailableSpace");
                OnPropertyChanged("AvailableSpaceStr");
                OnPropertyChanged("NextIsEnabled");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        /// <summary>
        /// Positive means the plan plus existing data does not fit. Example: used 4 GB plus planned
        /// 6 GB on a 16 GB drive gives -6 GB.
        /// </summary>
        public virtual long ExceededSpace
        {
            get
            {
                return PlannedSpace + UsedSpace - MaxSpace;
            }
        }

        long _freeSpace;
        public long FreeSpace
        {
            get { return _freeSpace; }
            set
            {
                // This setter does not recompute the panel status. SetDiscInfoStatus is the caller
                // that keeps FreeSpace consistent with the device.
                if (_freeSpace == value)
                    return;
                _freeSpace = value;
                OnPropertyChanged("FreeSpace");
                OnPropertyChanged("AvailableSpaceStr");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        long _usedSpace;
        public long UsedSpace
        {
            get { return _usedSpace; }
            set
            {
                if (_usedSpace == value)
                    return;
                _usedSpace = value;
                OnPropertyChanged("UsedSpace");
                OnPropertyChanged("UsedSpaceStr");
                OnPropertyChanged("NextIsEnabled");
                OnPropertyChanged("DT10YouAreUsingSpaceStr");
            }
        }

        /// <summary>
        /// TotalSize of the selected drive, or 0 with no device. This is the denominator of both
        /// percentages.
        /// </summary>
        public long MaxSpace
        {
            get
            {
                return (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null) ?
                    CurrentPhysicalDevice.Value.TotalSize : 0;

            }
        }

        /// <summary>
        /// Cumulative value: it includes used space, so the planned bar starts at zero and covers
        /// the used bar. Example: used 4 GB and planned 6 GB on 16 GB gives 62.5.
        /// </summary>
        public double PlannedSpacePercentage
        {
            get
            {
                return (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null) ?
                    ((double)(PlannedSpace + UsedSpace) / MaxSpace) * 100 : 0;

            }
        }

        public double UsedSpacePercentage
        {
            get
            {
                return (CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null) ?
                    ((double)UsedSpace / MaxSpace) * 100 : 0;

            }
        }

        /// <summary>
        /// Builds the boot scheme choices in a fixed order. UEFIOnly removes index 1, which relies
        /// on MBR + BIOS staying second in this list.
        /// </summary>
        protected void CreateBootTypeEnum(bool UEFIOnly = false)
        {
            _bootTypeEnum = new ObservableCollection<ViewModelItem<BootType>> {
                new ViewModelItem<BootType>("GPT + UEFI", BootType.GPTUEFI),                               
                new ViewModelItem<BootType>("MBR + BIOS", BootType.MBRBIOS),               
                new ViewModelItem<BootType>("MBR + UEFI", BootType.MBRUEFI),                               
            };
            if (UEFIOnly)
                _bootTypeEnum.RemoveAt(1);
            OnPropertyChanged("BootTypeEnum");
        }

        /// <summary>
        /// Replaces the list with a single combined entry. The change notice lets bound selectors
        /// pick up the new instance.
        /// </summary>
        protected void CreateBootTypeEnumForWinToGo()
        {
            _bootTypeEnum = new ObservableCollection<ViewModelItem<BootType>> {
                new ViewModelItem<BootType>("MBR + BIOS + UEFI", BootType.MBRUEFIBIOS),                                              
            };
            OnPropertyChanged("BootTypeEnum");
        }

        /// <summary>
        /// Fills the localized format with two sizes: the total of used plus planned space (or the
        /// planned space alone while formatting, since used space will be wiped) and the drive
        /// size.
        /// </summary>
        public string DT10YouAreUsingSpaceStr
        {
            get
            {
                return string.Format(DTLocalization.GetString(8978),
                    EngineHelper.GetFileSizeString(!IsFormatting ? UsedSpace + PlannedSpace : PlannedSpace),
                    EngineHelper.GetFileSizeString(MaxSpace))
                    ;
            }
        }
    }
}
