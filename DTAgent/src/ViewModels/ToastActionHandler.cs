/*
 * Answers the actions of toast notifications: showing a backup's or transfer's file in Explorer,
 * cancelling or resending tasks, and authorizing or blocking a device. Task ids are resolved
 * through the parent view model, which knows both backup tasks and receiving tasks, while the work
 * itself goes to the service's file-transfer manager held on TrayBaseApp. Most service calls catch
 * COMException and hand over to OnServiceStopped, which reconnects and resubscribes, or tells the
 * user and shuts the program down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using DotNetCommon.Utils;
using DTClient.FileTransfer.Models;
using ElriNex;

using BaseApp = DTAgent.App.TrayBaseApp;

namespace DTAgent.ViewModels
{
    internal class ToastActionHandler : ToastNotificationControl.IToastActionHandler
    {
        /// <summary>
        /// Paths longer than this are cut to this length in BrowseToFile before Explorer gets them.
        /// </summary>
        private const int MAX_PATH = 259;   // actually 260 - 1 

        /// <summary>
        /// The view model that resolves task ids to backup or receiving tasks.
        /// </summary>
        private MainWindowViewModel _parent;

        public ToastActionHandler(MainWindowViewModel parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Selects the file in its folder, or opens the file's folder when the file does not exist.
        /// </summary>
        public void ShowInFolderByPath(string path)
        {
            BrowseToFile(path, true);
        }

        /// <summary>
        /// A backup task id is looked up first and wins over a receiving task id; an id found in
        /// neither does nothing.
        /// </summary>
        public void ShowInFolderByTaskId(int taskId)
        {
            if (_parent.GetBackupTaskBaseInfoById(taskId, out TBackupTaskBaseInfo baseInfo))
            {
                TBackupTaskInfo taskInfo;
                try
                {
                    // The full task from the service is needed because only it carries the
                    // serialized destination.
                    taskInfo = BaseApp.networkDeviceManager.GetBackupTaskById(baseInfo);
                }
                catch (COMException)
                {
                    BaseApp.OnServiceStopped();
                    return;
                }

                // The destination's path entry is opened as it is (openParentFolder false), so a
                // destination that is not a file opens directly rather than its parent.
                SerializableMap destinationTaskInfo = new SerializableMap();
                destinationTaskInfo.LoadMap(taskInfo.bsDestination);

                destinationTaskInfo.GetValue("name", out string name);
                destinationTaskInfo.GetValue("path", out string path);

                BrowseToFile(path, openParentFolder: false);
            }
            else if (_parent.GetReceiveTaskById(taskId, out FileTransferHandler.TransferTask task))
            {
                // The receive's current file is selected, or its folder opened when the file is
                // not there.
                BrowseToFile(task.currFilePath);
            }
        }

        public void BrowseToFile(string path, bool openParentFolder = true)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                // Example: a 300-character path keeps its first 259 characters before the
                // existence check.
                if (path.Length > MAX_PATH)
                {
                    path = path.Substring(0, MAX_PATH);
                }

                string itemPath;
                // Without a file, Explorer gets the folder path unquoted; e.g. a missing
                // C:\Out\a.txt opens C:\Out, or C:\Out\a.txt as given when openParentFolder is
                // false.
                if (!File.Exists(path))
                {
                    //try to open parent folder
                    if (openParentFolder)
                    {
                        path = Path.GetDirectoryName(path);
                    }
                    itemPath = path;
                }
                else
                {
                    // The /select switch makes Explorer open the containing folder with the file
                    // highlighted; the quotes keep paths with spaces whole.
                    itemPath = "/select, \"" + path + "\"";
                }

                Process.Start("explorer.exe", itemPath);
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad path or Explorer not starting, is only written to
                // debug output.
                Debug.WriteLine(ex.ToString());
            }
        }

        public void AuthDevice(string devId, int type, bool isAuthorize, bool isSaveState)
        {
            try
            {
                // The authorize choice and whether it is saved go to the service unchanged.
                BaseApp.networkDeviceManager.AddAuthDevice(devId, type, isAuthorize, isSaveState);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }

        public void CancelTask(int taskId)
        {
            // Backup tasks are cancelled through their base info, all other ids by the id alone.
            if (_parent.GetBackupTaskBaseInfoById(taskId, out TBackupTaskBaseInfo baseInfo))
            {
                CancelBackupTask(baseInfo);
            }
            else
            {
                try
                {
                    BaseApp.networkDeviceManager.CancelTask(taskId);
                }
                catch (COMException)
                {
                    BaseApp.OnServiceStopped();
                }
            }
        }
        
        public void CancelBackupTask(TBackupTaskBaseInfo info)
        {
            try
            {
                BaseApp.networkDeviceManager.CancelBackupTask(info);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }

        /// <summary>
        /// This and the next two methods only forward the id to the service; a COMException leads
        /// to the same reconnect or shutdown as elsewhere.
        /// </summary>
        public void ResendTask(int taskId)
        {
            try
            {
                BaseApp.networkDeviceManager.ResendTask(taskId);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }

        public void CancelResend(int taskId)
        {
            try
            {
                BaseApp.networkDeviceManager.CancelResend(taskId);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }

        public void StopBrowsingMe(string devId)
        {
            try
            {
                BaseApp.networkDeviceManager.StopBrowsingMe(devId);
            }
            catch (COMException)
            {
                BaseApp.OnServiceStopped();
            }
        }

        public void BlockDevice(string devId)
        {
            TFTParameters tparam;
            try
            {
                // The device permissions live in the service's parameters; when they cannot be
                // read the method returns without calling OnServiceStopped.
                BaseApp.networkDeviceManager.GetParameters(out tparam);
            }
            catch (COMException)
            {
                return;
            }
            SerializableMap devicesAuth = new SerializableMap();
            // bsDevicesAuth is a map from device id to another serialized map holding name, bal
            // and tal values.
            devicesAuth.LoadMap(tparam.bsDevicesAuth);
            foreach (var item in devicesAuth.GetMap())
            {
                // Only the first entry whose key equals devId is handled; with no such entry
                // nothing changes.
                if (item.Key == devId)
                {
                    SerializableMap input = new SerializableMap();
                    input.LoadMap(item.Value);
                    input.GetValue("name", out string name);
                    input.GetValue("bal", out string bal);
                    input.GetValue("tal", out string tal);

                    FileTransfer.eAccessLevel bal_l = 0;
                    FileTransfer.eAccessLevel tal_l = 0;
                    // A value that is not a number leaves the level at 0; the same holds for tal
                    // below.
                    try
                    {
                        bal_l = (FileTransfer.eAccessLevel)Convert.ToInt32(bal);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        tal_l = (FileTransfer.eAccessLevel)Convert.ToInt32(tal);
                    }
                    catch (Exception)
                    {
                    }

                    AuthDevice d = new AuthDevice()
                    {
                        Id = item.Key,
                        Name = name,
                        TransferAccessLevel = tal_l,
                        BrowseAccessLevel = bal_l,
                    };
                    // Both the success and the failure path return here, so the loop never goes
                    // past the first matching key.
                    try
                    {
                        // Browse access is set to enBlock while the transfer level is kept as it was;
                        // browsing of this machine by the device is then stopped.
                        BaseApp.networkDeviceManager.UpdateAuthDevice(d.Id, (int)FileTransfer.eAccessLevel.enBlock, (int)d.TransferAccessLevel);// deny
                        BaseApp.networkDeviceManager.StopBrowsingMe(d.Id);
                        return;
                    }
                    catch (COMException)
                    {
                        BaseApp.OnServiceStopped();
                        return;
                    }
                }
            }
        }
    }
}
