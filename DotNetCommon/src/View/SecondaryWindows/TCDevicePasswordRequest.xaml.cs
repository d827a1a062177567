/*
 * Modal password prompt over the main window that also contains a key-files list control.
 * RequestPassword builds it on the main dispatcher and returns the typed password after OK, or
 * null otherwise. The Password field mirrors every edit of the password box. Enter, OK and close
 * each set WindowResult before closing. Other code can reach the key-files list through
 * GetKeyFileListControl.
 */
using System.Windows;
using System.Windows.Input;

using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.Utils;
using DotNetCommon.View.Controls;

namespace DotNetCommon.View.SecondaryWindows
{
    /// <summary>
    /// Логика взаимодействия для TCDevicePasswordRequest.xaml
    /// </summary>
    public partial class TCDevicePasswordRequest
    {
        #region Constructor
        /// <summary>
        /// Starts empty, so OK with nothing typed returns an empty string rather than the null used
        /// for cancel.
        /// </summary>
        public string Password = "";
        public TCDevicePasswordRequest()
        { 
            InitializeComponent();
            imagePasswordBox.Focus();
            // Subscribed to the preview phase, so Enter reaches this handler before the focused
            // control sees it.
            PreviewKeyDown += Window_KeyDown;
        }
        #endregion

        #region public static methods
        public static string RequestPassword()
        {
            // Set inside the delegate. The empty default survives only if the delegate has not run
            // when ExecuteInMainDispatcher returns.
            string result = "";
            ThreadHelper.ExecuteInMainDispatcher(
                () =>
                    {
                        var dlg = new TCDevicePasswordRequest();
                        dlg.Owner = Application.Current.MainWindow;
                        dlg.ShowDialog();
                        // Any WindowResult other than OK yields null.
                        if (dlg.WindowResult == MessageBoxResult.OK)
                        {
                            result = dlg.Password;
                        }
                        else
                        {
                            result = null;
                        }
                    },
                true);

            return result;
        }

        /// <summary>
        /// Returns the named key-files list control from the XAML, so its contents can be read or
        /// filled from outside the window.
        /// </summary>
        public KeyFilesListControl GetKeyFileListControl()
        {
            return keyFilesList;
        }

        #endregion

        #region Private methods

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = imagePasswordBox.Password;
        }

        /// <summary>
        /// Write-only. Setting a path hides the generic prompt and shows the path text instead.
        /// </summary>
        public string ImagePath
        {
            set
            {
                PassBlockText.Visibility = System.Windows.Visibility.Collapsed;
                ImagePathText.Visibility = System.Windows.Visibility.Visible;
                ImagePathText.Text = value;
            }
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.OK;
            Close();
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        /// <summary>
        /// Enter accepts the dialog exactly like the OK button.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;       // чтобы не проваливаться из-за того что клавиатура вируальная
                WindowResult = MessageBoxResult.OK;
                Close();
            }
        }

        #endregion
    }
}
