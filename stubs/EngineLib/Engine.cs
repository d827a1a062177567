// Stand-in for the engine's COM type library (EngineLib) and the engine itself: `new DaemonProEngine()` makes a plain in-process engine.
using System;
using System.Runtime.InteropServices;

namespace EngineLib
{
    public interface IDaemonProEngine
    {
        void Initialization(IntPtr hWnd, out int lastInitError, out int lastCreateDeviceError);
        ISettings GetSettings();
        ILanguageManager GetLanguageManager();
        IMediaManager GetMediaManager();
        IImageCatalog GetImageCatalog();
        IDeviceManager GetDeviceManager();
        IDTAutoplayHandler GetAutoplayHandler();
        void GetImageInfo(string path, out IImageInfo imageInfo);
        void GetCryptInfo(out ICryptInfo cryptInfo);
        InstanceInfo GetInstanceInfo(uint index);
        void CheckActivation(long offline, long forceOnline, out TCheckingResultInfo result);
        void ActivateLicense(LicenseType licenseType, string serial, string email, out TCheckingResultInfo result);
        void ActivateTrialFeature(string featureId, out TCheckingResultInfo result);
        void RegisterUser(string email, out TCheckingResultInfo result);
        void ChangeUserPassword(string email, string code, string password, out TCheckingResultInfo result);
        int IsHTMLOfferExist();
        void GetHTMLOffer(out THTMLOffer offer);
    }

    [ComImport, Guid("7aa491c8-25bc-47bd-b3be-a5566578e548"), CoClass(typeof(DaemonProEngineClass))]
    public interface DaemonProEngine : IDaemonProEngine
    {
    }

    public partial class DaemonProEngineClass : DaemonProEngine
    {
        private readonly EngineSettings settings = new EngineSettings();
        private readonly LanguageManager languageManager = new LanguageManager();
        private readonly MediaManager mediaManager = new MediaManager();
        private readonly ImageCatalog imageCatalog = new ImageCatalog();
        private readonly DeviceManager deviceManager = new DeviceManager();

        /// <summary>
        /// hWnd is not used in this stub, and both error outputs are always 0.
        /// </summary>
        public void Initialization(IntPtr hWnd, out int lastInitError, out int lastCreateDeviceError)
        {
            lastInitError = 0;
            lastCreateDeviceError = 0;
        }

        public ISettings GetSettings()
        {
            return settings;
        }

        public ILanguageManager GetLanguageManager()
        {
            return languageManager;
        }

        public IMediaManager GetMediaManager()
        {
            return mediaManager;
        }

        public IImageCatalog GetImageCatalog()
        {
            return imageCatalog;
        }

        public IDeviceManager GetDeviceManager()
        {
            return deviceManager;
        }

        public IDTAutoplayHandler GetAutoplayHandler()
        {
            return new AutoplayHandler();
        }

        public void GetImageInfo(string path, out IImageInfo imageInfo)
        {
            imageInfo = new ImageInfo(path);
        }

        public void GetCryptInfo(out ICryptInfo cryptInfo)
        {
            cryptInfo = new CryptInfo();
        }
    }

    public interface ILanguageManager
    {
        int Reinit();
        string GetString(int id);
    }

    // No language file ships, so a string id reads as "#<id>".
    internal class LanguageManager : ILanguageManager
    {
        public int Reinit()
        {
            return 1;
        }

        public string GetString(int id)
        {
            return "#" + id;
        }
    }

    public interface IDeviceManager
    {
        void DevicesMonitorAddHandler(IntPtr handler, IntPtr context);
        int GetPhysicalDevicesCount();
        IPhysicalDevice GetPhysicalDevice(int index);
    }

    // The stand-in reaches no optical drive, so it lists none and reports no change.
    internal class DeviceManager : IDeviceManager
    {
        public void DevicesMonitorAddHandler(IntPtr handler, IntPtr context)
        {
        }

        public int GetPhysicalDevicesCount()
        {
            return 0;
        }

        public IPhysicalDevice GetPhysicalDevice(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }
    }

    public interface IPhysicalDevice
    {
        sbyte GetLetter();
        string GetName();
        int IsVirtual();
        string GetMediaLabel();
        IDeviceInfo GetDeviceInfo();
    }

    public interface IDeviceInfo
    {
        IMediaInfo GetMediaInfo();
        int GetSpeedsCount(int write);
        void GetSpeed(int write, int index, out TSpeed speed, out string name);
    }

    public interface IMediaInfo
    {
        int GetTracksNum();
        int GetAudioLen();
        DiskType GetDiskType();
        long GetUsedSpace();
        long GetFreeSpace();
    }

    public interface IDTAutoplayHandler
    {
        void BlockAutoRun(sbyte drive, int block);
        void StopBlock();
    }

    internal class AutoplayHandler : IDTAutoplayHandler
    {
        /// <summary>
        /// This stub never blocks autorun; both calls do nothing.
        /// </summary>
        public void BlockAutoRun(sbyte drive, int block)
        {
        }

        public void StopBlock()
        {
        }
    }

    public interface ICryptInfo
    {
        int HashesCount { get; }
        int EncriptionAlgorithmsCount { get; }
        void GetHashInfo(int index, out int id, out string name);
        void GetEncriptionAlgorithmInfo(int index, out int id, out string name);
    }

    // The volume format's hashes and ciphers; the id is the index.
    internal class CryptInfo : ICryptInfo
    {
        private static readonly string[] hashes = { "RIPEMD-160", "SHA-512", "Whirlpool" };
        private static readonly string[] ciphers = { "AES", "Serpent", "Twofish" };

        public int HashesCount
        {
            get { return hashes.Length; }
        }

        public int EncriptionAlgorithmsCount
        {
            get { return ciphers.Length; }
        }

        public void GetHashInfo(int index, out int id, out string name)
        {
            id = index;
            name = hashes[index];
        }

        public void GetEncriptionAlgorithmInfo(int index, out int id, out string name)
        {
            id = index;
            name = ciphers[index];
        }
    }

    public interface Property
    {
    }
}
