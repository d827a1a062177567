// Stand-in for the engine's COM type library (EngineLib): the image catalog, an in-memory list of entries, and image info read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EngineLib
{
    public interface IImageCatalog
    {
        void LoadImageCatalogFile(string fileName, int reload);
        void GetRootFolder(out ITreeItems root);
        void AddItem(ITreeItems folder, ref ITreeItem item);
    }

    public interface ITreeItems
    {
        void Count(out int count);
        void GetItem(int index, out ITreeItem item);
        void GetUniqueName(string name, out string uniqueName);
        void FindItem(string value, FieldType field, bool recursive, out ITreeItem item);
    }

    public interface ITreeItem
    {
        string Name { get; set; }
        void GetImageInfo(out IImageInfo imageInfo);
    }

    public interface IImageInfo
    {
        string Path { get; set; }
        long FileSize { get; }
        ImageValidation ImageValidation { get; }
        string DefaultMountFolder { get; }
        string DefaultLetter { get; }
        string DefaultDevice { get; }
        int DefaultDVDRegion { get; }
        void Validate();
        void RefreshValidation(int limit);
        IMediaInfo GetMediaInfo();
    }

    internal class ImageCatalog : IImageCatalog
    {
        private readonly TreeItems root = new TreeItems();

        /// <summary>
        /// Reads nothing in this stub: the catalog starts empty and holds only items added since.
        /// </summary>
        public void LoadImageCatalogFile(string fileName, int reload)
        {
        }

        public void GetRootFolder(out ITreeItems root)
        {
            root = this.root;
        }

        public void AddItem(ITreeItems folder, ref ITreeItem item)
        {
            if (item == null)
                item = new TreeItem();
            ((TreeItems)folder).Items.Add(item);
        }
    }

    internal class TreeItems : ITreeItems
    {
        public readonly List<ITreeItem> Items = new List<ITreeItem>();

        public void Count(out int count)
        {
            count = Items.Count;
        }

        public void GetItem(int index, out ITreeItem item)
        {
            item = Items[index];
        }

        public void GetUniqueName(string name, out string uniqueName)
        {
            string candidate = name;
            for (int n = 1; Items.Any(i => string.Equals(i.Name, candidate, StringComparison.OrdinalIgnoreCase)); n++)
                candidate = name + " (" + n + ")";
            uniqueName = candidate;
        }

        /// <summary>
        /// field and recursive are ignored here: only the top level is searched, by path.
        /// </summary>
        public void FindItem(string value, FieldType field, bool recursive, out ITreeItem item)
        {
            item = Items.FirstOrDefault(i =>
            {
                IImageInfo info;
                i.GetImageInfo(out info);
                return string.Equals(info.Path, value, StringComparison.OrdinalIgnoreCase);
            });
        }
    }

    internal class TreeItem : ITreeItem
    {
        private readonly ImageInfo imageInfo = new ImageInfo(null);

        public string Name { get; set; }

        public void GetImageInfo(out IImageInfo imageInfo)
        {
            imageInfo = this.imageInfo;
        }
    }

    internal class ImageInfo : IImageInfo, IMediaInfo
    {
        public ImageInfo(string path)
        {
            Path = path;
            Validate();
        }

        public string Path { get; set; }
        public long FileSize { get; private set; }
        public ImageValidation ImageValidation { get; private set; }
        public string DefaultMountFolder { get; }
        public string DefaultLetter { get; }
        public string DefaultDevice { get; }
        public int DefaultDVDRegion { get; }

        public void Validate()
        {
            bool exists = File.Exists(Path);
            FileSize = exists ? new FileInfo(Path).Length : 0;
            ImageValidation = Path != null && Path.StartsWith(@"\\") ? ImageValidation.ivNetImage : ImageValidation.ivValid;
        }

        public void RefreshValidation(int limit)
        {
            Validate();
        }

        public IMediaInfo GetMediaInfo()
        {
            return this;
        }

        public int GetTracksNum()
        {
            return 0;
        }

        public int GetAudioLen()
        {
            return 0;
        }

        public DiskType GetDiskType()
        {
            return default(DiskType);
        }

        public long GetUsedSpace()
        {
            return FileSize;
        }

        public long GetFreeSpace()
        {
            return 0;
        }
    }
}
