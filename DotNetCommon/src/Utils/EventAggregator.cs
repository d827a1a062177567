/*
 * Lets separate parts of the program notify each other through static events without holding
 * references to one another. Each notification is a delegate type, a static event of that type and
 * a Fire method that raises it. A publisher calls the Fire method, and every subscribed handler
 * runs synchronously on the publisher's thread in subscription order. An exception from one
 * handler stops the rest and reaches the publisher. A Fire call with no subscribers does nothing.
 */
using JalraLia.NET.Common.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Because the events are static, each subscribed handler and the object it belongs to stay
    /// reachable for as long as the program runs, until the handler is removed with -=.
    /// </summary>
    public static class EventAggregator
    {
        /// <summary>
        /// Carries no arguments, so subscribers must read the current device state themselves after
        /// it fires.
        /// </summary>
        public delegate void VirtualDeviceRemovedOrAddedHandler();
        public static event VirtualDeviceRemovedOrAddedHandler OnVirtualDeviceRemovedOrAdded = null;
        public static void FireVirtualDeviceRemovedOrAdded()
        {
            // The null test is needed because raising an event with no subscribers would throw
            // NullReferenceException; every Fire method below repeats this pattern.
            if (OnVirtualDeviceRemovedOrAdded != null)
                OnVirtualDeviceRemovedOrAdded();
        }

        /// <summary>
        /// The wizard's project type is passed on as a plain string, unchanged, for subscribers to
        /// compare.
        /// </summary>
        public delegate void WizardChangedHandler(string wizardProjectType);
        public static event WizardChangedHandler OnWizardChanged = null;
        public static void FireWizardChanged(string wizardProjectType)
        {
            if (OnWizardChanged != null)
                OnWizardChanged(wizardProjectType);
        }

        /// <summary>
        /// Has the same string payload as OnWizardChanged but is a separate event, so handlers of
        /// one are not called by the other.
        /// </summary>
        public delegate void WizardClosedHandler(string wizardProjectType);
        public static event WizardClosedHandler OnWizardClosed = null;
        public static void FireWizardClosed(string wizardProjectType)
        {
            if (OnWizardClosed != null)
                OnWizardClosed(wizardProjectType);
        }

        /// <summary>
        /// Forwards the AudioData entry that subscribers are asked to bring into view; a null item
        /// is passed on as is.
        /// </summary>
        public delegate void ScrollingIntoViewHanler(AudioData item);
        public static event ScrollingIntoViewHanler OnScrollingIntoView = null;
        public static void FireScrollingIntoView(AudioData item)
        {
            if (OnScrollingIntoView != null)
                OnScrollingIntoView(item);
        }

        /// <summary>
        /// Reports the file name and a success flag, so a failed mount is announced too, with
        /// succeeded false.
        /// </summary>
        public delegate void MountFinishedHandler(string fileName, bool succeeded);
        public static event MountFinishedHandler OnMountFinished = null;
        public static void FireMountFinished(string fileName, bool succeeded)
        {
            if (OnMountFinished != null)
                OnMountFinished(fileName, succeeded);
        }

        /// <summary>
        /// Besides the cancel flag, passes on the stage number that was current when the conversion
        /// ended.
        /// </summary>
        public delegate void ConvertFinishedHandler(bool bCancelled, int nCurrentStage);
        public static event ConvertFinishedHandler OnConvertFinished = null;
        public static void FireConvertFinished(bool bCancelled, int nCurrentStage)
        {
            if (OnConvertFinished != null)
                OnConvertFinished(bCancelled, nCurrentStage);
        }

        /// <summary>
        /// From here on, most completion events carry a cancel flag and an int result that is
        /// forwarded untouched; what the result means is up to the code that fires and handles it.
        /// </summary>
        public delegate void MakeDiscImageFinishedHandler(bool bCancelled, int result);
        public static event MakeDiscImageFinishedHandler OnMakeDiscImageFinished = null;
        public static void FireMakeDiscImageFinished(bool bCancelled, int result)
        {
            if (OnMakeDiscImageFinished != null)
                OnMakeDiscImageFinished(bCancelled, result);
        }

        /// <summary>
        /// Each operation has its own event, so a handler attached to one of them, such as
        /// OnBurnDataFinished, is not called when a different operation finishes.
        /// </summary>
        public delegate void CreateVHDFinished(bool isCanceling, int result);
        public static event CreateVHDFinished OnCreateVHDFinished = null;
        public static void FireCreateVHDFinished(bool isCanceling, int result)
        {
            if (OnCreateVHDFinished != null)
                OnCreateVHDFinished(isCanceling, result);
        }

        public delegate void CreateTrueCryptFinished(bool isCanceling, int result);
        public static event CreateTrueCryptFinished OnCreateTrueCryptFinished = null;
        public static void FireCreateTrueCryptFinished(bool isCanceling, int result)
        {
            if (OnCreateTrueCryptFinished != null)
                OnCreateTrueCryptFinished(isCanceling, result);
        }

        public delegate void BurnDataFinished(bool isCanceling, int result);
        public static event BurnDataFinished OnBurnDataFinished = null;
        public static void FireBurnDataFinished(bool isCanceling, int result)
        {
            if (OnBurnDataFinished != null)
                OnBurnDataFinished(isCanceling, result);
        }

        public delegate void WriteProtectedDataFinished(bool isCanceling, int result);
        public static event WriteProtectedDataFinished OnWriteProtectedDataFinished = null;
        public static void FireWriteProtectedDataFinished(bool isCanceling, int result)
        {
            if (OnWriteProtectedDataFinished != null)
                OnWriteProtectedDataFinished(isCanceling, result);
        }

        public delegate void BurnAudioFinished(bool isCanceling, int result);
        public static event BurnAudioFinished OnBurnAudioFinished = null;
        public static void FireBurnAudioFinished(bool isCanceling, int result)
        {
            if (OnBurnAudioFinished != null)
                OnBurnAudioFinished(isCanceling, result);
        }

        public delegate void CreateDataImageFinishedHandler(bool isCanceling, int result);
        public static event CreateDataImageFinishedHandler OnCreateDataImageFinished = null;
        public static void FireCreateDataImageFinished(bool isCanceling, int result)
        {
            if (OnCreateDataImageFinished != null)
                OnCreateDataImageFinished(isCanceling, result);
        }

        public delegate void EditDataImageFinished(bool isCanceling, int result);
        public static event EditDataImageFinished OnEditDataImageFinished = null;
        public static void FireEditDataImageFinished(bool isCanceling, int result)
        {
            if (OnEditDataImageFinished != null)
                OnEditDataImageFinished(isCanceling, result);
        }

        public delegate void CreateAudioImageFinishedHandler(bool isCanceling, int result);
        public static event CreateAudioImageFinishedHandler OnCreateAudioImageFinished = null;
        public static void FireCreateAudioImageFinished(bool isCanceling, int result)
        {
            if (OnCreateAudioImageFinished != null)
                OnCreateAudioImageFinished(isCanceling, result);
        }

        public delegate void EditAudioImageFinishedHandler(bool isCanceling, int result);
        public static event EditAudioImageFinishedHandler OnEditAudioImageFinished = null;
        public static void FireEditAudioImageFinished(bool isCanceling, int result)
        {
            if (OnEditAudioImageFinished != null)
                OnEditAudioImageFinished(isCanceling, result);
        }

        public delegate void WritableRomCreationFinishedHandler(bool bCancelled, int result);
        public static event WritableRomCreationFinishedHandler OnWritableRomCreationFinished = null;
        public static void FireWritableRomCreationFinished(bool bCancelled, int result)
        {
            if (OnWritableRomCreationFinished != null)
                OnWritableRomCreationFinished(bCancelled, result);
        }

        public delegate void WindowStateChangedHanler();
        public static event WindowStateChangedHanler OnWindowStateChanged = null;
        public static void FireWindowStateChanged()
        {
            if (OnWindowStateChanged != null)
                OnWindowStateChanged();
        }

        /// <summary>
        /// Handlers run before FireApplicationClosing returns, so its caller can count on them
        /// having finished.
        /// </summary>
        public delegate void ApplicationClosingHanler();
        public static event ApplicationClosingHanler OnApplicationClosing = null;
        public static void FireApplicationClosing()
        {
            if (OnApplicationClosing != null)
                OnApplicationClosing();
        }

        /// <summary>
        /// Has no parameters, like the device event above, so handlers must read disk state again
        /// themselves.
        /// </summary>
        public delegate void DiskAddedRemovedHanler();
        public static event DiskAddedRemovedHanler OnDiskAddedRemoved = null;
        public static void FireDiskAddedRemoved()
        {
            if (OnDiskAddedRemoved != null)
                OnDiskAddedRemoved();
        }

        /// <summary>
        /// Pairs with OnWizardOperationFinished below, but the start event carries no project type.
        /// </summary>
        public delegate void WizardOperationStartedHandler();
        public static event WizardOperationStartedHandler OnWizardOperationStarted = null;
        public static void FireWizardOperationStarted()
        {
            if (OnWizardOperationStarted != null) 
                OnWizardOperationStarted();
        }

        /// <summary>
        /// Unlike the per-operation events, this one adds the ProjectType, so a single handler can
        /// react to any wizard operation ending and branch on the type.
        /// </summary>
        public delegate void WizardOperationFinishedHandler(ProjectType projectType, bool isCanceling, int result);
        public static event WizardOperationFinishedHandler OnWizardOperationFinished = null;
        public static void FireWizardOperationFinished(ProjectType projectType, bool isCanceling, int result)
        {
            if (OnWizardOperationFinished != null) 
                OnWizardOperationFinished(projectType, isCanceling, result);
        }

        /// <summary>
        /// These are two separate parameterless license notifications; a handler attached to one is
        /// not called by the other.
        /// </summary>
        public delegate void LicenseUpdatedHandler();
        public static event LicenseUpdatedHandler OnLicenseUpdated = null;
        public static void FireLicenseUpdated()
        {
            if (OnLicenseUpdated != null)
                OnLicenseUpdated();
        }

        public delegate void LicenseStateSavedAndReadyHandler();
        public static event LicenseStateSavedAndReadyHandler OnLicenseStateSavedAndReady = null;
        public static void FireLicenseStateSavedAndReady()
        {
            if (OnLicenseStateSavedAndReady != null)
                OnLicenseStateSavedAndReady();
        }
    }
}
