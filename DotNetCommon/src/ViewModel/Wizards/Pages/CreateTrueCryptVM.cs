/*
 * Extends the parameter page with the container's file path and size. It seeds a unique .tc path
 * under the configured folder and a size read from the registry. It resets the path, key files and
 * passwords on defaults or reopen, and runs path, size and password validation ahead of the
 * parent's checks. Before advancing it forces the .tc extension, calls
 * DSUtils.TryCreateFolderAndFile and stops if that fails, and then makes the name unique again.
 */
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Wpf;
using System;
using System.Windows.Threading;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon.Enums;
using DotNetCommon.ViewModel.Wizards.Base;
using System.IO;
using DotNetCommon.Utils;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    public class CreateTrueCryptVM : CreateTrueCryptParamsVM
    {
        /// <summary>
        /// A second one-second timer that raises NextIsEnabled, started and stopped by this class's
        /// OnShowPage and OnHidePage; the parent's timer also runs through the base calls.
        /// </summary>
        private DispatcherTimer _refreshTimer;

        #region Override methods

        public override void OnShowPage()
        {
            SetNextButtonText();
            _refreshTimer.Start();
            base.OnShowPage();
        }

        /// <summary>
        /// Resets the path to a unique default name in the custom or last-used folder, and clears
        /// key files and passwords before the base defaults run.
        /// </summary>
        public override void SetDefaultValues()
        {
            #region Kopia z konstruktora
            ImagePath = Settings.IsCustomFoldersChecked ? Settings.TCCustomFolder : Settings.TCLastFolder;
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath + "NewTrueCrypt.tc");

            KeyFilesEnable = false;
            RemoveAllItems();

            Password = "";
            PasswordConfirm = "";
            #endregion

            base.SetDefaultValues();
        }

        /// <summary>
        /// Keeps the previous folder and base name but forces the .tc extension and a unique name;
        /// key files and passwords are cleared, while size and label stay as they were.
        /// </summary>
        public override void OnReopen()
        {
            string dir = Path.GetDirectoryName(ImagePath);
            string name = Path.GetFileNameWithoutExtension(ImagePath);
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(dir + "\\\\" + name + ".tc", true);

            KeyFilesEnable = false;
            RemoveAllItems();

            Password = "";
            PasswordConfirm = "";
        }

        public override void OnHidePage()
        {
            _refreshTimer.Stop();
            base.OnHidePage();
        }

        /// <summary>
        /// A ForcedNextButtonTranslationId other than -1 always wins; otherwise the text id depends
        /// on IsTrueCryptFirstPage.
        /// </summary>
        public override void SetNextButtonText()
        {
            if (ForcedNextButtonTranslationId != -1)
            {
                _nextButtonText.TranslationId = ForcedNextButtonTranslationId;
                return;
            }

            _nextButtonText.TranslationId = IsTrueCryptFirstPage ? 8459 : 8479;
        }

        /// <summary>
        /// Path, size and password checks run first and stop at the first failure, before the
        /// parent page's password-character and label checks.
        /// </summary>
        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;


            if (!WizardPageValidations.IsPathParamsValid(this))
            {
                return false;
            }

            if (!WizardPageValidations.IsVHDSizeValid(this, true))
            {
                return false;
            }

            if (!WizardPageValidations.IsPasswordParamsTCValid(this))
            {
                return false;
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }

        public override bool MoveNextPageCommandExecute()
        {

            BaseApp.m_License.CheckLicense();


            if (!Wizard.CheckFeatureState())
            {
                return false;
            }

            // The extension is forced to tc before the file is created, and the name is made
            // unique again afterwards.
            ImagePath = EngineHelper.AddChangeExtension(ImagePath, "tc");


            if (!DSUtils.TryCreateFolderAndFile(ImagePath))
            {
                return false;
            }

            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(EngineHelper.AddChangeExtension(ImagePath, "tc"), true);


            return base.MoveNextPageCommandExecute();
        }
        #endregion

        public CreateTrueCryptVM(DTWizardBase wizard) : base(wizard)
        {
            _refreshTimer = new DispatcherTimer();
            _refreshTimer.Tick += (sender, args) => { OnPropertyChanged("NextIsEnabled"); };
            _refreshTimer.Interval = new TimeSpan(0, 0, 1);

            try
            {
                // Convert.ToUInt32 throws for text such as "abc" (FormatException) or "-5"
                // (OverflowException); any such failure falls back to 1000.
                Size = Convert.ToUInt32(RegistryHelper.GetString("GuiNamespace", "TCSize", "1000"));
            }
            catch (Exception)
            {
                Size = 1000;
            }
            SizeMeasurement = (SizeMeasurement)RegistryHelper.GetValue("GuiNamespace", "TCSizeMeasure", (int)SizeMeasurement.MB);

            ImagePath = Settings.IsCustomFoldersChecked ? Settings.TCCustomFolder : Settings.TCLastFolder;
            ImagePath = EngineHelper.CorrectPathAndGetUniqueFileName(ImagePath + "NewTrueCrypt.tc");
        }
    }
}
