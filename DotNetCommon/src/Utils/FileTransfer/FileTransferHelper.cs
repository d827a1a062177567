/*
 * Collects the file-transfer callbacks from the network device manager in one shared object and
 * passes each one on to one of three subscriber lists: device, authorization or progress. The
 * private constructor registers the object with the manager, so callbacks can only arrive after
 * Instance has been read for the first time. Subscribers join and leave through the Add and Remove
 * pairs, which keep each list free of duplicates, and each forwarding method loops over its
 * matching list. Callbacks of any other kind are accepted and dropped. GetErrorText is a static
 * helper that does not touch the lists.
 */
using ElriNex;
using FileTransfer;
using JalraLia.NET.Common.Localization;

using System;
using System.Collections.Generic;

namespace DotNetCommon.Utils.FileTransfer {
  /// <summary>
  /// Process-wide hub that receives network file-transfer events once and forwards each one to
  /// every handler registered for that kind of event, in registration order.
  /// </summary>
  public class FileTransferHelper : IFileTransferEventsHandler {
    /// <summary>
    /// The one object shared by every caller. It stays null until Instance is first read, and
    /// nothing in the class resets it, so the registration made in the constructor lasts as long as
    /// the object.
    /// </summary>
    private static FileTransferHelper _instance;

    /// <summary>
    /// Gets the added, removed, found and not-found device events. Duplicates are detected by
    /// List.Contains, which uses the handler's Equals.
    /// </summary>
    private List<IFileTransferDeviceEvents>   _deviceEventHandlers;
    /// <summary>
    /// Gets only the two auth-device events.
    /// </summary>
    private List<IFileTransferAuthEvents>     _authEventHandlers;
    /// <summary>
    /// Gets every sending and receiving event for tasks and files.
    /// </summary>
    private List<IFileTransferProgressEvents> _progressEventHandlers;

    /// <summary>
    /// Created lazily on first access, with no locking. Construction registers the hub with the
    /// network device manager, so the first access must happen once that manager exists.
    /// </summary>
    public static FileTransferHelper Instance {
      get {
        if (_instance == null) {
          _instance = new FileTransferHelper();
        }

        return _instance;
      }
    }

    /// <summary>
    /// The constructor is private, so Instance is the only way to create the object.
    /// </summary>
    private FileTransferHelper() {
      // The lists are created before the object registers itself. That way, a callback delivered
      // at any point after registration loops over an empty list instead of a null one.
      _deviceEventHandlers   = new List<IFileTransferDeviceEvents>();
      _authEventHandlers     = new List<IFileTransferAuthEvents>();
      _progressEventHandlers = new List<IFileTransferProgressEvents>();

      // If App.BaseDSServiceApp or its manager is null, this throws before _instance is assigned,
      // so the next read of Instance tries to construct the object again.
      App.BaseDSServiceApp.networkDeviceManager.AddEventHandler(this);
    }

    public void AddDeviceHandler(IFileTransferDeviceEvents handler) {
      // Adding a handler that is already registered has no effect, so it is never called twice for
      // the same event.
      if (!_deviceEventHandlers.Contains(handler)) {
        _deviceEventHandlers.Add(handler);
      }
    }

    /// <summary>
    /// Uses the same no-duplicate rule as AddDeviceHandler.
    /// </summary>
    public void AddAuthHandler(IFileTransferAuthEvents handler) {
      if (!_authEventHandlers.Contains(handler)) {
        _authEventHandlers.Add(handler);
      }
    }

    /// <summary>
    /// Uses the same no-duplicate rule as AddDeviceHandler.
    /// </summary>
    public void AddProgressHandler(IFileTransferProgressEvents handler) {
      if (!_progressEventHandlers.Contains(handler)) {
        _progressEventHandlers.Add(handler);
      }
    }

    public void RemoveDeviceHandler(IFileTransferDeviceEvents handler) {
      // Removing a handler that is not registered does nothing.
      if (_deviceEventHandlers.Contains(handler)) {
        // Add never stores duplicates, so there is at most one entry here for Remove to take out.
        _deviceEventHandlers.Remove(handler);
      }
    }

    public void RemoveAuthHandler(IFileTransferAuthEvents handler) {
      if (_authEventHandlers.Contains(handler)) {
        _authEventHandlers.Remove(handler);
      }
    }

    public void RemoveProgressHandler(IFileTransferProgressEvents handler) {
      if (_progressEventHandlers.Contains(handler)) {
        _progressEventHandlers.Remove(handler);
      }
    }
    
