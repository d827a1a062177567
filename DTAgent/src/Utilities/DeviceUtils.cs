using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using DotNetCommon.Utils;
using ElriNex;
using EngineLib;

namespace DTAgent.Utilities
{
    /// <summary>
    /// The virtual devices of the device service as the tray menu names, opens and empties them.
    /// </summary>
    public static class DeviceUtils
    {
        /// <summary>
        /// The action last started on a device, so that an "in use" answer can be retried.
        /// </summary>
        public enum VDAction
        {
            VD_DEVICE_UNMOUNT,
            VD_DEVICE_REMOVE
        }

        /// <summary>
        /// Opens the device in Explorer: its mount folder when it has one, otherwise its drive.
        /// </summary>
        public static void OpenMountedImage(TDevice device)
        {
            string path = !string.IsNullOrEmpty(device.bsMountedFolder) ? device.bsMountedFolder : device.bsDevicePath;
            if (!string.IsNullOrEmpty(path))
                Process.Start("explorer.exe", "\"" + path + "\"");
        }

        /// <summary>
        /// The folder structure of a RAM disk, the XML text of its file; empty for other devices.
        /// </summary>
        public static string GetRamXML(TDevice device)
        {
            return File.Exists(device.bsPathXML) ? File.ReadAllText(device.bsPathXML) : "";
        }

        /// <summary>
        /// Empties the folder structure kept in a RAM disk's XML file, so that its folders are not
        /// made again; the document element and its attributes stay.
        /// </summary>
        public static void RAMFolderClearStructure(string pathXML, IDSDeviceManager manager, string deviceId, IDSAsyncResultHandler handler)
        {
            var document = new XmlDocument();
            document.Load(pathXML);
            document.DocumentElement.IsEmpty = true;
            document.Save(pathXML);
        }

        /// <summary>
        /// The engine's drive a virtual device is attached to, found by the attached device id;
        /// null for a device that is attached to none.
        /// </summary>
        public static IPhysicalDevice FindPhysDevice(string attachedId, string deviceInterface)
        {
            if (string.IsNullOrEmpty(attachedId))
                return null;
            IDeviceManager manager = EngineHelper.DaemonEngine.GetDeviceManager();
            for (int i = 0; i < manager.GetPhysicalDevicesCount(); i++)
            {
                IPhysicalDevice device = manager.GetPhysicalDevice(i);
                if (string.Equals(device.GetName(), attachedId, StringComparison.OrdinalIgnoreCase))
                    return device;
            }
            return null;
        }

        /// <summary>
        /// The menu name of a device: its mount folder, or its drive letter (the attached drive's
        /// for an attached device), then the media label or else the image's file name, e.g.
        /// "F: image.iso"; an empty drive shows only "F:".
        /// </summary>
        public static string GetDeviceName(string attachedId, string source, string letter, EDeviceType type, string mediaLabel, string devPathLetter, string mountedFolder)
        {
            string drive = !string.IsNullOrEmpty(mountedFolder) ? mountedFolder : (string.IsNullOrEmpty(attachedId) ? devPathLetter : letter) + ":";
            string media = !string.IsNullOrEmpty(mediaLabel) ? mediaLabel : Path.GetFileName(source ?? "");
            return string.IsNullOrEmpty(media) ? drive : drive + " " + media;
        }

        /// <summary>
        /// The image in the device; empty for an empty drive.
        /// </summary>
        public static string GetSource(TDevice device)
        {
            return device.bsSource ?? "";
        }
    }
}
