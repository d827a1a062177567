// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): rights and Windows version checks.
using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace JalraLia.NET.Common.AdminRightsFeatures
{
    public static class UACHelper
    {
        public static bool IsAdministrator
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        public static bool IsUACTurnedOn()
        {
            return Convert.ToInt32(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA", 0) ?? 0) != 0;
        }

        public static bool IsWindows8OrHigher()
        {
            return Environment.OSVersion.Version >= new Version(6, 2);
        }

        // Read from the registry: without a manifest the process is told version 6.2 on Windows 10.
        public static bool IsWindows10OrHigher()
        {
            return Convert.ToInt32(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 0) ?? 0) >= 10;
        }
    }
}
