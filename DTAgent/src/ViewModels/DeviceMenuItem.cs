/*
 * Builds one tray menu entry for a virtual device and carries out its open, mount, unmount and
 * remove actions. The constructor and RefreshInfo read the device from BaseApp.deviceManager by id
 * and cache its display fields. Unmount and remove are asynchronous: each records the action in
 * _vdAction, shows a wait dialog and passes this object as the result handler, so OnActionFinished
 * closes the dialog and reports the outcome. When the result is 2404, ProcessDeviceIsInUse reads
 * _vdAction to repeat the same call with flag 1. A COMException from the device manager is handled
 * by calling BaseApp.OnServiceStopped.
 */
using System;
using System.Windows;
using System.Windows.Input;
using EngineLib;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DTAgent.App;
using System.Windows.Controls;
using ElriNex;
using System.Windows.Threading;
using DTAgent.Utilities;

using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

using DotNetCommon.License;

using DTAgent.Views;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using DTClient.View.SecondaryWindows;
using DotNetCommon;
using DTClient.FileTransfer.Models;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Controls.Primitives;
using JalraLia.NET.Common.View.SecondaryWindows.ProgressDialog;
using ToastNotificationControl;
using System.Runtime.InteropServices;



using System.Diagnostics;
using System.IO;

using BaseApp = DTAgent.App.TrayBaseApp;

namespace DTAgent.ViewModels
{
    public partial class DeviceMenuItem : NotifyPropertyChangedObject, IDSAsyncResultHandler
    {
        /// <summary>
        /// Owning view model; mounting is delegated to it by device id.
        /// </summary>
        private MainWindowViewModel _parent;

        /// <summary>
        /// Cached from the device by RefreshInfo; none of the members here read it.
        /// </summary>
        private string _attachedDeviceId;
        private bool _isiSCSI;
        private bool _isWritable;

        private string _name;
        private EDeviceType _type;
        private string _id;
        private string _source;

        #region Properties

        /// <summary>
        /// The device is looked up at once, so the id must already be known to
        /// BaseApp.deviceManager. RefreshInfo has no COMException handler, so a lookup failure
        /// reaches the caller.
        /// </summary>
        public DeviceMenuItem(MainWindowViewModel parent, string id)
        {
            _parent = parent;
            _id = id;
            RefreshInfo();
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Setters raise PropertyChanged only on a real change. RefreshInfo writes the
                // backing fields directly and raises one notification for all of them.
                if (_name == value)
                    return;

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public EDeviceType Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type == value)
                    return;

                _type = value;
                OnPropertyChanged("Type");
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id == value)
                    return;

                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                if (_source == value)
                    return;

