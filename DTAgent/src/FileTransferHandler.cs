/*
 * Turns file-transfer and backup callbacks into toast notifications. Sending and receiving tasks
 * are tracked in two concurrent dictionaries keyed by the task id as a decimal string; an entry is
 * created when a task prepares or starts, updated as each file starts and finishes, and removed by
 * the task-finished handler, which builds a summary toast from the per-file log. Every handler
 * that shows or updates a toast fills a SerializableMap with string pairs, serialises it, and
 * passes the string to Toaster; the "tag" pair carries the id that later ModifyToast or
 * RemoveToast calls share with the toast. Backup events use a hashed id instead and cache their
 * base info in a plain dictionary between the processing and finished events. Many interface
 * callbacks have empty bodies.
 */
using System.Collections.Concurrent;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FileTransfer;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using FileTransfer;
using ElriNex;
using System.Runtime.InteropServices;
using ToastNotificationControl;
using ToastNotificationControl.Enums;
using ToastNotificationControl.ViewModels;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading;

namespace DTAgent
{
    public partial class FileTransferHandler : IFileTransferAuthHandler, IFileTransferEventsHandler
    {
        /// <summary>
        /// Per-task progress state: the device name shown as the toast title, the expected file
        /// count, a one-based counter of files started, the path of the current or last file, and
        /// one log entry per finished file for the closing summary.
        /// </summary>
        public class TransferTask
        {
            public string deviceName;
            public int totalFiles;
            public int currentFileNumber;
            public string currFilePath;
            public List<TaskVM.LogEntry> logs;

            public TransferTask(string name = "", int total = 0)
            {
                deviceName = name;
                totalFiles = total;
                currentFileNumber = 0;
                currFilePath = "";
                logs = new List<TaskVM.LogEntry>();
            }

            /// <summary>
            /// Adds one to currentFileNumber atomically through Interlocked, so concurrent callers
            /// each get their own increment.
            /// </summary>
            public void Increment()
            {
                Interlocked.Increment(ref currentFileNumber);
            }
        }

        /// <summary>
        /// Receiving tasks, keyed by taskID.ToString(); an entry lives from OnReceivingTaskStarted
        /// until OnReceivingTaskFinished removes it, and per-file events for ids not in here are
        /// ignored.
        /// </summary>
        ConcurrentDictionary<string, TransferTask> m_ReceivingTasksDict;
        /// <summary>
        /// Sending tasks, keyed the same way; created by OnPreparingSendingTask or
        /// OnSendingTaskStarted and removed by OnSendingTaskFinished.
        /// </summary>
        ConcurrentDictionary<string, TransferTask> m_SendingTasksDict;

        public FileTransferHandler(IToastActionHandler handler)
        {
            m_ReceivingTasksDict = new ConcurrentDictionary<string, TransferTask>();
            m_SendingTasksDict = new ConcurrentDictionary<string, TransferTask>();
            Toaster = new CDSToaster(handler);
        }

        /// <summary>
        /// Converts the numeric id to the string key the dictionary uses; returns false, with task
        /// left at null by TryGetValue, when no receive is running under that id, including after
        /// the finished handler removed it.
        /// </summary>
        public bool GetReceiveTaskById(int id, out TransferTask task)
        {
            if (!m_ReceivingTasksDict.TryGetValue(id.ToString(), out task)) {
                return false;
            }

            return true;
        }

        #region IFileTransferAuthHandler
        /// <summary>
        /// Packs the request into a map for the authorization toast; the device id goes under "tag"
        /// and the numeric authType is stored as its decimal string.
        /// </summary>
        public void AuthorizeRequest(String devId, String devName, String ip, Int32 authType)
        {
            SerializableMap cnn_prop_map = new SerializableMap();
            cnn_prop_map.AddPair("tag", devId);
            cnn_prop_map.AddPair("name", devName);
            cnn_prop_map.AddPair("ip", ip);
            cnn_prop_map.AddPair("authType", authType.ToString());
            String map;
            cnn_prop_map.SaveMap(out map);

            Toaster.DisplayToast(DTToastTemplateType.AuthorizeRequest, map);
        }

