/*
 * Creates a RAM disk, optionally kept in sync with a VHD file. The settings page collects the
 * size, file system, label and sync options. When the progress page is reached through Next,
 * OnShowPage saves some choices to the registry and packs the advanced parameters into a
 * serialized map. If the VHD file does not exist yet, it is created first on a background task.
 * The RAM disk is then mounted from a separate thread, and each engine call is marshalled to the
 * main dispatcher. TryCreateRamSilent sets up sync with a given image path and moves to the
 * progress page without user navigation.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using DotNetCommon.App;
using DotNetCommon.Enums;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FakeInterfaceRealizations;
using DotNetCommon.View;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using ElriNex;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DotNetCommon.ViewModel.Wizards
{
    public class CreateRAMDiscWizard : DTWizardBase
    {
        /// <summary>
        /// The settings page view model. It is null until CreatePages runs, and TryCreateRamSilent
        /// calls CreatePages when needed.
        /// </summary>
        private CreateRAMDiscVM ramPage;
        private ProgressPageVM _progressPageVM;
        
        public CreateRAMDiscWizard(DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.CreateRAMDisc)
        {
        }

        protected override void CreatePages()
        {
            base.CreatePages();

            ramPage = new CreateRAMDiscVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateRAMDiscPage(), ramPage));
            
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                string sAdvancedParams;

                RegistryHelper.SetValue("GuiNamespace", "RAMFS", (int)ramPage.FileSystem);
                if (!string.IsNullOrEmpty(ramPage.DriveLabel))
                {
                    RegistryHelper.SetString("GuiNamespace", "RAMLabel", ramPage.DriveLabel);
                }
                // Syncing with a VHD that already exists uses the ctDEF type. Every other case
                // uses the file system chosen on the page.
                EHDDFSType type = (EHDDFSType)((ramPage.IsSyncVHD && ramPage.SyncVHDExists) ? HDDFS.ctDEF : ramPage.FileSystem);
                // The size is always passed in megabytes. For example, 2 GB gives 2 * 1024 = 2048
                // MB.
                int ramSizeInMB = (int)(ramPage.SizeMeasurement == SizeMeasurement.GB ? ramPage.Size * 1024 : ramPage.Size);

                SerializableMap dictionary = new SerializableMap();
                // The label is sent only for a non-default type, and a null label is sent as an
                // empty string.
                if (type != EHDDFSType.ctDEF)
                {
                    dictionary.AddPair("Label", ramPage.DriveLabel != null ? ramPage.DriveLabel : "");
                }
                // Sync settings: the VHD path, whether to load it (1 if the file exists, otherwise
                // 0), and real-time sync, which is always on.
                if (ramPage.IsSyncVHD)
                {
                    dictionary.AddPair("SyncVHD", ramPage.ImagePath);
                    dictionary.AddPair("LoadVHD", Convert.ToInt32(ramPage.SyncVHDExists).ToString());
                    dictionary.AddPair("SyncRealTime", "1");
                }
                dictionary.SaveMap(out sAdvancedParams);

				Task createVHDTask = null;
				// A VHD is created only when sync is requested and the file does not exist yet.
				// The task shows a wait dialog, starts creation on the UI thread, and blocks until
				// the log handler reports that the action finished.
				if (ramPage.IsSyncVHD && !ramPage.SyncVHDExists)
				{
					createVHDTask = Task.Factory.StartNew(() =>
					{
						#region nonGui part
                        ThreadHelper.ExecuteInMainDispatcher(() => {
                            Tracer.TraceWrite("Showing wait dialog", false);
                            WaitDialog.ShowDialogStatic(DTLocalization.GetString(8600) + "...");
                        }, true);

                        NonGuiIMediaProcessLogHandler nonGuiIMediaProcessLogHandler = new NonGuiIMediaProcessLogHandler();
						ManualResetEvent manualResetTimer = new ManualResetEvent(false);
						nonGuiIMediaProcessLogHandler.OnActionFinished += delegate (int result)
						{
							manualResetTimer.Set();
						};
                        try
                        {
                            // The size in bytes is megabytes times 1048576, computed as long, so
                            // 4096 MB gives 4294967296 without int overflow.
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                                EngineHelper.DaemonEngine.GetMediaManager().CreateVHD(ramPage.ImagePath, ramSizeInMB * 1048576L, 0, 0, 0, nonGuiIMediaProcessLogHandler, Convert.ToInt32(true)), true);
                        }
                        catch (COMException)
                        {
                            // If the service is gone, the callback never comes, so the wait below
                            // is released here. The service check shows its message on the UI thread.
                            ThreadHelper.ExecuteInMainDispatcher(() => BaseDSServiceApp.OnServiceStopped(), true);
                            manualResetTimer.Set();
                        }
						// Waits with no timeout, so only the finished callback or the COMException
						// path releases it.
						manualResetTimer.WaitOne();
						#endregion

						// The wait dialog is closed once the wait has been released, whether by
						// completion or by a service error.
						ThreadHelper.ExecuteInMainDispatcher(() => WaitDialog.TryCloseWaitDialog(), true);
					});
				}

				// Mounting runs on its own thread so it can wait for the VHD task without blocking
				// the UI. The mount call itself goes back to the main dispatcher.
				new Thread(() =>
				{
					if (createVHDTask != null)
					{
						Task.WaitAll(createVHDTask);
					}
                    try
                    {
                        ThreadHelper.ExecuteInMainDispatcher(() => BaseDSServiceApp.dsBusService.DeviceManager.MountRAM(ramSizeInMB, type, sAdvancedParams, _progressPageVM), true);
                    }
                    catch (COMException)
                    {
                        // On a COMException, the service-stopped handling runs first. The wizard
                        // then returns to the settings page and refreshes the progress page.
                        ThreadHelper.ExecuteInMainDispatcher(() => BaseDSServiceApp.OnServiceStopped(), true);
                        ThreadHelper.ExecuteInMainDispatcher(() =>
                        {
                            CurrentPage = pages.FindFirstByModel(ramPage);
                            _progressPageVM.RefreshPage();
                        }, true);
                    }
                }).Start();
            }

            // The base class shows the page in every case, before any of the background work
            // finishes.
            base.OnShowPage(newPageViewAndModelPair);
        }

        /// <summary>
        /// Returns 0 when the wizard moves on to the progress page. Returns 1 when the settings are
        /// rejected and the settings page is shown instead. Returns 2 when an operation on the
        /// progress page is still running.
        /// </summary>
        public int TryCreateRamSilent(string imagePath)
        {
            if (ramPage == null)
            {
                CreatePages();
            }
            int result = 0;
            ramPage.IsSyncVHD = true;
            ramPage.ImagePath = imagePath;
            // Refuses to continue when the wizard is locked, when the page rejects its values, or
            // when the requested size is above the recommended RAM.
            if (!ramPage.Wizard.IsWizardUnlocked || !ramPage.CanMoveToNextPage(true, true) || ramPage.Size > ramPage.ReccommendedRAM)
            {
                CurrentPage = pages.FindFirstByModel(ramPage);
                OnShowPage(ramPage);
                return 1;
            }
            
            // NextPressed is set so that OnShowPage treats the switch to the progress page as a
            // Next press. It is reset before returning.
            BaseApp.NextPressed = true;
            if (CurrentPage.Model == _progressPageVM)
            {
                // If the progress page is already current and its operation has finished, the
                // wizard moves next and then selects the progress page again. An operation that is
                // still running is reported with an error box.
                if (_progressPageVM.IsOperationFinished)
                {
                    MoveNextCommand.Execute(null);
                    CurrentPage = pages.FindFirstByModel(_progressPageVM);
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString(8844), DTLocalization.GetString(5015), MessageBoxButton.OK, MessageBoxImage.Error);
                    result = 2;
                }
            }
            else
            {
                CurrentPage = pages.FindFirstByModel(_progressPageVM);
            }
            // The wizard is marked inactive on every path that gets past the checks above.
            this.IsCurrentWizardActive = false;
            BaseApp.NextPressed = false;
            return result;
        }

        public override string FeatureGUID
        {
            get
            {
                return "virtual-hdd";
            }
        }
    }
}
