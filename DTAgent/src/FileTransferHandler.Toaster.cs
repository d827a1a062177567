using ToastNotificationControl;

namespace DTAgent
{
    public partial class FileTransferHandler
    {
        /// <summary>
        /// Shows the toasts of the transfers this handler follows.
        /// </summary>
        private CDSToaster Toaster { get; }

        /// <summary>
        /// True while a sending or receiving task has started and not finished.
        /// </summary>
        public bool IsTransfering()
        {
            return !m_ReceivingTasksDict.IsEmpty || !m_SendingTasksDict.IsEmpty;
        }
    }
}
