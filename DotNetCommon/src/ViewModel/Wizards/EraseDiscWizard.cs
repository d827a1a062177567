/*
 * Erases a disc through the engine's media manager. It adds an erase options page and a progress
 * page. When the user moves forward onto the progress page, it reads the device, erase type and
 * speed from the options view model and starts the erase. The engine's log output is routed to the
 * progress view model, which also gets the media type, media size and a device/speed summary.
 * CreatePages must run before OnShowPage, which uses both view models it creates.
 */
using System.Collections.Generic;
using System.Text;

using EngineLib;

using DTLiteHelper;

using DotNetCommon;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;

using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View;
using JalraLia.NET.Common.Localization;

namespace DotNetCommon.ViewModel.Wizards
{
    public class EraseDiscWizard : DTWizardBase
    {
        #region Fields

        /// <summary>
        /// View model of the erase options page, and the source of the device, erase type, speed
        /// and media strings used when the erase starts.
        /// </summary>
        private EraseDiscVM _eraseDiscVM;
        /// <summary>
        /// View model of the progress page. It is registered as the erase's log handler and
        /// receives the summary dictionary.
        /// </summary>
        private ProgressPageVM _progressPageVM;

        #endregion Fields

      
        #region Constructor

        public EraseDiscWizard(DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.EraseDisc)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Adds the erase options page and then the progress page after whatever pages the base
        /// class creates.
        /// </summary>
        protected override void CreatePages()
        {
            base.CreatePages();

            _eraseDiscVM = new EraseDiscVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateEraseDiscPage(), _eraseDiscVM));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }
      
        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            // The erase starts only when the progress page is entered with Next pressed; any other
            // page change just shows the page.
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
               RegistryHelper.SetValue("GuiNamespace", "CurrentDevice", BaseApp.CurrentDevice);

               IMediaManager mediaManager = DotNetCommon.Utils.EngineHelper.DaemonEngine.GetMediaManager();

               IEraseParameters eraseParameters;
               mediaManager.CreateEraseParameters(out eraseParameters);

               eraseParameters.SetDevice(_eraseDiscVM.CurrentPhysicalDevice.Value);

               eraseParameters.SetEraseType(_eraseDiscVM.CurrentEraseType);
               eraseParameters.SetEraseSpeed(_eraseDiscVM.CurrentSpeed.Value);
               // Passes 1 to SetAsynchronous, and the erase's log output goes to _progressPageVM
               // through SetLogHandler.
               eraseParameters.SetAsynchronous(1);
               eraseParameters.SetLogHandler(_progressPageVM);

               mediaManager.Erase(eraseParameters);

              _progressPageVM.DiscTypeStr = _eraseDiscVM.MediaTypeStr;
              _progressPageVM.DiscSizeStr = _eraseDiscVM.MediaSizeStr;

              SetProgressDetailsDictionary();
            }

            // Whatever old page was passed in, the base class is always given null for it.
            base.OnShowPage(newPageViewAndModelPair, null);
        }

        #endregion Overrides

        /// <summary>
        /// Pairs localized labels with the display names of the chosen device and speed.
        /// Dictionary.Add throws if both localized keys come out equal.
        /// </summary>
        private void SetProgressDetailsDictionary()
        {
            Dictionary<string, string> detaildictionary = new Dictionary<string, string>();
            detaildictionary.Add(DTLocalization.GetString(5184), _eraseDiscVM.CurrentPhysicalDevice.DisplayName);
            detaildictionary.Add(DTLocalization.GetString(5326), _eraseDiscVM.CurrentSpeed.DisplayName);

            _progressPageVM.OperationDescriptionDictionary = detaildictionary;
        }

       
        public override string FeatureGUID
        {
            get
            {
                return "disc-burn";
            }
        }
    }
}