        /// <summary>
        /// The numeric error is cast to DTError and turned into localized text that includes the
        /// device name; unlike the request toast, no name pair is sent.
        /// </summary>
        public void OnAuthorizeWasStopped(string devId, string devName, Int32 err, Int32 authType)
        {
            SerializableMap cnn_prop_map = new SerializableMap();
            cnn_prop_map.AddPair("tag", devId);
            cnn_prop_map.AddPair("msg", FileTransferHelper.GetErrorText((DTError)err, devName));
            cnn_prop_map.AddPair("authType", authType.ToString());
            String map;
            cnn_prop_map.SaveMap(out map);

            Toaster.DisplayToast(DTToastTemplateType.AuthorizationStopped, map);
        }

        /// <summary>
        /// Device discovery, removal and rename events raise no notification here; these bodies are
        /// empty.
        /// </summary>
        public void OnDeviceRemoved(String id)
        {
        }

        public void OnDeviceAdded(TNetworkDevice device)
        {
        }

        public void OnDeviceFound(TNetworkDevice device)
        {
        }

        public void OnDeviceNotFound(Int32 err)
        {
        }

        public void OnDeviceRenamed(String devID, String devName)
        {
        }
        #endregion

        #region IFileTransferEventsHandler
        /// <summary>
        /// Creates a fresh task with totalFiles 0; the update lambda returns the new instance, so
        /// any entry already stored under this id is replaced rather than merged.
        /// </summary>
        public void OnPreparingSendingTask(Int32 taskID, String devName)
        {
            TransferTask task = new TransferTask(devName);
            m_SendingTasksDict.AddOrUpdate(taskID.ToString(), task, (s, transferTask) => task);

            SerializableMap cnn_prop_map = new SerializableMap();
            cnn_prop_map.AddPair("name", devName);
            cnn_prop_map.AddPair("tag", taskID.ToString());
            cnn_prop_map.AddPair("msg", DTLocalization.GetString(DTLocalization.ID.IDS_PREPARING_FILES));
            String map;
            cnn_prop_map.SaveMap(out map);

            Toaster.DisplayToast(DTToastTemplateType.TaskPreparingToSend, map);
        }

        /// <summary>
        /// Reuses the task stored by the preparing step when there is one, so its device name wins
        /// for the title, and otherwise starts a new one; e.g. fileCnt 3 shows "0 of 3" with an
        /// empty progress value until files begin.
        /// </summary>
        public void OnSendingTaskStarted(Int32 taskID, String devName, Int32 fileCnt)
        {
            TransferTask task;
            if (!m_SendingTasksDict.TryGetValue(taskID.ToString(), out task)) {
                task = new TransferTask(devName);
            }

            task.totalFiles = fileCnt;
            // The task is a reference type, so when it came from the dictionary this store only
            // rewrites the same instance; it matters when the task was newly created above.
            m_SendingTasksDict.AddOrUpdate(taskID.ToString(), task, (s, transferTask) => task);

            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("tag", taskID.ToString());
            cmd_map.AddPair("title", task.deviceName);
            cmd_map.AddPair("progressTitle", "");
            cmd_map.AddPair("progressStatus", DTLocalization.GetString(DTLocalization.ID.IDS_WAITING_FOR_CONFIRMATION));
            cmd_map.AddPair("progressValue", "");
            cmd_map.AddPair("progressNumberOf", "0 of " + fileCnt);

            String map;
            cmd_map.SaveMap(out map);

            Toaster.DisplayToast(DTToastTemplateType.TaskSendingStarted, map);
        }

        /// <summary>
        /// Ignores ids not in the dictionary, such as events that arrive after the task finished.
        /// The counter is bumped before formatting, so the first file of three shows "1 of 3".
        /// </summary>
        public void OnFileSendingStarted(Int32 taskID, String path)
        {
            TransferTask task;
            if (!m_SendingTasksDict.TryGetValue(taskID.ToString(), out task)) {
                return;
            }

            task.currentFileNumber++;

            m_SendingTasksDict.AddOrUpdate(taskID.ToString(), task, (s, transferTask) => task);

            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("progressNumberOf", task.currentFileNumber + " of " + task.totalFiles);
            cmd_map.AddPair("tag", taskID.ToString());

            cmd_map.AddPair("progressTitle", path);
            cmd_map.AddPair("progressStatus", DTLocalization.GetString(DTLocalization.ID.IDS_TRANSFERING_FILES));
            cmd_map.AddPair("progressValue", "");

            String map;
            cmd_map.SaveMap(out map);

            Toaster.ModifyToast(map);
        }

