/*
 * Copies a disc: a settings page collects the source and destination devices and the copy options,
 * and a progress page starts the copy and shows its progress. CreatePages adds the two pages after
 * the base pages and keeps references to both view models. OnShowPage reads those references
 * later, so CreatePages must have run first. The progress page view model is registered as the
 * engine's log handler, which is how the running copy reports back to it.
 */
using JalraLia.NET.Common.Localization;
using DotNetCommon.Utils;
using DotNetCommon.View;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using System;

namespace DotNetCommon.ViewModel.Wizards
{
    public class CopyDiscWizard : DTWizardBase
    {
        private CopyDiscVM _copyDiscVM;
        private ProgressPageVM _progressPageVM;

        public CopyDiscWizard(DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.CopyDisc)
        {
        }

        protected override void CreatePages()
        {
            base.CreatePages();

            _copyDiscVM = new CopyDiscVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateCopyDiscPage(), _copyDiscVM));

            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            // The copy starts only when the progress page is reached by pressing Next, so going
            // back to that page or showing it again does not start a second copy.
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                EngineLib.IMediaManager engineMediaManager = EngineHelper.DaemonEngine.GetMediaManager(); 
                EngineLib.IDiskCopyParameters diskCopyOperationParams;
                engineMediaManager.CreateDiskCopyParameters(out diskCopyOperationParams);
                diskCopyOperationParams.SetReadDevice(_copyDiscVM.CurrentPhysicalDevice.Value);
                diskCopyOperationParams.SetWriteDevice(_copyDiscVM.CurrentDestPhysicalDevice.Value);
                // Read speed is optional: when none is selected, SetReadSpeed is skipped and the
                // parameter object keeps the value it was created with.
                if (_copyDiscVM.CurrentSpeed != null)
                {
                    diskCopyOperationParams.SetReadSpeed(_copyDiscVM.CurrentSpeed.Value);
                }
                diskCopyOperationParams.SetFlyCopy(_copyDiscVM.CopyOnFly);
                diskCopyOperationParams.SetFinalize(Convert.ToInt32(_copyDiscVM.Finalize));
                diskCopyOperationParams.SetDeleteSource(_copyDiscVM.ClearOnFinish);
                diskCopyOperationParams.SetImageFileName(_copyDiscVM.ImagePath);
                // The flag is passed as an integer, where true becomes 1. Progress reaches the
                // progress page through the log handler set on the next line.
                diskCopyOperationParams.SetAsynchronous(Convert.ToInt32(true));
                diskCopyOperationParams.SetLogHandler(this._progressPageVM);
                diskCopyOperationParams.SetNumberOfCopies(_copyDiscVM.GetNumberOfCopies());
                engineMediaManager.CopyDisk(diskCopyOperationParams);
            }

            {
                // The base class shows the page in every case, whether or not a copy was started.
                // The old page is not passed on.
                base.OnShowPage(newPageViewAndModelPair, null);
            }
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
