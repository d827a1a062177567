/*
 * Converts one or more disc images to another format through a parameters page and a progress
 * page. When the progress page is shown, OnShowPage gets a convert collection from the engine and
 * sets up one parameter object with compression, split size, clear range and destination password.
 * For each source it then sets a unique destination path and image catalog options and adds the
 * object to the collection, before starting an asynchronous conversion. The collection is kept in
 * a field so that the finished handler can delete outputs left by a cancelled run and add finished
 * images to the image catalog when asked.
 */
using System;
using System.Linq;
using JalraLia.NET.Common.Utils;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Pages;
using EngineLib;
using System.IO;
using DotNetCommon.ViewModel.Wizards.Base;
using Enumerable = System.Linq.Enumerable;

namespace DotNetCommon.ViewModel.Wizards
{
    public class ConverterWizard : DTWizardBase
    {
        private ConverterParamsVM converterParamsPage;
        private ProgressPageVM _progressPageVM;

        /// <summary>
        /// Replaced each time conversion starts and read by EventAggregatorOnConvertFinished; it
        /// stays null until the progress page has been shown once.
        /// </summary>
        private IConvertCollection convertCollection;

        public ConverterWizard(DTWizardHostBase wizardModel) : base(wizardModel, ProjectType.ConvertImage)
        {
            EventAggregator.OnConvertFinished += EventAggregatorOnConvertFinished;
        }

        protected override void CreatePages()
        {
            base.CreatePages();

            converterParamsPage = new ConverterParamsVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateConverterPage(), converterParamsPage));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, 
            WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            // Unlike the burn wizards, conversion starts whenever the progress page is shown,
            // without checking BaseApp.NextPressed.
            if (_progressPageVM == newPageViewAndModelPair.Model)
            {
                IMediaManager mediaManager = EngineHelper.DaemonEngine.GetMediaManager();
                mediaManager.CreateConvertCollection(out convertCollection);
                convertCollection.SetLogHandler(_progressPageVM);
                convertCollection.SetAsynchronous(1);

                IConvertParameters convertParameters;
                mediaManager.CreateConvertParameters(out convertParameters);

                convertParameters.SetCompress(converterParamsPage.IsCompressDataEnabled);

                // Zero values and an empty password are sent when the matching option is off, so
                // all three setters below always run; an unchecked split gives SetSplitSize(0).
                uint splitSize = 0;
                uint startSector = 0;
                uint endSector = 0;
                string strDestPassword = "";

                if (converterParamsPage.IsSplitFileChecked)
                    splitSize = converterParamsPage.SplitSize;
                if (converterParamsPage.IsSetPasswordEnabled)
                    strDestPassword = converterParamsPage.Password;
                if (converterParamsPage.IsClearSectorsChecked)
                {
                    startSector = converterParamsPage.StartSector;
                    endSector = converterParamsPage.EndSector;
                }

                convertParameters.SetClearRange(startSector, endSector);
                convertParameters.SetSplitSize(splitSize);
                convertParameters.SetDestPassword(strDestPassword);

                for (int i = 0; i < converterParamsPage.SourceItemsCollection.Count; i++)
                {
                    string strSourcePath = (converterParamsPage.SourceItemsCollection.ElementAt(i)).Path;
                    string validPath = "";
                    // On each pass the destination folder is validated, written back to the page
                    // and given a trailing backslash, so C:\Images becomes C:\Images\.
                    Validators.ValidateImagePath(converterParamsPage.DestinationImagePath, out validPath);
                    converterParamsPage.DestinationImagePath = validPath;

                    if (converterParamsPage.DestinationImagePath.ElementAt(converterParamsPage.DestinationImagePath.Length
                                                                           - 1) != '\\')
                        converterParamsPage.DestinationImagePath += "\\";

                    // The destination is the folder plus the source's stem plus the chosen
                    // extension, so D:\src\disc1.iso with ".ext" gives C:\Images\disc1.ext, which
                    // CorrectPathAndGetUniqueFileName then adjusts.
                    string destFullFileName =
                        converterParamsPage.DestinationImagePath +
                        Path.GetFileNameWithoutExtension(strSourcePath) + converterParamsPage.DestExtension;

                    destFullFileName = EngineHelper.CorrectPathAndGetUniqueFileName(destFullFileName, false);
                    convertParameters.SetDestImagePath(destFullFileName);
                    convertParameters.SetSourceImage(strSourcePath);
                    ITreeItems root;
                    EngineHelper.DaemonEngine.GetImageCatalog().GetRootFolder(out root);
                    string strUniqueFolderName;
                    // The catalog folder name is taken from the destination file's stem and made
                    // unique under the catalog root; the finished handler uses it as the item name
                    // when only one image is converted.
                    root.GetUniqueName(
                        Path.GetFileNameWithoutExtension(
                            EngineHelper.GetFileNameWithoutNumerationInBraces(destFullFileName)), out strUniqueFolderName);
                    // The add-to-catalog choice is stored as 1 or 0 along with the root and folder
                    // name, and is read back when conversion finishes.
                    convertParameters.SetICOptions(Convert.ToInt32(converterParamsPage.IsAddToICEnabled),
                        root, strUniqueFolderName);

                    // The same convertParameters object is set up again and added on every pass.
                    convertCollection.AddItem(convertParameters);
                }

                // The destination folder is remembered as the last Images folder only when custom
                // folders are off; the split settings are saved either way.
                if (!Settings.IsCustomFoldersChecked)
                {
                    RegistryHelper.SetString("GuiNamespace\\LastFolders", "Images",
                        converterParamsPage.DestinationImagePath);
                }
                RegistryHelper.SetValue("GuiNamespace", "ConvertSplit",
                    Convert.ToInt32(converterParamsPage.IsSplitFileChecked));
                RegistryHelper.SetValue("GuiNamespace", "ConvertSplitSize",
                    Convert.ToInt32(converterParamsPage.SplitSize));
                mediaManager.ConvertImages(convertCollection);
            }

