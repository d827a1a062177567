/*
 * Lists the optical drives from the engine's device manager, reads the chosen drive's speeds and
 * the disc it holds, and offers the disc's space figures as bindable properties. Choosing a drive,
 * whether by RefreshDevices or by a binding, runs RefreshDiscInfo, which refills the speed list,
 * reads the disc type and space, and raises the derived texts. The space setters go through
 * SetSpace: a changed value raises NextIsEnabled and RefreshDeviceGraphicalInfo, so the derived
 * texts and the page's validation are read again. IsBurnMode is fixed in the constructor before
 * the first listing, because it decides both the drive filter and whether read or write speeds are
 * read. While the page is shown, a device change reported through BaseApp calls Refresh, which
 * lists the drives again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EngineLib;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages.Base
{
    /// <summary>
    /// Base of the pages that work on an optical drive: the drive list, the disc in the chosen
    /// drive with its space figures, its speeds and the disc options. In burn mode only drives
    /// that can write are listed and the speeds are write speeds; otherwise read speeds.
    /// </summary>
    public class DeviceInfo : DTWizardPageBaseVM, IPhysicalDeviceSelectionModel, IBurnSpeedSelectionModel
    {
        /// <summary>
        /// Rebuilt by RefreshDevices and never left empty: when no drive qualifies it holds one
        /// placeholder item whose Value is null.
        /// </summary>
        private readonly ObservableCollection<ViewModelItemIPhysicalDevice> _physicalDevices = new ObservableCollection<ViewModelItemIPhysicalDevice>();
        private readonly ObservableCollection<ViewModelItem<TSpeed>> _speedsCollection = new ObservableCollection<ViewModelItem<TSpeed>>();
        /// <summary>
        /// Always an item of _physicalDevices after RefreshDevices; the placeholder counts, so code
        /// reading Value must allow for null.
        /// </summary>
        private ViewModelItemIPhysicalDevice _currentPhysicalDevice;
        private ViewModelItem<TSpeed> _currentSpeed;
        private DiskType _currentDiskType;
        private RelayCommand _refreshDevicesCommand;
        /// <summary>
        /// NotDefined means no choice yet; while it stays NotDefined, NeedErase is left to be set
        /// on its own.
        /// </summary>
        private ProjectContinuationMode _currentProjectContinuationMode = ProjectContinuationMode.NotDefined;
        private bool _isRefreshing;
        private bool _needErase;
        private bool _finalize;
        private long _freeSpace;
        private long _usedSpace;
        private long _maxSpace;
        private long _plannedSpace;
        /// <summary>
        /// Set while this page is hooked to BaseApp.deviceChangedEvent, so that showing the page
        /// twice does not add the handler twice.
        /// </summary>
        private bool _subscribed;

        public DeviceInfo(DTWizardBase wizard, bool isBurnMode = false) : base(wizard)
        {
            // This must come before RefreshDevices, because the drive filter and the speed kind
            // read IsBurnMode.
            IsBurnMode = isBurnMode;
            RefreshDevices();
        }

        public bool IsBurnMode { get; private set; }

        #region Drives

        public ObservableCollection<ViewModelItemIPhysicalDevice> PhysicalDevices
        {
            get { return _physicalDevices; }
        }

        public virtual ViewModelItemIPhysicalDevice CurrentPhysicalDevice
        {
            get { return _currentPhysicalDevice; }
            set
            {
                // There is no equality check here, so assigning the same item again still reads
                // the disc again; RefreshDevices relies on this to pick up a changed disc in a
                // drive that stays chosen.
                _currentPhysicalDevice = value;
                OnPropertyChanged("CurrentPhysicalDevice");
                RefreshDiscInfo();
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            private set { SetProperty(ref _isRefreshing, value, "IsRefreshing"); }
        }

        public ICommand RefreshDevicesCommand
        {
            // Created on first use. The command calls the virtual Refresh, so a derived page's
            // Refresh override also runs, not just RefreshDevices.
            get { return _refreshDevicesCommand ?? (_refreshDevicesCommand = new RelayCommand(Refresh)); }
        }

        /// <summary>
        /// Lists the drives again. The drive chosen before stays chosen, otherwise the one last
        /// used for burning; with no drive a placeholder asks for one.
        /// </summary>
        public void RefreshDevices()
        {
            IsRefreshing = true;
            // The name is captured before the list is cleared, because the chosen item is matched
            // again by DisplayName and not by reference.
            string selectedName = CurrentPhysicalDevice != null ? CurrentPhysicalDevice.DisplayName : null;
            _physicalDevices.Clear();
            IDeviceManager deviceManager = EngineHelper.DaemonEngine.GetDeviceManager();
            for (int i = 0; i < deviceManager.GetPhysicalDevicesCount(); i++)
            {
                IPhysicalDevice device = deviceManager.GetPhysicalDevice(i);
                // The 1 is the same flag RefreshDiscInfo passes for write speeds in burn mode, so
                // in burn mode a drive that reports no write speeds is left out; in other modes
                // every drive the manager reports is listed.
                if (!IsBurnMode || device.GetDeviceInfo().GetSpeedsCount(1) > 0)
                    _physicalDevices.Add(new ViewModelItemIPhysicalDevice(device.GetName(), device));
            }
            if (_physicalDevices.Count == 0)
                _physicalDevices.Add(new ViewModelItemIPhysicalDevice(8324, null));
            // The flag drops before CurrentPhysicalDevice is set, so it does not cover the disc
            // reading that the setter starts.
            IsRefreshing = false;
            // The fallback order is the previous name, then the index saved in
            // BaseApp.CurrentDevice, then the first item. For example, with a saved index of 3 and
            // only two drives listed, ElementAtOrDefault gives null and item 0 is chosen. Index 0
            // always exists because of the placeholder.
            CurrentPhysicalDevice = _physicalDevices.FirstOrDefault(device => device.DisplayName == selectedName)
                                    ?? _physicalDevices.ElementAtOrDefault(BaseApp.CurrentDevice)
                                    ?? _physicalDevices[0];
        }

        /// <summary>
        /// The product's own virtual writable drive.
        /// </summary>
        public bool IsCurrentDeviceDTWritable
        {
            // IsVirtual returns an integer, and any nonzero value counts as true; the placeholder,
            // whose Value is null, gives false.
            get { return CurrentPhysicalDevice != null && CurrentPhysicalDevice.Value != null && CurrentPhysicalDevice.Value.IsVirtual() != 0; }
        }

        #endregion

        #region Disc

        public DiskType CurrentDiskType
        {
            get { return _currentDiskType; }
            private set { SetProperty(ref _currentDiskType, value, "CurrentDiskType"); }
        }

        public bool IsSpeedEnabled
        {
            // Empty when no drive is chosen or the drive reports no speeds of the current kind.
            get { return _speedsCollection.Count > 0; }
        }

        public ObservableCollection<ViewModelItem<TSpeed>> SpeedsCollection
        {
            get { return _speedsCollection; }
        }

        public ViewModelItem<TSpeed> CurrentSpeed
        {
            get { return _currentSpeed; }
            set { SetProperty(ref _currentSpeed, value, "CurrentSpeed"); }
        }

        /// <summary>
        /// Erase the rewritable disc before burning; the disc then counts as empty.
        /// </summary>
        public bool NeedErase
        {
            get { return _needErase; }
            set
            {
                // SetProperty returns false when the value is unchanged, so repeated assignments
                // raise nothing more.
                if (!SetProperty(ref _needErase, value, "NeedErase"))
                    return;
                OnPropertyChanged("UsedSpace");
                OnPropertyChanged("NextIsEnabled");
                RefreshDeviceGraphicalInfo();
            }
        }

        /// <summary>
        /// The erase choice is offered for a rewritable disc that holds data.
        /// </summary>
        public Visibility VisibilityNeedErase
        {
            // This reads the _usedSpace field, so an override of the virtual UsedSpace does not
            // change when the erase choice appears.
            get { return IsBurnMode && EngineHelper.IsRWDisc(CurrentDiskType) && _usedSpace != 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Close the disc after writing.
        /// </summary>
        public bool Finalize
        {
            get { return _finalize; }
            set { SetProperty(ref _finalize, value, "Finalize"); }
        }

        /// <summary>
        /// Continue the disc's data or start it anew, which means erasing it first.
        /// </summary>
        public ProjectContinuationMode CurrentProjectContinuationMode
        {
            get { return _currentProjectContinuationMode; }
            set
            {
                if (!SetProperty(ref _currentProjectContinuationMode, value, "CurrentProjectContinuationMode"))
                    return;
                // NotDefined leaves NeedErase as it was, New turns it on, and any other mode turns
                // it off.
                if (value != ProjectContinuationMode.NotDefined)
                    NeedErase = value == ProjectContinuationMode.New;
            }
        }

        /// <summary>
        /// Virtual so that derived pages can react to a new disc; RefreshDiscInfo calls it after
        /// the disc type and space are set.
        /// </summary>
        public virtual void OnCurrentDiscTypeChanged()
        {
            OnPropertyChanged("VisibilityNeedErase");
            OnPropertyChanged("NextIsEnabled");
        }

        private void RefreshDiscInfo()
        {
            // Each step yields null when the step before gave nothing, so the placeholder drive,
            // or a drive whose device info or media info is null, ends with no speeds, dtNO_MEDIA
            // and zero space.
            IPhysicalDevice device = CurrentPhysicalDevice != null ? CurrentPhysicalDevice.Value : null;
            IDeviceInfo deviceInfo = device != null ? device.GetDeviceInfo() : null;
            IMediaInfo mediaInfo = deviceInfo != null ? deviceInfo.GetMediaInfo() : null;
            // 1 in burn mode selects write speeds, and 0 selects read speeds.
            int write = Convert.ToInt32(IsBurnMode);

            // Cleared even when no device is chosen, so speeds from the previous drive never
            // remain.
            _speedsCollection.Clear();
            for (int i = 0; deviceInfo != null && i < deviceInfo.GetSpeedsCount(write); i++)
            {
                TSpeed speed;
                string name;
                deviceInfo.GetSpeed(write, i, out speed, out name);
                _speedsCollection.Add(new ViewModelItem<TSpeed>(name, speed));
            }
            // Null when the list is empty; IsSpeedEnabled is raised next because its value depends
            // on the count.
            CurrentSpeed = _speedsCollection.FirstOrDefault();
            OnPropertyChanged("IsSpeedEnabled");

            CurrentDiskType = mediaInfo != null ? mediaInfo.GetDiskType() : DiskType.dtNO_MEDIA;
            UsedSpace = mediaInfo != null ? mediaInfo.GetUsedSpace() : 0;
            FreeSpace = mediaInfo != null ? mediaInfo.GetFreeSpace() : 0;
            // Derived from the two figures just read, for example 300 MB used and 400 MB free give
            // a MaxSpace of 700 MB; it is not read from the media.
            MaxSpace = _usedSpace + _freeSpace;
            OnPropertyChanged("IsCurrentDeviceDTWritable");
            OnCurrentDiscTypeChanged();
            // Called even when no space figure changed, so the media type and size texts still
            // follow the new drive.
            RefreshDeviceGraphicalInfo();
        }

        #endregion

        #region Space

        public long FreeSpace
        {
            get { return _freeSpace; }
            set { SetSpace(ref _freeSpace, value, "FreeSpace"); }
        }

        public virtual long UsedSpace
        {
            get { return _usedSpace; }
            set { SetSpace(ref _usedSpace, value, "UsedSpace"); }
        }

        public long MaxSpace
        {
            get { return _maxSpace; }
            set { SetSpace(ref _maxSpace, value, "MaxSpace"); }
        }

        /// <summary>
        /// Bytes the page is about to write.
        /// </summary>
        public long PlannedSpace
        {
            get { return _plannedSpace; }
            set { SetSpace(ref _plannedSpace, value, "PlannedSpace"); }
        }

        /// <summary>
        /// Bytes that do not fit; 0 or less when the plan fits.
        /// </summary>
        public long ExceededSpace
        {
            // For example, 500 MB planned on a disc with 300 MB used and 700 MB maximum gives 100
            // MB exceeded; the figure is not clamped at zero.
            get { return PlannedSpace + UsedSpace - MaxSpace; }
        }

        public string PlannedSpaceStr
        {
            get { return EngineHelper.GetFileSizeString(PlannedSpace); }
        }

        public string MediaTypeStr
        {
            // Substring(2) drops the first two characters of the enum name, so dtNO_MEDIA would
            // read NO_MEDIA; null when no real drive is chosen.
            get { return CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null ? null : CurrentDiskType.ToString().Substring(2); }
        }

        public string MediaSizeStr
        {
            get { return CurrentPhysicalDevice == null || CurrentPhysicalDevice.Value == null ? null : EngineHelper.GetFileSizeString(MaxSpace); }
        }

        public virtual string DT10YouAreUsingSpaceStr
        {
            // The first placeholder of the localized format gets used plus planned space, and the
            // second gets the disc's maximum.
            get { return string.Format(DTLocalization.GetString(8978), EngineHelper.GetFileSizeString(UsedSpace + PlannedSpace), EngineHelper.GetFileSizeString(MaxSpace)); }
        }

        /// <summary>
        /// Raises every text and figure that depends on the disc and the plan.
        /// </summary>
        public void RefreshDeviceGraphicalInfo()
        {
            OnPropertyChanged("ExceededSpace");
            OnPropertyChanged("PlannedSpaceStr");
            OnPropertyChanged("MediaTypeStr");
            OnPropertyChanged("MediaSizeStr");
            OnPropertyChanged("VisibilityNeedErase");
            OnPropertyChanged("DT10YouAreUsingSpaceStr");
        }

        /// <summary>
        /// Shared by the four space setters, so that a real change re-runs NextIsEnabled and the
        /// derived figures and an unchanged value raises nothing.
        /// </summary>
        private void SetSpace(ref long storage, long value, string propertyName)
        {
            if (!SetProperty(ref storage, value, propertyName))
                return;
            OnPropertyChanged("NextIsEnabled");
            RefreshDeviceGraphicalInfo();
        }

        #endregion

        #region Page

        /// <summary>
        /// While the page shows, a drive or disc change lists the drives again.
        /// </summary>
        public override void OnShowPage()
        {
            if (!_subscribed)
            {
                _subscribed = true;
                BaseApp.deviceChangedEvent += OnDeviceChanged;
            }
            base.OnShowPage();
        }

        public override void OnHidePage()
        {
            // This removes the handler even when it was not added, which for an event has no
            // effect; clearing the flag lets the next OnShowPage subscribe again.
            _subscribed = false;
            BaseApp.deviceChangedEvent -= OnDeviceChanged;
            base.OnHidePage();
        }

        public override void Refresh()
        {
            // Drives are listed again before the base refresh runs.
            RefreshDevices();
            base.Refresh();
        }

        /// <summary>
        /// A burn page remembers the drive it burned with.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            // The index becomes the fallback choice in the next RefreshDevices on any DeviceInfo
            // page; a non-burn page leaves it as it was.
            if (IsBurnMode)
                BaseApp.CurrentDevice = PhysicalDevices.IndexOf(CurrentPhysicalDevice);
            return base.MoveNextPageCommandExecute();
        }

        private void OnDeviceChanged(string deviceId, bool isVirtual, IntPtr context)
        {
            // The arguments are ignored: any reported change lists every drive again through the
            // virtual Refresh.
            Refresh();
        }

        #endregion
    }
}
