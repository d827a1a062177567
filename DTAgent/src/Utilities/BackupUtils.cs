using System;
using System.IO;

namespace DTAgent.Utilities
{
    public static class BackupUtils
    {
        /// <summary>
        /// The log the backup service writes: one line a run, with the task id, task name, time and
        /// result separated by tabs.
        /// </summary>
        public static string GetLogFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalraLia", "Backup", "Backup.log");
        }
    }
}
