using ElriNex;
using FileTransfer;
using JalraLia.NET.Common.Localization;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DotNetCommon.Utils.FileTransfer {
  /// <summary>
  /// Process-wide hub that receives network file-transfer events once and forwards each one to
  /// every handler registered for that kind of event, in registration order.
  /// </summary>
  public class FileTransferHelper : IFileTransferEventsHandler {
    private static FileTransferHelper _instance;

    private List<IFileTransferDeviceEvents>   _deviceEventHandlers;
    private List<IFileTransferAuthEvents>     _authEventHandlers;
    private List<IFileTransferProgressEvents> _progressEventHandlers;
    /// <summary>
    /// Handlers of any of the interfaces in FileTransferEventManager.cs.
    /// </summary>
    private List<object>                      _otherEventHandlers;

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

    private FileTransferHelper() {
      _deviceEventHandlers   = new List<IFileTransferDeviceEvents>();
      _authEventHandlers     = new List<IFileTransferAuthEvents>();
      _progressEventHandlers = new List<IFileTransferProgressEvents>();
      _otherEventHandlers    = new List<object>();

      App.BaseDSServiceApp.networkDeviceManager.AddEventHandler(this);
    }

    public void AddDeviceHandler(IFileTransferDeviceEvents handler) {
      // Adding a handler that is already registered has no effect, so it is never called twice for
      // the same event.
      if (!_deviceEventHandlers.Contains(handler)) {
        _deviceEventHandlers.Add(handler);
      }
    }

    public void AddAuthHandler(IFileTransferAuthEvents handler) {
      if (!_authEventHandlers.Contains(handler)) {
        _authEventHandlers.Add(handler);
      }
    }

    public void AddProgressHandler(IFileTransferProgressEvents handler) {
      if (!_progressEventHandlers.Contains(handler)) {
        _progressEventHandlers.Add(handler);
      }
    }

    public void AddOtherEventsHandler(object handler) {
      if (!_otherEventHandlers.Contains(handler)) {
        _otherEventHandlers.Add(handler);
      }
    }

    public void RemoveDeviceHandler(IFileTransferDeviceEvents handler) {
      // Removing a handler that is not registered does nothing.
      if (_deviceEventHandlers.Contains(handler)) {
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
    
    public void RemoveOtherEventsHandler(object handler) {
      _otherEventHandlers.Remove(handler);
    }

    /// <summary>
    /// Text of a file-transfer error, after the device name when one is given: the cancelled text
    /// for an abort, otherwise the generic error text with the code. The same for either side of
    /// the transfer.
    /// </summary>
    public static string GetErrorText(DTError err, string devName, bool isSenderError = false) {
      string text = err == DTError.ER_USER_ABORTED
        ? DTLocalization.GetString(1201)
        : DTLocalization.GetString(4579) + " " + (int)err;
      return string.IsNullOrEmpty(devName) ? text : devName + ": " + text;
    }

    private void RaiseOtherEvent<T>(Action<T> callHandler) {
      foreach (var evHandler in _otherEventHandlers.OfType<T>()) {
        callHandler(evHandler);
      }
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

    public void OnDeviceNotFound(System.Int32 err) {
      foreach (var evHandler in _deviceEventHandlers) {
        evHandler.OnDeviceNotFound(err);
      }
    }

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

    public void OnSendingUpdateProgress(Int32 taskID, Int32 value) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnSendingUpdateProgress(taskID, value);
      }
    }

    public void OnFileSendingFinished(int taskID, Int32 err, Int32 warn, String originalPath, String savedToPath) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnFileSendingFinished(taskID, err, warn, originalPath, savedToPath);
      }
    }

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

    public void OnReceivingUpdateProgress(Int32 taskID, String originalPath, Int32 value) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnReceivingUpdateProgress(taskID, originalPath, value);
      }
    }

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

    public void OnBackupTaskRemoved(TBackupTaskBaseInfo info) => RaiseOtherEvent<IFileTransferBackupTaskManagingEvents>(h => h.OnBackupTaskRemoved(info));
    public void OnBackupTaskAdded(TBackupTaskInfo info) => RaiseOtherEvent<IFileTransferBackupTaskManagingEvents>(h => h.OnBackupTaskAdded(info));
    public void OnBackupTaskCurrentStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskStatus status) => RaiseOtherEvent<IFileTransferBackupTaskManagingEvents>(h => h.OnBackupTaskCurrentStatusUpdated(info, status));
    public void OnBackupTaskLastStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskChangingEvent status, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskManagingEvents>(h => h.OnBackupTaskLastStatusUpdated(info, status, err));
    public void OnBackupTaskLastBackupTimeUpdated(TBackupTaskBaseInfo info, UInt32 time) => RaiseOtherEvent<IFileTransferBackupTaskManagingEvents>(h => h.OnBackupTaskLastBackupTimeUpdated(info, time));
    public void OnBackupTasksRemoveFinished(Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskManagingEvents>(h => h.OnBackupTasksRemoveFinished(err));
    public void OnBackupTaskCommitFinished(TBackupTaskBaseInfo info, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskManagingEvents>(h => h.OnBackupTaskCommitFinished(info, err));

    public void OnRequestContent(string devId, string path, bool foldersOnly) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnRequestContent(devId, path, foldersOnly));
    public void OnRequestContentStarted(string devId) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnRequestContentStarted(devId));
    public void OnRequestContentFinished(string devId, TFSList list, Int32 err) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnRequestContentFinished(devId, list, err));
    public void OnSmbStartedBrowsingMe(string devId, string devName) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnSmbStartedBrowsingMe(devId, devName));
    public void OnSmbFinishedBrowsingMe(string devId, Int32 err) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnSmbFinishedBrowsingMe(devId, err));
    public void OnStartedBrowsingSmb(string devId, string devName) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnStartedBrowsingSmb(devId, devName));
    public void OnFinishedBrowsingSmb(string devId, Int32 err) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnFinishedBrowsingSmb(devId, err));
    public void OnRemoveFilesStarted(string devId) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnRemoveFilesStarted(devId));
    public void OnFileRemoved(string devId, Int32 err, string path) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnFileRemoved(devId, err, path));
    public void OnRemoveFilesFinished(string devId, Int32 err) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnRemoveFilesFinished(devId, err));
    public void OnMkDirStarted(string devId) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnMkDirStarted(devId));
    public void OnMkDirFinished(string devId, Int32 err) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnMkDirFinished(devId, err));
    public void OnDownloadTaskStarted(Int32 taskID, string devName) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnDownloadTaskStarted(taskID, devName));
    public void OnDownloadTaskFinished(Int32 taskId, Int32 err) => RaiseOtherEvent<IFileTransferBrowseEvents>(h => h.OnDownloadTaskFinished(taskId, err));

    public void OnCategoriesRequestStarted(string devId) => RaiseOtherEvent<IFileTransferCategoriesEvents>(h => h.OnCategoriesRequestStarted(devId));
    public void OnCategoryFound(string devId, TFSCategory cat) => RaiseOtherEvent<IFileTransferCategoriesEvents>(h => h.OnCategoryFound(devId, cat));
    public void OnCategoriesRequestFinished(string devId, string devName, Int32 err) => RaiseOtherEvent<IFileTransferCategoriesEvents>(h => h.OnCategoriesRequestFinished(devId, devName, err));

    public void OnBackupCreationInitStarted(string devId) => RaiseOtherEvent<IFileTransferBackupTaskCreationEvents>(h => h.OnBackupCreationInitStarted(devId));
    public void OnBackupCreationInitFinished(string devId, string devName, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskCreationEvents>(h => h.OnBackupCreationInitFinished(devId, devName, err));
    public void OnBackupCategoriesGot(string devId, TFTCategoriesList catList, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskCreationEvents>(h => h.OnBackupCategoriesGot(devId, catList, err));
    public void OnBackupTaskCreationStarted(string devId, string devName) => RaiseOtherEvent<IFileTransferBackupTaskCreationEvents>(h => h.OnBackupTaskCreationStarted(devId, devName));
    public void OnBackupTaskCreationFinished(string devId, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskCreationEvents>(h => h.OnBackupTaskCreationFinished(devId, err));
    public void OnRequestFoldersStarted(string devId) => RaiseOtherEvent<IFileTransferBackupTaskCreationEvents>(h => h.OnRequestFoldersStarted(devId));
    public void OnRequestFoldersFinished(string devId, TFSList list, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskCreationEvents>(h => h.OnRequestFoldersFinished(devId, list, err));

    public void OnBackupTaskStarted(TBackupTaskBaseInfo info) => RaiseOtherEvent<IFileTransferBackupTaskExecutionEvents>(h => h.OnBackupTaskStarted(info));
    public void OnBackupTaskFinished(TBackupTaskBaseInfo info, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskExecutionEvents>(h => h.OnBackupTaskFinished(info, err));
    public void OnSendingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress) => RaiseOtherEvent<IFileTransferBackupTaskExecutionEvents>(h => h.OnSendingBackupProgress(info, progress));
    public void OnReceivingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress) => RaiseOtherEvent<IFileTransferBackupTaskExecutionEvents>(h => h.OnReceivingBackupProgress(info, progress));

    public void OnThumbnailGot(string devId, string forFileUri, string thumbnailPath, Int32 err) => RaiseOtherEvent<IFileTransferThumbnailEvents>(h => h.OnThumbnailGot(devId, forFileUri, thumbnailPath, err));
    public void OnOpenInAssociatedApp(string fileUri) => RaiseOtherEvent<IFileTransferGeneralEvents>(h => h.OnOpenInAssociatedApp(fileUri));
    public void OnSmbStartedBackupTaskCreation(string devId, string devName) => RaiseOtherEvent<IFileTransferBackupTaskCreationHandlerEvents>(h => h.OnSmbStartedBackupTaskCreation(devId, devName));
    public void OnSmbFinishedBackupTaskCreation(string devId, Int32 err) => RaiseOtherEvent<IFileTransferBackupTaskCreationHandlerEvents>(h => h.OnSmbFinishedBackupTaskCreation(devId, err));

    #endregion

  }

}
