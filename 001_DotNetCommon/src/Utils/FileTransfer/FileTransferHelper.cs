using ElriNex;

using System;
using System.Collections.Generic;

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

    public void OnSendingTaskStarted(int taskID, String devName) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnSendingTaskStarted(taskID, devName);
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

    public void OnFileSendingFinished(int taskID, Int32 err, String path) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnFileSendingFinished(taskID, err, path);
      }
    }

    public void OnSendingTaskFinished(Int32 taskID, Int32 err) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnSendingTaskFinished(taskID, err);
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

    public void OnReceivingUpdateProgress(Int32 taskID, Int32 value) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnReceivingUpdateProgress(taskID, value);
      }
    }

    public void OnFileReceivingFinished(Int32 taskID, Int32 err, String path) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnFileReceivingFinished(taskID, err, path);
      }
    }

    public void OnReceivingTaskFinished(Int32 taskID, Int32 err) {
      foreach (var evHandler in _progressEventHandlers) {
        evHandler.OnReceivingTaskFinished(taskID, err);
      }
    }

    public void OnAuthDeviceAdded(string devId, string devName, Boolean isAllowed) {
      foreach (var evHandler in _authEventHandlers) {
        evHandler.OnAuthDeviceAdded(devId, devName, isAllowed);
      }
    }

    #endregion

  }

}
