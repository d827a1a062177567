/*
 * Three managed callback contracts for file transfer: authorized device add and update, network
 * device discovery, and progress of sending and receiving tasks. Every member except
 * OnSendingTaskUpdated has a same-named counterpart in the ElriNex IFileTransferEventsHandler or
 * IFileTransferAuthHandler, so implementers can take just the group they need. Tasks are
 * identified by Int32 taskID values, and results arrive as Int32 err and warn codes.
 */
using ElriNex;
using System;
namespace DotNetCommon.Utils.FileTransfer
{
    public interface IFileTransferAuthEvents
    {
        void OnAuthDeviceAdded(String devId, String devName, Int32 browseAccessLevel, Int32 transferAccessLevel);
        void OnAuthDeviceUpdated(String devId, String devName, Int32 browseAccessLevel, Int32 transferAccessLevel);
    }
    public interface IFileTransferDeviceEvents
    { 
        void OnDeviceRemoved(String id);
        void OnDeviceAdded(TNetworkDevice device);
        void OnDeviceFound(TNetworkDevice device);
        void OnDeviceNotFound(Int32 err);
    }
    public interface IFileTransferProgressEvents
    {
        void OnPreparingSendingTask(Int32 taskID, String devName);
        void OnSendingTaskStarted(Int32 taskID, String devName, Int32 fileCnt);
        void OnSendingTaskUpdated(Int32 taskID, Int32 fileCnt);
        void OnFileSendingStarted(Int32 taskID, String path);
        void OnSendingUpdateProgress(Int32 taskID, Int32 value); 
        void OnFileSendingFinished(Int32 taskID, Int32 err, Int32 warn, String originalPath, String savedToPath);
        void OnSendingTaskFinished(Int32 taskID, Int32 err, bool repeat);
        void OnReceivingTaskStarted(Int32 taskID, String devName, Int32 fileCnt); 
        void OnFileReceivingStarted(Int32 taskID, String path, String tmpPath); 
        void OnReceivingUpdateProgress(Int32 taskID, String originalPath, Int32 value); 
        /// <summary>
        /// Paths come as savedToPath then originalPath here, the reverse of OnFileSendingFinished,
        /// so match the arguments by name.
        /// </summary>
        void OnFileReceivingFinished(Int32 taskID, Int32 err, Int32 warn, String savedToPath, String originalPath);
        void OnReceivingTaskFinished(Int32 taskID, Int32 err);
    }
}
