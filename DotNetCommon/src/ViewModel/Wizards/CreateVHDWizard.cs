/*
 * Drives a two-page wizard that creates a VHD disk image. A settings page gathers the path, size,
 * allocation mode, HDDTD choice, file system and label, and moving forward to the progress page
 * starts the work. On that transition OnShowPage saves the settings to the registry, asks before
 * overwriting an existing file, passes a TCreateHDDImage from GetVHDImageParams to the disk
 * service, and fills the progress summary. Declining the overwrite, or a COM error from the
 * service, sends the wizard back to the settings page without showing progress. The flow mirrors
 * the TrueCrypt wizard, but the parameters carry no encryption, add a boot-record choice and add a
 * dynamic-size flag.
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
    public class CreateVHDWizard : DTWizardBase
    {
        /// <summary>
        /// Null until CreatePages runs.
        /// </summary>
        public CreateVHDVM VHDPage;
        private ProgressPageVM _progressPageVM;

        public CreateVHDWizard(DTWizardHostBase wizardModel) :
            base(wizardModel, ProjectType.CreateVHD)
        {

        }

        /// <summary>
        /// Base pages come first, then the settings page, then the progress page, whose arrival is
        /// the transition OnShowPage acts on.
        /// </summary>
        protected override void CreatePages()
        {
            base.CreatePages();

            VHDPage = new CreateVHDVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateVHDPage(), VHDPage));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        /// <summary>
        /// Each reopening of the wizard is passed on to the settings page.
        /// </summary>
        public override void OnOpenWizard()
        {
            VHDPage.OnReopen();
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            // Runs only when the progress page is reached through Next; other transitions go
            // directly to the base.
            if (_progressPageVM == newPageViewAndModelPair.Model  && BaseApp.NextPressed)
            {
                // Preparing registry
                JalraLia.NET.Common.Utils.RegistryHelper.SetString(@"GuiNamespace", "VHDSize", VHDPage.Size.ToString(CultureInfo.InvariantCulture));
                // Enum choices are stored as their integer values, and booleans are stored as 0 or
                // 1 through Convert.ToInt32.
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "VHDSizeMeasure", (int)VHDPage.SizeMeasurement);
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "VHDDynamicState", Convert.ToInt32(VHDPage.DynamicIsChecked));
                // The remembered folder is the path up to and including its last backslash, so
                // D:\VHD\a.vhd gives D:\VHD\. It is skipped when custom folders are enabled.
                if (!DotNetCommon.Utils.Settings.IsCustomFoldersChecked)
                {
                    JalraLia.NET.Common.Utils.RegistryHelper.SetString(@"GuiNamespace\LastFolders", "VHD", VHDPage.ImagePath.Remove(VHDPage.ImagePath.LastIndexOf("\\") + 1)); 
                }
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "HDDTD", (int)VHDPage.VHD_MBR);
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "HDDFS", (int)VHDPage.FileSystem);
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "VHDFormatEnabled", Convert.ToInt32(VHDPage.IsFormatting));
                JalraLia.NET.Common.Utils.RegistryHelper.SetValue(@"GuiNamespace", "VHDMountAfterCreation", Convert.ToInt32(VHDPage.IsMountAfterCreation));

                JalraLia.NET.Common.Utils.RegistryHelper.SetString(@"GuiNamespace", "VHDLabel", VHDPage.DriveLabel);

                // Preparing Image for overwrite
                if (File.Exists(VHDPage.ImagePath))
                {
                    string messageBoxDescr = DTLocalization.GetString(4389);
                    // The file name, the segment after the last backslash, fills {0}.
                    messageBoxDescr = messageBoxDescr.Replace("{0}", VHDPage.ImagePath.Split('\\').LastOrDefault());

                    MessageBoxResult res = DTMessageBox.Show(DTLocalization.GetString(5299), messageBoxDescr, MessageBoxButton.YesNo,
                                        MessageBoxImage.Question);
                    // Any answer but Yes returns to the settings page before base.OnShowPage runs,
                    // so progress is not shown; the registry values above are already saved.
                    if (res != MessageBoxResult.Yes)
                    {
                        CurrentPage = pages.FindFirstByModel(VHDPage);
                        return;
                    }
                }

                // False means the service threw a COMException, and the wizard returns to settings
                // in the same way.
                if (!StartVHDCreation(_progressPageVM, VHDPage))
                {
                    CurrentPage = pages.FindFirstByModel(VHDPage);
                    return;
                }
                // On success the page is flagged finished, and only then is the summary built.
                VHDPage.CurrentPlannedOperationFinished = true;

                SetProgressDetailsDictionary();
            }
            
            base.OnShowPage(newPageViewAndModelPair);
        }

        /// <summary>
        /// Maps the settings page onto the service's parameter block; unlike the TrueCrypt version
        /// it sets no encryption fields. Size is multiplied by 1024 to the power of
        /// SizeMeasurement's integer value, so Size 40 with value 3 gives 40 * 1073741824 =
        /// 42949672960.
        /// </summary>
        public static TCreateHDDImage GetVHDImageParams(CreateVHDVM vhdPage)
        {
            TCreateHDDImage hddImageParams = new TCreateHDDImage();
            hddImageParams.bsFileName = vhdPage.ImagePath;
            hddImageParams.nImageSize = vhdPage.Size *
                                        (long)Math.Pow(1024, (int)vhdPage.SizeMeasurement);
            if (vhdPage.IsFormatting)
            {
                hddImageParams.formatFS = (EHDDFSType)vhdPage.FileSystem;

                // Only MBR and None set DriveBootRecord, to 0 and 1 respectively. Any other HDDTD
                // value leaves it unassigned here, as does turning formatting off.
                if (vhdPage.VHD_MBR == HDDTD.MBR)
                {
                    hddImageParams.DriveBootRecord = 0;
                }
                else if (vhdPage.VHD_MBR == HDDTD.None)
                {
                    hddImageParams.DriveBootRecord = 1;
                }

                hddImageParams.bsLabel = vhdPage.DriveLabel;
                // The fixed-disk flag comes from MountAsFixedHDD, but only when formatting.
                hddImageParams.bIsFixed = vhdPage.MountAsFixedHDD ? 1 : 0;
            }
            else
            {
                hddImageParams.formatFS = EHDDFSType.enNone;
            }
            hddImageParams.bsSID = WindowsIdentity.GetCurrent().User.ToString();
            // The dynamic-size flag is sent whether or not formatting is on.
            hddImageParams.bDynamicSizeImage = vhdPage.DynamicIsChecked ? 1 : 0;
            return hddImageParams;
        }

        /// <summary>
        /// Flags the page's planned operation as finished, sets a single progress stage, and starts
        /// creation with the progress page as the callback target. A COMException marks the service
        /// as stopped and yields false; other exceptions reach the caller.
        /// </summary>
        public static bool StartVHDCreation(ProgressPageVM progressPageVM, CreateVHDVM vhdPage)
        {
            vhdPage.CurrentPlannedOperationFinished = true;

            progressPageVM.SetMaxStages(1);
            progressPageVM.SetCurrentStage(1);
            bool result = true;
            try
            {
                BaseDSServiceApp.dsBusService.CreateHDDImage(
               GetVHDImageParams(vhdPage), 0, progressPageVM);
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
            SetProgressDetailsDictionary(_progressPageVM, VHDPage);
        }

        /// <summary>
        /// Builds the progress summary rows in order: size with unit, allocation mode, file system
        /// and label when formatting, then the image path.
        /// </summary>
        public static void SetProgressDetailsDictionary(ProgressPageVM progressPageVM, CreateVHDVM vhdPage)
        {
            Dictionary<string, string> operationDescription = new Dictionary<string, string>();
            // Chooses one of two localized strings depending on whether dynamic allocation is
            // checked.
            string nameAlloc = DTLocalization.GetString(vhdPage.DynamicIsChecked ? 8449 : 8451);
            operationDescription.Add(DTLocalization.GetString(5353), vhdPage.Size + " " + vhdPage.SizeMeasurement);
            operationDescription.Add(DTLocalization.GetString(5095), nameAlloc);
            if (vhdPage.IsFormatting)
            {
                operationDescription.Add(DTLocalization.GetString(4404), vhdPage.FileSystem.ToString());
                operationDescription.Add(DTLocalization.GetString(4259), vhdPage.DriveLabel);
            }
            operationDescription.Add(DTLocalization.GetString(8454), vhdPage.ImagePath);
            progressPageVM.OperationDescriptionDictionary = operationDescription;
        }

        #region PublicPropertiesSection

        /// <summary>
        /// Имя GUID имя feature, отвечающий за данный мастер.
        /// </summary>
        public override string FeatureGUID
        {
            // Same feature value as the TrueCrypt wizard.
            get { return "virtual-hdd"; }
        }
        #endregion
    }
}
