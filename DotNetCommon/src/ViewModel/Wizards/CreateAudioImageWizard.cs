/*
 * Saves an audio project as a disc image, both when creating an image and when editing one. The
 * constructor flag picks the project type and which of the two finished events gets subscribed.
 * The wizard's pages are the audio project page and the progress page. The advanced-options view
 * model is not a page of its own but is linked from the project page. When the progress page is
 * reached through Next, OnShowPage builds the save parameters from both view models, stores some
 * choices in the registry and starts the save. The finished handler may then record the image in
 * the image catalog, and it clears the project.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using DotNetCommon.View;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using EngineLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace DotNetCommon.ViewModel.Wizards
{
    public class CreateAudioImageWizard : DTWizardBase
    {
        internal AudioProjectVM _audioProjectVM;
        private EditImageAdvancedOptionsVM _editImageAdvancedOptionsVM;
        private ProgressPageVM _progressPageVM;

        /// <summary>
        /// Kept after the save starts so the finished handler can read back the output file name.
        /// It stays null until a save has started, and while it is null the handler skips the
        /// catalog and clear steps.
        /// </summary>
        private ISaveImageParameters saveImageParameters;

        public CreateAudioImageWizard(DTWizardHostBase wizardModel, bool isEditMode = false)
            : base(wizardModel, isEditMode ? ProjectType.EditAudioImage : ProjectType.CreateAudioImage)
        {
            // Only the finished event that matches this wizard's mode is subscribed, so the
            // handler reacts only to saves of the kind the wizard was opened for.
            if (isEditMode)
            {
                EventAggregator.OnEditAudioImageFinished += OnCreateEditAudioImageFinished;
            }
            else
            {
                EventAggregator.OnCreateAudioImageFinished += OnCreateEditAudioImageFinished;
            }
        }

        protected override void WizardHelp()
        {
            // Edit mode opens its own help page and records a help event. Create mode falls back
            // to the base help.
            if (WizardType == ProjectType.EditAudioImage)
            {
                JalraLia.NET.Common.Utils.DSUtils.GoUrl("http://docs.example/advanced\\EditImage");
                new SenderGoogleAnalytics().SendMessageEvent("Wizards", ProjectType.EditDataImage.ToString(), "Help");
                return;
            }
            base.WizardHelp();
        }

        public override void ClearProject()
        {
            // The project view model exists only after CreatePages. Clearing before the pages are
            // built skips it and clears only the base state.
            if (_audioProjectVM != null)
            {
                _audioProjectVM.Clear();
            }
            base.ClearProject();
        }

        protected override void CreatePages()
        {
            base.CreatePages();

            _audioProjectVM = new AudioProjectVM(this, false, true);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateAudioProjectPage(), _audioProjectVM));

            // The options view model is never added to pages. It is reached only through
            // LinkedViewModelVM on the project page.
            _editImageAdvancedOptionsVM = new EditImageAdvancedOptionsVM(this);
            _audioProjectVM.LinkedViewModelVM = _editImageAdvancedOptionsVM;

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                EngineLib.IMediaManager engineMediaManager = EngineHelper.DaemonEngine.GetMediaManager();
                engineMediaManager.CreateSaveImageParameters(out this.saveImageParameters);
                // An audio image has no file tree, so the tree is null. The audio file system type
                // and the track list set next describe the content.
                this.saveImageParameters.SetTree(tree: null, fsType: EngineLib.DiskFileSystemType.fsAudioCD);
                this.saveImageParameters.SetAudioList(_audioProjectVM.m_AudioList);
                // CD-Text title and performer are set only when they are not empty. An empty field
                // leaves that parameter unset.
                if (_audioProjectVM.CDTextTitle != "")
                    this.saveImageParameters.SetCDTextTitle(_audioProjectVM.CDTextTitle);
                if (_audioProjectVM.CDTextPerformer != "")
                    this.saveImageParameters.SetCDTextPerformer(_audioProjectVM.CDTextPerformer);
                // Each advanced option is applied only while its control is enabled, so an option
                // that is checked but disabled is ignored.
                if (_editImageAdvancedOptionsVM.CompressImageEnabled)
                {
                    this.saveImageParameters.SetCompress(_editImageAdvancedOptionsVM.CompressImage);
                }
                if (_editImageAdvancedOptionsVM.IsSplitFileEnabled)
                {
                    // The split flag is sent as 0 or 1 and the size is cast to int. If splitting
                    // is enabled but unchecked, 0 is still sent together with the size.
                    this.saveImageParameters.SetSplitInfo(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSplitFileChecked), (int)_editImageAdvancedOptionsVM.SplitSize);
                }
                if (_editImageAdvancedOptionsVM.IsSetPasswordChecked && _editImageAdvancedOptionsVM.IsSetPasswordEnabled)
                {
                    this.saveImageParameters.SetPassword(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSetPasswordChecked), _editImageAdvancedOptionsVM.Password);
                }

                this.saveImageParameters.SetOutputFileName(_editImageAdvancedOptionsVM.ImagePath);
                this.saveImageParameters.SetAsynchronous(1);
                this.saveImageParameters.SetLogHandler(this._progressPageVM);
                // Without custom folders, the image's folder is remembered. Remove keeps
                // everything up to and including the last backslash, so C:\Img\a.mds becomes
                // C:\Img\. A path with no backslash gives LastIndexOf -1, so Remove(0) stores an
                // empty string.
                if (!Settings.IsCustomFoldersChecked)
                {
                    RegistryHelper.SetString("GuiNamespace\\LastFolders", "Images",
                        _editImageAdvancedOptionsVM.ImagePath.Remove(_editImageAdvancedOptionsVM.ImagePath.LastIndexOf("\\") + 1));
                }
                RegistryHelper.SetValue("GuiNamespace", "EditCompress", _editImageAdvancedOptionsVM.CompressImage);
                RegistryHelper.SetValue("GuiNamespace", "EditSplit", _editImageAdvancedOptionsVM.IsSplitFileChecked);
                RegistryHelper.SetValue("GuiNamespace", "EditSplitSize", (int)_editImageAdvancedOptionsVM.SplitSize);
                // The progress details are filled in before the save starts, so the progress page
                // already has them while the save runs.
                SetProgressDetailsDictionary();
                engineMediaManager.SaveToImage(this.saveImageParameters);
                // Marked done as soon as the save has been handed to the engine, not when the save
                // completes.
                _audioProjectVM.CurrentPlannedOperationFinished = true;
            }

            // The page model is notified directly; base.OnShowPage is not called here.
            newPageViewAndModelPair.Model.OnShowPage();
        }

        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> progressDict = new Dictionary<string, string>();
            // Keys are localized labels for image type, planned size and output path.
            // Dictionary.Add throws if two of these labels are equal.
            progressDict.Add(DTLocalization.GetString(5199) + ":", _editImageAdvancedOptionsVM.CurrentImageType.Value.ToString());
            progressDict.Add(DTLocalization.GetString(5353), EngineHelper.GetFileSizeString(_audioProjectVM.PlannedSpace));
            progressDict.Add(DTLocalization.GetString(4635), _editImageAdvancedOptionsVM.ImagePath);

            _progressPageVM.OperationDescriptionDictionary = progressDict;
        }

        private void OnCreateEditAudioImageFinished(bool bCancelled, int result)
        {
            // The catalog and clear steps run only after a save that this wizard started, was not
            // cancelled and returned result 0.
            if (saveImageParameters != null && !bCancelled && result == 0)
            {
                if (_editImageAdvancedOptionsVM.IsAddToICEnabled)
                {
                    ITreeItems rootIC;
                    EngineHelper.DaemonEngine.GetImageCatalog().GetRootFolder(out rootIC);

                    string imagePath;
                    IImageCatalog imageCatalog = EngineHelper.DaemonEngine.GetImageCatalog();
                    saveImageParameters.GetOutputFileName(out imagePath);

                    ITreeItem newItem = null;
                    // The catalog is searched by file name, so saving over an image that is
                    // already catalogued reuses its entry instead of adding a duplicate.
                    rootIC.FindItem(imagePath, FieldType.ftFileName, false, out newItem);

                    string newItemName;
                    if (newItem == null)
                    {
                        // A new entry is named after the file name without its extension and
                        // without numeration in braces, made unique within the root folder.
                        rootIC.GetUniqueName(Path.GetFileNameWithoutExtension(EngineHelper.GetFileNameWithoutNumerationInBraces(imagePath)), out newItemName);
                        imageCatalog.AddItem(rootIC, ref newItem);
                    }
                    else
                    {
                        newItemName = newItem.Name;
                    }

                    // New and existing entries alike get their path set and validated. The chosen
                    // name is applied last.
                    IImageInfo iImageInfo;
                    newItem.GetImageInfo(out iImageInfo);
                    iImageInfo.Path = imagePath;
                    iImageInfo.Validate();
                    newItem.Name = newItemName;
                }
                ClearProject();
            } 

            // The password checkbox is cleared after every finish, including cancelled and failed
            // ones.
            this._editImageAdvancedOptionsVM.IsSetPasswordChecked = false;
        }

        public override string FeatureGUID
        {
            get
            {
                return "new-image";
            }
        }

        public override bool IsVisibleLearnMoreBtn
        {
            get
            {
                // The learn-more button is hidden in create mode. In edit mode it shows only while
                // the feature is not activated.
                if (WizardType == ProjectType.CreateAudioImage)
                {
                    return false;
                }
                return !BaseApp.IsFeatureActivated(FeatureGUID);
            }
        }
    }
}
