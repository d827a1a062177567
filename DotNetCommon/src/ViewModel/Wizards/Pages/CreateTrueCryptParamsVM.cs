/*
 * Backs a wizard page that gathers the settings for a new encrypted .tc container: image path,
 * size and unit, file system and label, formatting and mount flags, the password pair, cipher and
 * hash choice, and an optional key-file list. The settings that feed validation (path, size,
 * label, file system, flags and passwords) raise NextIsEnabled alongside their own change
 * notification, so the view re-queries whether the wizard may advance. The constructor seeds
 * defaults from the registry and fills the cipher and hash lists from the engine. A one-second
 * DispatcherTimer runs only between OnShowPage and OnHidePage and keeps raising NextIsEnabled.
 * When the wizard is unlocked, CanMoveToNextPage checks the password characters and the label
 * before deferring to the base page, and MoveNextPageCommandExecute gates advancing on the license
 * and feature checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Wpf;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using EngineLib;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Collections;
using System.Text;
using System.IO;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    public class CreateTrueCryptParamsVM : DTWizardPageBaseVM, IPasswordSetModel, IBrowseImageFileModel, IDriveFormatting, ISizeSelectionControls
    {
        #region Properties


        #region Implement ISizeSelectionControls

        /// <summary>
        /// Backing fields for SizeMeasurement, FileSystem and ImagePath; the remaining backing
        /// fields sit near the end of the class.
        /// </summary>
        private SizeMeasurement _sizeMeasurement;
        private HDDFS _FileSystem;
        private string _imagePath;

        #region Public Property DriveLabel
        /// <summary>
        /// Volume label used when IsFormatting is set; CanMoveToNextPage validates it and limits
        /// its length according to the file system.
        /// </summary>
        public string DriveLabel
        {
            get
            {
                return _driveLabel;
            }
            set
            {
                if (_driveLabel == value) return;

                _driveLabel = value;
                OnPropertyChanged("DriveLabel");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property IsFormatting
        /// <summary>
        /// When false, CanMoveToNextPage skips the label checks and instead shows an informational
        /// message before deferring to the base check.
        /// </summary>
        public bool IsFormatting
        {
            get
            {
                return _isFormatting;
            }
            set
            {
                if (_isFormatting == value) return;

                _isFormatting = value;
                OnPropertyChanged("IsFormatting");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property IsMountAfterCreation
        public bool IsMountAfterCreation
        {
            get
            {
                return _isMountAfterCreation;
            }
            set
            {
                if (_isMountAfterCreation == value) return;

                _isMountAfterCreation = value;
                OnPropertyChanged("IsMountAfterCreation");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property Size
        /// <summary>
        /// Container size, read in the unit held by SizeMeasurement.
        /// </summary>
        public uint Size
        {
            get
            {
                return _size;
            }
            set
            {
                if (_size == value) return;

                _size = value;
                OnPropertyChanged("Size");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property IsSizeSelectionEnabled
        /// <summary>
        /// Always true, so the view keeps the size controls enabled on this page.
        /// </summary>
        public bool IsSizeSelectionEnabled
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Public Property SizeMeasurement
        public SizeMeasurement SizeMeasurement
        {
            get
            {
                return _sizeMeasurement;
            }
            set
            {
                if (value == _sizeMeasurement) return;

                _sizeMeasurement = value;
                OnPropertyChanged("SizeMeasurement");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property FileSystem
        /// <summary>
        /// File system used for formatting; NTFS and FAT32 each impose their own label length limit
        /// in CanMoveToNextPage.
        /// </summary>
        public HDDFS FileSystem
        {
            get
            {
                return _FileSystem;
            }
            set
            {
                if (_FileSystem == value) return;

                _FileSystem = value;
                OnPropertyChanged("FileSystem");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #endregion

        #region KeyFiles

        /// <summary>
        /// Backing field for KeyFilesEnable, which IsKeyFilesChecked also reads directly.
        /// </summary>
        private bool _keyFilesEnable;
        /// <summary>
        /// Turning support off also forces KeyFilesEnable to false, which in turn clears the
        /// key-file list; turning it on changes nothing else.
        /// </summary>
        public bool KeyFilesSupports
        {
            get
            {
                return _keyFilesSupports;
            }
            set
            {
                if (_keyFilesSupports == value) return;
                _keyFilesSupports = value;
                if (!_keyFilesSupports)
                    KeyFilesEnable = false;
                OnPropertyChanged("KeyFilesSupports");
            }
        }
        /// <summary>
        /// Switching key files off empties KeyFilesItemsCollection through RemoveAllItems, so a
        /// disabled list never keeps stale entries. The setter also raises IsKeyFilesChecked,
        /// because that read-only property mirrors this value.
        /// </summary>
        public bool KeyFilesEnable
        {
            get
            {
                return _keyFilesEnable;
            }
            set
            {
                if (_keyFilesEnable == value) return;
                _keyFilesEnable = value;
                if (!_keyFilesEnable)
                    RemoveAllItems();
                OnPropertyChanged("KeyFilesEnable");
                OnPropertyChanged("IsKeyFilesChecked");
            }
        }

        #region Public Property IsKeyFilesChecked
        /// <summary>
        /// Read-only mirror of KeyFilesEnable; its change notification comes from the
        /// KeyFilesEnable setter.
        /// </summary>
        public bool IsKeyFilesChecked
        {
            get
            {
                return _keyFilesEnable;
            }
        }
        #endregion

        #endregion

        #region Implement IPasswordSetModel
        private string _password;
        private string _passwordConfirm;

        #region Public Property IsSetPasswordOptional
        /// <summary>
        /// Always false, so the view does not offer the password as optional.
        /// </summary>
        public bool IsSetPasswordOptional
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Public Property IsSetPasswordChecked
        /// <summary>
        /// Fixed at true; the setter discards whatever the view assigns.
        /// </summary>
        public bool IsSetPasswordChecked
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        #endregion

        #region Public Property IsSetPasswordEnabled
        /// <summary>
        /// Fixed at true; assignments from the view are ignored.
        /// </summary>
        public bool IsSetPasswordEnabled
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        #endregion

        #region Public Property Password
        /// <summary>
        /// CanMoveToNextPage checks this value for characters outside ASCII; the setter raises
        /// NextIsEnabled so that a new password leads to re-validation.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (value == _password) return;
                _password = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property PasswordConfirm
        public string PasswordConfirm
        {
            get
            {
                return _passwordConfirm;
            }
            set
            {
                if (value == _passwordConfirm) return;
                _passwordConfirm = value;
                OnPropertyChanged("PasswordConfirm");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property IsSetPasswordCheckBoxTooltip
        /// <summary>
        /// Always null, so the view shows no tooltip on the password check box.
        /// </summary>
        public string IsSetPasswordCheckBoxTooltip
        {
            get
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Target path of the container file; Browse uses its folder and name as the dialog's
        /// starting point.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }

            set
            {
                if (value == _imagePath) return;

                _imagePath = value;
                OnPropertyChanged("ImagePath");
                OnPropertyChanged("NextIsEnabled");
            }
        }
        #endregion

        #region Public Property CryptAlgorithms
        /// <summary>
        /// Cipher choices as name/id pairs, filled once by the constructor from the engine's crypt
        /// info.
        /// </summary>
        private ObservableCollection<ViewModelItem<int>> _cryptAlgorithms = new ObservableCollection<ViewModelItem<int>>();
        public ObservableCollection<ViewModelItem<int>> CryptAlgorithms
        {
            get
            {
                return _cryptAlgorithms;
            }
            set
            {
                if (_cryptAlgorithms == value) return;

                _cryptAlgorithms = value;
                OnPropertyChanged("CryptAlgorithms");
            }
        }
        #endregion

        #region Public Property HashAlgorithms
        /// <summary>
        /// Hash choices as name/id pairs, filled once by the constructor in the order the engine
        /// reports them.
        /// </summary>
        private ObservableCollection<ViewModelItem<int>> _hashAlgorithms = new ObservableCollection<ViewModelItem<int>>();
        public ObservableCollection<ViewModelItem<int>> HashAlgorithms
        {
            get
            {
                return _hashAlgorithms;
            }
            set
            {
                if (_hashAlgorithms == value) return;

                _hashAlgorithms = value;
                OnPropertyChanged("HashAlgorithms");
            }
        }
        #endregion
        
        #region Public Property CryptAlgorithm
        /// <summary>
        /// Selected cipher; the constructor writes the backing field directly, so the initial
        /// choice raises no change notification.
        /// </summary>
        private ViewModelItem<int> _cryptAlgorithm;
        public ViewModelItem<int> CryptAlgorithm
        {
            get
            {
                return _cryptAlgorithm;
            }
            set
            {
                if (_cryptAlgorithm == value) return;

                _cryptAlgorithm = value;
                OnPropertyChanged("CryptAlgorithm");
            }
        }
        #endregion
        
        #region Public Property HashAlgorithm
        private ViewModelItem<int> _hashAlgorithm;
        public ViewModelItem<int> HashAlgorithm
        {
            get
            {
                return _hashAlgorithm;
            }
            set
            {
                if (_hashAlgorithm == value) return;

                _hashAlgorithm = value;
                OnPropertyChanged("HashAlgorithm");
            }
        }
        #endregion
        #region Public Property KeyFilesItemsCollection
        /// <summary>
        /// Key files chosen by the user; RemoveItem and RemoveAllItems edit this collection in
        /// place, so bound views see each removal through the collection's own events.
        /// </summary>
        private ObservableCollection<string> _keyFilesItemsCollection = new ObservableCollection<string>();
        public ObservableCollection<string> KeyFilesItemsCollection
        {
            get
            {
                return _keyFilesItemsCollection;
            }
            set
            {
                if (_keyFilesItemsCollection == value) return;

                _keyFilesItemsCollection = value;
                OnPropertyChanged("KeyFilesItemsCollection");
            }
        }
        #endregion
        #endregion

        #region Commands

        #region BrowseCommand
        /// <summary>
        /// Created on first access and reused afterwards, so the view always binds to the same
        /// command instance.
        /// </summary>
        private RelayCommand _browse;
        public ICommand BrowseCommand
        {
            get
            {
                return _browse ?? (_browse = new RelayCommand(() => Browse(), () => BrowseCanExecute()));
            }
        }

        /// <summary>
        /// Opens a save dialog filtered to .tc files; if the localized label were "Images", the
        /// filter would read "Images (*.tc)|*.tc". The current ImagePath seeds the starting folder
        /// and file name, and only a confirmed dialog writes the chosen path back.
        /// </summary>
        private void Browse()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            string extension = ".tc";
            string filter = DTLocalization.GetString(64591);
            filter += " (*" + extension + ")|*" + extension;
            dialog.Filter = filter;
            // new FileInfo throws for a null, empty or malformed ImagePath; any exception falls
            // back to a default file name with no initial directory.
            try
            {
                var _file = new FileInfo(ImagePath);

                // The starting folder is set only when it exists on disk; otherwise the dialog
                // keeps its own default folder.
                if (_file.Directory != null && _file.Directory.Exists)
                {
                    dialog.InitialDirectory = _file.Directory.FullName;
                }
                dialog.FileName = _file.Name;
            }
            catch (Exception)
            {
                dialog.FileName = "NewTrueCrypt.tc";
            }

            // ShowDialog returns a nullable bool; comparing it with true treats both false and
            // null as no choice.
            if (dialog.ShowDialog() == true)
            {
                ImagePath = dialog.FileName;
            }
        }

        private bool BrowseCanExecute()
        {
            return true;
        }
        #endregion

        #region RemoveItemCommand
        private RelayCommand _removeCommand;

        public ICommand RemoveItemCommand
        {
            get
            {
                return _removeCommand ??
                       (_removeCommand = new RelayCommand(() => RemoveItem(),
                           () => CanRemoveItem));
            }
        }

        /// <summary>
        /// Replaces the remembered selection with the view's current selection; the as-string cast
        /// turns any non-string item into null. Each change raises CanRemoveItem through the
        /// handler attached in the constructor.
        /// </summary>
        public void Select(IList selectedItems)
        {
            DeSelectAll();
            _selectedItems.Clear();
            foreach (object item in selectedItems)
            {
                _selectedItems.Add(item as string);
            }
        }

        /// <summary>
        /// Empties the remembered selection, which disables RemoveItemCommand through
        /// CanRemoveItem.
        /// </summary>
        public void DeSelectAll()
        {
            if (_selectedItems != null)
                _selectedItems.Clear();
        }

        /// <summary>
        /// Removes each selected key file from KeyFilesItemsCollection. It iterates a copy of the
        /// selection so the loop never enumerates _selectedItems while removals happen. Entries no
        /// longer in the collection are skipped, because Remove then simply returns false.
        /// </summary>
        public void RemoveItem()
        {
            if (!CanRemoveItem)
                return;
            List<string> itemsToRemove = new List<string>();
            itemsToRemove.AddRange(_selectedItems);
            foreach (string item in itemsToRemove)
            {
                KeyFilesItemsCollection.Remove(item);
            }
        }

        /// <summary>
        /// True only when at least one key file is selected; the constructor wires selection
        /// changes to notify this property.
        /// </summary>
        public bool CanRemoveItem
        {
            get { return _selectedItems != null && _selectedItems.Count != 0; }
        }

        /// <summary>
        /// Strings last passed to Select, which RemoveItem consumes.
        /// </summary>
        private ObservableCollection<string> _selectedItems = new ObservableCollection<string>();
        #endregion
        #region RemoveAllItemsCommand
        private RelayCommand _removeAllCommand;

        public ICommand RemoveAllItemsCommand
        {
            get
            {
                return _removeAllCommand ??
                       (_removeAllCommand = new RelayCommand(() => RemoveAllItems(),
                           () => CanRemoveItemAll));
            }
        }

        /// <summary>
        /// The Count check skips Clear on an empty list, so no Reset notification is raised when
        /// nothing would change.
        /// </summary>
        public void RemoveAllItems()
        {
            if (KeyFilesItemsCollection.Count > 0) KeyFilesItemsCollection.Clear();
        }

        /// <summary>
        /// Enables RemoveAllItemsCommand only while the list holds entries.
        /// </summary>
        public bool CanRemoveItemAll
        {
            get { return KeyFilesItemsCollection.Count > 0; }
        }
        #endregion

        #endregion

        /// <summary>
        /// Seeds the page defaults through the property setters, so each one raises its change
        /// notifications, and then asks the engine for its hash and cipher lists. File system and
        /// label come from the registry under "GuiNamespace" and fall back to NTFS and "NewTC".
        /// </summary>
        public CreateTrueCryptParamsVM(DTWizardBase wizard) : base(wizard)
        {
            // Raising NextIsEnabled on every tick makes bindings re-query it once a second, even
            // when no property has changed.
            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Tick += (sender, args) => { OnPropertyChanged("NextIsEnabled"); };
            _refreshTimer.Interval = new TimeSpan(0, 0, 1);

            _keyFilesSupports = true;
            FileSystem = (HDDFS)RegistryHelper.GetValue("GuiNamespace", "TCHDDFS", (int)HDDFS.NTFS);
            DriveLabel = RegistryHelper.GetString("GuiNamespace", "TCLabel", "NewTC");
            IsFormatting = true;
            IsMountAfterCreation = true;
            // The backing field already defaults to false, so this assignment meets the
            // unchanged-value check and raises nothing.
            KeyFilesEnable = false;

            ErrorText.TranslationId = 0;

            ICryptInfo info;
            // The engine fills info through an out parameter; each index below HashesCount or
            // EncriptionAlgorithmsCount yields one id/name pair, added in engine order.
            EngineHelper.DaemonEngine.GetCryptInfo(out info);
            for (int i = 0; i < info.HashesCount; i++)
            {
                int _id;
                string _name;
                info.GetHashInfo(i, out _id, out _name);
                _hashAlgorithms.Add(new ViewModelItem<int>(_name, _id));
            }
            for (int i = 0; i < info.EncriptionAlgorithmsCount; i++)
            {
                int _id;
                string _name;
                info.GetEncriptionAlgorithmInfo(i, out _id, out _name);
                _cryptAlgorithms.Add(new ViewModelItem<int>(_name, _id));
            }
            // Picks the first entry of each list as the default; indexing [0] needs the engine to
            // report at least one cipher and one hash, or ArgumentOutOfRangeException is thrown.
            _cryptAlgorithm = _cryptAlgorithms[0];
            _hashAlgorithm = _hashAlgorithms[0];

            // Lets the CanRemoveItem binding refresh whenever Select or DeSelectAll changes the
            // selection.
            _selectedItems.CollectionChanged += (sender, args) => { OnPropertyChanged("CanRemoveItem"); };
        }

        /// <summary>
        /// Started in OnShowPage and stopped in OnHidePage, so it ticks only while the page is
        /// shown.
        /// </summary>
        private DispatcherTimer _refreshTimer;

        #region Overrides

        public override void OnShowPage()
        {
            _refreshTimer.Start();
            base.OnShowPage();
        }

        /// <summary>
        /// Stopping the timer here keeps a hidden page from raising NextIsEnabled every second.
        /// </summary>
        public override void OnHidePage()
        {
            _refreshTimer.Stop();
            base.OnHidePage();
        }

        /// <summary>
        /// Validates in order: password characters, then the label rules when formatting, then the
        /// base page check. Each failure sets an error image and a text id and returns false
        /// without reaching the later checks.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {

            // If the wizard is neither unlocked nor fully unlocked, validation is skipped and the
            // page may always advance.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            #region Password Validations

            // Converts the password to ASCII with an empty replacement fallback, so each non-ASCII
            // character is dropped. A shorter result means the password holds such characters,
            // e.g. "pass€" becomes "pass" (4 < 5) and is rejected. A null Password, which key
            // files allow, has no characters to check.
            if (Password != null && Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, System.Text.Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(Password))).Length < Password.Length)
            {
                ErrorMessageImage = MessageBoxImage.Error;
                ErrorText.TranslationId = 6185;
                return false;
            }

            #endregion



            #region Formatting Validations

            if (IsFormatting)
            {
                // A non-zero result from ValidateVHDLabel is itself used as the translation id of
                // the error shown.
                int res = Validators.ValidateVHDLabel(DriveLabel);
                if (res != 0)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = res;
                    return false;
                }

                // The length limits apply only when this is not the first container page: 32
                // characters for NTFS and 11 for FAT32. For example, a 12-character label passes
                // under NTFS but fails under FAT32.
                if (!IsTrueCryptFirstPage && FileSystem == HDDFS.NTFS && DriveLabel.Count() > 32)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8715;
                    return false;
                }

                if (!IsTrueCryptFirstPage && FileSystem == HDDFS.FAT32 && DriveLabel.Count() > 11)
                {
                    ErrorMessageImage = MessageBoxImage.Error;
                    ErrorText.TranslationId = 8716;
                    return false;
                }
            }

            #endregion

            // Not formatting still allows advancing, but first sets an informational message and
            // description. It then passes false as resetErrorState, so the base check is told not
            // to reset that state.
            if (!IsFormatting)
            {
                ErrorText.TranslationId = 8865;
                ErrorDescription.TranslationId = 8718;
                ErrorMessageImage = MessageBoxImage.Asterisk;
                return base.CanMoveToNextPage(false);
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        /// <summary>
        /// Runs the license check, then stops the move if the wizard's feature check fails; only
        /// after that does the base class advance.
        /// </summary>
        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
            {
                return false;
            }
            return base.MoveNextPageCommandExecute();
        }

        #endregion

        #region IDriveLabel
        /// <summary>
        /// Backing fields for DriveLabel, Size, IsFormatting, IsMountAfterCreation and
        /// KeyFilesSupports.
        /// </summary>
        private string _driveLabel;
        private uint _size;
        private bool _isFormatting;
        private bool _isMountAfterCreation;
        private bool _keyFilesSupports;
        #endregion

        private bool _isTrueCryptFirstPage;
        /// <summary>
        /// When set, the NTFS and FAT32 label length limits are skipped, and CreateTrueCryptVM uses
        /// it to pick its Next button text.
        /// </summary>
        public bool IsTrueCryptFirstPage
        {
            get
            {
                return _isTrueCryptFirstPage;
            }
            set
            {
                if (_isTrueCryptFirstPage == value)
                    return;
                _isTrueCryptFirstPage = value;
                OnPropertyChanged("IsTrueCryptFirstPage");
            }
        }
    }
}