        /// <summary>
        /// value is a percentage; dividing by 100.0 and formatting with two decimals gives a
        /// fraction, e.g. 42 becomes "0.42". Commas are replaced because cultures with a comma
        /// decimal separator would otherwise produce "0,42".
        /// </summary>
        public void OnSendingUpdateProgress(Int32 taskID, Int32 value)
        {
            TransferTask task;
            if (!m_SendingTasksDict.TryGetValue(taskID.ToString(), out task)) {
                return;
            }

            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("tag", taskID.ToString());
            cmd_map.AddPair("progressValue", (value / 100.0).ToString("F2").Replace(",", "."));

            String map;
            cmd_map.SaveMap(out map);

            Toaster.ModifyToast(map);
        }

        /// <summary>
        /// The log entry on the sending side records the source path and asks for sender-side error
        /// text; the bar is set to "1.0" so the finished file shows full progress.
        /// </summary>
        public void OnFileSendingFinished(Int32 taskID, Int32 err, Int32 warn, String originalPath, String savedToPath)
        {
            TransferTask task;
            if (!m_SendingTasksDict.TryGetValue(taskID.ToString(), out task)) {
                return;
            }

            task.logs.Add(new TaskVM.LogEntry(originalPath, GetFileTransferErrWarnText(err, warn, true), GetFileTransferErrorType(err, warn)));

            m_SendingTasksDict.AddOrUpdate(taskID.ToString(), task, (s, transferTask) => task);

            SerializableMap cmd_map = new SerializableMap();

            cmd_map.AddPair("tag", taskID.ToString());
            cmd_map.AddPair("progressValue", "1.0");
            cmd_map.AddPair("progressStatus", DTLocalization.GetString(DTLocalization.ID.IDS_FILE_TRANSFERED));

            String map;
            cmd_map.SaveMap(out map);

            Toaster.ModifyToast(map);
        }

        /// <summary>
        /// The analytics event is sent before the lookup, so it fires even for unknown ids.
        /// TryRemove ends tracking, so per-file events arriving later for this id are dropped. A
        /// user abort removes the toast with no summary; any other result shows the summary toast
        /// with its log and a "True" or "False" repeat flag from bool.ToString().
        /// </summary>
        public void OnSendingTaskFinished(Int32 taskID, Int32 err, bool repeat)
        {
            new SenderGoogleAnalytics().SendMessageEvent("Catch", "Send", ((DTError)err).ToString(), 0);
            TransferTask task;
            if (!m_SendingTasksDict.TryRemove(taskID.ToString(), out task)) {
                return;
            }

            if (err == (Int32)DTError.ER_USER_ABORTED) {
                Toaster.RemoveToast(taskID);
            } else {
                SerializableMap cmd_map = new SerializableMap();
                cmd_map.AddPair("tag", taskID.ToString());

                cmd_map.AddPair("msg", GetTaskFinishedText(task, err, false));
                cmd_map.AddPair("progressValue", "1.0");
                cmd_map.AddPair("progressStatus", "");
                cmd_map.AddPair("progressNumberOf", "");
                cmd_map.AddPair("title", task.deviceName);
                cmd_map.AddPair("repeatTask", repeat.ToString());
                cmd_map.AddPair("log", GetLogsMapString(task.logs));
                String map;
                cmd_map.SaveMap(out map);

                Toaster.DisplayToast(DTToastTemplateType.TaskSendingFinished, map);
            }
        }

        /// <summary>
        /// Receives start with the file count already known, so the first toast shows "0 of N"; an
        /// existing entry with the same id is replaced by the new task.
        /// </summary>
        public void OnReceivingTaskStarted(Int32 taskID, String devName, Int32 fileCnt)
        {
            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("title", devName);
            cmd_map.AddPair("tag", taskID.ToString());

            TransferTask task = new TransferTask(devName, fileCnt);
            m_ReceivingTasksDict.AddOrUpdate(taskID.ToString(), task, (s, transferTask) => task);

            cmd_map.AddPair("progressNumberOf", task.currentFileNumber + " of " + task.totalFiles);

            String map;
            cmd_map.SaveMap(out map);

            Toaster.DisplayToast(DTToastTemplateType.TaskReceivingStarted, map);
        }

