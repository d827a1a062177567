/*
 * Login prompt whose Login and Password properties read and write the named text box and password
 * box directly, so no fields keep copies of the values. OK closes with WindowResult OK only when
 * the entry passes the checks in OkButton_Click. The close button closes with Cancel.
 */
namespace DotNetCommon.View.SecondaryWindows
{
    using System.Windows;
    using System.Windows.Controls;

    using JalraLia.NET.Common.View.SecondaryWindows.Base;

    using JalraLia.NET.Common.Localization;
    using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

    /// <summary>
    /// Interaction logic for AuthenticationDialog.xaml
    /// </summary>
    public partial class AuthenticationDialog
    {
        public AuthenticationDialog(string userName, string password, bool showSave = true)
        {
            InitializeComponent();
           
            // These assignments must come after InitializeComponent, because both properties write
            // straight into tbUserName and tbPassword.
            Login = userName;
            Password = password;

            if (!showSave)
            {
                // Hidden rather than Collapsed, so the checkbox keeps its layout space.
                cbSaveCredentials.Visibility = Visibility.Hidden;
            }

            tbUserName.Focus();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        #region Public Properties
        public string Login
        {
            get { return tbUserName.Text; }
            set
            {
                if (value == tbUserName.Text)
                    return;

                tbUserName.Text = value;
            }
        }


        public string Password
        {
            get { return tbPassword.Password; }
            set
            {
                if (value == tbPassword.Password)
                    return;

                tbPassword.Password = value;
            }
        }
        #endregion

        /// <summary>
        /// WindowResult is set to OK only once the entry passes validation.
        /// </summary>
        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty login with a non-empty password leaves the dialog open and shows no
            // message.
            if (Login == "" && Password != null)
            {
                if (Password.Length > 0)
                {
                    return;
                }
            }
            // A non-empty login needs a password of 12 to 16 characters inclusive. A length of 11
            // or 17 shows localized error 4587 and keeps the dialog open. An empty login with an
            // empty password skips both checks and closes as OK.
            if (Login != "")
            {
                if (Password.Length >= 12 && Password.Length <= 16)
                {
                }
                else
                {
                    DTMessageBox.Show(DTLocalization.GetString(4587), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            WindowResult = MessageBoxResult.OK;
            Close();
        }

        private void tbUserName_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
