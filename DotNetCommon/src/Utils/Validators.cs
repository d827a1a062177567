using System;
using System.IO;
using System.Text.RegularExpressions;
using DotNetCommon.Localization;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Checks of the paths, sizes and labels the wizard pages take. The Validate methods return 0
    /// when the value passes, otherwise the translation id of the message to show.
    /// </summary>
    public static class Validators
    {
        private const long Fat32MaxFileSize = 4294967295;
        private const string InvalidLabelChars = "*?/\\|.,;:+=[]<>\"";

        public static readonly Regex NumericRegex = new Regex("^[0-9]+$");

        /// <summary>
        /// A file name in a folder given from a drive ("C:\") or a network share ("\\server").
        /// </summary>
        public static int ValidateDestinationImagePath(string path)
        {
            try
            {
                if (!IsRootedPath(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    return 8511;
                string name = Path.GetFileName(path);
                return name == "" || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? 8511 : 0;
            }
            catch (ArgumentException)
            {
                return 8511;
            }
        }

        public static int ValidateExistingImagePath(string path)
        {
            return ValidateDestinationImagePath(path) != 0 || !File.Exists(path) ? 8725 : 0;
        }

        /// <summary>
        /// A FAT32 volume holds no file above 4 GB - 1 byte.
        /// </summary>
        public static int ValidateFat32DestinationImageSize(string path, long bytesToSave)
        {
            DriveInfo drive = GetDrive(path);
            if (drive != null && drive.IsReady && drive.DriveFormat == "FAT32" && bytesToSave > Fat32MaxFileSize)
                return (int)DotNetCommonLocalizationStrIds.RSH_STR_FAT32_FILE_TOO_BIG;
            return 0;
        }

        /// <summary>
        /// Compares with the free space of the path's drive; a network path is not checked.
        /// </summary>
        public static int ValidateDestinationPartitionAvailiableSpace(string path, long bytesToSave)
        {
            DriveInfo drive = GetDrive(path);
            if (drive != null && (!drive.IsReady || drive.AvailableFreeSpace < bytesToSave))
                return (int)DotNetCommonLocalizationStrIds.RSH_STR_NOT_ENOUGH_SPACE;
            return 0;
        }

        /// <summary>
        /// A volume label may be empty but holds none of the characters Windows refuses in one.
        /// </summary>
        public static int ValidateVHDLabel(string label)
        {
            return (label ?? "").IndexOfAny(InvalidLabelChars.ToCharArray()) >= 0 ? (int)DotNetCommonLocalizationStrIds.RSH_STR_INVALID_LABEL : 0;
        }

        /// <summary>
        /// Gives the path trimmed and with doubled separators collapsed; false when it is not
        /// given from a drive or a network share.
        /// </summary>
        public static bool ValidateImagePath(string path, out string validPath)
        {
            validPath = EngineHelper.CorrectPathAndGetUniqueFileName((path ?? "").Trim(), true);
            return IsRootedPath(validPath);
        }

        private static bool IsRootedPath(string path)
        {
            return path != null && (Regex.IsMatch(path, @"^[A-Za-z]:\\") || path.StartsWith(@"\\"));
        }

        private static DriveInfo GetDrive(string path)
        {
            return path != null && Regex.IsMatch(path, @"^[A-Za-z]:\\") ? new DriveInfo(path.Substring(0, 1)) : null;
        }
    }
}
