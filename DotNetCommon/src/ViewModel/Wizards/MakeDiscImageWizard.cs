/*
 * Creates an image file from a disc through the engine's media manager. It adds a grab options
 * page and a progress page. When the progress page is entered with Next pressed, it saves the
 * image folder and type, builds grab parameters from the options view model and starts the grab.
 * Advanced options are sent, and saved to the registry, only when they are enabled. The
 * grabParameters field links the start of the grab to the finish handler. On success, the handler
 * can add the output file to the image catalog.
 */
using System;
using System.Windows;

using EngineLib;

using DTLiteHelper;

using DotNetCommon;
using DotNetCommon.ViewModel;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;

using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View;
using DotNetCommon.Utils;
using System.IO;

namespace DotNetCommon.ViewModel.Wizards
{
    public class MakeDiscImageWizard : DTWizardBase
    {
        #region Fields

        /// <summary>
        /// The options page pair as added to the page list.
        /// </summary>
        private WizardPageViewAndModel GrabDiscPropertiesViewModelPair;
        private ProgressPageVM _progressPageVM;
        public MakeDiscImageVM MakeDiscImageVm;
        /// <summary>
        /// Set when a grab is started and cleared by the finish handler; while it is null, finish
        /// events change no catalog entries.
        /// </summary>
        private IGrabParameters grabParameters;

        #endregion Fields

        /// <summary>
        /// Forwards to the view model, so it can only be used after CreatePages has run.
        /// </summary>
        public bool AdvancedParamsPageShouldBeShown
        {
            get { return MakeDiscImageVm.AdvancedOptionsEnabled; }
            set { MakeDiscImageVm.AdvancedOptionsEnabled = value; }
        }

        #region Constructor

        public MakeDiscImageWizard(DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.GrabImage)
        {
           // Every make-image finish event reaches EventAggregator_OnMakeDiscImageFinished,
           // including ones that arrive when no grab was started here.
           EventAggregator.OnMakeDiscImageFinished += new EventAggregator.MakeDiscImageFinishedHandler(EventAggregator_OnMakeDiscImageFinished);
        }

        #endregion Constructor

        #region Overrides

