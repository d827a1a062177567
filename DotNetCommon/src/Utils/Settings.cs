using System;
using JalraLia.NET.Common.Utils;
using EngineLib;
using DotNetCommon.Enums;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Where the wizards put new files: the user's custom folders when they are switched on,
    /// otherwise the folders last used (the wizards store them under GuiNamespace\LastFolders).
    /// Every folder ends with a separator; an unset one is the Documents folder.
    /// </summary>
    public static class Settings
    {
        private const string CustomFoldersKey = @"GuiNamespace\CustomFolders";
        private const string LastFoldersKey = @"GuiNamespace\LastFolders";
        private const string CustomFoldersOn = "IsCustomFoldersChecked";
        private const string PreviousVersionsSection = @"Config\CustomFolders";

        /// <summary>
        /// Key of the strings the engine settings keep encrypted; read as UTF-16 text.
        /// </summary>
        public static readonly byte[] CRYPT_KEY = { 0x3A, 0x71, 0x9C, 0x2E, 0x58, 0xA4, 0x06, 0xB7, 0xE1, 0x4F, 0x92, 0x6B, 0x1D, 0xC8, 0x75, 0x30 };

        public static bool IsCustomFoldersChecked
        {
            get { return RegistryHelper.GetValue(CustomFoldersKey, CustomFoldersOn, 0) != 0; }
        }

        public static string ImagesCustomFolder { get { return GetFolder(CustomFoldersKey, CustomFolder.Images); } }
        public static string ImagesLastFolder { get { return GetFolder(LastFoldersKey, CustomFolder.Images); } }
        public static string VHDCustomFolder { get { return GetFolder(CustomFoldersKey, CustomFolder.VHD); } }
        public static string VHDLastFolder { get { return GetFolder(LastFoldersKey, CustomFolder.VHD); } }
        public static string TCCustomFolder { get { return GetFolder(CustomFoldersKey, CustomFolder.TC); } }
        public static string TCLastFolder { get { return GetFolder(LastFoldersKey, CustomFolder.TC); } }
        public static string VirtualBurnerCustomFolder { get { return GetFolder(CustomFoldersKey, CustomFolder.VirtualBurner); } }
        public static string VirtualBurnerLastFolder { get { return GetFolder(LastFoldersKey, CustomFolder.VirtualBurner); } }

        private static string GetFolder(string key, CustomFolder folder)
        {
            string path = RegistryHelper.GetString(key, folder.ToString(), "");
            if (path == "")
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return path.EndsWith("\\") ? path : path + "\\";
        }

        /// <summary>
        /// Earlier versions kept the custom folders in the engine settings. They are copied into
        /// the keys read above; what is already set there is kept.
        /// </summary>
        public static void ImportCustomFoldersSettingsFromPreviousVersions()
        {
            ISettings previous = EngineHelper.DaemonEngine.GetSettings();
            if (RegistryHelper.GetValue(CustomFoldersKey, CustomFoldersOn, -1) == -1)
                RegistryHelper.SetValue(CustomFoldersKey, CustomFoldersOn, previous.GetInt(CustomFoldersOn, PreviousVersionsSection, 0));
            foreach (CustomFolder folder in Enum.GetValues(typeof(CustomFolder)))
            {
                string path = previous.GetString(folder.ToString(), PreviousVersionsSection, "");
                if (path != "" && RegistryHelper.GetString(CustomFoldersKey, folder.ToString(), "") == "")
                    RegistryHelper.SetString(CustomFoldersKey, folder.ToString(), path);
            }
        }
    }
}
