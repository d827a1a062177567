using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using EngineLib;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// An entry of the data project as its tree shows it.
    /// </summary>
    public class DataProjectItem : NotifyPropertyChangedObject
    {
        private readonly ObservableCollection<DataProjectItem> _items = new ObservableCollection<DataProjectItem>();
        private string _fileName;

        public DataProjectItem(string fileName)
        {
            _fileName = fileName;
        }

        public string FileName
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value, "FileName"); }
        }

        public ObservableCollection<DataProjectItem> Items
        {
            get { return _items; }
        }
    }

    /// <summary>
    /// The tree of the data project; Root holds its one root entry, whose name is the disc label.
    /// </summary>
    public class DataProjectTree
    {
        private readonly ObservableCollection<DataProjectItem> _root = new ObservableCollection<DataProjectItem>();

        public ObservableCollection<DataProjectItem> Root
        {
            get { return _root; }
        }
    }

    /// <summary>
    /// The data project: the files and folders, kept in the engine's project tree that is burned
    /// or saved as an image, its file system, boot record, password and burn options.
    /// </summary>
    public class WriteDataProjectVM : DataAudioDeviceSelectionVM, IBootableControls, IPasswordSetModel
    {
        public readonly DataProjectTree fsTree = new DataProjectTree();

        /// <summary>
        /// Told of every change of the planned size: (added, bytes, bytes replace the total).
        /// </summary>
        public Action<bool, long, bool> OnProgressChanged;

        private readonly IProjectTree _projectTree;
        private List<ViewModelItem<DiskFileSystemType>> _fileSystemCollection;
        private ViewModelItem<DiskFileSystemType> _currentFileSystem;
        private readonly List<ViewModelItem<TEmulationType>> _emulationTypesCollection = new List<ViewModelItem<TEmulationType>>
        {
            new ViewModelItem<TEmulationType>("No emulation", TEmulationType.etNoEmulation),
            new ViewModelItem<TEmulationType>("Floppy 1.2 MB", TEmulationType.etFloppy12),
            new ViewModelItem<TEmulationType>("Floppy 1.44 MB", TEmulationType.etFloppy144),
            new ViewModelItem<TEmulationType>("Floppy 2.88 MB", TEmulationType.etFloppy288),
            new ViewModelItem<TEmulationType>("Hard disk", TEmulationType.etHardDisk)
        };
        private ViewModelItem<TEmulationType> _currentEmulationType;
        private bool _isBootable;
        private string _loadSegment = "07C0";
        private uint _sectorsCount = 4;
        private bool _verify;
        private bool _deleteFiles;
        private bool _isSetPasswordChecked;
        private string _password = "";
        private string _passwordConfirm = "";

        public WriteDataProjectVM(DTWizardBase wizard, bool isBurnMode, bool isEditMode) : base(wizard, isBurnMode, isEditMode)
        {
            EngineHelper.DaemonEngine.GetMediaManager().CreateProjectTree(out _projectTree);
            DataProjectItem root = new DataProjectItem(DefaultLabel);
            // The root's name is the label the tree is written with.
            root.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "FileName")
                    _projectTree.Label = root.FileName;
            };
            fsTree.Root.Add(root);
            _projectTree.Label = root.FileName;
            _currentEmulationType = _emulationTypesCollection[0];
            CreateFileSystemCollection();
        }

        private static string DefaultLabel
        {
            get { return DateTime.Now.ToString("yyyyMMdd_HHmm"); }
        }

        public IProjectTree ProjectTree
        {
            get { return _projectTree; }
        }

        #region File system

        public List<ViewModelItem<DiskFileSystemType>> FileSystemCollection
        {
            get { return _fileSystemCollection; }
        }

        public ViewModelItem<DiskFileSystemType> CurrentFileSystem
        {
            get { return _currentFileSystem; }
            set { SetProperty(ref _currentFileSystem, value, "CurrentFileSystem"); }
        }

        /// <summary>
        /// Lists the file systems a data disc can have; the chosen one stays chosen.
        /// </summary>
        public void CreateFileSystemCollection()
        {
            _fileSystemCollection = new List<ViewModelItem<DiskFileSystemType>>
            {
                new ViewModelItem<DiskFileSystemType>("ISO9660", DiskFileSystemType.fsISO9660),
                new ViewModelItem<DiskFileSystemType>("ISO9660 + Joliet", DiskFileSystemType.fsJoliet),
                new ViewModelItem<DiskFileSystemType>("UDF", DiskFileSystemType.fsUDF)
            };
            OnPropertyChanged("FileSystemCollection");
            CurrentFileSystem = _fileSystemCollection.FirstOrDefault(fileSystem => CurrentFileSystem != null && fileSystem.Value == CurrentFileSystem.Value)
                                ?? _fileSystemCollection[1];
        }

        #endregion

        #region Boot record

        public bool IsBootable
        {
            get { return _isBootable; }
            set
            {
                if (SetProperty(ref _isBootable, value, "IsBootable"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Hexadecimal segment the boot image is loaded at.
        /// </summary>
        public string LoadSegment
        {
            get { return _loadSegment; }
            set
            {
                if (SetProperty(ref _loadSegment, value, "LoadSegment"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public uint SectorsCount
        {
            get { return _sectorsCount; }
            set
            {
                if (SetProperty(ref _sectorsCount, value, "SectorsCount"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public List<ViewModelItem<TEmulationType>> EmulationTypesCollection
        {
            get { return _emulationTypesCollection; }
        }

        public ViewModelItem<TEmulationType> CurrentEmulationType
        {
            get { return _currentEmulationType; }
            set { SetProperty(ref _currentEmulationType, value, "CurrentEmulationType"); }
        }

        #endregion

        #region Burn options and password

        public bool Verify
        {
            get { return _verify; }
            set { SetProperty(ref _verify, value, "Verify"); }
        }

        /// <summary>
        /// Delete the source files after the burn.
        /// </summary>
        public bool DeleteFiles
        {
            get { return _deleteFiles; }
            set { SetProperty(ref _deleteFiles, value, "DeleteFiles"); }
        }

        public bool IsSetPasswordOptional
        {
            get { return true; }
        }

        public bool IsSetPasswordChecked
        {
            get { return _isSetPasswordChecked; }
            set
            {
                if (SetProperty(ref _isSetPasswordChecked, value, "IsSetPasswordChecked"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>
        /// Only a burned disc is protected from here; an image gets its password from its options.
        /// </summary>
        public bool IsSetPasswordEnabled
        {
            get { return IsBurnMode; }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (SetProperty(ref _password, value, "Password"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public string PasswordConfirm
        {
            get { return _passwordConfirm; }
            set
            {
                if (SetProperty(ref _passwordConfirm, value, "PasswordConfirm"))
                    OnPropertyChanged("NextIsEnabled");
            }
        }

        public string IsSetPasswordCheckBoxTooltip
        {
            get { return null; }
        }

        #endregion

        #region Project

        /// <summary>
        /// Keep the planned files on the next silent import; set after a burn that failed.
        /// </summary>
        public bool IsImportSilentLeavePlannedProjectFiles { get; set; }

        /// <summary>
        /// Adds files and folders, a folder with all it holds, under the root.
        /// </summary>
        public void AddFiles(StringCollection paths)
        {
            foreach (string path in paths)
            {
                long size = Directory.Exists(path)
                    ? new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length)
                    : new FileInfo(path).Length;
                _projectTree.AddItem(path);
                fsTree.Root[0].Items.Add(new DataProjectItem(Path.GetFileName(path.TrimEnd('\\'))));
                AddPlannedSpace(size);
            }
        }

        /// <summary>
        /// Loads an image's content into the project, e.g. to edit the image. A silent import
        /// replaces the project unless its planned files are to be kept.
        /// </summary>
        public void OnImageImport(string imagePath, bool silent)
        {
            if (silent && !IsImportSilentLeavePlannedProjectFiles)
                Clear();
            IsImportSilentLeavePlannedProjectFiles = false;
            _projectTree.ImportImage(imagePath);
            fsTree.Root[0].FileName = _projectTree.Label;
            long size = new FileInfo(imagePath).Length;
            fsTree.Root[0].Items.Add(new DataProjectItem(Path.GetFileName(imagePath)));
            AddPlannedSpace(size);
        }

        /// <summary>
        /// Empties the project and gives the root its default name again.
        /// </summary>
        public void Clear()
        {
            _projectTree.Clear();
            fsTree.Root[0].Items.Clear();
            fsTree.Root[0].FileName = DefaultLabel;
            PlannedSpace = 0;
            if (OnProgressChanged != null)
                OnProgressChanged(false, 0, true);
            OnPropertyChanged("NextIsEnabled");
        }

        private void AddPlannedSpace(long size)
        {
            PlannedSpace += size;
            if (OnProgressChanged != null)
                OnProgressChanged(true, size, false);
            OnPropertyChanged("NextIsEnabled");
        }

        #endregion

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            if (fsTree.Root[0].Items.Count == 0)
            {
                ErrorText.TranslationId = 8308;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }

            if (!WizardPageValidations.IsBootableParamsValid(this))
                return false;

            if (!WizardPageValidations.IsPasswordParamsValid(this))
                return false;

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }
    }
}
