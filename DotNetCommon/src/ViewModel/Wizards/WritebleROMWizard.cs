/*
 * Mounts a user-chosen image file as a writable virtual CD or DVD drive. The wizard has a
 * selection page and a progress page. When the progress page is reached through Next, it stores
 * the image folder, maps the chosen disc type and fills the progress details. It then asks the
 * device manager to create the drive, with the progress page receiving the reports.
 */
using System;
using System.Collections.Generic;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using DotNetCommon.App;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using ElriNex;

namespace DotNetCommon.ViewModel.Wizards
{
    public class WritebleROMWizard : DTWizardBase
    {
        public WritableROMVM WritableRomVM;
        private ProgressPageVM _progressPageVM;

        public WritebleROMWizard(DTWizardHostBase wizardModel):
            base(wizardModel, ProjectType.WritableROM)
        {}

        protected override void CreatePages()
        {
            base.CreatePages();

            WritableRomVM = new WritableROMVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateWritableROMPage(), WritableRomVM));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                // Remove keeps everything up to and including the last backslash:
                // "C:\Images\a.mds" stores "C:\Images\"; a path with no backslash gives
                // LastIndexOf -1, so Remove(0) stores an empty string.
                if(!Settings.IsCustomFoldersChecked)
                    RegistryHelper.SetString(
                        @"GuiNamespace\LastFolders",
                        "VirtualBurner",
                       WritableRomVM.ImagePath.Remove(WritableRomVM.ImagePath.LastIndexOf(@"\")+1));
                // CD-R is the default, so any disc type not matched below is created as CD-R.
                var discType = EWritebleDiscType.enCDR;
                switch (WritableRomVM.ImageTargetDiscType)
                {
                        case WritableDiscType.CD:
                        discType = EWritebleDiscType.enCDR;
                        break;
                        case WritableDiscType.DVD:
                        discType = EWritebleDiscType.enDVDR;
                        break;
                }
                // The details are set before device creation so the progress page already has them
                // when reports arrive.
                SetProgressDetailsDictionary();
                BaseDSServiceApp.dsBusService.DeviceManager.
                    CreateWritebleODDDevice(
                        WritableRomVM.ImagePath, "",
                        0, _progressPageVM,
                        discType, "");
                WritableRomVM.CurrentPlannedOperationFinished = true;
            }
            base.OnShowPage(newPageViewAndModelPair);
        }

        private void SetProgressDetailsDictionary()
        {
            var dictionaryProgressDetails = new Dictionary<string, string>();
            // Keys are localized labels; Dictionary.Add throws if both labels localize to the same
            // text.
            dictionaryProgressDetails.Add(DTLocalization.GetString(5140), WritableRomVM.ImageTargetDiscType.ToString());
            dictionaryProgressDetails.Add(DTLocalization.GetString(4635), WritableRomVM.ImagePath );
            _progressPageVM.OperationDescriptionDictionary = dictionaryProgressDetails;
        }

        public override string FeatureGUID
        {
            get { return "writable-virtual-device"; }
        }

        public override bool IsVisibleLearnMoreBtn
        {
            // The Learn More button is shown only while the feature is not activated.
            get { return !BaseApp.IsFeatureActivated(FeatureGUID); }
        }
    }
}
