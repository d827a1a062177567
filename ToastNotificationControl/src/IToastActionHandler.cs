/*
 * Declares the actions that toast buttons hand to the host: opening folders, answering
 * authorization, blocking devices, and cancelling, resending or stopping tasks. TaskVM reaches it
 * through Parent.ToastActionHandler.
 */
using ElriNex;


namespace ToastNotificationControl
{
    public interface IToastActionHandler
    {
        void ShowInFolderByPath(string path);
        void ShowInFolderByTaskId(int taskId);
        /// <summary>
        /// authType receives a FileTransfer.eAuthType cast to int.
        /// </summary>
        void AuthDevice(string devId, int authType, bool isAuthorize, bool isSaveState);
        void CancelTask(int taskId);
        void CancelBackupTask(TBackupTaskBaseInfo info);
        void ResendTask(int taskId);
        void CancelResend(int taskId);
        void StopBrowsingMe(string devId);
        void BlockDevice(string devId);
    }
}
