/*
 * Creates a password-protected image of a data project on a removable drive, optionally formatting
 * the drive first. CreatePages adds a device selection page and a progress page after the base
 * pages, plus a data project model that is linked to the selection model but is not a page itself.
 * When the progress page is shown after Next, OnShowPage builds save-image parameters, runs an
 * optional format on a task and then starts the image write from a separate thread. A finish event
 * with result 0 copies the extractor to the drive root and resets the project.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;
using EngineLib;
using UacHelper.SharedClasses;
using Settings = DotNetCommon.Utils.Settings;

namespace DotNetCommon.ViewModel.Wizards
{
    public class ProtectedDataWizard : DTWizardBase
    {
        /// <summary>
        /// Device selection model that supplies the drive letter, password, USB mode and formatting
        /// choice, and receives the project's progress reports.
        /// </summary>
        private ProtectUSBVM _protectedDataDeviceSelectionVM;
        /// <summary>
        /// Holds the file tree that is written; it is reached from the selection page through
        /// LinkedViewModelVM.
        /// </summary>
        private WriteDataProjectVM WriteDataProjectVM;
        private ProgressPageVM _progressPageVM;

        public override int PreProgressPageNextBtnTextTranslationId
        {
            get { return 8479; }
        }

        public ProtectedDataWizard(DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.WriteProtectedData)
        {
            // The handler dereferences _protectedDataDeviceSelectionVM, which is only assigned in
            // CreatePages.
            EventAggregator.OnWriteProtectedDataFinished += OnWriteProtectedDataFinishedParams;
        }

        public void OnWriteProtectedDataFinishedParams(bool isCanceling, int result)
        {
            // Only result 0 copies the extractor to the root of the selected drive (letter E gives
            // "E:\") and clears the project; any other result leaves both untouched, and
            // isCanceling is not read.
            if (result == 0)
            {
                EngineHelper.CopyExtractor(_protectedDataDeviceSelectionVM.CurrentPhysicalDevice.Value.Letter + ":\\");
                ClearProject();
            }
        }

        public override void ClearProject()
        {
            // Null until CreatePages has run; after clearing, the root entry is renamed "Data"
            // again, matching CreatePages.
            if (WriteDataProjectVM != null)
            {
                WriteDataProjectVM.Clear();
                WriteDataProjectVM.fsTree.Root[0].FileName = "Data";
            }
            base.ClearProject();
        }

        public bool IsUSBMode()
        {
            // Returns false before the pages exist.
            return _protectedDataDeviceSelectionVM != null && (_protectedDataDeviceSelectionVM.IsUsbMode);
        }

        protected override void CreatePages()
        {
            // Base pages come first, so the selection page and progress page are appended after
            // them, in that order.
            base.CreatePages();

            _protectedDataDeviceSelectionVM = new ProtectUSBVM(this);
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProtectUSBPage(),
                _protectedDataDeviceSelectionVM));

            WriteDataProjectVM = new WriteDataProjectVM(this, false, false);

            WriteDataProjectVM.CurrentFileSystem = new ViewModelItem<DiskFileSystemType>("UDF", DiskFileSystemType.fsUDF);
            // The data project's progress is routed to the selection model.
            WriteDataProjectVM.OnProgressChanged = _protectedDataDeviceSelectionVM.ChangeProgress;
            WriteDataProjectVM.fsTree.Root[0].FileName = "Data";
            _protectedDataDeviceSelectionVM.LinkedViewModelVM = WriteDataProjectVM;
            // Refreshed only after the data project is linked, so the refresh can see it.
            _protectedDataDeviceSelectionVM.Refresh();

            // The log is not cleared on refresh; OnShowPage clears it itself before a write.
            _progressPageVM = new ProgressPageVM(this) { ClearLogOnRefresh = false };
            pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair,
            WizardPageViewAndModel oldPageViewAndModelPair = null)
        {
            // The write starts only when the progress page is reached through Next; other page
            // changes go straight to the base call.
            if (_progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                BaseApp.m_License.CheckLicense(false);
                // A failed feature check returns here without calling base.OnShowPage.
                if (!CheckFeatureState())
                    return;
                var mediaManager = EngineHelper.DaemonEngine.GetMediaManager();
                // Outside USB mode nothing is written and only the base call runs.
                if (_protectedDataDeviceSelectionVM.IsUsbMode)
                {
                    ISaveImageParameters saveImageParameters;
                    mediaManager.CreateSaveImageParameters(out saveImageParameters);

                    _progressPageVM.LogTextItems.Clear();
                    _progressPageVM.ProgressFileText = null;

                    saveImageParameters.SetTree(WriteDataProjectVM.ProjectTree, WriteDataProjectVM.CurrentFileSystem.Value);
                    saveImageParameters.SetDiskType(DiskType.dtBDROM);
                    saveImageParameters.SetPassword(1, _protectedDataDeviceSelectionVM.Password);
                    var outputFile = _protectedDataDeviceSelectionVM.CurrentPhysicalDevice.Value.Letter + ":\\";
                    var label = WriteDataProjectVM.ProjectTree.Label;
                    // Slashes become dots, then the remaining forbidden characters are dropped:
                    // "My/Data:1" becomes "My.Data1", giving "E:\My.Data1.mds" for drive E.
                    label = label.Replace("\\", ".");
                    label = label.Replace("/", ".");
                    var forbiddenSymbols = "/\\:*?\"<>|";
                    for (int i = 0; i < forbiddenSymbols.Length; i++)
                        label = label.Replace(forbiddenSymbols.ElementAt(i).ToString(), "");
                    outputFile += label + ".mds";
                    outputFile = EngineHelper.CorrectPathAndGetUniqueFileName(outputFile);

                    saveImageParameters.SetOutputFileName(outputFile);
                    // Asynchronous saving keeps the dispatcher free; progress and log text go to
                    // _progressPageVM as the log handler.
                    saveImageParameters.SetAsynchronous(1);
                    saveImageParameters.SetLogHandler(_progressPageVM);

                    Task<bool> formatTask = null;

                    _progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8759),
                        DateTime.Now.ToLongTimeString()));
                    _protectedDataDeviceSelectionVM.CurrentPlannedOperationFinished = true;

                    // Placeholder only; the dispatcher callback below overwrites it before it is
                    // read.
                    var formatResult = WriteFlashResult.AccessDenied;
                    if (_protectedDataDeviceSelectionVM.IsFormatting)
                    {
                        // The task body runs the format on the main dispatcher, and the task's
                        // result is formatSuccess as it stands when that dispatcher call returns.
                        formatTask = Task<bool>.Factory.StartNew(() =>
                        {
                            var formatSuccess = true;
                            Tracer.TraceWrite("Format Thread Started");
                            ThreadHelper.ExecuteInMainDispatcher(() =>
                            {
                                _progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8760),
                                    DateTime.Now.ToLongTimeString()));
                                _progressPageVM.IsIndeterminate = true;
                                formatResult = BaseApp.AdminOperationsDecider.FormatDrive(
                                    _protectedDataDeviceSelectionVM.CurrentPhysicalDevice.Value.RootDirectory.ToString(),
                                    _protectedDataDeviceSelectionVM.FileSystem.ToString().ToUpper(),
                                    WriteDataProjectVM.ProjectTree.Label, 1, 0);
                                // Success only logs a message; each other listed result logs its
                                // own message and marks the format as failed, and an unlisted
                                // value throws.
                                switch (formatResult)
                                {
                                    case WriteFlashResult.Success:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8761),
                                            DateTime.Now.ToLongTimeString()));
                                        break;
                                    case WriteFlashResult.AccessDenied:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8763),
                                            DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                    case WriteFlashResult.UnknownError:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8775),
                                            DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                    case WriteFlashResult.NeedRestart:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8776),
                                            DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                    case WriteFlashResult.DriveNotFound:
                                        _progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777),
                                            DateTime.Now.ToLongTimeString()));
                                        formatSuccess = false;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                                _progressPageVM.IsIndeterminate = false;
                            }, true);
                            return formatSuccess;
                        });
                    }

                    // A separate thread waits for the format task, so the dispatcher, which the
                    // format callback itself needs, is not blocked.
                    new Thread(() =>
                    {
                        if (formatTask != null)
                            Task.WaitAll(formatTask);
                        // A failed format ends the progress page with OnFinish(1), and the image
                        // is never written.
                        if (_protectedDataDeviceSelectionVM.IsFormatting && formatTask != null && !formatTask.Result)
                        {
                            _progressPageVM.OnFinish(1);
                            return;
                        }

                        // Clearing the flag on the dispatcher means a later run formats again only
                        // if the option is chosen again.
                        ThreadHelper.ExecuteInMainDispatcher(ResetFormatting);

                        Tracer.TraceWrite("WriteImage Thread Started");
                        // SaveToImage is started on the dispatcher; with asynchronous mode set,
                        // the write continues after this call.
                        ThreadHelper.ExecuteInMainDispatcher(() => mediaManager.SaveToImage(saveImageParameters));
                    }).Start();
                }
            }
            base.OnShowPage(newPageViewAndModelPair);
        }

        public override string FeatureGUID
        {
            get { return "usb"; }
        }

        private void ResetFormatting()
        {
            _protectedDataDeviceSelectionVM.IsFormatting = false;
        }
    }
}