        /// <summary>
        /// The displayed title is the original path while currFilePath holds the temporary path; it
        /// is overwritten with the final saved path when the file finishes.
        /// </summary>
        public void OnFileReceivingStarted(Int32 taskID, String path, String tmpPath)
        {
            TransferTask task;
            if (!m_ReceivingTasksDict.TryGetValue(taskID.ToString(), out task)) {
                return;
            }

            task.currentFileNumber++;
            task.currFilePath = tmpPath;

            m_ReceivingTasksDict.AddOrUpdate(taskID.ToString(), task, (s, transferTask) => task);

            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("progressNumberOf", task.currentFileNumber + " of " + task.totalFiles);
            cmd_map.AddPair("tag", taskID.ToString());

            cmd_map.AddPair("progressTitle", path);
            cmd_map.AddPair("progressStatus", DTLocalization.GetString(DTLocalization.ID.IDS_TRANSFERING_FILES));
            cmd_map.AddPair("progressValue", "");

            String map;
            cmd_map.SaveMap(out map);

            Toaster.ModifyToast(map);
        }

        /// <summary>
        /// Same percentage-to-fraction formatting as the sending side, e.g. 100 becomes "1.00".
        /// </summary>
        public void OnReceivingUpdateProgress(Int32 taskID, String originalPath, Int32 value)
        {
            TransferTask task;
            if (!m_ReceivingTasksDict.TryGetValue(taskID.ToString(), out task)) {
                return;
            }

            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("tag", taskID.ToString());
            cmd_map.AddPair("progressValue", (value / 100.0).ToString("F2").Replace(",", "."));

            String map;
            cmd_map.SaveMap(out map);

            Toaster.ModifyToast(map);
        }

        /// <summary>
        /// The parameter order here puts savedToPath before originalPath, the reverse of the
        /// sending handler. The log entry and currFilePath use the saved path, so the summary's
        /// "lastfile" names the last file actually written; error text uses the receiver-side
        /// default.
        /// </summary>
        public void OnFileReceivingFinished(Int32 taskID, Int32 err, Int32 warn, String savedToPath, String originalPath)
        {
            TransferTask task;
            if (!m_ReceivingTasksDict.TryGetValue(taskID.ToString(), out task)) {
                return;
            }

            task.currFilePath = savedToPath;
            task.logs.Add(new TaskVM.LogEntry(savedToPath, GetFileTransferErrWarnText(err, warn), GetFileTransferErrorType(err, warn)));

            m_ReceivingTasksDict.AddOrUpdate(taskID.ToString(), task, (s, transferTask) => task);

            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("tag", taskID.ToString());
            cmd_map.AddPair("progressValue", "1.0");
            cmd_map.AddPair("progressStatus", DTLocalization.GetString(DTLocalization.ID.IDS_FILE_RECEIVED));

            String map;
            cmd_map.SaveMap(out map);

            Toaster.ModifyToast(map);
        }

        /// <summary>
        /// Mirrors OnSendingTaskFinished without the analytics event or the repeat flag, and adds
        /// "lastfile" from the last saved path; an abort again just removes the toast.
        /// </summary>
        public void OnReceivingTaskFinished(Int32 taskID, Int32 err)
        {
            TransferTask task;
            if (!m_ReceivingTasksDict.TryRemove(taskID.ToString(), out task)) {
                return;
            }

            if (err == (Int32)DTError.ER_USER_ABORTED) {
                Toaster.RemoveToast(taskID);
            } else {
                SerializableMap cmd_map = new SerializableMap();
                cmd_map.AddPair("tag", taskID.ToString());
                cmd_map.AddPair("msg", GetTaskFinishedText(task, err, true));
                cmd_map.AddPair("progressValue", "1.0");
                cmd_map.AddPair("progressStatus", "");
                cmd_map.AddPair("progressNumberOf", "");
                cmd_map.AddPair("title", task.deviceName);
                cmd_map.AddPair("lastfile", task.currFilePath);
                cmd_map.AddPair("log", GetLogsMapString(task.logs));
                String map;
                cmd_map.SaveMap(out map);

                Toaster.DisplayToast(DTToastTemplateType.TaskFinished, map);
            }
        }

