/*
 * Either grabs an image from a USB drive or formats it, depending on the mode chosen on the
 * options page. When the progress page is entered with Next pressed, it installs a progress
 * callback on BaseApp.AdminOperationsDecider and records the mode. It then runs Grab or Format on
 * a new thread so that OnShowPage can return and show the page. The workers use
 * ThreadHelper.ExecuteInMainDispatcher for UI work, including log lines and the wait dialog. Both
 * workers first try to start the WCF service manually and stop with a logged message if that
 * fails. A finish event for this wizard's type with result 0 clears the project.
 */
using System;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DotNetCommon;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using DotNetCommon.View;
using DTLiteHelper;
using EngineLib;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.InformationDialog;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

namespace DotNetCommon.ViewModel.Wizards
{
    public class GrabFormatUSBWizard : DTWizardBase
    {
        /// <summary>
        /// View model of the options page: the mode, device, label, file system and image path.
        /// </summary>
        private GrabFormatUSBVM _usbModel;
        private ProgressPageVM _progressPageVM;
        /// <summary>
        /// Backing field for IsGrab.
        /// </summary>
        private bool _isGrabProccess;

        public GrabFormatUSBWizard(DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.GrabFormatUSB)
        {
            // Subscribes for the wizard's lifetime, so every finished operation event reaches
            // OnOperationFinished.
            EventAggregator.OnWizardOperationFinished += OnOperationFinished;
        }

        public void OnOperationFinished(ProjectType type, bool isCanceling, int result)
        {
            // Only a successful result (0) for this wizard's own project type clears the project;
            // failures and other wizards' events leave it untouched.
            if ((type == WizardType) && (result == 0))
            {
                    ClearProject();
            }
        }

        protected override void CreatePages()
        {
            base.CreatePages();
         
            _usbModel = new GrabFormatUSBVM(this);
            this.pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateGrabFormatPage(), _usbModel));

            _progressPageVM = new ProgressPageVM(this);
            this.pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override async void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                // Installed before any worker thread starts. Grab reports progress and finish
                // itself only when the service fails to start.
                BaseApp.AdminOperationsDecider.CallbackInstance = new WriteUsbProgressCallbackHandler(ref _progressPageVM);

                IsGrab = _usbModel.IsGrab;

                if (_usbModel.IsGrab)
                {
                    // Each worker runs on its own new thread, so the UI thread isn't held while
                    // the service starts or the partition is created.
                    new Thread(() =>
                        {
                            Grab();
                        }).Start();
                }
                else
                {
                    new Thread(() =>
                    {
                        Format();
                    }).Start();
                }
            }

            base.OnShowPage(newPageViewAndModelPair, oldPageViewAndModelPair);
        }

        private void Format()
        {
            // Waits 200 ms before starting the work.
            Thread.Sleep(200);
            // Serves both as the "continue" flag and as the final outcome: true ends with
            // OnFinish(0), false with OnFinish(1).
            bool bCreatePartitionResult = true;

            // The service start is tried on the main dispatcher. If it fails, the flag is cleared
            // and a localized message is logged, so no partition work is attempted.
            ThreadHelper.ExecuteInMainDispatcher(() =>
                {

                    if(!BaseApp.AdminOperationsDecider.StartWCFServiceManualy())
                    {
                        bCreatePartitionResult = false;
                        this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                        Thread.Sleep(200);
                    }
                }, true);

            if (bCreatePartitionResult)
            {
                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    // Shows a wait dialog and logs the same localized text. TryCloseWaitDialog
                    // closes the dialog after the partition result has been handled.
                    WaitDialog.ShowDialogStatic(DTLocalization.GetString(6061));
                    this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(6061), DateTime.Now.ToLongTimeString()));
                });
                Thread.Sleep(200);

                // Creates the partition on the chosen device and drive letter with the user's
                // label and file system. The partition style, boot mode and last two arguments are
                // passed as fixed values.
                int createPartitionResult = BaseApp.AdminOperationsDecider.CreatePartition(_usbModel.CurrentPhysicalDevice.Value.DeviceName,
                                        _usbModel.CurrentPhysicalDevice.Value.Letter.ToString(), _usbModel.DriveLabel,
                                        false, "MBR", "BIOS", _usbModel.FileSystem.ToString(), 0);

                ThreadHelper.ExecuteInMainDispatcher(() =>
                {
                    // Return code 0 logs success. Codes 2 and 4 each log their own localized
                    // message, and any other code is treated as failure.
                    if (createPartitionResult == 0)
                    {
                        this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(6062), DateTime.Now.ToLongTimeString()));
                    }
                    else if (createPartitionResult == 2)
                    {
                        this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8810), DateTime.Now.ToLongTimeString()));
                        bCreatePartitionResult = false;
                    }
                    else if (createPartitionResult == 4)
                    {
                        this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                        bCreatePartitionResult = false;
                    }
                    else
                    {
                        // During cancellation no failure line is logged, but the outcome is still
                        // failure.
                        if (this._progressPageVM.IsCancelling)
                        {
                            this._progressPageVM.IsCancelling = true;

                            bCreatePartitionResult = false;
                        }
                        else
                        {
                            this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(6063), DateTime.Now.ToLongTimeString()));
                            bCreatePartitionResult = false;
                        }
                    }
                });

                WaitDialog.TryCloseWaitDialog();
            }

            // Runs on every path. It reports a single stage complete at 100% and finishes with 0
            // or 1; for example, a partition result of 2 clears the flag, giving OnFinish(1).
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                this._progressPageVM.SetMaxStages(1);
                this._progressPageVM.SetCurrentStage(1);
                this._progressPageVM.OnSetProgress(100);
                this._progressPageVM.OnFinish(bCreatePartitionResult ? 0 : 1);
            }); 
        }

        private void Grab()
        {
            bool adminAccess = true;

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {

                if (!BaseApp.AdminOperationsDecider.StartWCFServiceManualy())
                {
                    adminAccess = false;
                    this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                    Thread.Sleep(200);
                }
            }, true);

            if (adminAccess)
            {
                // The file written is the path returned by
                // EngineHelper.CorrectPathAndGetUniqueFileName, not ImagePath as entered.
                string CorrectedPath = EngineHelper.CorrectPathAndGetUniqueFileName(_usbModel.ImagePath, true);
                BaseApp.AdminOperationsDecider.USBGrabImage(_usbModel.CurrentPhysicalDevice.Value.Letter.ToString(),
                    CorrectedPath, true);
            }
            else
            {
                // If the service did not start, the progress page is finished here with failure
                // (1), since no grab was started.
                _progressPageVM.OnSetProgress(100);
                _progressPageVM.OnFinish(1);
            }
        }

        /// <summary>
        /// Holds the mode taken from the options view model when the progress page was entered with
        /// Next pressed.
        /// </summary>
        public bool IsGrab
        {
            get { return _isGrabProccess; }
            set { _isGrabProccess = value; }
        }

		public override string FeatureGUID
		{
			get
			{
				return "usb";
			}
		}
    }
}
