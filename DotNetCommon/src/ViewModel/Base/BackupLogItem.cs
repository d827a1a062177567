/*
 * Holds one backup log row: an identifier, task name, execution time and status text, all set by
 * the constructor and still settable afterwards.
 */
using System;

namespace DotNetCommon.ViewModel.Base
{
    public class BackupLogItem
    {
        public string GUID { get; set; }

        public string TaskName { get; set; }

        public DateTime ExecutionDateTime { get; set; }

        public string Status { get; set; }

        public BackupLogItem(string guid, string taskName, DateTime execDateTime, string status)
        {
            GUID = guid;
            TaskName = taskName;
            ExecutionDateTime = execDateTime;
            Status = status;
        }
    }
}