        /// <summary>
        /// Access-level, browsing, content, deletion, folder-creation, download and thumbnail
        /// events raise no notification here; these bodies are empty.
        /// </summary>
        public void OnAuthDeviceAdded(String devId, String devName, Int32 browseAccessLevel, Int32 transferAccessLevel)
        {
        }

        public void OnAuthDeviceUpdated(String devId, String devName, Int32 browseAccLevel, Int32 transferAccLevel)
        {
        }

        public void OnCategoriesRequestStarted(String devId)
        {
        }

        public void OnCategoryFound(String devId, TFSCategory cat)
        {
        }

        public void OnCategoriesRequestFinished(String devId, String devName, Int32 err)
        {
        }

        public void OnRequestContent(String devId, String path, Boolean foldersOnly)
        {
        }

        public void OnRequestContentStarted(String devId)
        {
        }

        public void OnRequestContentFinished(String devId, TFSList list, Int32 err)
        {
        }

        /// <summary>
        /// Tag and device id are both the remote device id, so OnSmbFinishedBrowsingMe can remove
        /// this toast by that id; the localized template receives the device name as its first
        /// placeholder.
        /// </summary>
        public void OnSmbStartedBrowsingMe(String devId, String devName)
        {
            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("tag", devId);
            cmd_map.AddPair("deviceid", devId);
            cmd_map.AddPair("msg", string.Format(DTLocalization.GetString(DTLocalization.ID.IDS_SMB_NOTIFY_TITLE), devName));
            cmd_map.AddPair("title", devName);
            String map;
            cmd_map.SaveMap(out map);

            Toaster.DisplayToast(DTToastTemplateType.SmbConnected, map);
        }

        /// <summary>
        /// Removes the toast whose tag was set from devId when browsing began; err does not affect
        /// the outcome.
        /// </summary>
        public void OnSmbFinishedBrowsingMe(String devId, int err)
        {
            Toaster.RemoveToast(devId);
        }

        public void OnStartedBrowsingSmb(String devId, String devName)
        {
        }

        public void OnFinishedBrowsingSmb(String devId, Int32 err)
        {
        }

        public void OnRemoveFilesStarted(String devId)
        {
        }

        public void OnFileRemoved(String devId, Int32 err, String path)
        {
        }

        public void OnRemoveFilesFinished(String devId, Int32 err)
        {
        }

        public void OnMkDirStarted(String devId)
        {
        }

        public void OnMkDirFinished(String devId, Int32 err)
        {
        }

        public void OnDownloadTaskStarted(int taskID, string devName)
        {
        }

        public void OnOpenInAssociatedApp(string fileUri)
        {
        }

        public void OnDownloadTaskFinished(int taskId, int err)
        {
        }

        public void OnThumbnailGot(string devId, string forFileUri, string thumbnailPath, int err)
        {
        }
        #endregion

        #region IClientFileTransferEventsHandler
        #region IFileTransferEventsHandler implementation
        /// <summary>
        /// Backup-creation and folder-request callbacks have empty bodies.
        /// </summary>
        public void OnBackupCreationInitStarted(string devId)
        {
        }

        public void OnBackupCategoriesGot(string devId, TFTCategoriesList catList, Int32 err)
        {
        }

        public void OnBackupCreationInitFinished(string devId, string devName, Int32 err)
        {
        }

        public void OnBackupTaskCreationStarted(string devId, string devName)
        {
        }

        public void OnBackupTaskCreationFinished(string devId, Int32 err)
        {
        }

        public void OnSmbStartedBackupTaskCreation(string devId, string devName)
        {
        }

        public void OnSmbFinishedBackupTaskCreation(string devId, Int32 err)
        {
        }
        #endregion

        #region IFileTransferEventsHandler_1 implementation
        public void OnRequestFoldersStarted(String devId)
        {
        }

        public void OnRequestFoldersFinished(String devId, TFSList list, Int32 err)
        {
        }
        #endregion

        #region IFileTransferEventsHandler_2 implementation
        public void OnBackupTaskRemoved(TBackupTaskBaseInfo info)
        {
        }

        public void OnBackupTaskAdded(TBackupTaskInfo info)
        {
        }

