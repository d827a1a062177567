/*
 * Backs a wizard page where the user sets up a new .vhd disk image: file path, size and unit,
 * dynamic or fixed allocation, file system, HDDTD layout, volume label and mount options. The
 * constructor seeds these from registry values with fallbacks, and SetDefaultValues picks a unique
 * default path. While the page is shown, a one-second timer keeps re-raising NextIsEnabled.
 * CanMoveToNextPage validates the path, size and label. MoveNextPageCommandExecute checks the
 * licence, forces the .vhd extension and creates the folder and file before advancing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using System.Windows.Threading;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
	public class CreateVHDVM : Base.DTWizardPageBaseVM, JalraLia.NET.Common.Interfaces.IBrowseImageFileModel, ISizeSelectionControls, IDriveFormatting
	{
		/// <summary>
		/// Runs only while the page is visible (started in OnShowPage, stopped in OnHidePage) and
		/// does nothing but raise NextIsEnabled, so bindings re-query the Next button state once a
		/// second.
		/// </summary>
		private DispatcherTimer _refreshTimer;

		#region create properties
		private bool _dynamicIsChecked;
		public bool DynamicIsChecked
		{
			get { return _dynamicIsChecked; }
			set
			{
				if (_dynamicIsChecked == value) return;
				_dynamicIsChecked = value;
				OnPropertyChanged("DynamicIsChecked");
			}
		}

		private bool _fixedIsChecked;
		public bool FixedIsChecked
		{
			get { return _fixedIsChecked; }
			set
			{
				if (_fixedIsChecked == value) return;
				_fixedIsChecked = value;
				OnPropertyChanged("FixedIsChecked");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private bool _isMountAfterCreation;
		public bool IsMountAfterCreation
		{
			get { return _isMountAfterCreation; }
			set
			{
				if (_isMountAfterCreation == value) return;
				_isMountAfterCreation = value;
				OnPropertyChanged("IsMountAfterCreation");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private bool _mountAsRemovable;
		public bool MountAsRemovable
		{
			get { return _mountAsRemovable; }
			set {
				if (_mountAsRemovable == value) return;
				_mountAsRemovable = value;
				OnPropertyChanged("MountAsRemovable");
				OnPropertyChanged("NextIsEnabled");
			}
		}
		private bool _mountAsFixedHdd;
		public bool MountAsFixedHDD
		{
			get { return _mountAsFixedHdd; }
			set
			{
				if (_mountAsFixedHdd == value) return;
				// Any real change, to true or false, first resets VHD_MBR to HDDTD.MBR through its
				// setter, overwriting the earlier choice; an unchanged value returns above and
				// keeps it.
				VHD_MBR = HDDTD.MBR; // must always be the case when installing windows
				_mountAsFixedHdd = value;
				OnPropertyChanged("MountAsFixedHDD");
				OnPropertyChanged("VHD_MBR");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private uint _size;
		public uint Size
		{
			get { return _size; }
			set
			{
				if (_size == value) return;
				_size = value;
				OnPropertyChanged("Size");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		/// <summary>
		/// Always true, so this page never disables the size controls.
		/// </summary>
		public bool IsSizeSelectionEnabled
		{
			get { return true; }
		}

		private SizeMeasurement _sizeMeasurement;
		public SizeMeasurement SizeMeasurement
		{
			get { return _sizeMeasurement; }
			set
			{
				if (value == _sizeMeasurement) return;
				_sizeMeasurement = value;
				OnPropertyChanged("SizeMeasurement");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private HDDFS _FileSystem;
		public HDDFS FileSystem
		{
			get { return _FileSystem; }
			set
			{
				if (_FileSystem == value) return;
				_FileSystem = value;
				OnPropertyChanged("FileSystem");
				OnPropertyChanged("NextIsEnabled");
			}
		}
		private HDDTD _vHD_MBR;
		public HDDTD VHD_MBR
		{
			get { return _vHD_MBR; }
			set
			{
				if (_vHD_MBR == value) return;
				_vHD_MBR = value;
				OnPropertyChanged("VHD_MBR");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private string _imagePath;
		public string ImagePath
		{
			get { return _imagePath; }
			set 
			{
				if (value == _imagePath) return;
				_imagePath = value;
				OnPropertyChanged("ImagePath");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private bool _isFormatting;
		public bool IsFormatting
		{
			get { return _isFormatting; }
			set
			{
				if (_isFormatting == value) return;
				_isFormatting = value;
				OnPropertyChanged("IsFormatting");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private string _vHDLabel;
		public string DriveLabel
		{
			get { return _vHDLabel; }
			set
			{
				if (_vHDLabel == value) return;
				_vHDLabel = value;
				OnPropertyChanged("DriveLabel");
				OnPropertyChanged("NextIsEnabled");
			}
		}

		private bool _prevPageExists;
		public bool PrevPageExists
		{
			get { return _prevPageExists; }
			set
			{
				if (_prevPageExists == value) return;
				_prevPageExists = value;
				OnPropertyChanged("PrevPageExists");
			}
		}
		private RelayCommand _browse;
		public ICommand BrowseCommand
		{
			// Created on first access and reused afterwards; BrowseCanExecute always returns true,
			// so the command is always enabled.
			get { return _browse ?? (_browse = new RelayCommand(Browse, BrowseCanExecute)); ; }
		}

		void Browse()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			string currentExt = ".vhd";
			string filter = DTLocalization.GetString(64590);
			// Appends " (*.vhd)|*.vhd" to the localized description, giving the
			// description|pattern pair that SaveFileDialog expects.
			filter += " (*" + currentExt + ")|*" + currentExt;
			saveFileDialog.Filter = filter;

			FileInfo fInfo;
			// FileInfo throws on a null, empty or malformed ImagePath, and the catch then offers
			// NewVHD.vhd with no initial folder; for D:\Images\Disk.vhd the dialog opens in
			// D:\Images with Disk.vhd filled in.
			try
			{
				fInfo = new FileInfo(ImagePath);
				if (fInfo.Directory != null && fInfo.Directory.Exists)
					saveFileDialog.InitialDirectory = fInfo.Directory.FullName;

				saveFileDialog.FileName = fInfo.Name;
			}
			catch (Exception)
			{
				saveFileDialog.FileName = "NewVHD.vhd";
			}

			// ShowDialog returns bool?, so only an explicit OK (true) replaces ImagePath;
			// cancelling leaves it as it was.
			if (saveFileDialog.ShowDialog() == true)
				ImagePath = saveFileDialog.FileName;
		}

		bool BrowseCanExecute()
		{
			return true;
		}
		#endregion create properties

		public CreateVHDVM(DTWizardBase wizard)
			: base(wizard)
		{
			_refreshTimer = new DispatcherTimer();
			_refreshTimer.Tick += (sender, args) => { OnPropertyChanged("NextIsEnabled"); };
			_refreshTimer.Interval = new TimeSpan(0, 0, 1);

			_prevPageExists = false;
			SizeMeasurement = (SizeMeasurement)RegistryHelper.GetValue("GuiNamespace", "VHDSizeMeasure", (int)SizeMeasurement.MB);

			try
			{
				// The size is stored as a string; a non-numeric value makes Convert.ToInt64 throw,
				// and the catch falls back to 1000 in whatever unit SizeMeasurement holds.
				Size = (uint)Convert.ToInt64(RegistryHelper.GetString("GuiNamespace", "VHDSize", "1000"));
			}
			catch (Exception)
			{
				Size = 1000;
			}
			DynamicIsChecked = Convert.ToBoolean(RegistryHelper.GetValue("GuiNamespace", "VHDDynamicState", 1));
			DriveLabel = RegistryHelper.GetString("GuiNamespace", "VHDLabel", "NewVHD");
			FileSystem = (HDDFS)RegistryHelper.GetValue("GuiNamespace", "HDDFS", (int)HDDFS.NTFS);
			MountAsRemovable = Convert.ToBoolean(RegistryHelper.GetValue("GuiNamespace", "MountAsRemovable", 1));
			VHD_MBR = (HDDTD)RegistryHelper.GetValue("GuiNamespace", "HDDTD", (int)HDDTD.MBR);

			// Order matters because FixedIsChecked and MountAsFixedHDD are derived from values
			// read just above. When MountAsRemovable comes back false, MountAsFixedHDD changes
			// from false to true and its setter replaces the registry HDDTD value with MBR; when
			// it is true, the stored value survives.
			FixedIsChecked = !DynamicIsChecked;							// by default
			MountAsFixedHDD = !MountAsRemovable;			// by default
			IsFormatting = true;							// by default
			IsMountAfterCreation = true;					// by default
			// Zero is the same value ValidateVHDLabel returns for a valid label, so the page
			// starts with no error text.
			ErrorText.TranslationId = 0;
		}

		public override void OnShowPage()
		{
			_refreshTimer.Start();
			base.OnShowPage();
		}

		public override void SetDefaultValues()
		{
			// The folder is joined to NewVHD.vhd with no separator added here, before
			// CorrectPathAndGetUniqueFileName turns the result into the default file name.
			ImagePath = Settings.IsCustomFoldersChecked ? Settings.VHDCustomFolder : Settings.VHDLastFolder;
			ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath + "NewVHD.vhd", false);

			base.SetDefaultValues();
		}

		public override void OnReopen()
		{
			var path = Path.GetDirectoryName(ImagePath);
			var fileName = Path.GetFileNameWithoutExtension(ImagePath);
			// Rebuilds the path from its folder and base name with a .vhd extension and passes it
			// through CorrectPathAndGetUniqueFileName again, this time with the flag set to true.
			ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(path + "\\\\" + fileName + ".vhd", true);

		}

		public override void OnHidePage()
		{
			_refreshTimer.Stop();
			base.OnHidePage();
		}

		public override bool MovePrevPageCommandExecute()
		{
			// Going back is allowed only if something sets PrevPageExists to true; the constructor
			// starts it at false.
			return _prevPageExists;
		}

		public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
		{
			// When the wizard is neither unlocked nor fully unlocked, every check below is skipped
			// and Next is allowed.
			if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
				return true;

			if (!WizardPageValidations.IsPathParamsValid<CreateVHDVM>(this))
				return false;

            // The size check also receives FixedIsChecked, so the allocation mode is part of the
            // size validation.
            if (!WizardPageValidations.IsVHDSizeValid<CreateVHDVM>(this, FixedIsChecked))
				return false;

			if (IsFormatting)
			{
				int errorMessageResourceId;

				// ValidateVHDLabel returns a translation id describing the problem, or 0 for a
				// valid label; a nonzero id is shown directly as the error text.
				if ((errorMessageResourceId = Validators.ValidateVHDLabel(DriveLabel)) != 0)	// Not a valid Label
				{
					ErrorMessageImage = MessageBoxImage.Hand;
					ErrorText.TranslationId = errorMessageResourceId;
					return false;
				}

				// Length limits depend on the file system: NTFS allows 32 characters and FAT32
				// allows 11. A 13-character label such as MyBackupDisk1 passes for NTFS but fails
				// for FAT32; other file systems get no length check here.
				if (FileSystem == HDDFS.NTFS && DriveLabel.Count() > 32)                          	// label exceeds maximum 32 char
				{
					ErrorMessageImage = MessageBoxImage.Hand;
					ErrorText.TranslationId = 8715;
					return false;
				}
				if (FileSystem == HDDFS.FAT32 && DriveLabel.Count() > 11)                          // label exceeds maximum 11 char
				{
					ErrorMessageImage = MessageBoxImage.Hand;
					ErrorText.TranslationId = 8716;
					return false;
				}
			}

            // Without formatting, Next stays possible but an informational message is set,
            // replaced by a different one when mounting as a fixed disk. False is passed as
            // resetErrorState so that base is not asked to clear these texts.
            if (!IsFormatting)
            {
                ErrorText.TranslationId = 8717;
                ErrorDescription.TranslationId = 8718;
                ErrorMessageImage = MessageBoxImage.Information;
                if (MountAsFixedHDD)
                {
                    ErrorMessageImage = MessageBoxImage.Information;
                    ErrorText.TranslationId = 8840;
                    ErrorDescription.TranslationId = 8841;
                }
                return base.CanMoveToNextPage(false);
            }
            else
            {
                return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
            }
		}

		public override bool MoveNextPageCommandExecute()
		{
			// The licence and feature checks run before any file work; a failed feature check
			// keeps the wizard on this page.
			BaseApp.m_License.CheckLicense(false, false);
			if (!Wizard.CheckFeatureState())
				return false;

			// The extension is forced before TryCreateFolderAndFile, so the file created on disk
			// already carries .vhd; if creation fails, the page does not advance.
			ImagePath = EngineHelper.AddChangeExtension(ImagePath, "vhd");

			if (!DSUtils.TryCreateFolderAndFile(ImagePath))
				return false;

			// After creation, the path is passed through CorrectPathAndGetUniqueFileName once more
			// with the extension reapplied, and only then does base advance.
			ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(EngineHelper.AddChangeExtension(ImagePath, "vhd"), true);

			return base.MoveNextPageCommandExecute();
		}

		public override void SetNextButtonText()
		{
			// -1 means no forced caption; any other id overrides the base text.
			if (ForcedNextButtonTranslationId != -1)
				_nextButtonText.TranslationId = ForcedNextButtonTranslationId;
			else
				base.SetNextButtonText();
		}
	}
}
