/*
 * Holds the erase mode for a rewritable disc on top of the device page it extends. Quick and full
 * are two views of one flag, and CurrentEraseType turns that flag into the engine's erase type;
 * moving on needs a valid burn target that is a rewritable disc.
 */
using System.Windows;
using EngineLib;
using DotNetCommon.Interfaces;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Wizards.Base;
using DotNetCommon.ViewModel.Wizards.Pages.Base;

namespace DotNetCommon.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The rewritable disc to erase and the kind of erase: quick (the table of contents) or full.
    /// </summary>
    public class EraseDiscVM : DeviceInfo, IEraseMode
    {
        private bool _isQuickErase = true;

        public EraseDiscVM(DTWizardBase wizard) : base(wizard, true)
        {
        }

        public bool IsQuickErase
        {
            get { return _isQuickErase; }
            set
            {
                if (!SetProperty(ref _isQuickErase, value, "IsQuickErase"))
                    return;
                // Setting IsFullErase also lands here, so both bindings and the erase type refresh
                // from one change.
                OnPropertyChanged("IsFullErase");
                OnPropertyChanged("CurrentEraseType");
            }
        }

        public bool IsFullErase
        {
            get { return !IsQuickErase; }
            set { IsQuickErase = !value; }
        }

        public EraseDiskType CurrentEraseType
        {
            get { return IsQuickErase ? EraseDiskType.edQuick : EraseDiskType.edFull; }
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
                return true;

            if (!WizardPageValidations.IsBurnToDiscValid(this))
                return false;

            // Checked after the burn-target validation; a disc type that is not rewritable gives a
            // warning and returns false.
            if (!EngineHelper.IsRWDisc(CurrentDiskType))
            {
                ErrorText.TranslationId = 8731;
                ErrorMessageImage = MessageBoxImage.Warning;
                return false;
            }

            return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }
    }
}