        /// <summary>
        /// Acts only on the processing status. The base info is cached under the hashed id so
        /// GetBackupTaskBaseInfoById can resolve it from the toast tag later; the cache entry is
        /// written before the do-not-show check, so it exists even when no toast is shown.
        /// </summary>
        public void OnBackupTaskCurrentStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskStatus status)
        {
            if (status == EBackupTaskStatus.ebtsProcessing) {
                SerializableMap cmd_map = new SerializableMap();
                Int32 id = GetBackupTaskId(info);
                cmd_map.AddPair("tag", id.ToString());
                // Repeated processing updates for one task reach this line; Dictionary.Add throws
                // on a duplicate key, so the check keeps the first stored info.
                if (!baseInfoDic.ContainsKey(id)) {
                    baseInfoDic.Add(id, info);
                }
                // A COMException from the device manager is swallowed: the toast is still
                // displayed, only without the "title" pair.
                try {
                    TBackupTaskInfo taskInfo = App.TrayBaseApp.networkDeviceManager.GetBackupTaskById(info);
                    if (taskInfo.isDoNotShowNotificationOnPc == 1) {
                        return;
                    }
                    SerializableMap destinationDeviceInfo = new SerializableMap();
                    // bsConnDeviceInfo is itself a serialised map; its "name" entry fills the
                    // second placeholder of the notification title.
                    destinationDeviceInfo.LoadMap(taskInfo.bsConnDeviceInfo);
                    string destinationComputerName;
                    destinationDeviceInfo.GetValue("name", out destinationComputerName);

                    cmd_map.AddPair("title", string.Format(DTLocalization.GetString(DTLocalization.ID.IDS_BACKUP_TASK_NOTIFYCATION), taskInfo.bsName, destinationComputerName));
                } catch (COMException) {
                }
                string map;
                cmd_map.SaveMap(out map);
                Toaster.DisplayBackupToast(DTToastTemplateType.TaskReceivingStarted, map, info);
            }
        }

