/*
 * Runs licence and update checks against the engine and turns each outcome into dialogs or actions
 * on the host window. CheckLicense queries the engine synchronously; CheckLicenseAsync and
 * CheckForUpdate instead pass native code function pointers to callbacks, show a wait dialog first
 * and let the callbacks close it. Licence results go through CheckActivationResult and update
 * results through OnEndCheckUpdate. Both hand failures to ProcessResult_LicenseError and new
 * versions to ProcessResult_NewVersion, which open LicenseWizard modally. In agent mode
 * CheckActivationResult opens no dialogs and leaves the host window alone, and a static flag makes
 * BaseApp.UseAgent run once per process.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;

using JalraLia.NET.Common.Utils;
using EngineLib;
using System.Windows;
using System.Windows.Interop;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.Localization;
using DotNetCommon.Utils;
using System.ComponentModel.Design;

namespace DotNetCommon.License
{
    public class DTLicense
    {
        #region WaitCommandWithOwner command

        /// <summary>
        /// Signature the native licence check calls with its result; the Cdecl convention has to
        /// match the caller in DTCommonRes.dll.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CheckLicenseResult(ref TCheckingResultInfo result);

        /// <summary>
        /// Called by native code when an asynchronous command ends, with no result; it is bound to
        /// OnEndCommandEvent.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void EndCommandDelegate();

        /// <summary>
        /// Same shape as CheckLicenseResult, but bound to OnEndCheckUpdate for update checks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ResultUpdateCommandDelegate(ref TCheckingResultInfo result);

        /// <summary>
        /// Starts the licence check in native code; both pointers come from delegates held in
        /// fields of this instance.
        /// </summary>
        [DllImport("DTCommonRes.dll")]
        static extern void CheckLicenseOwnWaitCommand(IntPtr Handle, IDaemonProEngine pDaemonEngine,
                                               IntPtr nOnEndCommandEvent, IntPtr CheckLicenseDelegate);

        /// <summary>
        /// Owner of every LicenseWizard and the source of the window handle given to native code;
        /// close and refresh calls go through a BaseMainWindow cast and do nothing if the cast
        /// fails.
        /// </summary>
        private Window _hostWindow;

        /// <summary>
        /// Held in fields so the delegates stay reachable while native code holds only their raw
        /// function pointers.
        /// </summary>
        protected EndCommandDelegate endCommandEventEvent;
        protected ResultUpdateCommandDelegate resultCommand;

        /// <summary>
        /// Static, so BaseApp.UseAgent runs at most once per process across all instances.
        /// </summary>
        private static bool agentChecked = false;
        /// <summary>
        /// When set, CheckActivationResult opens no dialogs, offers no updates and makes no
        /// host-window calls.
        /// </summary>
        private bool isAgentMode;

        [DllImport("DTCommonRes.dll")]
        static extern void CheckForUpdateCommandAsync(IntPtr Handle, IDaemonProEngine pDaemonEngine, IntPtr nOnEndCommandEvent, IntPtr nOnCommandResult);

        public DTLicense(Window hostWindow, bool agentMode = false)
        {
            _hostWindow = hostWindow;
            isAgentMode = agentMode;
        }

        /// <summary>
        /// Cached so repeated calls reuse one delegate and its function pointer.
        /// </summary>
        private CheckLicenseResult checkLicense;

        public void OnCheckLicenseResult(ref TCheckingResultInfo result)
        {
            // A ref parameter cannot be captured by a lambda, so the struct is copied before the
            // work is queued.
            TCheckingResultInfo resultCopy = result;

            // Dialogs and window calls run on the main dispatcher, the thread WPF requires for UI
            // objects; the return value of CheckActivationResult is discarded here.
            ThreadHelper.ExecuteInMainDispatcher(delegate
            {
                WaitDialog.TryCloseWaitDialog();
                CheckActivationResult(resultCopy);
                if (!isAgentMode)
                {
                    (_hostWindow as BaseMainWindow)?.UpdateLicense();
                }
            });
        }

        /// <summary>
        /// Returns at once: the result arrives later through OnCheckLicenseResult, and
        /// OnEndCommandEvent fires when the native command ends.
        /// </summary>
        public void CheckLicenseAsync()
        {
            if (checkLicense == null)
                checkLicense = new CheckLicenseResult(OnCheckLicenseResult);
            IntPtr nOnCommandResult = new IntPtr(Marshal.GetFunctionPointerForDelegate(checkLicense).ToInt64());

            if (endCommandEventEvent == null)
                endCommandEventEvent = new EndCommandDelegate(OnEndCommandEvent);
            IntPtr nOnEndCommandEvent = new IntPtr(Marshal.GetFunctionPointerForDelegate(endCommandEventEvent).ToInt64());

            // Handle is zero until the host window's native handle exists.
            WindowInteropHelper interopHelper = new WindowInteropHelper(_hostWindow);

            IntPtr windowHandle = interopHelper.Handle;

            // The wait dialog is opened before the native call so that the callbacks have
            // something to close.
            WaitDialog.ShowDialogStatic(DTLocalization.GetString(4622));
            CheckLicenseOwnWaitCommand(windowHandle, EngineHelper.DaemonEngine, nOnEndCommandEvent, nOnCommandResult);
        }

        /// <summary>
        /// Returns true when the app may go on running, which needs a successful licence result. A new
        /// version is offered on success, as long as update checks are enabled.
        /// </summary>
        bool CheckActivationResult(EngineLib.TCheckingResultInfo result)
        {
            // Caller hook, run before every result is handled.
            if (PreCheckActivationResult != null)
                PreCheckActivationResult();

            try
            {
                // On success a new version takes precedence over an HTML offer, so at most one
                // dialog opens, and the result stays true whatever the user does in it.
                if (result.Result == TLicenseCheckingResult.lcrSuccess)
                {
                    if (!isAgentMode)
                    {
                        if ((result.NewVersionAvailable != 0) && NeedToCheckForUpdates())
                        {
                            ProcessResult_NewVersion(ref result, false);
                        }
                        else if (EngineHelper.DaemonEngine.IsHTMLOfferExist() != 0)
                        {
                            THTMLOffer htmlOffer = new THTMLOffer();
                            EngineHelper.DaemonEngine.GetHTMLOffer(out htmlOffer);
                            LicenseWizard dialog = new LicenseWizard(ref htmlOffer, _hostWindow);
                            dialog.DoModalOfferOnly();
                        }
                    }
                    return true;
                }

                // A corrupted application closes the host window without any dialog.
                if (result.Result == TLicenseCheckingResult.lcrApplicationIsCorrupted)
                {
                    if (!isAgentMode)
                    {
                        (_hostWindow as BaseMainWindow)?.Close(true);
                    }
                    return false;
                }

                // Any other result opens the licence error wizard, and the host closes only if
                // that dialog returns true; in agent mode the short-circuit skips the dialog
                // entirely.
                if (!isAgentMode && ProcessResult_LicenseError(ref result))
                {
                    (_hostWindow as BaseMainWindow)?.Close(true);
                }

                return false;

            } finally
            {
                // Runs on every exit, including exceptions thrown by the dialogs, so the agent
                // starts after the first non-agent check whatever its outcome.
                if (!agentChecked && !isAgentMode)
                {
                    agentChecked = true;
                    BaseApp.UseAgent();
                }
            }
        }

        /// <summary>
        /// Synchronous variant: the engine is queried on the calling thread and its result handled
        /// at once; for example, CheckLicense(true) passes 1 and 0.
        /// </summary>
        public bool CheckLicense(bool bForceOfflineCheck = false, bool bForceOnline = false)
        {
            TCheckingResultInfo result;
            EngineHelper.DaemonEngine.CheckActivation(bForceOfflineCheck ? 1 : 0, bForceOnline ? 1 : 0, out result);

            return CheckActivationResult(result);
        }

        void OnEndCheckUpdate(ref TCheckingResultInfo result)
        {
            // Invoke is synchronous, so the hook finishes on the host window's thread before the
            // result is examined.
            if (PreEndCheckUpdate != null)
                _hostWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate () 
                {
                    PreEndCheckUpdate();
                });

            // Example: lcrConnectionError with NewVersionAvailable 1 still offers the update,
            // because only the two results below are excluded.
            if ((result.Result == TLicenseCheckingResult.lcrSuccess) || (result.NewVersionAvailable != 0))
            {
                // An update period that has run out, or an invalid licence, falls through to the
                // error handling below, even if a new version is reported.
                if (result.Result != TLicenseCheckingResult.lcrUpdatePeriodRanOut &&
                    result.Result != TLicenseCheckingResult.lcrInvalidLicense)
                {
                    if (result.NewVersionAvailable != 0)
                    {
                        ProcessResult_NewVersion(ref result, false);
                    }
                    else
                    {
                        // No new version: shows a fixed name and version followed by a localized
                        // message.
                        DTMessageBox.Show(String.Format("{0} {1}.{2}. ", "DAEMON Tools Lite", 10, 8) + DTLocalization.GetString(4941));
                    }
                    return;
                }
            }

            // For an invalid licence, a true return from the error wizard shuts the application
            // down; false leaves it running.
            if (result.Result == TLicenseCheckingResult.lcrInvalidLicense)
            {
                if (ProcessResult_LicenseError(ref result))
                {
                    Application.Current.Shutdown();
                    return;
                }
            }
            else
            {
                // Only these cases open the error wizard, and its return value is ignored; an
                // unlisted result whose IsSuccessResult is non-zero shows nothing.
                if ((result.Result == TLicenseCheckingResult.lcrConnectionError) ||
                    (result.IsSuccessResult == 0) ||
                    (result.Result == TLicenseCheckingResult.lcrUpdatePeriodRanOut) ||
                    (result.Result == TLicenseCheckingResult.lcrTrialWarning))
                {
                    ProcessResult_LicenseError(ref result);
                }
            }
        }

        /// <summary>
        /// Shared end-of-command callback for the licence and update commands; it only closes the
        /// wait dialog.
        /// </summary>
        public void OnEndCommandEvent()
        {
            WaitDialog.TryCloseWaitDialog();
        }

        /// <summary>
        /// Works like CheckLicenseAsync but reports through OnEndCheckUpdate, reusing the cached
        /// end-command delegate.
        /// </summary>
        public void CheckForUpdate()
        {
            WindowInteropHelper interopHelper = new WindowInteropHelper(_hostWindow);

            IntPtr windowHandle = interopHelper.Handle;

            if (endCommandEventEvent == null)
                endCommandEventEvent = new EndCommandDelegate(OnEndCommandEvent);

            if (resultCommand == null)
                resultCommand = new ResultUpdateCommandDelegate(OnEndCheckUpdate);

            IntPtr nOnEndCommandEvent = new IntPtr(Marshal.GetFunctionPointerForDelegate(endCommandEventEvent).ToInt64());
            IntPtr nOnCommandResult = new IntPtr(Marshal.GetFunctionPointerForDelegate(resultCommand).ToInt64());

            // Clears any stored skipped version, so the comparison in ProcessResult_NewVersion
            // cannot hide the offer from this check.
            BaseApp.settings.SetString("SkipVersion", "Config", "");

            WaitDialog.ShowDialogStatic(DTLocalization.GetString(532));

            CheckForUpdateCommandAsync(windowHandle, EngineHelper.DaemonEngine, nOnEndCommandEvent, nOnCommandResult);
        }

        public void ShowLicenseDialog()
        {
            TCheckingResultInfo result;
            // The flags 1 and 0 are the same ones CheckLicense(true) passes.
            EngineHelper.DaemonEngine.CheckActivation(1, 0, out result);

            LicenseWizard dialog = new LicenseWizard(ref result, _hostWindow);
            dialog.DoModalLicenseInfo();
            // If the wizard asks to terminate, the host window is closed; UpdateLicense is called
            // on it in either case.
            if (dialog.IsTerminate())
                (_hostWindow as BaseMainWindow)?.Close(true);
            (_hostWindow as BaseMainWindow)?.UpdateLicense();
        }
        #endregion

        private bool NeedToCheckForUpdates()
        {
            if (isAgentMode)
            {
                return false;
            }

            // Update checks are on by default, because a missing CheckForUpdate setting reads as
            // 1.
            if (BaseApp.settings.GetInt("CheckForUpdate", "Config", 1) == 0)
            {
                return false;
            }

            return true;
        }

        private void ProcessResult_NewVersion(ref TCheckingResultInfo checkingResultInfo, bool bCheckSkipVersion)
        {
            string skipVersion = BaseApp.settings.GetString("SkipVersion", "Config", "");
            // The offered version is read from the Message array, then compared with the stored
            // SkipVersion.
            string version = DSUtils.GetStringFromUshortArray(checkingResultInfo.Message);

            // Example: with SkipVersion "A" and version "A", a true flag shows nothing and a false
            // flag shows the dialog.
            if (!bCheckSkipVersion || String.IsNullOrEmpty(skipVersion) || (skipVersion != version))
            {
                LicenseWizard dialog = new LicenseWizard(ref checkingResultInfo, _hostWindow);
                dialog.DoModalUpdateAvailable();
            }
        }

        private bool ProcessResult_LicenseError(ref TCheckingResultInfo checkingResultInfo)
        {
            // Closes an open wizard named MainLicenseWizard first, so the error dialog does not
            // sit beside it; if none is open, nothing happens.
            var wizard = Application.Current.Windows.OfType<LicenseWizard>().FirstOrDefault(w => w.Name.Equals("MainLicenseWizard"));
            wizard?.Close();

            LicenseWizard dialog = new LicenseWizard(ref checkingResultInfo, _hostWindow);
            // Returns the wizard's result, which callers treat as a request to close the host or
            // shut down.
            return dialog.DoModalLicenseError();
        }

        /// <summary>
        /// Optional hooks, null by default: PreCheckActivationResult runs on the caller's thread,
        /// and PreEndCheckUpdate runs on the host window's dispatcher.
        /// </summary>
        public System.Action PreCheckActivationResult = null;
        public System.Action PreEndCheckUpdate = null;
    }
}
