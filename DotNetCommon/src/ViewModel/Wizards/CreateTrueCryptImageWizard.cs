/*
 * Drives a two-page wizard that creates an encrypted TrueCrypt-style disk image. A settings page
 * collects the path, size, file system, label, algorithms, password and key files, and moving
 * forward to the progress page starts the work. On that transition OnShowPage stores the choices
 * in the registry, asks before overwriting an existing file, hands a TCreateHDDImage built by
 * GetTCImageParams to the disk service, and fills the progress page's summary. If the user
 * declines, or the service call fails with a COM error, the wizard goes back to the settings page
 * instead of showing progress. The static helpers take the pages as arguments and read no wizard
 * state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ElriNex;
using DotNetCommon.App;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;

namespace DotNetCommon.ViewModel.Wizards
{
    public class CreateTrueCryptImageWizard : DTWizardBase
    {
        /// <summary>
        /// Null until CreatePages runs, and read by every other method here.
        /// </summary>
        public CreateTrueCryptVM TrueCryptPage;
        private ProgressPageVM _progressPageVM;
        private WizardPageViewAndModel CreateTrueCryptViewModelPair;

        public CreateTrueCryptImageWizard(DTWizardHostBase wizardModel) :
            base(wizardModel, ProjectType.CreateTrueCryptImage)
        {
            
        }

        /// <summary>
        /// The base runs first, so any base pages come ahead of these two; the settings page is
        /// added before the progress page, which sets the forward order that OnShowPage watches.
        /// </summary>
        protected override void CreatePages()
        {
            base.CreatePages();

            TrueCryptPage = new CreateTrueCryptVM(this);
            pages.Add(CreateTrueCryptViewModelPair = new WizardPageViewAndModel(WizardViewFactory.CreateTCPage(), TrueCryptPage));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));

            // Key files are switched on after the page is created; GetTCImageParams later joins
            // whatever KeyFilesItemsCollection holds.
            TrueCryptPage.KeyFilesSupports = true;
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            // Acts only when the progress page is reached through Next; any other transition goes
            // straight to the base.
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                // With custom folders off, the image's folder is remembered. For
                // C:\Images\disk.tc, Remove at LastIndexOf('\\')+1 keeps C:\Images\, and a path
                // with no backslash gives index 0 and stores an empty string.
                if (!DotNetCommon.Utils.Settings.IsCustomFoldersChecked)
                {
                    JalraLia.NET.Common.Utils.RegistryHelper.SetString(@"GuiNamespace\LastFolders", "TC", TrueCryptPage.ImagePath.Remove(TrueCryptPage.ImagePath.LastIndexOf("\\") + 1)); 
                }
                // Settings are written before the overwrite prompt, so they stay saved even if the
                // user then declines. Size is formatted with the invariant culture so the stored
                // text does not depend on the user's culture.
                JalraLia.NET.Common.Utils.RegistryHelper.SetString(@"GuiNamespace", "TCSize", TrueCryptPage.Size.ToString(CultureInfo.InvariantCulture));
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "TCSizeMeasure", (int)TrueCryptPage.SizeMeasurement);
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "TCHDDFS", (int)TrueCryptPage.FileSystem);
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "TCFormatEnabled", Convert.ToInt32(TrueCryptPage.IsFormatting));
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "TCMountAfterCreation", Convert.ToInt32(TrueCryptPage.IsMountAfterCreation));
                JalraLia.NET.Common.Utils.RegistryHelper.SetString(@"GuiNamespace", "TCLabel", TrueCryptPage.DriveLabel);

                // Preparing Image for overwrite
                if (File.Exists(TrueCryptPage.ImagePath))
                {
                    string messageBoxDescr = DTLocalization.GetString(4389);
                    // Only the last path segment, the file name, fills the {0} placeholder of the
                    // message.
                    messageBoxDescr = messageBoxDescr.Replace("{0}", TrueCryptPage.ImagePath.Split('\\').LastOrDefault());

                    MessageBoxResult res = DTMessageBox.Show(DTLocalization.GetString(5299), messageBoxDescr, MessageBoxButton.YesNo,
                                        MessageBoxImage.Question);
                    // Any answer but Yes sends the wizard back to the settings page and returns
                    // before base.OnShowPage, so the progress page is never shown.
                    if (res != MessageBoxResult.Yes)
                    {
                        CurrentPage = pages.FindFirstByModel(TrueCryptPage);
                        return;
                    }
                }
                // False means the service threw a COMException, and the wizard returns to settings
                // in the same way.
                if (!StartTCCreation(_progressPageVM, TrueCryptPage))
                {
                    CurrentPage = pages.FindFirstByModel(TrueCryptPage);
                    return;
                }
                // The summary is built only after creation has started, and the page is then
                // flagged as having finished its planned operation.
                SetProgressDetailsDictionary();
                TrueCryptPage.CurrentPlannedOperationFinished = true;
            }
            base.OnShowPage(newPageViewAndModelPair);
        }

        public override void OnOpenWizard()
        {
            TrueCryptPage.OnReopen();
        }

        /// <summary>
        /// Maps the settings page onto the service's parameter block. nImageSize is Size times 1024
        /// raised to the integer value of SizeMeasurement: with value 2 and Size 500, this is 500 *
        /// 1048576 = 524288000.
        /// </summary>
        public static TCreateHDDImage GetTCImageParams(CreateTrueCryptVM trueCryptPage)
        {
            TCreateHDDImage hddImageParams = new TCreateHDDImage();
            hddImageParams.bsFileName = trueCryptPage.ImagePath;
            hddImageParams.nImageSize = trueCryptPage.Size *
                                        (long)Math.Pow(1024, (int)trueCryptPage.SizeMeasurement);
            // Without formatting, formatFS is enNone, and the label and bIsFixed are left
            // unassigned here.
            if (trueCryptPage.IsFormatting)
            {
                hddImageParams.formatFS = (EHDDFSType)trueCryptPage.FileSystem;
                hddImageParams.bsLabel = trueCryptPage.DriveLabel;
                hddImageParams.bIsFixed = 0;
            }
            else
            {
                hddImageParams.formatFS = EHDDFSType.enNone;
            }
            // Encryption is always on for this image type; the algorithm ids and the password come
            // straight from the page.
            hddImageParams.bCrypted = 1;
            hddImageParams.nCryptAlgId = trueCryptPage.CryptAlgorithm.Value;
            hddImageParams.nHashAlgId = trueCryptPage.HashAlgorithm.Value;
            hddImageParams.bsPassword = trueCryptPage.Password;
            hddImageParams.bQuickFormat = 0;
            hddImageParams.DriveBootRecord = 1;
            // The image is tagged with the SID of the Windows account running this process.
            hddImageParams.bsSID = WindowsIdentity.GetCurrent().User.ToString();
            // Each key file is followed by a semicolon, so files a and b give "a;b;" and an empty
            // collection gives an empty string.
            string keyFilesString = "";
            foreach (string keyFile in trueCryptPage.KeyFilesItemsCollection)
            {
                keyFilesString += keyFile;
                keyFilesString += ";";
            }
            hddImageParams.bsKeyfiles = keyFilesString;
            return hddImageParams;
        }

        /// <summary>
        /// Sets a single progress stage, then starts creation with the progress page passed as the
        /// callback target. A COMException is treated as loss of the service: OnServiceStopped is
        /// called and false is returned, while other exceptions propagate to the caller.
        /// </summary>
        public static bool StartTCCreation(ProgressPageVM progressPageVM, CreateTrueCryptVM trueCryptPage)
        {
            progressPageVM.SetMaxStages(1);
            progressPageVM.SetCurrentStage(1);
            bool result = true;
            try
            {
                BaseDSServiceApp.dsBusService.CreateHDDImage(
               GetTCImageParams(trueCryptPage), 0, progressPageVM);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                BaseDSServiceApp.OnServiceStopped();
                result = false;
            }            
            return result;
        }

        /// <summary>
        /// Instance shortcut that passes the wizard's own pages to the static overload.
        /// </summary>
        void SetProgressDetailsDictionary()
        {
            SetProgressDetailsDictionary(_progressPageVM, TrueCryptPage);
        }

        /// <summary>
        /// Builds the label/value rows shown on the progress page, in this order: size with its
        /// unit name, then file system and label only when formatting, then the image path. The
        /// keys are localized strings.
        /// </summary>
        public static void SetProgressDetailsDictionary(
            ProgressPageVM progressPageVM, CreateTrueCryptVM trueCryptPage)
        {
            Dictionary<string, string> operationDescription = new Dictionary<string, string>();
            operationDescription.Add(DTLocalization.GetString(5353), trueCryptPage.Size + " " + trueCryptPage.SizeMeasurement);
            if (trueCryptPage.IsFormatting)
            {
                operationDescription.Add(DTLocalization.GetString(4404), trueCryptPage.FileSystem.ToString());
                operationDescription.Add(DTLocalization.GetString(4259), trueCryptPage.DriveLabel);
            }
            operationDescription.Add(DTLocalization.GetString(4635), trueCryptPage.ImagePath);
            progressPageVM.OperationDescriptionDictionary = operationDescription;
        }


        #region PublicPropertiesSection

        /// <summary>
        /// Имя GUID имя feature, отвечающий за данный мастер.
        /// </summary>
        public override string FeatureGUID
        {
            // The TrueCrypt and VHD wizards report the same feature value.
            get { return "virtual-hdd"; }
        }
        #endregion
    }
}
