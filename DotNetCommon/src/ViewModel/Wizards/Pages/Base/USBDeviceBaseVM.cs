/*
 * Builds and maintains the list of removable and USB disk volumes that a wizard page offers, plus
 * the file-system choice that depends on the selected volume's size. Showing the page subscribes
 * to disk add/remove events and starts a background scan; hiding it unsubscribes. Each scan first
 * installs a placeholder list on the main dispatcher, then walks WMI from physical disk to
 * partition to logical disk, building one UsbInfo per volume. A second dispatcher pass turns those
 * into labelled items, sorts them by letter and restores the earlier selection by Id. Selecting a
 * device recomputes FAT32 compatibility and may force NTFS.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;


namespace DotNetCommon.ViewModel.Wizards.Pages.Base
{
    /// <summary>
    /// Wizard page view model for picking a USB target volume and its file system.
    /// </summary>
    public class USBDeviceBaseVM : DTWizardPageBaseVM
    {
        #region Fields
        
        private bool _isWmiAvailiable;
        
        private RelayCommand _refreshDevices;
        /// <summary>
        /// Replaced wholesale by each scan rather than edited in place, so bindings see one
        /// PhysicalDevices change per phase.
        /// </summary>
        private ObservableCollection<ViewModelItem<UsbInfo>> _physicalDevices;
        /// <summary>
        /// Protected so derived pages can set the selection directly without running
        /// CheckFormatCondition or raising notifications.
        /// </summary>
        protected ViewModelItem<UsbInfo> _currentPhysicalDevice;
        private bool _isFat32Compatible;
        private HDDFS _fileSystem;

        #endregion

        #region Properties
        //
        // check if WMI is availiable.
        // if its not, we go into mode where user can enter a device location manually
        // 


        /// <summary>
        /// Is WMI availiable. if its not, user can always write a path manually
        /// </summary>
        public bool IsWmiAvailiable
        {
            get { return _isWmiAvailiable; }
            set
            {
                if (_isWmiAvailiable == value)
                {
                    return;
                }

                _isWmiAvailiable = value;
                OnPropertyChanged("IsWmiAvailiable");
            }
        }

        /// <summary>
        /// search for devices again
        /// </summary>
        public ICommand RefreshDevicesCommand
        {
            get
            {
                // Created on first access and then reused, so every binding gets the same command
                // instance.
                return _refreshDevices ??
                       (_refreshDevices = new RelayCommand(Refresh, RefreshDevicesCanExecute));
            }
        }

        private bool RefreshDevicesCanExecute()
        {
            // Refreshing is never blocked.
            return true;
        }

        /// <summary>
        /// List of USB devices
        /// </summary>
        public ObservableCollection<ViewModelItem<UsbInfo>> PhysicalDevices
        {
            get { return _physicalDevices; }
            set
            {
                if (_physicalDevices == value)
                {
                    return;
                }

                _physicalDevices = value;
                OnPropertyChanged("PhysicalDevices");
            }
        }

        /// <summary>
        /// Current selected drive. 
        /// Can contain either valid <see cref="UsbInfo"/> with valid drive
        /// or null with <see cref="DriveInfo"/> with no drive
        /// ( <c>IsReady == false</c> )
        /// </summary>
        public virtual ViewModelItem<UsbInfo> CurrentPhysicalDevice
        {
            get { return _currentPhysicalDevice; }
            set
            {
                if (_currentPhysicalDevice == value)
                {
                    return;
                }

                _currentPhysicalDevice = value;
                // Runs before the notifications below, so handlers of CurrentPhysicalDevice
                // already see the updated FileSystem and IsFat32Compatible.
                CheckFormatCondition();

                OnPropertyChanged("CurrentPhysicalDevice");
                // Raised so the wizard re-evaluates its Next button whenever the selection
                // changes.
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public virtual void CheckFormatCondition()
        {
            // A null device or null Value makes the lifted comparison false, so the placeholder
            // entries land in the FAT32-compatible branch. For example, a volume with TotalSize
            // 64,000,000,000 exceeds the limit and is switched to NTFS.
            if (CurrentPhysicalDevice?.Value?.TotalSize > 34340000000)
            {
                FileSystem = HDDFS.NTFS;
                IsFat32Compatible = false;
            }
            else
            {
                // FileSystem is not reset here, so a value forced to NTFS by a larger device stays
                // NTFS after switching to a smaller one.
                IsFat32Compatible = true;
            }
        }

        /// <summary>
        ///     Is FAT32 compatible
        /// </summary>
        public bool IsFat32Compatible
        {
            get { return _isFat32Compatible; }
            set
            {
                if (_isFat32Compatible == value)
                {
                    return;
                }

                _isFat32Compatible = value;
                OnPropertyChanged("IsFat32Compatible");
            }
        }

        /// <summary>
        /// File system used for installing WTG
        /// </summary>
        public HDDFS FileSystem
        {
            get { return _fileSystem; }
            set
            {
                if (_fileSystem == value)
                {
                    return;
                }

                _fileSystem = value;
                OnPropertyChanged("FileSystem");
                // A file-system change can also affect whether the page may advance.
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        public USBDeviceBaseVM(DTWizardBase wizard) : base(wizard)
        {
        }

        #region Methods
        //
        // This is not actually "refreshing" -
        // we just set IsWmiAvailiable to true and re-query devices
        // 
        public override void Refresh()
        {
            // Runs the scan on a thread-pool task so the caller returns immediately; the bool
            // result is never read.
            System.Threading.Tasks.Task<bool>.Factory.StartNew(() =>
            {
                RefreshUSBDevices();
                return true;
            });
        }

        /// <summary>
        /// Guards OnShowPage against subscribing to OnDiskAddedRemoved twice while the page stays
        /// visible.
        /// </summary>
        private bool _subscribed;

        private void OnDiskRefresh()
        {
            // Disk events arriving while another wizard page is current are ignored; the next
            // OnShowPage rescans anyway.
            if (Wizard.CurrentPage.Model == this)
            {
                RefreshUSBDevices();
            }
         }

        private void RefreshUSBDevices()
        {
            Tracer.TraceWrite("Refreshing USB devices", false);
            // Captured before the placeholder list below replaces the selection, otherwise the
            // earlier choice could not be restored.
            string previouslySelectedDeviceId = null;
            if (CurrentPhysicalDevice != null)
            {
                if (CurrentPhysicalDevice.Value != null)
                {
                    previouslySelectedDeviceId = CurrentPhysicalDevice.Value.Id;
                }
            }


            // if wizard is not unlocked - don't do anything
            if (!(Wizard.IsWizardUnlocked || Wizard.FullyUnlocked))
            {
                // Returns before any change, so a locked wizard keeps its current list and
                // selection untouched.
                return;
            }

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                // Shows a single placeholder entry with a null value while the scan runs.
                PhysicalDevices = new ObservableCollection<ViewModelItem<UsbInfo>> {new ViewModelItem<UsbInfo>(4210, null)};
                CurrentPhysicalDevice = PhysicalDevices.ElementAt(0);
            }, true);

            var TempUsbDevices = new ObservableCollection<ViewModelItem<UsbInfo>>();
            // Assumed true at the start of every scan; only an exception from the WMI walk clears
            // it.
            IsWmiAvailiable = true;

            var usbDevices=new List<UsbInfo>();

            // first, query devices via WMI. If it fails - set WmiAvailiable to false
            try
            {
                // The searcher and the drive collection hold COM handles and are released after the scan.
                using (var wmiSearcher =
                    new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB' OR MediaType='Removable Media'"))
                using (var wmiDrives = wmiSearcher.Get())
                foreach (var drive in wmiDrives)
                {
                    var wmiDrive = drive as ManagementObject;
                    if (wmiDrive == null) continue;

                    // DeviceID and Model come from the physical disk and are copied onto every
                    // volume found on it.
                    var deviceId = (string)wmiDrive["DeviceID"]; // \\.\PHYSICALDRIVEx   or   HarddiskVolumex
                    var serialNumber = (string)wmiDrive["SerialNumber"];
                    var model = (string)wmiDrive["Model"]; // friendly name (manufacturer+model)



                    // model contains some trash after "USB Device": ",  Serial 1B4799EEE6ECAD067E"
                    // remove all the trash!
                    var modelUsbStart = model.LastIndexOf("USB Device", StringComparison.InvariantCultureIgnoreCase);
                    if (modelUsbStart != -1)
                    {
                        // Example: "Kingston DataTraveler USB Device" becomes "Kingston
                        // DataTraveler"; a model without the marker is kept unchanged.
                        model = model.Remove(modelUsbStart).TrimEnd();
                    }



                    var isReadOnly = false;
                    foreach (var partitionObject in wmiDrive.GetRelated("Win32_DiskPartition"))
                    {
                        var partition = partitionObject as ManagementObject;
                        if (partition == null) continue;

                        // Decided per partition, so volumes on different partitions of one disk
                        // can report different GPT values.
                        var isGpt = false;

                        var partitionType = (string)partition["Type"];

                        if (partitionType.StartsWith("GPT"))
                        {
                            isGpt = true;
                        }



                        foreach (var logicalObject in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            var logicalDisk = logicalObject as ManagementObject;
                            if (logicalDisk == null) continue;



                            // Once any logical disk on this physical drive reports Access == 1,
                            // isReadOnly stays true for every later volume of the same drive, but
                            // volumes added before it keep false. A drive without media reports no Access
                            // and counts as writable.
                            isReadOnly = isReadOnly | ((logicalDisk["Access"] as ushort?) == 1);
                            var driveInfo = new DriveInfo((string)logicalDisk["Name"]);


                            // One entry per logical disk, so a drive with several volumes yields
                            // several entries that share the same Id.
                            var usbInfo = new UsbInfo(driveInfo) { Id = serialNumber, DeviceName = deviceId, FriendlyName = model, GPT = isGpt, IsReadOnly = isReadOnly};
                            usbDevices.Add(usbInfo);
                        }
                    }
                }
            }
            catch (Exception)
            {
                 // Any failure during the walk, including on a single odd disk, drops the whole
                 // result: entries already collected are discarded by the dispatcher block below.
                 Tracer.TraceWrite("Catched an exception when trying to query devices via WMI",false);
                // WMI is not availiable.
                IsWmiAvailiable = false;
            }
          
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                if (IsWmiAvailiable)
                {
                    // Runs on the main dispatcher because it replaces bound collections and the
                    // selection.
                    foreach (var usbDev in usbDevices)
                    {
                        if (usbDev.IsReady)
                        {
                            // Label format: volume label, drive letter without the backslash in
                            // parentheses, then free and total size.
                            TempUsbDevices.Add(new ViewModelItem<UsbInfo>(
                                usbDev.VolumeLabel +
                                " (" + usbDev.RootDirectory.ToString().Replace("\\", String.Empty) +
                                ") " + usbDev.AvailableFreeSpace.GetFileSizeString() +
                                " free of " + usbDev.TotalSize.GetFileSizeString() 
                                , usbDev));
                        }
                        else
                        {
                            // For a volume that is not ready, the size is looked up by its drive
                            // letter (first character of the root path) and also copied into both
                            // free-space fields before the label is built.
                            usbDev.NotReadyTotalSize = UnformattedDiskHelper.GetUnformattedDeviceTotalSize(usbDev.RootDirectory.ToString()[0]);
                            usbDev.NotReadyAvailableFreeSpace = usbDev.TotalSize;
                            usbDev.NotReadyTotalFreeSpace = usbDev.TotalSize;

                            TempUsbDevices.Add(new ViewModelItem<UsbInfo>(
                                                               usbDev.VolumeLabel +
                                                               " (" + usbDev.RootDirectory.ToString().Replace("\\", String.Empty) +
                                                               ") " + usbDev.AvailableFreeSpace.GetFileSizeString() +
                                                               " free of " + usbDev.TotalSize.GetFileSizeString() 
                                                               , usbDev));
                        }

                    }

                }



                // PhysicalDevices and TempUsbDevices are the same instance at this point, so
                // adding the dummy below makes it visible through PhysicalDevices and ElementAt(0)
                // finds it.
                PhysicalDevices = TempUsbDevices;
                if (PhysicalDevices.Count == 0)
                {
                    // add dummy device
                    TempUsbDevices.Add(new ViewModelItem<UsbInfo>(8324, null));
                    CurrentPhysicalDevice = PhysicalDevices.ElementAt(0);
                }
                else
                {
                    // sort them by letter
                    PhysicalDevices =
                        new ObservableCollection<ViewModelItem<UsbInfo>>(
                            TempUsbDevices.OrderBy(device => device.Value.Letter));

                    // if there were USB device selected before refresh
                    // try select it again (by id)
                    if (previouslySelectedDeviceId != null)
                    {
                        // When several volumes share the Id, the one with the lowest letter after
                        // sorting is picked.
                        var previouslyUsedDevice = PhysicalDevices.FirstOrDefault(
                            usbDev => usbDev.Value.Id == previouslySelectedDeviceId
                                );

                        if (previouslyUsedDevice != null)
                        {
                            CurrentPhysicalDevice = previouslyUsedDevice;
                            // Leaves only the dispatcher lambda, skipping the default choice of
                            // the first device.
                            return;
                        }
                    }

                    // choose first device as current device
                    CurrentPhysicalDevice = PhysicalDevices.ElementAt(0);
                }
            }, true);
        }

        public override void OnShowPage()
        {
            // Only the first show after a hide subscribes and rescans; repeated shows without a
            // hide do neither.
            if (!_subscribed)
            {
                _subscribed = true;
                EventAggregator.OnDiskAddedRemoved += OnDiskRefresh;
                Refresh();
            }
            base.OnShowPage();
        }

        public override void OnHidePage()
        {
            // Reset so the next OnShowPage subscribes again and triggers a fresh scan.
            _subscribed = false;
            EventAggregator.OnDiskAddedRemoved -= OnDiskRefresh;
            base.OnHidePage();
        }
        #endregion
    }
}
