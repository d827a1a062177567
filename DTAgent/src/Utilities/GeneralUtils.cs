using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using JalraLia.NET.Common.Utils;

namespace DTAgent.Utilities
{
    public static class GeneralUtils
    {
        /// <summary>
        /// The main program, installed in the tray's own folder.
        /// </summary>
        private const string MainProgramFileName = "DTMain.exe";

        /// <summary>
        /// Starts the main program with the given switches, e.g. "/BackupPage". A copy that is
        /// already running gets them from the new one, which then exits.
        /// </summary>
        public static void LaunchMainWindow(string args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                Process.Start(new ProcessStartInfo(Path.Combine(folder, MainProgramFileName), args) { WorkingDirectory = folder });
            }
            catch (Win32Exception e)
            {
                Tracer.TraceWrite(e.Message);
            }
        }
    }
}