                _source = value;
                OnPropertyChanged("Source");
            }
        }

        /// <summary>
        /// Fixed at false for every instance, whatever the device.
        /// </summary>
        public bool IsDTLite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed at false, so bindings to it never enable mounting from this entry.
        /// </summary>
        public bool CanMount
        {
            get
            {
                return false;
            }
        }
        #endregion

        // mount device

        #region Mount device

        private RelayCommand _mountDevice;
        public ICommand MountDeviceCommand
        {
            get
            {
                // The command is created on first access and then reused for later bindings.
                return _mountDevice ?? (_mountDevice = new RelayCommand(MountDevice));
            }
        }

        private void MountDevice()
        {
            _parent.MountDevice(_id);
        }
        #endregion

        // open device

        #region Open device

        private RelayCommand _openDevice;
        public ICommand OpenDeviceCommand
        {
            get
            {
                return _openDevice ?? (_openDevice = new RelayCommand(OpenDevice));
            }
        }

        private void OpenDevice()
        {
            TDevice device;

            try
            {
                // Only the lookup is guarded. A COM failure here means the service is treated as
                // stopped and nothing is opened.
                device = BaseApp.deviceManager.GetDeviceById(_id);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
                return;
            }

            DeviceUtils.OpenMountedImage(device);
        }
        #endregion

        // remove device

        #region Remove device

        private RelayCommand _removeDevice;
        public ICommand RemoveDeviceCommand
        {
            get
            {
                return _removeDevice ?? (_removeDevice = new RelayCommand(RemoveDevice));
            }
        }

        private void RemoveDevice()
        {
            try
            {
                TDevice device = BaseApp.deviceManager.GetDeviceById(_id);
                // A device with RAM XML has its RAM folder structure cleared before the unmount
                // request.
                if (!string.IsNullOrEmpty(DeviceUtils.GetRamXML(device)))
                {
                    DeviceUtils.RAMFolderClearStructure(device.bsPathXML, BaseApp.deviceManager, _id, this);
                }
                // Must be set before the asynchronous call, because ProcessDeviceIsInUse reads it
                // to pick the retry call if the result is 2404.
                _vdAction = DeviceUtils.VDAction.VD_DEVICE_REMOVE;
                // Shown before the request starts and closed in OnActionFinished, whatever the
                // result.
                WaitDialog.ShowDialogStatic($@"{DTLocalization.GetString(4205)}...");
                // Flag 0 is the first attempt; ProcessDeviceIsInUse sends flag 1 for the retry.
                BaseApp.deviceManager.UnmountDevice(_id, 0, this);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }

        public string RemoveDeviceHeader
        {
            get
            {
                return DTLocalization.GetString(5117);
            }
        }
        #endregion

        // unmount device

        #region Unmount device

        public bool CanUnmount
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unmount uses ChangeMedia instead of UnmountDevice, which remove uses, so the retry must
        /// tell the two apart.
        /// </summary>
        private RelayCommand _unmountDevice;
        public ICommand UnmountDeviceCommand
        {
            get
            {
                return _unmountDevice ?? (_unmountDevice = new RelayCommand(UnmountDevice));
            }
        }

        private void UnmountDevice()
        {
            try
            {
                TDevice device = BaseApp.deviceManager.GetDeviceById(_id);
                if (!string.IsNullOrEmpty(DeviceUtils.GetRamXML(device)))
                {
                    DeviceUtils.RAMFolderClearStructure(device.bsPathXML, BaseApp.deviceManager, _id, this);
                }
                // Recorded so an in-use result retries through ChangeMedia and not UnmountDevice.
                _vdAction = DeviceUtils.VDAction.VD_DEVICE_UNMOUNT;
                WaitDialog.ShowDialogStatic($@"{DTLocalization.GetString(4205)}...");
                BaseApp.deviceManager.ChangeMedia(_id, "", "", 0, 0, this);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }
        #endregion


        /// <summary>
        /// Reloads every cached field from the device manager and then raises one notification for
        /// all properties.
        /// </summary>
        public void RefreshInfo()
        {
            TDevice device = BaseApp.deviceManager.GetDeviceById(_id);
            _type = device.edDeviceType;
            IPhysicalDevice physDevice = DeviceUtils.FindPhysDevice(device.bsAttachedId, device.bsInterface);
            // Drive letter comes from the physical device's code point (for example 69 gives "E")
            // or "-" when none is found; the path part is the first character of bsDevicePath or
            // "-" when it is empty.
            _name = DeviceUtils.GetDeviceName(device.bsAttachedId,
                                              device.bsSource,
                                              physDevice != null ? Char.ConvertFromUtf32((int)physDevice.GetLetter()) : "-", 
                                              device.edDeviceType, 
                                              device.bsMediaLabel, 
                                              (!string.IsNullOrEmpty(device.bsDevicePath)) ? device.bsDevicePath[0].ToString() : "-",
                                              device.bsMountedFolder);
            _attachedDeviceId = device.bsAttachedId;
            _source = DeviceUtils.GetSource(device);
            _isWritable = Convert.ToBoolean(device.bIsWritable);
            _isiSCSI = Convert.ToBoolean(device.bIsiSCSI);

            // A null property name tells WPF bindings that every property of this object may have
            // changed.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Retries the last unmount or remove with flag 1 instead of 0, asking first only while the
        /// ConfirmImageIsInUse preference is on. A COM error here is treated as the service having
        /// stopped.
        /// </summary>
        private void ProcessDeviceIsInUse()
        {
            string message = DTLocalization.GetString(1512);
            // The localized text has a "{0}" placeholder, filled with the device name plus a line
            // break.
            message = message.Replace("{0}", _name + "\n");

            try
            {
                if (_vdAction == DeviceUtils.VDAction.VD_DEVICE_UNMOUNT)
                {
                    // While the preference is on, the user must answer Yes before the retry; when
                    // it is off, the retry is sent at once.
                    if (BaseApp.UserPreferencesManager.ConfirmImageIsInUse)
                    {
                        if (MessageBoxWithDoNotShowFromSettings.Show(BaseApp.m_MainWnd, DTLocalization.GetString(6379), message,
                            MessageBoxButton.YesNo, MessageBoxImage.Question, null, BaseApp.UserPreferencesManager.ConfirmImageIsInUse) == MessageBoxResult.Yes)
                        {
                            // The retry passes this object as the handler again, so its result
                            // comes back through OnActionFinished.
                            BaseApp.deviceManager.ChangeMedia(_id, "", "",
                                1,
                                0, this);
                        }
                    }
                    else
                    {
                        BaseApp.deviceManager.ChangeMedia(_id, "", "",
                            1,
                            0, this);
                    }
                }
                else if (_vdAction == DeviceUtils.VDAction.VD_DEVICE_REMOVE)
                {
                    if (BaseApp.UserPreferencesManager.ConfirmImageIsInUse)
                    {
                        if (MessageBoxWithDoNotShowFromSettings.Show(BaseApp.m_MainWnd, DTLocalization.GetString(4927), message,
                            MessageBoxButton.YesNo, MessageBoxImage.Question, null, BaseApp.UserPreferencesManager.ConfirmImageIsInUse) == MessageBoxResult.Yes)
                        {
                            BaseApp.deviceManager.UnmountDevice(_id, 1, this);
                        }
                    }
                    else
                    {
                        BaseApp.deviceManager.UnmountDevice(_id, 1, this);
                    }
                }
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }

        #region IDSAsyncResultHandler
        /// <summary>
        /// Always reports 0 through isCanceling, so progress never asks to stop the operation.
        /// </summary>
        public void OnActionProcess(int percent, out int isCanceling)
        {
            isCanceling = 0;
        }

        public void OnActionFinished(int result)
        {
            Tracer.TraceWrite(string.Format("OnActionFinished: {0}", result));

            // Code 2404 goes to the in-use retry path; every other result, success included, goes
            // to ErrorHandler.ProcessError.
            if (result == 2404)
            {
                // Queued on the application dispatcher because the retry may show a message box.
                // It runs after this callback has already closed the wait dialog.
                Application.Current.Dispatcher.BeginInvoke(new Action(ProcessDeviceIsInUse));
            }
            else
            {
                ErrorHandler.ProcessError(result);
            }

            WaitDialog.TryCloseWaitDialog();
        }
        #endregion
    }
}
