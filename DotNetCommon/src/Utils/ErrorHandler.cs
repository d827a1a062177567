/*
 * Turns an engine error code into one localized message and shows it in a modal error box.
 * ProcessError picks the text in a switch and stores it in the thread-static field. It then calls
 * ShowErrorDialog, which copies the text and passes the dialog to the main dispatcher.
 * EngineErrorCodes.None is the only code that shows nothing; every other value, known or not,
 * leads to exactly one dialog.
 */
using System;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.Utils;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Maps engine error codes to localized text and shows one modal error dialog per call. The
    /// message is kept per thread and handed to the dialog, so calls from different threads keep
    /// their own text.
    /// </summary>
    public static class ErrorHandler
    {
        /// <summary>
        /// Set by ProcessError on the calling thread and read by ShowErrorDialog on the same thread.
        /// </summary>
        [ThreadStatic]
        private static string _errorMessage;

        /// <summary>
        /// Callers pass the raw int result; each case casts an EngineErrorCodes member to int to
        /// compare with it. All text comes from DTLocalization.GetString by numeric id, with true
        /// as the second argument in every lookup inside the switch.
        /// </summary>
        public static void ProcessError(int errorCode)
        {
            switch (errorCode)
            {
                case (int) EngineErrorCodes.None:
                {
                    // Success returns before ShowErrorDialog, so no dialog appears and the field
                    // keeps whatever this thread stored earlier.
                    return;
                }
                case (int) EngineErrorCodes.AccessDenied:
                {
	                _errorMessage = DTLocalization.GetString(4745, true);
                    break;
                }
                case (int) EngineErrorCodes.AlreadyExist:
                {
	                _errorMessage = DTLocalization.GetString(8457, true);
                    break;
                }
                case (int) EngineErrorCodes.DriverNotInstalled:
                {
                    _errorMessage = DTLocalization.GetString(8456, true);
                    break;
                }
                case (int) EngineErrorCodes.NoDevice:
                {
	                _errorMessage = DTLocalization.GetString(4909, true);
                    break;
                }
                case (int) EngineErrorCodes.DeviceBusy:
                {
	                _errorMessage = DTLocalization.GetString(4455, true);
                    break;
                }
                case (int) EngineErrorCodes.OperationCanceled:
                {
	                _errorMessage = DTLocalization.GetString(1201, true);
                    break;
                }
                case (int) EngineErrorCodes.VirtualDrivesBusy:
                {
	                _errorMessage = DTLocalization.GetString(4771, true);
                    break;
                }
                // The four unknown-device codes share one two-line message: a fixed first line,
                // then a second line whose "{0}" is filled with the bus name chosen below.
                case (int) EngineErrorCodes.UnknownSCSI:
                case (int) EngineErrorCodes.UnknownIDE:
                case (int) EngineErrorCodes.UnknownDT:
                case (int) EngineErrorCodes.UnknownHDD:
                {
                    string busType = "";
                    if (errorCode == (int)EngineErrorCodes.UnknownSCSI)
                        busType = "SCSI";
                    if (errorCode == (int)EngineErrorCodes.UnknownIDE)
                        busType = "IDE";
                    if (errorCode == (int)EngineErrorCodes.UnknownDT)
                        busType = "DT";
                    if (errorCode == (int)EngineErrorCodes.UnknownHDD)
                        busType = "HDD";
                    // Example: for UnknownIDE, busType becomes "IDE", so every "{0}" in the second
                    // string is replaced with "IDE" before the newline join.
                    _errorMessage = DTLocalization.GetString(4897, true) + "\n" + DTLocalization.GetString(8782, true).Replace("{0}", busType);
                    break;
                }
                case (int) EngineErrorCodes.ClearDeviceConfigurationError:
                {
	                _errorMessage = DTLocalization.GetString(4898, true);
                    break;
                }
                case (int) EngineErrorCodes.NotSupported:
                {
	                _errorMessage = DTLocalization.GetString(4376, true);
                    break;
                }
                case (int) EngineErrorCodes.NotForLicense:
                {
	                _errorMessage = DTLocalization.GetString(64050, true);
                    break;
                }
                case (int) EngineErrorCodes.FileNotFound:
                {
	                _errorMessage = DTLocalization.GetString(1001, true);
                    break;
                }
                case (int) EngineErrorCodes.TrueCryptRootVolumeEncrypted:
                {
	                _errorMessage = DTLocalization.GetString(6186, true);
                    break;
                }
                case (int) EngineErrorCodes.LogonFailure:
                {
	                // The two strings go on separate lines here, while the USBEmulation case joins
	                // its two with a space.
	                _errorMessage = DTLocalization.GetString(4743, true) + "\n" + DTLocalization.GetString(4603, true);
                    break;
                }
                case (int) EngineErrorCodes.SemaphoreTimeout:
                {
	                _errorMessage = DTLocalization.GetString(4746, true);
                    break;
                }
                case (int) EngineErrorCodes.RequiredAdditionalRebootParam:
                {
	                // Uses the same string id as NotForLicense, so both codes show identical text.
	                _errorMessage = DTLocalization.GetString(64050, true);
                    break;
                }
                case (int) EngineErrorCodes.WriteFault:
                {
	                _errorMessage = DTLocalization.GetString(4919, true);
                    break;
                }
                case (int) EngineErrorCodes.USBEmulation:
                {
                    _errorMessage = DTLocalization.GetString(64003, true) + " " + DTLocalization.GetString(1515, true);
                    break;
                }
                case (int) EngineErrorCodes.HDDConversionError:
                {
	                _errorMessage = DTLocalization.GetString(9088, true);
                    break;
                }
                case (int) EngineErrorCodes.WrongEmuType:
                {
	                // Uses the same string id as NoDevice, so both codes show identical text.
	                _errorMessage = DTLocalization.GetString(4909, true);
                    break;
                }
                case (int) EngineErrorCodes.DTLSendError:
                {
	                _errorMessage = DTLocalization.GetString(4688, true);
                    break;
                }
                case (int) EngineErrorCodes.DTLRunError:
                {
	                _errorMessage = DTLocalization.GetString(64593, true);
                    break;
                }
                case (int) EngineErrorCodes.DTLStopError:
                {
	                _errorMessage = DTLocalization.GetString(64594, true);
                    break;
                }
                case (int) EngineErrorCodes.DTLRestartError:
                {
	                _errorMessage = DTLocalization.GetString(64595, true);
                    break;
                }
                case (int) EngineErrorCodes.HDDLetterNotFound:
                {
	                _errorMessage = DTLocalization.GetString(4962, true);
                    break;
                }
                default:
                {
	                // Unmapped codes show a generic text, a space and the number itself, so code
	                // 57 ends in " 57" and the raw value stays visible.
	                _errorMessage = DTLocalization.GetString(4579, true) + " " + errorCode;
                    break;
                }
            }
            
            // Has to run on the thread that just set _errorMessage, because the field is
            // [ThreadStatic] and any other thread would read its own copy.
            ShowErrorDialog();
        }

        private static void ShowErrorDialog()
        {
            // The copy is taken on the calling thread because the lambda may run on the dispatcher
            // thread, where _errorMessage is a separate per-thread slot without this text.
            string errorMessage = _errorMessage;
            // The dialog is created through the main dispatcher rather than directly on the
            // calling thread, which may be a worker.
            ThreadHelper.ExecuteInMainDispatcher( () =>
            {
                // The title comes from id 5015 through the one-argument GetString overload; the
                // box has only an OK button and an error icon.
                DTMessageBox.Show(errorMessage, DTLocalization.GetString(5015), MessageBoxButton.OK, MessageBoxImage.Error );
            }, true);
        }
    }
}