        public void OnBackupTaskLastStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskChangingEvent status, Int32 err)
        {
        }

        public void OnBackupTaskLastBackupTimeUpdated(TBackupTaskBaseInfo info, UInt32 time)
        {
        }

        public void OnBackupTaskCommitFinished(TBackupTaskBaseInfo info, Int32 err)
        {
        }

        public void OnBackupTasksRemoveFinished(Int32 err)
        {
        }

        public void OnBackupTaskStarted(TBackupTaskBaseInfo info)
        {
        }

        /// <summary>
        /// An abort removes the toast by the hashed id string and returns at once. Otherwise the
        /// work is queued on the main dispatcher; if the task lookup throws a COMException the app
        /// is told the service stopped and nothing is shown. The do-not-show flag suppresses only
        /// successful results, so failures still produce a toast.
        /// </summary>
        public void OnBackupTaskFinished(TBackupTaskBaseInfo info, Int32 err)
        {
            if (err == (int)DTError.ER_USER_ABORTED) {
                Toaster.RemoveToast(GetBackupTaskId(info).ToString());
                return;
            }

            ThreadHelper.ExecuteInMainDispatcher(() => {
                TBackupTaskInfo taskInfo;
                try {
                    taskInfo = App.TrayBaseApp.networkDeviceManager.GetBackupTaskById(info);
                } catch (COMException) {
                    App.TrayBaseApp.OnServiceStopped(false);
                    return;
                }
                if (taskInfo.isDoNotShowNotificationOnPc == 1 && err == 0) {
                    return;
                }

                SerializableMap destinationDeviceInfo = new SerializableMap();
                destinationDeviceInfo.LoadMap(taskInfo.bsConnDeviceInfo);
                string destinationComputerName;
                destinationDeviceInfo.GetValue("name", out destinationComputerName);
                SerializableMap cmd_map = new SerializableMap();
                Int32 id = GetBackupTaskId(info);
                cmd_map.AddPair("tag", id.ToString());
                // Success shows the localized "sent" text; any nonzero err becomes error text
                // naming the destination computer.
                string errorMessage = err == 0 ? DTLocalization.GetString(DTLocalization.ID.IDS_SENT) : FileTransferHelper.GetErrorText((DTError)err, destinationComputerName);
                cmd_map.AddPair("msg", errorMessage);
                cmd_map.AddPair("title", string.Format(DTLocalization.GetString(DTLocalization.ID.IDS_BACKUP_TASK_NOTIFYCATION), taskInfo.bsName, destinationComputerName));
                cmd_map.AddPair("progressValue", "1.0");
                cmd_map.AddPair("progressStatus", "");
                cmd_map.AddPair("progressNumberOf", "");
                SerializableMap destLocationInfo = new SerializableMap();
                // bsDestination is another serialised map; its "path" entry becomes "lastfile" on
                // the finished toast.
                destLocationInfo.LoadMap(taskInfo.bsDestination);
                string destinationPath;
                destLocationInfo.GetValue("path", out destinationPath);
                cmd_map.AddPair("lastfile", destinationPath);
                string map;
                cmd_map.SaveMap(out map);
                Toaster.DisplayBackupToast(DTToastTemplateType.TaskFinished, map, info);
                // Drops the cached base info only after the finished toast has been shown.
                ClearBackupTaskBaseInfoById(id);
            }, false);
        }

        /// <summary>
        /// Sending-side backup progress raises no notification; the body is empty.
        /// </summary>
        public void OnSendingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress)
        {
        }

        /// <summary>
        /// Updates the backup toast found by the hashed id with counts, current path and progress;
        /// e.g. file 2 of 10 at 37 percent gives "2 of 10" and "0.37". "lastfile" is refreshed on
        /// every update to the current file.
        /// </summary>
        public void OnReceivingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress)
        {
            SerializableMap cmd_map = new SerializableMap();
            cmd_map.AddPair("tag", GetBackupTaskId(info).ToString());
            cmd_map.AddPair("progressNumberOf", progress.currentFileNumb + " of " + progress.filesNumb);
            cmd_map.AddPair("progressStatus", DTLocalization.GetString(DTLocalization.ID.IDS_TRANSFERING_FILES));
            cmd_map.AddPair("progressTitle", progress.bsCurrFilePath);
            cmd_map.AddPair("progressValue", (progress.percentage / 100.0).ToString("F2").Replace(",", "."));
            cmd_map.AddPair("lastfile", progress.bsCurrFilePath);

            String map;
            cmd_map.SaveMap(out map);

            Toaster.ModifyToast(map);
        }
        #endregion
        #endregion //IClientFileTransferEventsHandler

        /// <summary>
        /// Concatenates the task id and the source and destination device ids and hashes the
        /// string, so within one process the same three values always map to the same number, which
        /// serves as both toast tag and cache key.
        /// </summary>
        private Int32 GetBackupTaskId(TBackupTaskBaseInfo info)
        {
            return (info.bsId + info.bsSourceDevId + info.bsDestDevId).GetHashCode();
        }

        /// <summary>
        /// Cached backup base info keyed by GetBackupTaskId; filled while a task is processing and
        /// cleared when its finished toast is shown.
        /// </summary>
        Dictionary<Int32, TBackupTaskBaseInfo> baseInfoDic = new Dictionary<Int32, TBackupTaskBaseInfo>();

        /// <summary>
        /// On a miss, returns false together with a newly constructed default instance rather than
        /// null.
        /// </summary>
        public bool GetBackupTaskBaseInfoById(Int32 id, out TBackupTaskBaseInfo info)
        {
            if (baseInfoDic.ContainsKey(id)) {
                info = baseInfoDic[id];
                return true;
            }
            info = new TBackupTaskBaseInfo();
            return false;
        }

        /// <summary>
        /// Returns true only when an entry existed and was removed.
        /// </summary>
        public bool ClearBackupTaskBaseInfoById(Int32 id)
        {
            if (baseInfoDic.ContainsKey(id)) {
                baseInfoDic.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any error gives ER; only a successful error code is split further, into OK when the
        /// warning is also success and WR otherwise, e.g. success with WR_FILE_EXISTS yields WR.
        /// </summary>
        private TaskVM.LogEntry.ErrorType GetFileTransferErrorType(int errId, int warnId = (int)DTWarning.WR_SUCCESS)
        {
            TaskVM.LogEntry.ErrorType type = TaskVM.LogEntry.ErrorType.ER;
            if (errId == (int)DTError.ER_SUCCESS) {
                if (warnId == (int)DTWarning.WR_SUCCESS) {
                    type = TaskVM.LogEntry.ErrorType.OK;
                } else {
                    type = TaskVM.LogEntry.ErrorType.WR;
                }
            }

            return type;
        }

        /// <summary>
        /// Both disk-space warnings share one message; any other value, such as WR_SUCCESS, yields
        /// an empty string.
        /// </summary>
        private string GetFileTransferWarningText(int warnId, bool isSenderError = false)
        {
            switch ((DTWarning)warnId) {
                case DTWarning.WR_FILE_EXISTS:
                    return DTLocalization.GetString(DTLocalization.ID.IDS_ERR_COPY_FILE_EXISTS_SKIP);
                case DTWarning.WR_FILE_IS_DIRECTORY:
                    return DTLocalization.GetString(DTLocalization.ID.IDS_DT_FT_WR_FILE_IS_DIRECTORY);
                case DTWarning.WR_LITTLE_PLACE:
                case DTWarning.WR_OUT_OF_DISK_SPACE:
                    return DTLocalization.GetString(DTLocalization.ID.IDS_ERR_DEVICE_DESKTOP_NO_SPACE_FILES);
                default:
                    return "";
            }
        }

        /// <summary>
        /// A real error takes precedence over any warning; the error text is built with an empty
        /// device name because it describes a single file.
        /// </summary>
        private string GetFileTransferErrWarnText(int errId, int warnId, bool isSenderError = false)
        {
            if ((DTError)errId != DTError.ER_SUCCESS) {
                return FileTransferHelper.GetErrorText((DTError)errId, "", isSenderError);
            }
            return GetFileTransferWarningText(warnId, isSenderError);
        }

        /// <summary>
        /// Counts OK and WR log entries as transferred and the rest of totalFiles as failed, so
        /// files never logged count as failed too; e.g. 5 files with 3 OK, 1 WR and 1 ER give "4 of
        /// 5". On error the count is appended only when some files both succeeded and failed, so
        /// when all 5 failed just the error text is shown.
        /// </summary>
        private string GetTaskFinishedText(TransferTask task, int taskResult, bool isReceive)
        {
            string transferTaskText;
            var transferedSuccessfully = task.logs.Where(item => item.Type == TaskVM.LogEntry.ErrorType.OK || item.Type == TaskVM.LogEntry.ErrorType.WR).Count();
            var failed = task.totalFiles - transferedSuccessfully;
            if (taskResult != (Int32)DTError.ER_SUCCESS) {
                transferTaskText = FileTransferHelper.GetErrorText((DTError)taskResult, task.deviceName);
                if (failed != 0 && transferedSuccessfully != 0) {
                    transferTaskText += " " + string.Format(
                        isReceive ? DTLocalization.GetString(DTLocalization.ID.IDS_TASK_TRANSFFERED_FILES_RECEIVE) : DTLocalization.GetString(DTLocalization.ID.IDS_TASK_TRANSFFERED_FILES_SEND),
                        transferedSuccessfully, task.totalFiles);
                }
            } else {
                transferTaskText = string.Format(
                    isReceive ? DTLocalization.GetString(DTLocalization.ID.IDS_TASK_TRANSFFERED_FILES_RECEIVE) : DTLocalization.GetString(DTLocalization.ID.IDS_TASK_TRANSFFERED_FILES_SEND),
                    transferedSuccessfully, task.totalFiles);
            }

            return transferTaskText;
        }

        /// <summary>
        /// Each log entry becomes its own serialised map with path, error text and the enum's
        /// integer type, stored as a string under keys "0", "1", and so on; an empty list yields a
        /// serialised empty map.
        /// </summary>
        private string GetLogsMapString(List<TaskVM.LogEntry> logs)
        {
            SerializableMap logsMap = new SerializableMap();

            int idx = 0;
            foreach (TaskVM.LogEntry item in logs) {
                SerializableMap logMap = new SerializableMap();
                logMap.AddPair("path", item.Path);
                logMap.AddPair("err", item.ErrorText);
                logMap.AddPair("type", ((int)item.Type).ToString());
                string logMapStr;
                logMap.SaveMap(out logMapStr);

                logsMap.AddPair(idx.ToString(), logMapStr);
                idx++;
            }
            string map;
            logsMap.SaveMap(out map);

            return map;
        }
    }
}
