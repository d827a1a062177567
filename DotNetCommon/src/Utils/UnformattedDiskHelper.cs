using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Size of a volume that has no file system, which DriveInfo cannot read.
    /// </summary>
    public static class UnformattedDiskHelper
    {
        private const uint IOCTL_DISK_GET_LENGTH_INFO = 0x7405C;
        private const uint FILE_SHARE_READ_WRITE = 3;
        private const uint OPEN_EXISTING = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint controlCode, IntPtr inBuffer, uint inSize, out long length, uint outSize, out uint returned, IntPtr overlapped);

        /// <summary>
        /// Asks the volume of the drive letter for its length in bytes; 0 when it cannot be read.
        /// </summary>
        public static long GetUnformattedDeviceTotalSize(char letter)
        {
            using (SafeFileHandle volume = CreateFile(@"\\.\" + letter + ":", 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
            {
                long length;
                uint returned;
                if (volume.IsInvalid || !DeviceIoControl(volume, IOCTL_DISK_GET_LENGTH_INFO, IntPtr.Zero, 0, out length, sizeof(long), out returned, IntPtr.Zero))
                    return 0;
                return length;
            }
        }
    }
}
