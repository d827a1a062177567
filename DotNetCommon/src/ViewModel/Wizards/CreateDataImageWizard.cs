/*
 * Saves a data project, a file tree, as a disc image, both when creating an image and when editing
 * one. The constructor flag picks the project type and which finished event gets subscribed.
 * CreatePages builds the data project page and the progress page and links an advanced-options
 * view model to the project page in both directions. When the progress page is reached through
 * Next, OnShowPage collects the tree, file system, disk type, image options and optional boot
 * settings, stores some choices in the registry and starts an asynchronous save. The finished
 * handler may then add the image to the image catalog, clears the project, and always resets the
 * password checkbox.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.View;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace DotNetCommon.ViewModel.Wizards
{
    public class CreateDataImageWizard : DTWizardBase
    {
        /// <summary>
        /// A public field, so code outside the wizard can reach the data project view model. It is
        /// null until CreatePages runs.
        /// </summary>
        public WriteDataProjectVM WriteDataProjectVM;
        private ProgressPageVM _progressPageVM;
        private EditImageAdvancedOptionsVM _editImageAdvancedOptionsVM;

        /// <summary>
        /// Kept so the finished handler can read the output file name. It stays null until a save
        /// has started.
        /// </summary>
        private EngineLib.ISaveImageParameters saveImageParameters;

        public CreateDataImageWizard(DTWizardHostBase wizardModel, bool isEditMode = false)
            : base(wizardModel, isEditMode ? ProjectType.EditDataImage : ProjectType.CreateDataImage)
        {
            if (isEditMode)
            {
                EventAggregator.OnEditDataImageFinished += OnCreateEditDataImageFinished;
            }
            else
            {
                EventAggregator.OnCreateDataImageFinished += OnCreateEditDataImageFinished;
            }
        }

        protected override void WizardHelp()
        {
            if (WizardType == ProjectType.EditDataImage)
            {
                JalraLia.NET.Common.Utils.DSUtils.GoUrl("http://docs.example/advanced\\EditImage");
                new SenderGoogleAnalytics().SendMessageEvent("Wizards", ProjectType.EditDataImage.ToString(), "Help");
                return;
            }
            base.WizardHelp();
        }

        /// <summary>
        /// An empty override: exiting this wizard runs none of the base class's OnExitWizard code.
        /// </summary>
        protected override void OnExitWizard()
        {

        }

        public override void ClearProject()
        {
            if (WriteDataProjectVM != null)
            {
                WriteDataProjectVM.Clear();
            }
            base.ClearProject();
        }

        /// <summary>
        /// The pages are added in order after the base pages: the project page first, then the
        /// progress page.
        /// </summary>
        protected override void CreatePages()
        {
            base.CreatePages();

            WriteDataProjectVM = new WriteDataProjectVM(this, false, true);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateDataProjectPage(), WriteDataProjectVM));

            _editImageAdvancedOptionsVM = new EditImageAdvancedOptionsVM(this);
            WriteDataProjectVM.LinkedViewModelVM = _editImageAdvancedOptionsVM;
            // The two view models reference each other: the project page links to the options, and
            // the options read device info from the project page.
            _editImageAdvancedOptionsVM.DeviceInfoDataContext = WriteDataProjectVM;

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                EngineLib.IMediaManager engineMediaManager = EngineHelper.DaemonEngine.GetMediaManager();

                engineMediaManager.CreateSaveImageParameters(out saveImageParameters);
                // The tree and file system both come from the project page, and the disk type
                // follows on the next line.
                saveImageParameters.SetTree(tree: WriteDataProjectVM.ProjectTree, fsType: WriteDataProjectVM.CurrentFileSystem.Value);
                saveImageParameters.SetDiskType(WriteDataProjectVM.CurrentDiskType);
                // Compression, splitting and password are each applied only while their control is
                // enabled. The password also has to be checked.
                if (_editImageAdvancedOptionsVM.CompressImageEnabled)
                {
                    saveImageParameters.SetCompress(_editImageAdvancedOptionsVM.CompressImage);
                }
                if (_editImageAdvancedOptionsVM.IsSplitFileEnabled)
                {
                    saveImageParameters.SetSplitInfo(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSplitFileChecked), (int)_editImageAdvancedOptionsVM.SplitSize);
                }
                if (_editImageAdvancedOptionsVM.IsSetPasswordChecked && _editImageAdvancedOptionsVM.IsSetPasswordEnabled)
                {
                    saveImageParameters.SetPassword(Convert.ToInt32(_editImageAdvancedOptionsVM.IsSetPasswordChecked), _editImageAdvancedOptionsVM.Password);
                }
                // Boot settings are written onto the project tree itself, not onto the save
                // parameters, before the save starts.
                if (WriteDataProjectVM.IsBootable)
                {
                    // LoadSegment is text parsed as hexadecimal, so "07C0" gives 1984. Text that
                    // is not hex, or that is larger than FFFF, throws before the save starts.
                    ushort loadSegment = ushort.Parse(WriteDataProjectVM.LoadSegment, System.Globalization.NumberStyles.HexNumber);

                    WriteDataProjectVM.ProjectTree.SetBootParameters(
                            WriteDataProjectVM.CurrentEmulationType.Value,
                            loadSegment,
                            (ushort)WriteDataProjectVM.SectorsCount);
                }
                saveImageParameters.SetOutputFileName(_editImageAdvancedOptionsVM.ImagePath);
                saveImageParameters.SetAsynchronous(Convert.ToInt32(true));
                saveImageParameters.SetLogHandler(this._progressPageVM);

                // Without custom folders, the folder part of the image path, up to and including
                // the last backslash, is stored as the last images folder. A path with no
                // backslash stores an empty string.
                if (!Settings.IsCustomFoldersChecked)
                {
                    RegistryHelper.SetString("GuiNamespace\\LastFolders", "Images",
                        _editImageAdvancedOptionsVM.ImagePath.Remove(_editImageAdvancedOptionsVM.ImagePath.LastIndexOf("\\") + 1));
                }
                RegistryHelper.SetValue("GuiNamespace", "EditCompress", _editImageAdvancedOptionsVM.CompressImage);
                RegistryHelper.SetValue("GuiNamespace", "EditSplit", _editImageAdvancedOptionsVM.IsSplitFileChecked);
                RegistryHelper.SetValue("GuiNamespace", "EditSplitSize", _editImageAdvancedOptionsVM.SplitSize);

                // The progress details are filled in before the save starts, so the progress page
                // already has them while the save runs.
                SetProgressDetailsDictionary();
                engineMediaManager.SaveToImage(saveImageParameters);
                // Marked done once the save has been handed to the engine, not when the save
                // completes.
                WriteDataProjectVM.CurrentPlannedOperationFinished = true;
            }

            // The page model is notified directly; base.OnShowPage is not called.
            newPageViewAndModelPair.Model.OnShowPage();
        }

        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> progressDict = new Dictionary<string, string>();
            progressDict.Add(DTLocalization.GetString(5199) + ":", _editImageAdvancedOptionsVM.CurrentImageType.Value.ToString());
            // The planned size row uses the project's ready-made size string.
            progressDict.Add(DTLocalization.GetString(5353), WriteDataProjectVM.PlannedSpaceStr);
            progressDict.Add(DTLocalization.GetString(4635), _editImageAdvancedOptionsVM.ImagePath);

            _progressPageVM.OperationDescriptionDictionary = progressDict;
        }

        private void OnCreateEditDataImageFinished(bool bCancelled, int result)
        {
            // Catalog work and clearing happen only after a save that this wizard started, was not
            // cancelled and returned 0.
            if (saveImageParameters != null && !bCancelled && result == 0)
            {
                if (_editImageAdvancedOptionsVM.IsAddToICEnabled)
                {
                    EngineLib.ITreeItems rootIC;
                    EngineHelper.DaemonEngine.GetImageCatalog().GetRootFolder(out rootIC);

                    string imagePath;
                    EngineLib.IImageCatalog imageCatalog = EngineHelper.DaemonEngine.GetImageCatalog();
                    saveImageParameters.GetOutputFileName(out imagePath);

                    EngineLib.ITreeItem newItem = null;
                    // Searching by file name lets an existing catalog entry for the same image be
                    // reused instead of duplicated.
                    rootIC.FindItem(imagePath, EngineLib.FieldType.ftFileName, false, out newItem);

                    string newItemName;
                    if (newItem == null)
                    {
                        // A new entry is named after the file name without its extension, made
                        // unique within the root folder.
                        rootIC.GetUniqueName(Path.GetFileNameWithoutExtension(imagePath), out newItemName);
                        imageCatalog.AddItem(rootIC, ref newItem);
                    }
                    else
                    {
                        newItemName = newItem.Name;
                    }

                    // New and existing entries both get the path set and validated before the name
                    // is applied.
                    EngineLib.IImageInfo iImageInfo;
                    newItem.GetImageInfo(out iImageInfo);
                    iImageInfo.Path = imagePath;
                    iImageInfo.Validate();
                    newItem.Name = newItemName;
                }

                ClearProject();
            }
            // The null check covers a finish event that arrives before CreatePages has built the
            // options view model.
            if (_editImageAdvancedOptionsVM != null)
            {
                _editImageAdvancedOptionsVM.IsSetPasswordChecked = false;
            }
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
                if (WizardType == ProjectType.CreateDataImage)
                {
                    return false;
                }
                return !BaseApp.IsFeatureActivated(FeatureGUID);
            }
        }
    }
}
