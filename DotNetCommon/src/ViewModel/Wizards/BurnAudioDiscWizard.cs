/*
 * Runs an audio disc burn as a wizard with an audio project page followed by a progress page. When
 * Next leads to the progress page, OnShowPage copies the project page's choices into a burn
 * parameter object made by the engine's media manager and starts an asynchronous burn of the audio
 * list, which logs to the progress page. A finished event with result 0 clears the project.
 */
using JalraLia.NET.Common.Utils;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Pages;


namespace DotNetCommon.ViewModel.Wizards
{
    public class BurnAudioDiscWizard : Base.DTWizardBase
    {
        private AudioProjectVM _audioProjectVM = null;
        private ProgressPageVM _progressPageVM;

        public override int PreProgressPageNextBtnTextTranslationId
        {
            get { return 8479; }
        }

        public BurnAudioDiscWizard( DTWizardHostBase wizardModel)
            : base(wizardModel, Base.ProjectType.BurnAudio)
        {
            EventAggregator.OnBurnAudioFinished += OnBurnAudioFinished;
        }

        private void OnBurnAudioFinished(bool isCanceling, int result)
        {
            // Only a result of 0 clears the project; any other result leaves the track list in
            // place.
            if (result == 0)
                ClearProject();
        }

        public override void ClearProject()
        {
            if (_audioProjectVM != null)
                _audioProjectVM.Clear();
            base.ClearProject();
        }

        protected override void CreatePages()
        {
            // The base pages are created first, so the project page and then the progress page
            // follow them.
            base.CreatePages();

            _audioProjectVM = new AudioProjectVM(this, true, false);
            pages.Add(new Base.WizardPageViewAndModel(WizardViewFactory.CreateAudioProjectPage(), _audioProjectVM));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new Base.WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(Base.WizardPageViewAndModel newPageViewAndModelPair,
            Base.WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model)
            {
                // The burn starts only when the progress page is reached by pressing Next.
                if (BaseApp.NextPressed)
                {
                    RegistryHelper.SetValue("GuiNamespace", "CurrentDevice", BaseApp.CurrentDevice);

                    var mediaManager = EngineHelper.DaemonEngine.GetMediaManager();
                    EngineLib.IBurnParameters burnParameters;
                    mediaManager.CreateBurnParameters(out burnParameters);

                    burnParameters.SetDevice(_audioProjectVM.CurrentPhysicalDevice.Value);
                    burnParameters.SetWriteSpeed(_audioProjectVM.CurrentSpeed.Value);
                    // Boolean options are passed to the engine as 1 or 0 through Convert.ToInt32.
                    burnParameters.SetFinalize(System.Convert.ToInt32(_audioProjectVM.Finalize));
                    burnParameters.SetDeleteSource(System.Convert.ToInt32(_audioProjectVM.DeleteFiles));
                    burnParameters.SetEraseBeforeBurning(System.Convert.ToInt32(_audioProjectVM.NeedErase));
                    burnParameters.SetAsynchronous(1);
                    burnParameters.SetLogHandler(_progressPageVM);

                    // TAO is used whenever the device is DT-writable or DAO is off; DAO is chosen
                    // only for a device that is not DT-writable while DAO is on.
                    if (_audioProjectVM.IsCurrentDeviceDTWritable || !_audioProjectVM.IsDAO)
                        burnParameters.SetBurnType(EngineLib.BurnType.btTAO);
                    else
                        burnParameters.SetBurnType(EngineLib.BurnType.btDAO);

                    // CD-Text title and performer are set only when they are not empty.
                    if (_audioProjectVM.CDTextTitle != "")
                        burnParameters.SetCDTextTitle(_audioProjectVM.CDTextTitle);
                    if (_audioProjectVM.CDTextPerformer != "")
                        burnParameters.SetCDTextPerformer(_audioProjectVM.CDTextPerformer);

                    mediaManager.BurnAudioList(burnParameters, _audioProjectVM.m_AudioList);
                }
            }

            // Base handling runs for every page, after any burn has been started.
            base.OnShowPage(newPageViewAndModelPair);
        }

        public override string FeatureGUID
        {
            get { return "disc-burn"; }
        }
    }
}
