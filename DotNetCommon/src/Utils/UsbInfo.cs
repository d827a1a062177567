using System.IO;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// A volume of a USB drive: the DriveInfo figures plus what WMI tells of the drive. A volume
    /// that is not ready (e.g. unformatted) gives the NotReady figures instead of its own.
    /// </summary>
    public class UsbInfo
    {
        private readonly DriveInfo _driveInfo;

        public UsbInfo(DriveInfo driveInfo)
        {
            _driveInfo = driveInfo;
        }

        public string Id { get; set; }
        public string DeviceName { get; set; }
        public string FriendlyName { get; set; }
        public bool GPT { get; set; }
        public bool IsReadOnly { get; set; }

        public long NotReadyTotalSize { get; set; }
        public long NotReadyAvailableFreeSpace { get; set; }
        public long NotReadyTotalFreeSpace { get; set; }

        public bool IsReady
        {
            get { return _driveInfo.IsReady; }
        }

        public char Letter
        {
            get { return _driveInfo.Name[0]; }
        }

        public DirectoryInfo RootDirectory
        {
            get { return _driveInfo.RootDirectory; }
        }

        public string VolumeLabel
        {
            get { return IsReady ? _driveInfo.VolumeLabel : ""; }
        }

        public string DriveFormat
        {
            get { return IsReady ? _driveInfo.DriveFormat : ""; }
        }

        public long TotalSize
        {
            get { return IsReady ? _driveInfo.TotalSize : NotReadyTotalSize; }
        }

        public long AvailableFreeSpace
        {
            get { return IsReady ? _driveInfo.AvailableFreeSpace : NotReadyAvailableFreeSpace; }
        }

        public long TotalFreeSpace
        {
            get { return IsReady ? _driveInfo.TotalFreeSpace : NotReadyTotalFreeSpace; }
        }
    }
}