            base.OnShowPage(newPageViewAndModelPair);
        }

        /// <summary>
        /// Uses nStage as a position in the collection: after a cancel it is decremented and items
        /// from there to the end have their destination files deleted, and catalog additions then
        /// cover only the items before nStage. With 3 items cancelled at nStage 2, nStage becomes
        /// 1, the files of items 1 and 2 are deleted, and only item 0 can reach the catalog.
        /// </summary>
        private void EventAggregatorOnConvertFinished(bool bCancelled, int nStage)
        {
            if (convertCollection != null)
            {
                int count = convertCollection.GetCount();
                // An empty collection leaves nothing to delete or catalog.
                if(count == 0)
                    return;
                
                IConvertParameters convertParameters = convertCollection.GetItem(0);
                string strTempFile;
                if (bCancelled)
                {
                    nStage--;
                    for (int i = nStage; i < count; i++)
                    {
                        convertParameters = convertCollection.GetItem(i);
                        convertParameters.GetDestImagePath(out strTempFile);
                        EngineHelper.DeleteImageFile(strTempFile);
                    }
                }
                else
                {
                    // Only a run that was not cancelled marks the page's planned operation as
                    // finished.
                    converterParamsPage.CurrentPlannedOperationFinished = true;
                }

                int nAddToIC;
                ITreeItems root = null;
                string strFolderName = "";

                // Catalog options are read from the last item fetched: the final item after a
                // cancel, otherwise item 0.
                convertParameters.GetICOptions(out nAddToIC, out root, out strFolderName);
                if (nAddToIC == 1)
                {
                    IImageCatalog imageCatalog = EngineHelper.DaemonEngine.GetImageCatalog();
                    for (int i = 0; i < nStage; i++)
                    {
                        convertParameters = convertCollection.GetItem(i);
                        convertParameters.GetDestImagePath(out strTempFile);
                        // Only outputs that exist on disk are catalogued, so deleted or unwritten
                        // files are skipped.
                        if (!string.IsNullOrEmpty(strTempFile) && System.IO.File.Exists(strTempFile))
                        {
                            ITreeItem createdItem = null;
                            imageCatalog.AddItem(root, ref createdItem);
                            IImageInfo imageInfo;
                            createdItem.GetImageInfo(out imageInfo);
                            imageInfo.Path = strTempFile;
                            imageInfo.Validate();
                            // A single conversion uses the name reserved when it started; with
                            // several, each item gets a unique name made from its file's stem when
                            // it finishes.
                            if (count == 1)
                            {
                                createdItem.Name = strFolderName;
                            }
                            else
                            {
                                string uniqueName = "";
                                string fileName = Path.GetFileNameWithoutExtension(strTempFile);
                                root.GetUniqueName(fileName, out uniqueName);

                                createdItem.Name = uniqueName;
                            }
                        }
                    }
                }
            }
        }

        public override string FeatureGUID
        {
            get { return "new-image"; }
        }
    }
}
