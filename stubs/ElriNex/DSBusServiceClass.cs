// Stand-in for the device/backup/file-transfer service (ElriNex): an in-memory bus service with its virtual devices, backup tasks and file-transfer state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ElriNex
{
    public class DSBusServiceClass : DSBusService
    {
        // Backup tasks by task id, shared by the backup and file-transfer managers.
        public readonly Dictionary<string, TBackupTaskInfo> Tasks = new Dictionary<string, TBackupTaskInfo>();

        private readonly DeviceManagerClass _deviceManager = new DeviceManagerClass();
        private readonly BackupManagerClass _backupManager;
        private readonly FileTransferManagerClass _fileTransferManager;

        public DSBusServiceClass()
        {
            _backupManager = new BackupManagerClass(Tasks);
            _fileTransferManager = new FileTransferManagerClass(Tasks);
        }

        public IDSDeviceManager DeviceManager => _deviceManager;
        public IDSBackupManager BackupManager => _backupManager;
        public IDSFileTransferManager FileTransferManager => _fileTransferManager;

        // Makes the image file; a fixed-size image gets its full length at once.
        public void CreateHDDImage(TCreateHDDImage pParams, int nFlags, IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () =>
            {
                using (var file = File.Create(pParams.bsFileName))
                {
                    if (pParams.bDynamicSizeImage == 0)
                        file.SetLength(pParams.nImageSize);
                }
                return 0;
            });
        }
    }

    // Virtual drives; it starts with two empty optical drives.
    public class DeviceManagerClass : IDSDeviceManager
    {
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        private readonly List<TDevice> _devices = new List<TDevice>();
        private readonly List<IDSDeviceManagerEvents> _handlers = new List<IDSDeviceManagerEvents>();
        private int _lastId;

        public DeviceManagerClass()
        {
            Add(EDeviceType.enODD, TDeviceEmulationType.etStandard, "", null);
            Add(EDeviceType.enODD, TDeviceEmulationType.etStandard, "", null);
        }

        public int DevicesCount
        {
            get { lock (_devices) return _devices.Count; }
        }

        public TDevice GetDevice(int nIndex)
        {
            lock (_devices) return _devices[nIndex];
        }

        public TDevice GetDeviceById(string bsId)
        {
            lock (_devices) return _devices.FirstOrDefault(d => d.bsId == bsId);
        }

        public void AddEventHandler(IDSDeviceManagerEvents pEventHandler)
        {
            lock (_handlers) _handlers.Add(pEventHandler);
        }

        public void RemoveEventHandler(IDSDeviceManagerEvents pEventHandler)
        {
            lock (_handlers) _handlers.Remove(pEventHandler);
        }

        public void Mount(string bsPath, string bsPassword, int nFlags, TDeviceEmulationType emulationType, IDSAsyncResultHandler pHandler, string bsParams)
        {
            Service.Run(pHandler, () => Add(EDeviceType.enODD, emulationType, bsPath, bsParams));
        }

        /// <summary>
        /// bsPassword and nFlags are never read in this stub, so any password mounts the image.
        /// </summary>
        public void MountAsCryptedHDDImage(string bsPath, string bsPassword, int nFlags, IDSAsyncResultHandler pHandler, string bsParams)
        {
            Service.Run(pHandler, () => Add(EDeviceType.enHDD, TDeviceEmulationType.etStandard, bsPath, bsParams, bIsCrypted: 1));
        }

        /// <summary>
        /// nSizeMB and fsType are ignored here: the RAM drive is only listed, with an empty source,
        /// and nothing is allocated.
        /// </summary>
        public void MountRAM(int nSizeMB, EHDDFSType fsType, string bsParams, IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => Add(EDeviceType.enHDD, TDeviceEmulationType.etStandard, "", bsParams));
        }

        /// <summary>
        /// discType is ignored here; the drive is only marked writable.
        /// </summary>
        public void CreateWritebleODDDevice(string bsPath, string bsPassword, int nFlags, IDSAsyncResultHandler pHandler, EWritebleDiscType discType, string bsParams)
        {
            Service.Run(pHandler, () => Add(EDeviceType.enODD, TDeviceEmulationType.etStandard, bsPath, bsParams, bIsWritable: 1));
        }

        // An empty path takes the media out and keeps the drive.
        public void ChangeMedia(string bsId, string bsPath, string bsPassword, int nFlags, int nReserved, IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => Change(bsId, bsPath ?? ""));
        }

        public void UnmountDevice(string bsId, int nFlags, IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => Change(bsId, null));
        }

        public void EmptyAllMedia(int nFlags, IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => ChangeAll(d => d.bsSource != "", ""));
        }

        /// <summary>
        /// ignoreLock is ignored here; every drive is removed.
        /// </summary>
        public void UnmountAll(TIgnoreLock ignoreLock, IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => ChangeAll(d => true, null));
        }

        // Drives and their images live as long as this service: nothing to mount again.
        public void ExecAutomount(IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => 0);
        }

        // The new drive takes the first free letter from E on; the parameter map may name its mount folder and label.
        private int Add(EDeviceType type, TDeviceEmulationType emulationType, string source, string bsParams, int bIsCrypted = 0, int bIsWritable = 0)
        {
            var map = Service.ReadMap(bsParams);
            map.TryGetValue(EAttributes.MountFolderPath.ToString(), out string folder);
            map.TryGetValue("Label", out string label);
            TDevice device;
            lock (_devices)
            {
                var used = Environment.GetLogicalDrives().Concat(_devices.Select(d => d.bsDevicePath)).ToList();
                string path = Enumerable.Range('E', 22).Select(c => (char)c + @":\").FirstOrDefault(p => !used.Contains(p, StringComparer.OrdinalIgnoreCase)) ?? "";
                device = new TDevice
                {
                    bsId = (++_lastId).ToString(), bsName = type.ToString().Substring(2), edDeviceType = type, bsDeviceType = "",
                    bsDevicePath = path, bsSource = source ?? "", bsMountedFolder = folder ?? "", bsVolumeName = "", bsMediaLabel = label ?? "",
                    bsInterface = "", emulationType = emulationType, bsAttachedId = "", bIsWritable = bIsWritable, bIsCrypted = bIsCrypted, bsPathXML = ""
                };
                _devices.Add(device);
            }
            Raise(h => h.OnDeviceAdded(device.bsId));
            return 0;
        }

        // Puts the source into the drive, or removes the drive when the source is null.
        private int Change(string bsId, string source)
        {
            lock (_devices)
            {
                int i = _devices.FindIndex(d => d.bsId == bsId);
                if (i < 0)
                    return E_INVALIDARG;
                if (source == null)
                {
                    _devices.RemoveAt(i);
                }
                else
                {
                    var device = _devices[i];
                    device.bsSource = source;
                    _devices[i] = device;
                }
            }
            Raise(h => { if (source == null) h.OnDeviceRemove(bsId); else h.OnDeviceChanged(bsId); });
            return 0;
        }

        private int ChangeAll(Func<TDevice, bool> which, string source)
        {
            string[] ids;
            lock (_devices) ids = _devices.Where(which).Select(d => d.bsId).ToArray();
            foreach (var id in ids)
                Change(id, source);
            return 0;
        }

        private void Raise(Action<IDSDeviceManagerEvents> raise)
        {
            IDSDeviceManagerEvents[] handlers;
            lock (_handlers) handlers = _handlers.ToArray();
            foreach (var handler in handlers)
                raise(handler);
        }
    }

    public class BackupManagerClass : IDSBackupManager
    {
        private readonly Dictionary<string, TBackupTaskInfo> _tasks;
        private readonly List<IDSBackupManagerEvents> _handlers = new List<IDSBackupManagerEvents>();

        public BackupManagerClass(Dictionary<string, TBackupTaskInfo> tasks)
        {
            _tasks = tasks;
        }

        public bool TasksEnabled { get; private set; } = true;

        public int TasksCount
        {
            get { lock (_tasks) return _tasks.Count; }
        }

        public void GetTaskName(string bsTaskId, out string pbsTaskName)
        {
            lock (_tasks) pbsTaskName = _tasks.TryGetValue(bsTaskId, out var task) ? task.bsName : null;
        }

        public void AddEventHandler(IDSBackupManagerEvents pEventHandler)
        {
            lock (_handlers) _handlers.Add(pEventHandler);
        }

        public void RemoveEventHandler(IDSBackupManagerEvents pEventHandler)
        {
            lock (_handlers) _handlers.Remove(pEventHandler);
        }

        public void EnableAll(IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => { TasksEnabled = true; return 0; });
        }

        public void DisableAll(IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () => { TasksEnabled = false; return 0; });
        }

        // Announces every kept task again to the registered handlers.
        public void RestoreAllTasks(int nFlags, IDSAsyncResultHandler pHandler)
        {
            Service.Run(pHandler, () =>
            {
                string[] ids;
                IDSBackupManagerEvents[] handlers;
                lock (_tasks) ids = _tasks.Keys.ToArray();
                lock (_handlers) handlers = _handlers.ToArray();
                foreach (var handler in handlers)
                    foreach (var id in ids)
                        handler.OnTaskAdded(id);
                return 0;
            });
        }
    }

    public class FileTransferManagerClass : IDSFileTransferManager
    {
        // FileTransfer.eAuthType.enBrowse; the levels are FileTransfer.eAccessLevel (1 allow, 2 block).
        private const int AuthTypeBrowse = 1;

        private readonly Dictionary<string, TBackupTaskInfo> _tasks;
        private readonly List<IFileTransferEventsHandler> _handlers = new List<IFileTransferEventsHandler>();
        private readonly Dictionary<string, int[]> _authDevices = new Dictionary<string, int[]>();
        public readonly HashSet<int> CancelledTasks = new HashSet<int>();
        public readonly HashSet<int> ResentTasks = new HashSet<int>();
        public readonly List<TBackupTaskBaseInfo> CancelledBackupTasks = new List<TBackupTaskBaseInfo>();

        public FileTransferManagerClass(Dictionary<string, TBackupTaskInfo> tasks)
        {
            _tasks = tasks;
        }

        public IFileTransferAuthHandler AuthHandler { get; private set; }

        /// <summary>
        /// Fixed in this stub: the transfer service always reports itself started.
        /// </summary>
        public EFTServiceStatus ServiceStatus => EFTServiceStatus.efsStarted;

        public void AddEventHandler(IFileTransferEventsHandler pEventHandler, int nFlags = 0)
        {
            lock (_handlers) _handlers.Add(pEventHandler);
        }

        public void RemoveEventHandler(IFileTransferEventsHandler pEventHandler)
        {
            lock (_handlers) _handlers.Remove(pEventHandler);
        }

        public void SetAuthHandler(IFileTransferAuthHandler pAuthHandler)
        {
            AuthHandler = pAuthHandler;
        }

        public void GetParameters(out TFTParameters pParameters)
        {
            lock (_authDevices)
            {
                pParameters = new TFTParameters
                {
                    bsDevName = Environment.MachineName,
                    bsStorage = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    bsDevicesAuth = Service.WriteMap(_authDevices.ToDictionary(a => a.Key, a => Service.WriteMap(new Dictionary<string, string>
                    {
                        { "name", "" }, { "bal", a.Value[0].ToString() }, { "tal", a.Value[1].ToString() }
                    })))
                };
            }
        }

        public TBackupTaskInfo GetBackupTaskById(TBackupTaskBaseInfo info)
        {
            lock (_tasks) return _tasks.TryGetValue(info.bsId ?? "", out var task) ? task : default(TBackupTaskInfo);
        }

        // Only a saved answer is kept, as the device's browse or transfer level.
        public void AddAuthDevice(string bsDevId, int nAuthType, bool bAllow, bool bSave)
        {
            int level = bAllow ? 1 : 2;
            if (bSave)
                SetAuth(bsDevId, nAuthType == AuthTypeBrowse ? level : (int?)null, nAuthType == AuthTypeBrowse ? (int?)null : level);
        }

        public void UpdateAuthDevice(string bsDevId, int nBrowseLevel, int nTransferLevel)
        {
            SetAuth(bsDevId, nBrowseLevel, nTransferLevel);
        }

        public void CancelTask(int nTaskId)
        {
            lock (CancelledTasks) CancelledTasks.Add(nTaskId);
        }

        public void CancelBackupTask(TBackupTaskBaseInfo info)
        {
            lock (CancelledBackupTasks) CancelledBackupTasks.Add(info);
        }

        public void ResendTask(int nTaskId)
        {
            lock (ResentTasks) ResentTasks.Add(nTaskId);
        }

        public void CancelResend(int nTaskId)
        {
            lock (ResentTasks) ResentTasks.Remove(nTaskId);
        }

        /// <summary>
        /// This stub only raises the finished event, with a fixed 0.
        /// </summary>
        public void StopBrowsingMe(string bsDevId)
        {
            Raise(h => h.OnSmbFinishedBrowsingMe(bsDevId, 0));
        }

        // A null level stays as it was; the device is reported as added or updated.
        private void SetAuth(string bsDevId, int? browseLevel, int? transferLevel)
        {
            bool added;
            int[] levels;
            lock (_authDevices)
            {
                added = !_authDevices.TryGetValue(bsDevId, out levels);
                if (added)
                    _authDevices[bsDevId] = levels = new int[2];
                levels[0] = browseLevel ?? levels[0];
                levels[1] = transferLevel ?? levels[1];
                levels = (int[])levels.Clone();
            }
            Raise(h =>
            {
                if (added)
                    h.OnAuthDeviceAdded(bsDevId, "", levels[0], levels[1]);
                else
                    h.OnAuthDeviceUpdated(bsDevId, "", levels[0], levels[1]);
            });
        }

        private void Raise(Action<IFileTransferEventsHandler> raise)
        {
            IFileTransferEventsHandler[] handlers;
            lock (_handlers) handlers = _handlers.ToArray();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                foreach (var handler in handlers)
                    raise(handler);
            });
        }
    }

    // A job runs on a pool thread and reports its result, or the HRESULT of its failure, through the handler given.
    internal static class Service
    {
        public static void Run(IDSAsyncResultHandler handler, Func<int> job)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                int result;
                try
                {
                    result = job();
                }
                catch (Exception e)
                {
                    result = e.HResult;
                }
                if (handler == null)
                    return;
                // Progress is reported once, at 100, and isCanceled is never read, so a handler
                // cannot stop a job in this stub.
                handler.OnActionProcess(100, out int isCanceled);
                handler.OnActionFinished(result);
            });
        }

        // The maps the callers exchange: "base64(key),base64(value);" per pair, over UTF-16.
        public static Dictionary<string, string> ReadMap(string map)
        {
            return (map ?? "").Split(';').Select(p => p.Split(',')).Where(p => p.Length == 2)
                .ToDictionary(p => FromBase64(p[0]), p => FromBase64(p[1]));
        }

        public static string WriteMap(Dictionary<string, string> map)
        {
            return string.Concat(map.Select(p => ToBase64(p.Key) + "," + ToBase64(p.Value) + ";"));
        }

        private static string ToBase64(string s) => Convert.ToBase64String(Encoding.Unicode.GetBytes(s));

        private static string FromBase64(string s) => Encoding.Unicode.GetString(Convert.FromBase64String(s));
    }
}
