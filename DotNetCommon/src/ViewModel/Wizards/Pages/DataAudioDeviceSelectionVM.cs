/*
 * Backs the wizard page where the target device and disc are chosen for data or audio projects, on
 * top of the DeviceInfo base. RefreshPage runs at construction and on every show; it marks
 * BurnAudio wizards by setting Finalize and bAudio, then refreshes the device view.
 * CanMoveToNextPage and MoveNextPageCommandExecute apply overlapping disc checks: the first sets
 * inline error texts, and the second shows message boxes and records the chosen device index in
 * BaseApp.CurrentDevice. UsedSpace reports 0 outside burn mode or when erasing is chosen, which
 * relaxes every used-space check. A lazily built two-item list lets the user pick Continue or New
 * as the ProjectContinuationMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
	public class DataAudioDeviceSelectionVM : Base.DeviceInfo
	{
		bool bProtected;															// disable if medium has protection
		bool bBootable;																// disable if medium is bootable
		bool bAudio;																// disable because medium must be audio

		private bool _isEditMode;
		public bool IsEditMode
		{
			get { return _isEditMode; }
			set
			{
				if (_isEditMode == value)
					return;

				_isEditMode = value;
				OnPropertyChanged("IsEditMode");
			}
		}

		protected List<ViewModelItemWithDescription<ProjectContinuationMode>> availableProjectTypes;
		/// <summary>
		/// Holds a control that OnShowPage focuses again each time the page is shown; it starts out
		/// empty.
		/// </summary>
		public Wrapper<FrameworkElement> ElementToReturnFocusTo = new Wrapper<FrameworkElement>(null);
				
		public DataAudioDeviceSelectionVM(DTWizardBase wizard, bool isBurnMode = true, bool isEditMode = false) : base(wizard, isBurnMode)
        {
			IsEditMode = isEditMode;
			RefreshPage();
        }

		public override void OnShowPage()
		{
			RefreshPage();

			if (ElementToReturnFocusTo?.Value != null)
				ElementToReturnFocusTo.Value.Focus();

			base.OnShowPage();
		}
		private void RefreshPage()
		{
			// Only the BurnAudio wizard type sets these; other wizard types leave them as they
			// are.
			if (Wizard.WizardType == ProjectType.BurnAudio)
			{
				Finalize = true;
				bAudio = true;				
			}
			
			OnPropertyChanged("NeedErase");
			RefreshDeviceGraphicalInfo();
		}

		public override bool MovePrevPageCommandExecute()
		{
			// Going back always succeeds and discards the current project first.
			Wizard.ClearProject();
			return true;
		}

		public override bool MoveNextPageCommandExecute()
		{
			if (IsBurnMode)
			{
				// A disc that has data and no free space can take nothing more. Because UsedSpace
				// returns 0 while NeedErase is set, choosing erase lets a full disc through.
				if (UsedSpace != 0 && FreeSpace == 0)
				{
					DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(8238), MessageBoxButton.OK, MessageBoxImage.Stop);
					return false;
				}

				if (bAudio && !EngineHelper.IsCDDisc(CurrentDiskType))
				{
					DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(8257), MessageBoxButton.OK, MessageBoxImage.Information);
					return false;
				}

				// A non-empty disc is accepted for a bootable project only if it is rewritable.
				if (bBootable && UsedSpace != 0 && !EngineHelper.IsRWDisc(CurrentDiskType))
				{
					DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString(4369), MessageBoxButton.OK, MessageBoxImage.Stop);
					return false;
				}

				// Stores the chosen device's position within PhysicalDevices.
				BaseApp.CurrentDevice = PhysicalDevices.IndexOf(CurrentPhysicalDevice);
			}

			return base.MoveNextPageCommandExecute();
		}

		public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
		{
			if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
				return true;
		
			if (IsBurnMode)
			{
				if (!WizardPageValidations.IsBurnToDiscValid<DataAudioDeviceSelectionVM>(this))
					return false;

				// Applies the same full-disc rule as MoveNextPageCommandExecute, but the message
				// id depends on bAudio: 8257 for audio, 8721 otherwise.
				if ((UsedSpace != 0) && (FreeSpace == 0))
				{
					ErrorText.TranslationId = bAudio ? 8257 : 8721;
					ErrorMessageImage = MessageBoxImage.Warning;
					return false;
				}

				if (bAudio && !EngineHelper.IsCDDisc(CurrentDiskType))
				{
					ErrorText.TranslationId = 8257;
					ErrorMessageImage = MessageBoxImage.Warning;
					return false;
				}

				// For audio, a disc that already holds data is accepted only if IsRWDisc is true.
				if (bAudio && (UsedSpace != 0) && !EngineHelper.IsRWDisc(CurrentDiskType))
				{
					ErrorText.TranslationId = 4369;
					ErrorDescription.TranslationId = 8696;
					ErrorMessageImage = MessageBoxImage.Warning;
					return false;
				}

				// When the erase option is shown and ticked, Next is allowed and the informational
				// note is kept by passing false as resetErrorState. An audio burn with the option
				// shown but not ticked is blocked.
				if (VisibilityNeedErase == Visibility.Visible)
				{
					if (NeedErase)
					{
						ErrorText.TranslationId = 4369;
						ErrorDescription.TranslationId = 8712;
						ErrorMessageImage = MessageBoxImage.Information;
						return base.CanMoveToNextPage(false);
					}

					if (bAudio)
					{
						ErrorText.TranslationId = 8723;
						ErrorMessageImage = MessageBoxImage.Warning;
						return false;
					}
				}
			}

			return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
		}

		public override ViewModelItemIPhysicalDevice CurrentPhysicalDevice
		{
			get
			{
				return base.CurrentPhysicalDevice;
			}
			set
			{
				// A new device changes both project-type visibility and writability, so both
				// dependent properties are re-raised.
				base.CurrentPhysicalDevice = value;
				OnPropertyChanged("ProjectTypeVisibility");
				OnPropertyChanged("IsCurrentDeviceDTWritable");
			}
		}

		public Visibility ProjectTypeVisibility
		{
			get
			{
				// Visible only for a non-audio, non-protected, non-bootable disc that is
				// rewritable, holds data and still has free space. For example, UsedSpace 500 and
				// FreeSpace 200 on a RW disc shows the choice, while FreeSpace 0 hides it.
				if (bProtected || bBootable || bAudio) return Visibility.Collapsed;
				if (UsedSpace == 0 || (UsedSpace != 0 && FreeSpace == 0) || !EngineHelper.IsRWDisc(CurrentDiskType)) return Visibility.Collapsed;

				return Visibility.Visible;
			}
		}

		public List<ViewModelItemWithDescription<ProjectContinuationMode>> AvailableProjectTypes
		{			
			get
			{
				if(availableProjectTypes == null)
					CreateAvailableProjectTypes();

				return availableProjectTypes;
			}
		}

		private void CreateAvailableProjectTypes()
		{

			if (availableProjectTypes == null) availableProjectTypes = new List<ViewModelItemWithDescription<ProjectContinuationMode>>();
			availableProjectTypes.Clear();

			// the order of these two is relevant
			availableProjectTypes.Add(new ViewModelItemWithDescription<ProjectContinuationMode>(4797, 4799, ProjectContinuationMode.Continue));
			availableProjectTypes.Add(new ViewModelItemWithDescription<ProjectContinuationMode>(4796, 4798, ProjectContinuationMode.New));

			// Handlers are attached before the first item is selected, so that selection can reach
			// OnProjectTypeOptionPropertyChanged and set CurrentProjectContinuationMode.
			foreach (var currentProjectType in availableProjectTypes)
				currentProjectType.PropertyChanged += OnProjectTypeOptionPropertyChanged;

			CurrentProjectContinuationMode = ProjectContinuationMode.NotDefined;
			NeedErase = false;

			// Continue was added first, so it becomes the default selection.
			availableProjectTypes.ElementAt(0).IsSelected = true;
		}

		private void OnProjectTypeOptionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var item = sender as ViewModelItemWithDescription<ProjectContinuationMode>;

			// Deselection notifications are ignored; only an item turning selected sets the mode.
			if (item != null && item.IsSelected)
				CurrentProjectContinuationMode = item.Value;
		}
		
		public override void Refresh()
		{
			// do not refresh these wizards, when taking Edit Mode attributes
			if (Wizard.WizardType == ProjectType.EditAudioImage || Wizard.WizardType == ProjectType.EditDataImage ||
				Wizard.WizardType == ProjectType.CreateAudioImage || Wizard.WizardType == ProjectType.CreateDataImage)
				return;

			RefreshDevices();
		}

		public override long UsedSpace
		{
			get
			{
				// Outside burn mode, or when the disc is to be erased, the page treats the disc as
				// empty. Every check that compares UsedSpace with 0 then behaves as it would for a
				// blank disc.
				if (IsBurnMode && !NeedErase)
					return base.UsedSpace;

				return 0;
			}
		}
	}
}
