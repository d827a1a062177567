using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EngineLib;
using DotNetCommon.ViewModel.Wizards.Base;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// The engine object of the process and the helpers the wizards share: disc kinds, image file
    /// names, file dialog masks and size and time texts.
    /// </summary>
    public static class EngineHelper
    {
        private const string ExtractorFileName = "Extractor.exe";

        private static readonly string[] DiscImageExtensions = { "mdx", "mds", "mdf", "iso", "b5t", "b6t", "bwt", "ccd", "cdi", "bin", "cue", "nrg", "isz", "img" };
        private static readonly string[] AudioImageExtensions = { "ape", "flac", "wav" };
        private static readonly string[] HddImageExtensions = { "vhd", "vhdx", "vmdk", "vdi", "tc", "hc" };

        private static readonly Lazy<IDaemonProEngine> _daemonEngine = new Lazy<IDaemonProEngine>(() => new DaemonProEngine());

        /// <summary>
        /// Created on first use and shared by every caller of the process.
        /// </summary>
        public static IDaemonProEngine DaemonEngine
        {
            get { return _daemonEngine.Value; }
        }

        /// <summary>
        /// Translation id of the wizard's name; 0 for wizards that have none.
        /// </summary>
        public static int GetWizardPageNameStrigConstByWizardType(ProjectType wizardType)
        {
            switch (wizardType)
            {
                case ProjectType.BurnImage: return 8642;
                case ProjectType.GrabImage: return 8640;
                case ProjectType.CopyDisc: return 8643;
                case ProjectType.EraseDisc: return 8644;
                case ProjectType.CreateVHD: return 8445;
                case ProjectType.CreateTrueCryptImage: return 8862;
                case ProjectType.ConvertImage: return 8641;
                case ProjectType.BurnData: return 8466;
                case ProjectType.BurnAudio: return 8469;
                case ProjectType.CreateDataImage:
                case ProjectType.CreateAudioImage: return 8472;
                case ProjectType.EditDataImage:
                case ProjectType.EditAudioImage: return 8826;
                case ProjectType.CreateRAMDisc: return 8740;
                case ProjectType.WriteImageUSB: return 8477;
                case ProjectType.WriteProtectedData: return 8850;
                case ProjectType.WritableROM: return 8876;
                case ProjectType.ScanThisPC: return 9040;
                default: return 0;
            }
        }

        #region Discs

        public static bool IsRWDisc(DiskType diskType)
        {
            return diskType == DiskType.dtCDRW || diskType == DiskType.dtDVDRW || diskType == DiskType.dtDVDRAM || diskType == DiskType.dtBDRE;
        }

        public static bool IsCDDisc(DiskType diskType)
        {
            return diskType == DiskType.dtCDROM || diskType == DiskType.dtCDR || diskType == DiskType.dtCDRW;
        }

        /// <summary>
        /// A disc with any audio length is an audio CD.
        /// </summary>
        public static bool IsAudioCD(IDeviceInfo deviceInfo)
        {
            return deviceInfo.GetMediaInfo().GetAudioLen() > 0;
        }

        #endregion

        #region Files

        public static bool IsHDD(string imagePath)
        {
            return HasExtension(imagePath, HddImageExtensions);
        }

        public static bool IsVHD(string imagePath)
        {
            return HasExtension(imagePath, new[] { "vhd", "vhdx" });
        }

        public static bool IsTrueCrypt(string imagePath)
        {
            return HasExtension(imagePath, new[] { "tc", "hc" });
        }

        /// <summary>
        /// A disc image, which can be mounted with a non-standard drive emulation.
        /// </summary>
        public static bool IsSPTDImage(string imagePath)
        {
            return HasExtension(imagePath, DiscImageExtensions);
        }

        /// <summary>
        /// An archive that is mounted as an image.
        /// </summary>
        public static bool IsArchive(string imagePath)
        {
            return HasExtension(imagePath, new[] { "zip", "rar", "7z" });
        }

        /// <summary>
        /// The image info of the image catalog's entry for the image; null when it has none.
        /// </summary>
        public static IImageInfo GetImageInfoForICImage(string imagePath)
        {
            ITreeItems root;
            ITreeItem item;
            IImageInfo imageInfo = null;
            DaemonEngine.GetImageCatalog().GetRootFolder(out root);
            root.FindItem(imagePath, FieldType.ftFileName, true, out item);
            if (item != null)
                item.GetImageInfo(out imageInfo);
            return imageInfo;
        }

        /// <summary>
        /// Adds the extension, or replaces the one the path has; the dot is optional.
        /// </summary>
        public static string AddChangeExtension(string path, string extension)
        {
            return string.IsNullOrEmpty(path) ? path : Path.ChangeExtension(path, extension);
        }

        /// <summary>
        /// Collapses doubled separators (a network path keeps its leading "\\") and drops the
        /// characters a file name cannot hold. Unless keepFileName is set, a name that is taken
        /// gets the first free number, e.g. "NewImage(1).iso".
        /// </summary>
        public static string CorrectPathAndGetUniqueFileName(string path, bool keepFileName = false)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            path = (path.StartsWith(@"\\") ? @"\" : "") + Regex.Replace(path, @"\\{2,}", @"\");
            int nameStart = path.LastIndexOf('\\') + 1;
            string folder = path.Substring(0, nameStart);
            char[] invalidChars = Path.GetInvalidFileNameChars();
            string name = new string(path.Substring(nameStart).Where(c => !invalidChars.Contains(c)).ToArray());
            path = folder + name;
            if (keepFileName)
                return path;

            string baseName = Path.GetFileNameWithoutExtension(GetFileNameWithoutNumerationInBraces(name));
            string extension = Path.GetExtension(name);
            for (int number = 1; File.Exists(path) || Directory.Exists(path); number++)
                path = folder + baseName + "(" + number + ")" + extension;
            return path;
        }

        /// <summary>
        /// Removes the number CorrectPathAndGetUniqueFileName adds: "a\NewImage(2).iso" gives
        /// "a\NewImage.iso".
        /// </summary>
        public static string GetFileNameWithoutNumerationInBraces(string path)
        {
            return Regex.Replace(path, @"\(\d+\)(?=(\.[^.\\]*)?$)", "");
        }

        /// <summary>
        /// Deletes an image file; an .mds image takes its .mdf data file with it.
        /// </summary>
        public static void DeleteImageFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            File.Delete(path);
            if (HasExtension(path, new[] { "mds" }))
                File.Delete(Path.ChangeExtension(path, "mdf"));
        }

        /// <summary>
        /// Copies the extractor that opens protected images without this program from the
        /// program's folder to the given folder, e.g. a USB drive root "E:\".
        /// </summary>
        public static void CopyExtractor(string destinationFolder)
        {
            string extractor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ExtractorFileName);
            if (File.Exists(extractor))
                File.Copy(extractor, Path.Combine(destinationFolder, ExtractorFileName), true);
        }

        private static bool HasExtension(string path, IEnumerable<string> extensions)
        {
            string extension = Path.GetExtension(path ?? "").TrimStart('.').ToLowerInvariant();
            return extensions.Contains(extension);
        }

        #endregion

        #region Texts

        /// <summary>
        /// Seconds as h:mm:ss with two-digit fields, e.g. 3725 gives "01:02:05".
        /// </summary>
        public static string FormatTime(int secs)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", secs / 3600, secs / 60 % 60, secs % 60);
        }

        /// <summary>
        /// A byte count in the largest unit that keeps it at 1 or more, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string GetFileSizeString(this long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##", CultureInfo.CurrentCulture) + " " + units[unit];
        }

        /// <summary>
        /// A file dialog filter for one extension, e.g. "IMG (*.img)|*.img".
        /// </summary>
        public static string GetSingleReadMaskByExtension(string extension)
        {
            return extension.ToUpperInvariant() + " (*." + extension + ")|*." + extension;
        }

        /// <summary>
        /// A file dialog filter with the extensions of the given kind of image.
        /// </summary>
        public static string GetReadImageMask(ImagesType imagesType)
        {
            IEnumerable<string> extensions;
            switch (imagesType)
            {
                case ImagesType.AllDiscImagesExcludeAudio:
                case ImagesType.BurnEditAvailiableImages:
                    extensions = DiscImageExtensions;
                    break;
                case ImagesType.AudioOnly:
                    extensions = AudioImageExtensions;
                    break;
                case ImagesType.AllDiscImages:
                case ImagesType.AllMountDiscImages:
                    extensions = DiscImageExtensions.Concat(AudioImageExtensions);
                    break;
                case ImagesType.BootableImages:
                    extensions = new[] { "iso", "img", "mds", "mdx" };
                    break;
                case ImagesType.DtImages:
                    extensions = new[] { "mds", "mdx" };
                    break;
                default:
                    extensions = DiscImageExtensions.Concat(AudioImageExtensions).Concat(HddImageExtensions);
                    break;
            }
            string masks = string.Join(";", extensions.Select(extension => "*." + extension));
            return masks + "|" + masks;
        }

        #endregion
    }
}
