/*
 * Enumerates the kinds of toast a task can show. The second group of names are aliases: each one
 * shares the value of its target, so code that switches on a toast's Type treats an alias and its
 * target as the same case.
 */
namespace ToastNotificationControl.Enums
{
    public enum DTToastTemplateType
    {
        ProgressReceive,
        ProgressSend,
        Authorization,
        Info,
        TaskPreparation,
        ReceiveTaskResult,
        SendTaskResult,
        ReceiveTaskLog,
        SendTaskLog,
        CancelAuthorization,
        BeingBrowsed,
        /// <summary>
        /// For example, AuthorizeRequest equals Authorization, so a check for Authorization also
        /// matches it.
        /// </summary>
        AuthorizeRequest = Authorization,
        AuthorizationStopped = CancelAuthorization,
        TaskPreparingToSend = TaskPreparation,
        TaskSendingStarted = ProgressSend,
        TaskSendingFinished = SendTaskResult,
        TaskReceivingStarted = ProgressReceive,
        TaskFinished = ReceiveTaskResult,
        SmbConnected = BeingBrowsed
    }
}