        protected override void CreatePages()
        {
            base.CreatePages();


            MakeDiscImageVm = new MakeDiscImageVM(this);
            this.pages.Add(GrabDiscPropertiesViewModelPair = new WizardPageViewAndModel(WizardViewFactory.CreateGrabDiscPage(), MakeDiscImageVm));

            _progressPageVM = new ProgressPageVM(this);
            this.pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        /// <summary>
        /// Refreshing the options view model is the only action on reopen; the base implementation
        /// is not called.
        /// </summary>
        public override void OnOpenWizard()
        {
            MakeDiscImageVm.OnReopen();
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                if (!Settings.IsCustomFoldersChecked)
                {
                    // Keeps the folder part with its trailing backslash: "C:\Images\disc.iso"
                    // gives "C:\Images\". A path with no backslash gives LastIndexOf -1, so
                    // Remove(0) stores an empty string.
                    RegistryHelper.SetString(@"GuiNamespace\LastFolders", "Images", MakeDiscImageVm.ImagePath.Remove(MakeDiscImageVm.ImagePath.LastIndexOf(@"\") + 1));
                }

                // The image type enum is stored as its integer value.
                RegistryHelper.SetValue("GuiNamespace", "MakeImageType", (int)MakeDiscImageVm.CurrentImageType.Value);
              
                IMediaManager mediaManager = EngineHelper.DaemonEngine.GetMediaManager();

              

                mediaManager.CreateGrabParameters(out grabParameters);
                grabParameters.SetDevice(MakeDiscImageVm.CurrentPhysicalDevice.Value);
                grabParameters.SetOutputFileName(MakeDiscImageVm.ImagePath);
                grabParameters.SetSpeed(MakeDiscImageVm.CurrentSpeed.Value);
                grabParameters.SetAsynchronous(1);
                grabParameters.SetLogHandler(this._progressPageVM);

                // Advanced 
                if (MakeDiscImageVm.AdvancedOptionsEnabled)
                {
                    grabParameters.SetDeleteImageOnError(MakeDiscImageVm.DeleteOnFailure);

                    if (MakeDiscImageVm.CompressImageEnabled)
                    {
                        grabParameters.SetCompress(MakeDiscImageVm.CompressImage);
                    }
                    if (MakeDiscImageVm.IsSplitFileEnabled)
                    {
                        // Convert.ToInt32 turns the checkbox into 1 or 0. SplitSize is cast to
                        // int.
                        grabParameters.SetSplitInfo(Convert.ToInt32(MakeDiscImageVm.IsSplitFileChecked), (int)MakeDiscImageVm.SplitSize);
                    }
                    // A password is sent only when it is both checked and enabled, so the first
                    // argument here is always 1.
                    if (MakeDiscImageVm.IsSetPasswordChecked && MakeDiscImageVm.IsSetPasswordEnabled)
                    {
                        grabParameters.SetPassword(Convert.ToInt32(MakeDiscImageVm.IsSetPasswordChecked), MakeDiscImageVm.Password);
                    }

                    // A disabled option is sent as 0 whatever value the view model holds.
                    int lockMedia = MakeDiscImageVm.LockMediaEnabled ? MakeDiscImageVm.LockMedia : 0;
                    int openDeviceExclusive = MakeDiscImageVm.OpenDeviceExclusiveEnabled ? MakeDiscImageVm.OpenDeviceExclusive : 0;
                    grabParameters.SetDeviceAdditionalOptions(lockMedia, openDeviceExclusive);

                    if (MakeDiscImageVm.ProfilesEnabled)
                    {
                        // The profile parameters are set before CurrentImagingProfile is read and
                        // passed on.
                        MakeDiscImageVm.SetProfileParameters();
                        grabParameters.SetProfile(MakeDiscImageVm.CurrentImagingProfile);
                    }

                    // save UI parameters
                    RegistryHelper.SetValue("GuiNamespace", "MakeCompress", MakeDiscImageVm.CompressImage);
                    // Together with the MakeCompress write above, these save the view model's
                    // values as they are, not what was sent: with LockMediaEnabled false the
                    // engine gets 0, but LockMedia keeps its own value.
                    RegistryHelper.SetValue("GuiNamespace", "MakeDeleteOnFail", MakeDiscImageVm.DeleteOnFailure);
                    RegistryHelper.SetValue("GuiNamespace", "MakeSplit", MakeDiscImageVm.IsSplitFileChecked);
                    RegistryHelper.SetValue("GuiNamespace", "MakeSplitSize", MakeDiscImageVm.SplitSize);
                    RegistryHelper.SetValue("GuiNamespace", "MakeLockMedia", MakeDiscImageVm.LockMedia);
                    RegistryHelper.SetValue("GuiNamespace", "MakeOpenExclusive", MakeDiscImageVm.OpenDeviceExclusive);
                    RegistryHelper.SetValue("GuiNamespace", "MakeNumberOfRetries", MakeDiscImageVm.NumberOfRetries);
                    RegistryHelper.SetValue("GuiNamespace", "MakeIgnoreBad", MakeDiscImageVm.CurrentIgnoreErrorsMode);
                }

                // The grab is started only after every parameter is set. The finish handler later
                // reads the output file name back from grabParameters.
                mediaManager.GrabImage(grabParameters);

                MakeDiscImageVm.CurrentPlannedOperationFinished = true;
            }

           // The base class gets only the new page; the old page takes its default of null.
           base.OnShowPage(newPageViewAndModelPair);
        }

        /// <summary>
        /// Catalog work happens only for a grab this wizard started (grabParameters set) that was
        /// not cancelled and returned 0.
        /// </summary>
        private void EventAggregator_OnMakeDiscImageFinished(bool bCancelled, int result)
        {            
            if (grabParameters != null && !bCancelled)
            {
                if (!bCancelled && result == 0)
                {
                    if (MakeDiscImageVm.IsAddToICEnabled)
                    {
                        ITreeItems rootItem;
                        DotNetCommon.Utils.EngineHelper.DaemonEngine.GetImageCatalog().GetRootFolder(out rootItem);
                        string searchingFileName;
                        IImageCatalog catalog = DotNetCommon.Utils.EngineHelper.DaemonEngine.GetImageCatalog();
                        grabParameters.GetOutputFileName(out searchingFileName);
                        ITreeItem findedItem = null;

                        // Looks up the output file in the root catalog folder. If nothing is
                        // found, a unique name is built from the file name without numeration and
                        // extension (Path.GetFileNameWithoutExtension turns "disc.mds" into
                        // "disc"), and a new item is added under the root.
                        rootItem.FindItem(searchingFileName, FieldType.ftFileName, false, out findedItem);
                        string uniqueName;
                        if (findedItem == null)
                        {
                            rootItem.GetUniqueName(System.IO.Path.GetFileNameWithoutExtension(EngineHelper.GetFileNameWithoutNumerationInBraces(searchingFileName)), out uniqueName);
                            catalog.AddItem(rootItem, ref findedItem);
                        }
                        else
                        {
                            // An existing catalog entry keeps its current name.
                            uniqueName = findedItem.Name;
                        }

                        IImageInfo imageInfo;
                        findedItem.GetImageInfo(out imageInfo);
                        // The item's image info is pointed at the output file and validated before
                        // the name is assigned.
                        imageInfo.Path = searchingFileName;
                        imageInfo.Validate();
                          findedItem.Name = uniqueName;
                    }
                }
            }

            // Runs for every finish event, cancelled or not, so the password checkbox always
            // starts unchecked next time.
            MakeDiscImageVm.IsSetPasswordChecked = false;
            // The grab is over, so a later finish event that this wizard did not start is ignored.
            grabParameters = null;
        }

        #endregion Overrides
        
/// <summary>
/// Fully unlocked only when the "new-image" feature is activated.
/// </summary>
public override bool FullyUnlocked
{
	get
	{
		return BaseApp.IsFeatureActivated("new-image");
	}
}
    }
}
