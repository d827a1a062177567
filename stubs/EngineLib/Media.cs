// Stand-in for the engine's COM type library (EngineLib): the media manager, its job parameters and progress callbacks; with no drive access, every job ends through its handler with a failure code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace EngineLib
{
    public interface IMediaProcessLogHandler
    {
        void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType);
        void OnSetProgress(double nPercent);
        void OnSetBuferStatus(int nPercent);
        void OnMessageBox(string Message, int MessageType);
        void GetIsCanceled(out int pbIsCanceled);
        void OnFinish(int hrResult);
        void SetMaxStages(int nMaxStages);
        void SetCurrentStage(int nStage);
        void GetMaxStages(out int pnMaxStages);
        void GetCurrentStage(out int pnStage);
        void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet);
    }

    public interface IProgressEvents
    {
        void OnSetProgress(double nPercent);
        void OnFinish(int hrResult);
        void OnCheckCancel(out int pbIsCanceled);
        void SetMaxStages(int nMaxStages);
        void SetCurrentStage(int nStage);
        void OnProgress(long nCurrentSector, long nTotalPos);
        void OnSetLogEvent(string bsLogEvent);
    }

    public interface IAudioList
    {
        void InsertItem(int index, string path);
        void Clear();
    }

    public interface IProjectTree
    {
        string Label { get; set; }
        void AddItem(string path);
        void ImportImage(string imagePath);
        void Clear();
        void SetBootParameters(TEmulationType emulationType, ushort loadSegment, ushort sectorsCount);
    }

    public interface IImagingProfile
    {
        void SetReadRetries(int count);
        void SetIgnoreReadErrors(int mode);
    }

    public interface IOSesList
    {
        int Count { get; }
        void GetItem(int index, out string name, out int osIndex, out int majorVersion, out int minorVersion);
    }

    public interface IBurnParameters
    {
        void SetDevice(IPhysicalDevice device);
        void SetWriteSpeed(TSpeed speed);
        void SetFinalize(int finalize);
        void SetDeleteSource(int deleteSource);
        void SetEraseBeforeBurning(int erase);
        void SetAsynchronous(int async);
        void SetLogHandler(IMediaProcessLogHandler handler);
        void SetBurnType(BurnType burnType);
        void SetCDTextTitle(string title);
        void SetCDTextPerformer(string performer);
        void SetVerify(int verify);
        void SetImageFileName(string fileName);
        void SetImagePassword(string password);
        void SetBurnRMPS(int burnRmps);
    }

    public interface IEraseParameters
    {
        void SetDevice(IPhysicalDevice device);
        void SetAsynchronous(int async);
        void SetEraseType(EraseDiskType eraseType);
        void SetEraseSpeed(TSpeed speed);
        void SetLogHandler(IMediaProcessLogHandler handler);
    }

    public interface IDiskCopyParameters
    {
        void SetReadDevice(IPhysicalDevice device);
        void SetWriteDevice(IPhysicalDevice device);
        void SetReadSpeed(TSpeed speed);
        void SetFlyCopy(int flyCopy);
        void SetFinalize(int finalize);
        void SetDeleteSource(int deleteSource);
        void SetImageFileName(string fileName);
        void SetAsynchronous(int async);
        void SetLogHandler(IMediaProcessLogHandler handler);
        void SetNumberOfCopies(int copies);
    }

    public interface ISaveImageParameters
    {
        void SetTree(IProjectTree tree, DiskFileSystemType fsType);
        void SetAudioList(IAudioList audioList);
        void SetCDTextTitle(string title);
        void SetCDTextPerformer(string performer);
        void SetCompress(int compress);
        void SetSplitInfo(int split, int splitSize);
        void SetPassword(int usePassword, string password);
        void SetOutputFileName(string fileName);
        void GetOutputFileName(out string fileName);
        void SetAsynchronous(int async);
        void SetLogHandler(IMediaProcessLogHandler handler);
        void SetDiskType(DiskType diskType);
    }

    public interface IGrabParameters
    {
        void SetDevice(IPhysicalDevice device);
        void SetOutputFileName(string fileName);
        void GetOutputFileName(out string fileName);
        void SetSpeed(TSpeed speed);
        void SetAsynchronous(int async);
        void SetLogHandler(IMediaProcessLogHandler handler);
        void SetDeleteImageOnError(int delete);
        void SetCompress(int compress);
        void SetSplitInfo(int split, int splitSize);
        void SetPassword(int usePassword, string password);
        void SetDeviceAdditionalOptions(int lockMedia, int exclusive);
        void SetProfile(IImagingProfile profile);
    }

    public interface IConvertParameters
    {
        void SetCompress(int compress);
        void SetClearRange(uint startSector, uint endSector);
        void SetSplitSize(uint splitSize);
        void SetDestPassword(string password);
        void SetDestImagePath(string path);
        void GetDestImagePath(out string path);
        void SetSourceImage(string path);
        void SetICOptions(int addToCatalog, ITreeItems folder, string name);
        void GetICOptions(out int addToCatalog, out ITreeItems folder, out string name);
    }

    public interface IConvertCollection
    {
        void SetLogHandler(IMediaProcessLogHandler handler);
        void SetAsynchronous(int async);
        void AddItem(IConvertParameters parameters);
        int GetCount();
        IConvertParameters GetItem(int index);
    }

    public interface IMediaManager
    {
        void CreateBurnParameters(out IBurnParameters parameters);
        void CreateEraseParameters(out IEraseParameters parameters);
        void CreateDiskCopyParameters(out IDiskCopyParameters parameters);
        void CreateSaveImageParameters(out ISaveImageParameters parameters);
        void CreateGrabParameters(out IGrabParameters parameters);
        void CreateConvertCollection(out IConvertCollection collection);
        void CreateConvertParameters(out IConvertParameters parameters);
        void CreateProjectTree(out IProjectTree tree);
        void CreateAudioList(out IAudioList list);
        void CreateImagingProfile(out IImagingProfile profile);
        void BurnAudioList(IBurnParameters parameters, IAudioList audioList);
        void BurnTree(IBurnParameters parameters, IProjectTree tree, DiskFileSystemType fsType);
        void BurnProtectedTree(IBurnParameters parameters, IProjectTree tree, DiskFileSystemType fsType, string password);
        void BurnImage(IBurnParameters parameters);
        void Erase(IEraseParameters parameters);
        void CopyDisk(IDiskCopyParameters parameters);
        void SaveToImage(ISaveImageParameters parameters);
        void GrabImage(IGrabParameters parameters);
        void ConvertImages(IConvertCollection collection);
        void CreateVHD(string path, long size, int fixedSize, int fileSystem, int mount, IMediaProcessLogHandler handler, int async);
        void CanCreateBootableFlash(string drive, out int canFix);
        void CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int uefi, int osIndex, IProgressEvents events, IMediaProcessLogHandler handler, int async);
        void CheckImageFile(string path, string password, long freeSpace, out MountResult result);
        void GetWindowsOsListFromImage(string path, out IOSesList list);
        void IsWindowsImage(string path, out int isWindows, out int isWindowsUefi);
        void IsDeviceInProgress(out int count);
    }

    internal class MediaManager : IMediaManager
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_ABORT = unchecked((int)0x80004004);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int E_FILENOTFOUND = unchecked((int)0x80070002);

        private int jobsInProgress;

        public void CreateBurnParameters(out IBurnParameters parameters)
        {
            parameters = new MediaParameters();
        }

        public void CreateEraseParameters(out IEraseParameters parameters)
        {
            parameters = new MediaParameters();
        }

        public void CreateDiskCopyParameters(out IDiskCopyParameters parameters)
        {
            parameters = new MediaParameters();
        }

        public void CreateSaveImageParameters(out ISaveImageParameters parameters)
        {
            parameters = new MediaParameters();
        }

        public void CreateGrabParameters(out IGrabParameters parameters)
        {
            parameters = new MediaParameters();
        }

        public void CreateConvertCollection(out IConvertCollection collection)
        {
            collection = new ConvertCollection();
        }

        public void CreateConvertParameters(out IConvertParameters parameters)
        {
            parameters = new ConvertParameters();
        }

        public void CreateProjectTree(out IProjectTree tree)
        {
            tree = new ProjectTree();
        }

        public void CreateAudioList(out IAudioList list)
        {
            list = new AudioList();
        }

        public void CreateImagingProfile(out IImagingProfile profile)
        {
            profile = new ImagingProfile();
        }

        public void BurnAudioList(IBurnParameters parameters, IAudioList audioList)
        {
            Run((MediaParameters)parameters, p => Missing(p.Device) ? E_INVALIDARG : Content(null, audioList));
        }

        public void BurnTree(IBurnParameters parameters, IProjectTree tree, DiskFileSystemType fsType)
        {
            Run((MediaParameters)parameters, p => Missing(p.Device) ? E_INVALIDARG : Content(tree, null));
        }

        public void BurnProtectedTree(IBurnParameters parameters, IProjectTree tree, DiskFileSystemType fsType, string password)
        {
            Run((MediaParameters)parameters, p => Missing(p.Device, password) ? E_INVALIDARG : Content(tree, null));
        }

        public void BurnImage(IBurnParameters parameters)
        {
            Run((MediaParameters)parameters, p => Missing(p.Device) ? E_INVALIDARG : !File.Exists(p.ImageFile) ? E_FILENOTFOUND : E_NOTIMPL);
        }

        public void Erase(IEraseParameters parameters)
        {
            Run((MediaParameters)parameters, p => Missing(p.Device) ? E_INVALIDARG : E_NOTIMPL);
        }

        public void CopyDisk(IDiskCopyParameters parameters)
        {
            Run((MediaParameters)parameters, p => Missing(p.Device, p.WriteDevice) ? E_INVALIDARG : E_NOTIMPL);
        }

        public void SaveToImage(ISaveImageParameters parameters)
        {
            Run((MediaParameters)parameters, p => Missing(p.OutputFile) ? E_INVALIDARG : Content(p.Tree, p.AudioList));
        }

        public void GrabImage(IGrabParameters parameters)
        {
            Run((MediaParameters)parameters, p => Missing(p.Device, p.OutputFile) ? E_INVALIDARG : E_NOTIMPL);
        }

        public void ConvertImages(IConvertCollection collection)
        {
            ConvertCollection items = (ConvertCollection)collection;
            Run(items.Async, items.Handler, () =>
            {
                items.Handler?.SetMaxStages(items.Items.Count);
                for (int i = 0; i < items.Items.Count; i++)
                {
                    items.Handler?.SetCurrentStage(i + 1);
                    if (!File.Exists(items.Items[i].SourceImage))
                        return E_FILENOTFOUND;
                }
                return E_NOTIMPL;
            });
        }

        public void CreateVHD(string path, long size, int fixedSize, int fileSystem, int mount, IMediaProcessLogHandler handler, int async)
        {
            Run(async, handler, () => Missing(path) || size <= 0 ? E_INVALIDARG : E_NOTIMPL);
        }

        public void CanCreateBootableFlash(string drive, out int canFix)
        {
            canFix = Directory.Exists(drive + ":\\") ? 1 : 0;
        }

        public void CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int uefi, int osIndex, IProgressEvents events, IMediaProcessLogHandler handler, int async)
        {
            Start(async, () =>
            {
                int canceled = 0;
                events?.OnCheckCancel(out canceled);
                return canceled != 0 ? E_ABORT : !File.Exists(imagePath) ? E_FILENOTFOUND : !Directory.Exists(drive + ":\\") ? E_INVALIDARG : E_NOTIMPL;
            }, result =>
            {
                events?.OnFinish(result);
                handler?.OnFinish(result);
            });
        }

        public void CheckImageFile(string path, string password, long freeSpace, out MountResult result)
        {
            result = File.Exists(path) ? MountResult.mrSuccess : MountResult.mrFailed;
        }

        public void GetWindowsOsListFromImage(string path, out IOSesList list)
        {
            list = new OSesList();
        }

        public void IsWindowsImage(string path, out int isWindows, out int isWindowsUefi)
        {
            isWindows = 0;
            isWindowsUefi = 0;
        }

        public void IsDeviceInProgress(out int count)
        {
            count = jobsInProgress;
        }

        private static int Content(IProjectTree tree, IAudioList audioList)
        {
            ProjectTree projectTree = tree as ProjectTree;
            List<string> paths = projectTree?.Items ?? (audioList as AudioList)?.Items;
            if (paths == null || paths.Count == 0 && projectTree?.ImportedImage == null)
                return E_INVALIDARG;
            if (projectTree?.ImportedImage != null && !File.Exists(projectTree.ImportedImage))
                return E_FILENOTFOUND;
            return paths.TrueForAll(path => File.Exists(path) || Directory.Exists(path)) ? E_NOTIMPL : E_FILENOTFOUND;
        }

        private static bool Missing(params object[] inputs)
        {
            return Array.Exists(inputs, input => input == null || "".Equals(input));
        }

        private void Run(MediaParameters parameters, Func<MediaParameters, int> job)
        {
            Run(parameters.Async, parameters.Handler, () => job(parameters));
        }

        private void Run(int async, IMediaProcessLogHandler handler, Func<int> job)
        {
            Start(async, () =>
            {
                int canceled = 0;
                handler?.GetIsCanceled(out canceled);
                return canceled != 0 ? E_ABORT : job();
            }, result => handler?.OnFinish(result));
        }

        private void Start(int async, Func<int> job, Action<int> finish)
        {
            Interlocked.Increment(ref jobsInProgress);
            ThreadStart run = () =>
            {
                int result;
                try
                {
                    result = job();
                }
                finally
                {
                    Interlocked.Decrement(ref jobsInProgress);
                }
                finish(result);
            };
            if (async != 0)
                new Thread(run) { IsBackground = true }.Start();
            else
                run();
        }
    }

    internal class MediaParameters : IBurnParameters, IEraseParameters, IDiskCopyParameters, ISaveImageParameters, IGrabParameters
    {
        public IPhysicalDevice Device;
        public IPhysicalDevice WriteDevice;
        public string ImageFile;
        public string OutputFile;
        public IProjectTree Tree;
        public IAudioList AudioList;
        public IMediaProcessLogHandler Handler;
        public int Async;

        public void SetDevice(IPhysicalDevice device)
        {
            Device = device;
        }

        public void SetReadDevice(IPhysicalDevice device)
        {
            Device = device;
        }

        public void SetWriteDevice(IPhysicalDevice device)
        {
            WriteDevice = device;
        }

        public void SetImageFileName(string fileName)
        {
            ImageFile = fileName;
        }

        public void SetOutputFileName(string fileName)
        {
            OutputFile = fileName;
        }

        public void GetOutputFileName(out string fileName)
        {
            fileName = OutputFile;
        }

        public void SetTree(IProjectTree tree, DiskFileSystemType fsType)
        {
            Tree = tree;
        }

        public void SetAudioList(IAudioList audioList)
        {
            AudioList = audioList;
        }

        public void SetLogHandler(IMediaProcessLogHandler handler)
        {
            Handler = handler;
        }

        public void SetAsynchronous(int async)
        {
            Async = async;
        }

        public void SetWriteSpeed(TSpeed speed) { }
        public void SetReadSpeed(TSpeed speed) { }
        public void SetEraseSpeed(TSpeed speed) { }
        public void SetSpeed(TSpeed speed) { }
        public void SetFinalize(int finalize) { }
        public void SetDeleteSource(int deleteSource) { }
        public void SetEraseBeforeBurning(int erase) { }
        public void SetBurnType(BurnType burnType) { }
        public void SetCDTextTitle(string title) { }
        public void SetCDTextPerformer(string performer) { }
        public void SetVerify(int verify) { }
        public void SetImagePassword(string password) { }
        public void SetBurnRMPS(int burnRmps) { }
        public void SetEraseType(EraseDiskType eraseType) { }
        public void SetFlyCopy(int flyCopy) { }
        public void SetNumberOfCopies(int copies) { }
        public void SetCompress(int compress) { }
        public void SetSplitInfo(int split, int splitSize) { }
        public void SetPassword(int usePassword, string password) { }
        public void SetDiskType(DiskType diskType) { }
        public void SetDeleteImageOnError(int delete) { }
        public void SetDeviceAdditionalOptions(int lockMedia, int exclusive) { }
        public void SetProfile(IImagingProfile profile) { }
    }

    internal class ConvertParameters : IConvertParameters
    {
        public string SourceImage;
        private string destImagePath;
        private int addToCatalog;
        private ITreeItems folder;
        private string name;

        public void SetSourceImage(string path)
        {
            SourceImage = path;
        }

        public void SetDestImagePath(string path)
        {
            destImagePath = path;
        }

        public void GetDestImagePath(out string path)
        {
            path = destImagePath;
        }

        public void SetICOptions(int addToCatalog, ITreeItems folder, string name)
        {
            this.addToCatalog = addToCatalog;
            this.folder = folder;
            this.name = name;
        }

        public void GetICOptions(out int addToCatalog, out ITreeItems folder, out string name)
        {
            addToCatalog = this.addToCatalog;
            folder = this.folder;
            name = this.name;
        }

        public ConvertParameters Copy()
        {
            return (ConvertParameters)MemberwiseClone();
        }

        public void SetCompress(int compress) { }
        public void SetClearRange(uint startSector, uint endSector) { }
        public void SetSplitSize(uint splitSize) { }
        public void SetDestPassword(string password) { }
    }

    internal class ConvertCollection : IConvertCollection
    {
        public readonly List<ConvertParameters> Items = new List<ConvertParameters>();
        public IMediaProcessLogHandler Handler;
        public int Async;

        public void SetLogHandler(IMediaProcessLogHandler handler)
        {
            Handler = handler;
        }

        public void SetAsynchronous(int async)
        {
            Async = async;
        }

        public void AddItem(IConvertParameters parameters)
        {
            Items.Add(((ConvertParameters)parameters).Copy());
        }

        public int GetCount()
        {
            return Items.Count;
        }

        public IConvertParameters GetItem(int index)
        {
            return Items[index];
        }
    }

    internal class ProjectTree : IProjectTree
    {
        public readonly List<string> Items = new List<string>();
        public string ImportedImage;

        public string Label { get; set; } = "";

        public void AddItem(string path)
        {
            Items.Add(path);
        }

        public void ImportImage(string imagePath)
        {
            ImportedImage = imagePath;
        }

        public void Clear()
        {
            Items.Clear();
            ImportedImage = null;
        }

        public void SetBootParameters(TEmulationType emulationType, ushort loadSegment, ushort sectorsCount) { }
    }

    internal class AudioList : IAudioList
    {
        public readonly List<string> Items = new List<string>();

        public void InsertItem(int index, string path)
        {
            Items.Insert(index, path);
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    internal class ImagingProfile : IImagingProfile
    {
        public void SetReadRetries(int count) { }
        public void SetIgnoreReadErrors(int mode) { }
    }

    internal class OSesList : IOSesList
    {
        public int Count
        {
            get { return 0; }
        }

        public void GetItem(int index, out string name, out int osIndex, out int majorVersion, out int minorVersion)
        {
            throw new ArgumentOutOfRangeException("index");
        }
    }
}
