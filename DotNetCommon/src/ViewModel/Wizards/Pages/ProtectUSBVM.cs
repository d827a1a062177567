/*
 * A USB-device wizard page view model for writing a data project, where a password is mandatory
 * and the file system starts as NTFS. Moving forward requires, in order, a license check, the
 * wizard's feature state, no exceeded space, valid password fields and a finished format. Space
 * figures held here are copied onto the linked WriteDataProjectVM whenever disc status is
 * refreshed, and ChangeProgress adjusts the planned size as items are added or removed.
 */
using JalraLia.NET.Common;
using JalraLia.NET.Common.View.SecondaryWindows;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.Interfaces;
using JalraLia.NET.Common.Localization;
using DotNetCommon.Enums;
using DotNetCommon.ViewModel.Wizards.Pages.Base;
using System.Windows;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.Utils;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// Holds a log message and its time, both as plain strings set by the constructor.
    /// </summary>
    public class LogTextItem
    {
        public string logText { get; set; }
        public string time { get; set; }
        public LogTextItem(string _logText, string _time)
        {
            logText = _logText;
            time = _time;
        }
    }

    public class ProtectUSBVM : USBCollectionDeviceBaseVM, IPasswordSetModel
    {
        private string _password;
        private string _passwordConfirm;

        #region implemented interfaces

        /// <summary>
        /// The password is fixed as mandatory: it is not optional, always reported as checked
        /// (assignments are ignored) and always enabled.
        /// </summary>
        public bool IsSetPasswordOptional
        {
            get { return false; }
        }

        public bool IsSetPasswordChecked
        {
            get { return true; }
            set { }
        }

        public bool IsSetPasswordEnabled
        {
            get { return true; }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                // An equal value returns early so no notifications fire; otherwise NextIsEnabled
                // is raised as well, because password validity feeds CanMoveToNextPage.
                if (value == _password)
                    return;
                _password = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string PasswordConfirm
        {
            get { return _passwordConfirm; }
            set
            {
                if (value == _passwordConfirm)
                    return;
                _passwordConfirm = value;
                OnPropertyChanged("PasswordConfirm");
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public string IsSetPasswordCheckBoxTooltip { get { return null; } }

        public override bool NextButtonUacRequired
        {
            get
            {
                // Elevation is requested for Next only while a format is in progress.
                return IsFormatting;
            }
        }

        public bool IsUsbMode
        {
            get { return true; }
        }

        #endregion implemented interfaces

        public ProtectUSBVM(DTWizardBase wizard)
            : base(wizard)
        {
            FileSystem = HDDFS.NTFS;
        }

        public override bool MovePrevPageCommandExecute()
        {
            // Going back discards the wizard's current project.
            Wizard.ClearProject();

            return false;
        }

        public override bool MoveNextPageCommandExecute()
        {
            // Checks run in order and any failure returns false without reaching the base
            // navigation.
            BaseApp.m_License.CheckLicense(false, false);

            if (!Wizard.CheckFeatureState())
                return false;

            if (ExceededSpace > 0)
            {
                DTMessageBox.Show(Wizard.WizardWindow, DTLocalization.GetString((int)DotNetCommon.Localization.LocalizationStrIds.TSL_STR_DATA_PROJECT_EXCEEDED_THE_DISC_SPACE), MessageBoxButton.OK, MessageBoxImage.Error, null);
                return false;
            }

            return base.MoveNextPageCommandExecute();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // A wizard that is neither unlocked nor fully unlocked skips every check and allows
            // Next.
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            // The base is asked first without resetting the error state, so the messages set below
            // are not cleared by it.
            if (!base.CanMoveToNextPage(false, notifyLinkedModel))
                return false;

            if (ExceededSpace > 0)
            {
                ErrorText.TranslationId = (int)DotNetCommon.Localization.LocalizationStrIds.TSL_STR_DATA_PROJECT_EXCEEDED_THE_DISC_SPACE;
                return false;
            }

            if (!WizardPageValidations.IsPasswordParamsValid(this, true))
                return false;

            // While formatting, an informational message is shown and the result still comes from
            // the base, again without a reset so the message stays visible.
            if (IsFormatting)
            {
                ErrorText.TranslationId = (int)DotNetCommon.Localization.LocalizationStrIds.TSL_STR_FORMAT_MESSAGE;
                ErrorMessageImage = MessageBoxImage.Information;
                return base.CanMoveToNextPage(false, notifyLinkedModel);
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        #region private

        /// <summary>
        /// The cast requires the linked model to be a WriteDataProjectVM; any other type throws
        /// InvalidCastException before the base status update runs.
        /// </summary>
        protected override void SetDiscInfoStatus()
        {
            ((WriteDataProjectVM)LinkedViewModelVM).UsedSpace = UsedSpace;
            ((WriteDataProjectVM)LinkedViewModelVM).FreeSpace = FreeSpace;
            ((WriteDataProjectVM)LinkedViewModelVM).MaxSpace = MaxSpace;
            ((WriteDataProjectVM)LinkedViewModelVM).PlannedSpace = PlannedSpace;

            base.SetDiscInfoStatus();
        }

        #endregion private

        public override void SetDefaultValues()
        {
            // Cleared through the setters so the bound fields and NextIsEnabled are notified.
            Password = "";
            PasswordConfirm = "";

            base.SetDefaultValues();
        }

        /// <summary>
        /// When owerwrite is set, size replaces PlannedSpace; otherwise it is added or subtracted,
        /// e.g. PlannedSpace 100 with add false and size 30 gives 70.
        /// </summary>
        public void ChangeProgress(bool add, long size, bool owerwrite = false)
        {
            if (owerwrite)
                PlannedSpace = size;
            else
                if (add)
                    PlannedSpace = PlannedSpace + size;
                else
                    PlannedSpace = PlannedSpace - size;

            // UsedSpace is announced instead of PlannedSpace so the bound usage display and Next
            // state update.
            OnPropertyChanged("UsedSpace");
            OnPropertyChanged("UsedSpaceStr");
            OnPropertyChanged("NextIsEnabled");
        }
    }
}
