/*
 * Asks the user what to do when an added file or folder already exists, and returns the choice as
 * an AddReplaceResult. Callers go through the static Show, which builds the dialog on the main
 * dispatcher, waits for ShowDialog and reads Result. Every button handler sets Result before
 * calling Close, and OnClosing can still turn it into Cancelled. For a folder the apply-to-all
 * checkbox is hidden and ApplyToAllActions is forced to false, so a folder prompt never yields an
 * All variant. Any wait dialog already open is hidden while this prompt is up and brought back
 * when it closes.
 */
namespace DotNetCommon.View.SecondaryWindows
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    using JalraLia.NET.Common.Localization;
    using JalraLia.NET.Common.Utils;
    using JalraLia.NET.Common.View.SecondaryWindows.Base;
    using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;

    /// <summary>
    /// Логика взаимодействия для AddReplaceDialog.xaml
    /// </summary>
    public partial class AddReplaceDialog
    {
        #region Properties
        /// <summary>
        /// Backs the apply-to-all checkbox through the binding on DataContext = this. The setter
        /// notifies only on a real change.
        /// </summary>
        private bool _applyToAllActions;
        public bool ApplyToAllActions
        {
            get => _applyToAllActions;
            set
            {
                if (_applyToAllActions == value)
                    return;
                _applyToAllActions = value;
                OnPropertyChanged(nameof(ApplyToAllActions));
            }
        }
        #endregion

        /// <summary>
        /// Starts as None. The handlers overwrite it before Close, and OnClosing replaces it with
        /// Cancelled when DialogResult is false.
        /// </summary>
        private AddReplaceResult Result = AddReplaceResult.None;

        #region Constructor
        private AddReplaceDialog(Window owner, string text, bool bFolder, bool bDefaultFileApplyToAllAction)
        {
            this.InitializeComponent();
            DataContext = this;

            string messageText = "";
            if (bFolder)
            {
                messageText = DTLocalization.GetString(530);
                ApplyToAllActions = false;
            }
            else
            {
                messageText = DTLocalization.GetString(4389);
                ApplyToAllActions = bDefaultFileApplyToAllAction;
            }

            // Quote characters are stripped from the localized template, and the name is wrapped
            // in single quotes before it goes into the format placeholder. For example, text a.iso
            // appears as 'a.iso'.
            messageText = messageText.Replace("\"", string.Empty);
            string objectText = '\'' + text + '\'';
            messageText = string.Format(messageText, objectText);


            MessageBoxTitle.Text = (DTLocalization.GetString(5010) + "!").ToUpperInvariant();
            MessageBoxText.Text = messageText;

            Title = "DAEMON Tools Lite";// не "DAEMON Tools", мы так всюда пишем

            Owner = owner;

            // A folder prompt swaps the button captions for folder-specific strings and removes
            // the checkbox from layout.
            if (bFolder)
            {
                ApplyToAllCheckBox.Visibility = Visibility.Collapsed;
                ReplaceButton.Content = DTLocalization.GetString(9199);
                LeaveButton.Content = DTLocalization.GetString(9200);
            }

            // Initial keyboard focus goes to Cancel once the window has loaded, not to Replace or
            // Leave.
            Loaded += (sender, args) =>
            {
                CancelButton.Focus();
            };

            // Load Icon
            InformationIcon.Source = Application.Current.TryFindResource("IcoWarning") as System.Windows.Media.ImageSource;

            // The wait dialog is hidden so it does not sit over this prompt. The Closing handler
            // restores it however the dialog is dismissed.
            if (WaitDialog.WaitDialogExist())
            {
                WaitDialog.TryCloseWaitDialog();
                Closing += (o, e) => WaitDialog.ShowPreviousWaitDialog();
            }
        }
        #endregion

        #region public static methods
        public new static AddReplaceResult Show(Window owner, string text, bool bFolder = false, bool bDefaultFileApplyToAllAction = true)
        {
            // `result` is assigned inside the delegate, so the returned value relies on
            // ExecuteInMainDispatcher having run it before returning. If it has not, NotDefined
            // comes back.
            AddReplaceResult result = AddReplaceResult.NotDefined;

            ThreadHelper.ExecuteInMainDispatcher(
                () =>
                    {
                        var dlg = new AddReplaceDialog(owner, text, bFolder, bDefaultFileApplyToAllAction);
                        dlg.ShowDialog();
                        result = dlg.Result;
                    },
                    true);

            return result;
        }
        #endregion

        #region Private methods
        private void ReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox selects the All variant: ticked gives AllAlwaysReplace, unticked gives
            // AlwaysReplace.
            Result = ApplyToAllActions ? AddReplaceResult.AllAlwaysReplace : AddReplaceResult.AlwaysReplace;

            Close();
        }
        private void LeaveButton_Click(object sender, RoutedEventArgs e)
        {
            Result = ApplyToAllActions ? AddReplaceResult.AllLeaveBoth : AddReplaceResult.LeaveBoth;

            Close();
        }

        protected override void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = AddReplaceResult.Cancelled;

            Close();
        }

        protected override void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape cancels only when the base class enables Esc closing. Every other key is
            // ignored here.
            if (e.Key == Key.Escape && IsEscCloseEnabled)
            {
                Result = AddReplaceResult.Cancelled;
                Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A false DialogResult at close time overrides any earlier choice with Cancelled, and
            // this happens before the base closing logic runs.
            if (DialogResult == false)
            {
                Result = AddReplaceResult.Cancelled;
            }
            base.OnClosing(e);
        }
        #endregion
    }
}
