/*
 * Runs a data disc burn through a project page followed by a progress page. When Next leads to the
 * progress page, burn parameters are filled from WriteDataProjectVM, boot settings are applied to
 * the project tree when the disc is bootable, and an asynchronous burn of the tree starts, with or
 * without a password, logging to the progress page. The finished event clears the project on
 * result 0 and otherwise flags the project model to keep its planned files.
 */
using JalraLia.NET.Common.Utils;
using DotNetCommon.ViewModel.Wizards.Pages;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;

namespace DotNetCommon.ViewModel.Wizards
{
    public class BurnDataDiscWizard : DTWizardBase
    {
        private WizardPageViewAndModel _dataProjectViewModelPair;
        private WriteDataProjectVM _writeDataProjectVM;
        private ProgressPageVM _progressPageVM;

        public override int PreProgressPageNextBtnTextTranslationId
        {
            get { return 8479; }
        }

        public BurnDataDiscWizard(DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.BurnData)
        {
            EventAggregator.OnBurnDataFinished += OnBurnDataFinished;
        }

        private void OnBurnDataFinished(bool isCanceling, int result)
        {
            // On any non-zero result the project is kept, and
            // IsImportSilentLeavePlannedProjectFiles is set on its model instead of clearing it.
            if (result == 0)
                ClearProject();
            else
                _writeDataProjectVM.IsImportSilentLeavePlannedProjectFiles = true;
        }

        public override void ClearProject()
        {
            if (_writeDataProjectVM != null)
                _writeDataProjectVM.Clear();
            base.ClearProject();
        }

        protected override void CreatePages()
        {
            base.CreatePages();
            
            // Held in a field so that OnShowPage and the finished handler can reach the project's
            // options and tree.
            _writeDataProjectVM = new WriteDataProjectVM(this, true, false);
            pages.Add(_dataProjectViewModelPair =
                new DotNetCommon.ViewModel.Wizards.Base.WizardPageViewAndModel(WizardViewFactory.CreateDataProjectPage(), 
                    _writeDataProjectVM));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, 
            WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model)
            {
                if (BaseApp.NextPressed)
                {
                    // The selected device is saved to the registry before the burn parameters are
                    // built.
                    RegistryHelper.SetValue("GuiNamespace", "CurrentDevice", BaseApp.CurrentDevice);

                    EngineLib.IMediaManager mediaManager = EngineHelper.DaemonEngine.GetMediaManager();
                    EngineLib.IBurnParameters burnParameters;
                    mediaManager.CreateBurnParameters(out burnParameters);

                    burnParameters.SetDevice(_writeDataProjectVM.CurrentPhysicalDevice.Value);
                    burnParameters.SetEraseBeforeBurning(System.Convert.ToInt32(_writeDataProjectVM.NeedErase));
                    burnParameters.SetWriteSpeed(_writeDataProjectVM.CurrentSpeed.Value);
                    burnParameters.SetDeleteSource(System.Convert.ToInt32(_writeDataProjectVM.DeleteFiles));
                    burnParameters.SetFinalize(System.Convert.ToInt32(_writeDataProjectVM.Finalize));
                    // The finalize, delete-source, erase and verify flags all go to the engine as
                    // 1 or 0.
                    burnParameters.SetVerify(System.Convert.ToInt32(_writeDataProjectVM.Verify));
                    burnParameters.SetAsynchronous(1);
                    burnParameters.SetLogHandler(_progressPageVM);

                    if (_writeDataProjectVM.IsBootable)
                    {
                        // LoadSegment is text read as hexadecimal, so "07C0" becomes 1984; an
                        // empty or non-hex string makes UInt16.Parse throw before any burn starts.
                        ushort loadSegement = System.UInt16.Parse(_writeDataProjectVM.LoadSegment,
                            System.Globalization.NumberStyles.HexNumber);
                        // In the default unchecked context, a count above 65535 keeps only its low
                        // 16 bits, so 65537 becomes 1.
                        ushort sectorsCount = (ushort)_writeDataProjectVM.SectorsCount;

                        _writeDataProjectVM.ProjectTree.SetBootParameters(_writeDataProjectVM.CurrentEmulationType.Value,
                            loadSegement, sectorsCount);
                    }

                    // A password is applied only when the option is both available and checked; in
                    // every other case the tree is burned without one.
                    if (_writeDataProjectVM.IsSetPasswordEnabled && _writeDataProjectVM.IsSetPasswordChecked)
                    {
                        mediaManager.BurnProtectedTree(
                            burnParameters, _writeDataProjectVM.ProjectTree, _writeDataProjectVM.CurrentFileSystem.Value,
                            _writeDataProjectVM.Password);
                    }
                    else
                    {
                        mediaManager.BurnTree(burnParameters, _writeDataProjectVM.ProjectTree,
                            _writeDataProjectVM.CurrentFileSystem.Value);
                    }
                }
            }

            // Runs for every page, after any burn has been started.
            base.OnShowPage(newPageViewAndModelPair);
        }

        public override string FeatureGUID
        {
            get { return "disc-burn"; }
        }
    }
}