    /// <summary>
    /// Text of a file-transfer error, after the device name when one is given: the cancelled text
    /// for an abort, otherwise the generic error text with the code. The same for either side of
    /// the transfer.
    /// </summary>
    public static string GetErrorText(DTError err, string devName, bool isSenderError = false) {
      // ER_USER_ABORTED gives text 1201 on its own. Any other code gives text 4579, a space, then
      // the numeric value of err. For example, a value of 12 gives "<text 4579> 12".
      string text = err == DTError.ER_USER_ABORTED
        ? DTLocalization.GetString(1201)
        : DTLocalization.GetString(4579) + " " + (int)err;
      // A null or empty devName returns the text alone. With devName "Phone", the result becomes
      // "Phone: " followed by the text.
      return string.IsNullOrEmpty(devName) ? text : devName + ": " + text;
    }

    #region IFileTransferEventsHandler implementation

    public void OnDeviceRemoved(string id) {
      // Handlers are enumerated directly, so a handler that adds or removes handlers during the
      // callback makes the foreach throw InvalidOperationException. If one handler throws, the
      // handlers after it are skipped.
      foreach (var evHandler in _deviceEventHandlers) {
        evHandler.OnDeviceRemoved(id);
      }
    }

    /// <summary>
    /// Uses the same enumeration and exception behaviour described for OnDeviceRemoved, as does
    /// every forwarding method below.
    /// </summary>
    public void OnDeviceAdded(TNetworkDevice device) {
      foreach (var evHandler in _deviceEventHandlers) {
        evHandler.OnDeviceAdded(device);
      }
    }
    
    public void OnDeviceFound(TNetworkDevice device) {
      foreach (var evHandler in _deviceEventHandlers) {
        evHandler.OnDeviceFound(device);
      }
    }

    /// <summary>
    /// The error code is passed on as a raw int. The hub does not interpret it.
    /// </summary>
    public void OnDeviceNotFound(System.Int32 err) {
      foreach (var evHandler in _deviceEventHandlers) {
        evHandler.OnDeviceNotFound(err);
      }
    }

    /// <summary>
    /// The hub keeps no state for each task. taskID is forwarded unchanged, so pairing a task's
    /// start, update and finish events is up to each handler.
    /// </summary>
    public void OnPreparingSendingTask(int taskID, String devName) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnPreparingSendingTask(taskID, devName);
      }
    }

    public void OnSendingTaskStarted(int taskID, String devName, Int32 fileCnt) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnSendingTaskStarted(taskID, devName, fileCnt);
      }
    }

    public void OnSendingTaskUpdated(int taskID, Int32 fileCnt) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnSendingTaskUpdated(taskID, fileCnt);
      }
    }

    public void OnFileSendingStarted(int taskID, String path) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnFileSendingStarted(taskID, path);
      }
    }

    /// <summary>
    /// Sending progress carries only the task and a value. Unlike the receiving version, it has no
    /// path.
    /// </summary>
    public void OnSendingUpdateProgress(Int32 taskID, Int32 value) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnSendingUpdateProgress(taskID, value);
      }
    }

    /// <summary>
    /// The paths come as originalPath then savedToPath, the reverse of the order in
    /// OnFileReceivingFinished.
    /// </summary>
    public void OnFileSendingFinished(int taskID, Int32 err, Int32 warn, String originalPath, String savedToPath) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnFileSendingFinished(taskID, err, warn, originalPath, savedToPath);
      }
    }

    /// <summary>
    /// The repeat flag is only passed through. The hub itself never retries a task.
    /// </summary>
    public void OnSendingTaskFinished(Int32 taskID, Int32 err, bool repeat) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnSendingTaskFinished(taskID, err, repeat);
      }
    }
    
    public void OnReceivingTaskStarted(Int32 taskID, String devName, Int32 fileCnt) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnReceivingTaskStarted(taskID, devName, fileCnt);
      }
    }

    public void OnFileReceivingStarted(Int32 taskID, String path, String tmpPath) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnFileReceivingStarted(taskID, path, tmpPath);
      }
    }

    /// <summary>
    /// Receiving progress also carries the original path, so a handler can tell which file the
    /// value refers to.
    /// </summary>
    public void OnReceivingUpdateProgress(Int32 taskID, String originalPath, Int32 value) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnReceivingUpdateProgress(taskID, originalPath, value);
      }
    }

    /// <summary>
    /// Here savedToPath comes before originalPath, the opposite of OnFileSendingFinished. Keep the
    /// argument order when forwarding.
    /// </summary>
    public void OnFileReceivingFinished(Int32 taskID, Int32 err, Int32 warn, String savedToPath, String originalPath) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnFileReceivingFinished(taskID, err, warn, savedToPath, originalPath);
      }
    }

    public void OnReceivingTaskFinished(Int32 taskID, Int32 err) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnReceivingTaskFinished(taskID, err);
      }
    }

    /// <summary>
    /// The access levels arrive as raw ints and are forwarded without checking.
    /// </summary>
    public void OnAuthDeviceAdded(string devId, string devName, Int32 browseAccessLevel, Int32 transferAccessLevel) {
      foreach (var evHandler in _authEventHandlers) {
        evHandler.OnAuthDeviceAdded(devId, devName, browseAccessLevel, transferAccessLevel);
      }
    }

    public void OnAuthDeviceUpdated(string devId, string devName, Int32 browseAccessLevel, Int32 transferAccessLevel) {
      foreach (var evHandler in _authEventHandlers) {
        evHandler.OnAuthDeviceUpdated(devId, devName, browseAccessLevel, transferAccessLevel);
      }
    }

    // No handler list is kept for the events below.
    public void OnBackupTaskRemoved(TBackupTaskBaseInfo info) { }
    /// <summary>
    /// Backup-task events stop here, and no subscriber receives them.
    /// </summary>
    public void OnBackupTaskAdded(TBackupTaskInfo info) { }
    public void OnBackupTaskCurrentStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskStatus status) { }
    public void OnBackupTaskLastStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskChangingEvent status, Int32 err) { }
    public void OnBackupTaskLastBackupTimeUpdated(TBackupTaskBaseInfo info, UInt32 time) { }
    public void OnBackupTasksRemoveFinished(Int32 err) { }
    public void OnBackupTaskCommitFinished(TBackupTaskBaseInfo info, Int32 err) { }

    /// <summary>
    /// Remote content, SMB browsing, file removal, directory creation and download events are
    /// dropped in the same way.
    /// </summary>
    public void OnRequestContent(string devId, string path, bool foldersOnly) { }
    public void OnRequestContentStarted(string devId) { }
    public void OnRequestContentFinished(string devId, TFSList list, Int32 err) { }
    public void OnSmbStartedBrowsingMe(string devId, string devName) { }
    public void OnSmbFinishedBrowsingMe(string devId, Int32 err) { }
    public void OnStartedBrowsingSmb(string devId, string devName) { }
    public void OnFinishedBrowsingSmb(string devId, Int32 err) { }
    public void OnRemoveFilesStarted(string devId) { }
    public void OnFileRemoved(string devId, Int32 err, string path) { }
    public void OnRemoveFilesFinished(string devId, Int32 err) { }
    public void OnMkDirStarted(string devId) { }
    public void OnMkDirFinished(string devId, Int32 err) { }
    public void OnDownloadTaskStarted(Int32 taskID, string devName) { }
    public void OnDownloadTaskFinished(Int32 taskId, Int32 err) { }

    /// <summary>
    /// Category request events reach no subscriber.
    /// </summary>
    public void OnCategoriesRequestStarted(string devId) { }
    public void OnCategoryFound(string devId, TFSCategory cat) { }
    public void OnCategoriesRequestFinished(string devId, string devName, Int32 err) { }

    /// <summary>
    /// Backup creation and folder request events reach no subscriber.
    /// </summary>
    public void OnBackupCreationInitStarted(string devId) { }
    public void OnBackupCreationInitFinished(string devId, string devName, Int32 err) { }
    public void OnBackupCategoriesGot(string devId, TFTCategoriesList catList, Int32 err) { }
    public void OnBackupTaskCreationStarted(string devId, string devName) { }
    public void OnBackupTaskCreationFinished(string devId, Int32 err) { }
    public void OnRequestFoldersStarted(string devId) { }
    public void OnRequestFoldersFinished(string devId, TFSList list, Int32 err) { }

    /// <summary>
    /// Backup run and backup progress events reach no subscriber.
    /// </summary>
    public void OnBackupTaskStarted(TBackupTaskBaseInfo info) { }
    public void OnBackupTaskFinished(TBackupTaskBaseInfo info, Int32 err) { }
    public void OnSendingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress) { }
    public void OnReceivingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress) { }

    /// <summary>
    /// Thumbnail, open-in-app and SMB backup-creation events reach no subscriber.
    /// </summary>
    public void OnThumbnailGot(string devId, string forFileUri, string thumbnailPath, Int32 err) { }
    public void OnOpenInAssociatedApp(string fileUri) { }
    public void OnSmbStartedBackupTaskCreation(string devId, string devName) { }
    public void OnSmbFinishedBackupTaskCreation(string devId, Int32 err) { }

    #endregion

  }

}
