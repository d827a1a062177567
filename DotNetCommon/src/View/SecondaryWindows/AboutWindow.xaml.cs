/*
 * Builds the license summary window and copies that summary to the clipboard. The constructor runs
 * an activation check through the engine, fills a LicenseInfo from the check result and wraps it
 * in a LicensePage that becomes the DataContext. Both event handlers depend on that page: a mouse
 * press closes the window, and Ctrl+C builds a text block from the page's header, serial and
 * hardware ID.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;

using JalraLia.NET.Common.View.WindowsManagement;
using JalraLia.NET.Common.View.Controls;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.Utils;
using DotNetCommon.License;
using System.Windows.Threading;
using DotNetCommon.Utils;
using EngineLib;

#pragma warning disable 108

namespace DotNetCommon.View.SecondaryWindows
{
    /// <summary>
    /// Логика взаимодействия для AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow 
    {
        #region Properties
        /// <summary>
        /// `new` hides a base member of the same name. It is null whenever DataContext is not a
        /// LicensePage, but the constructor always assigns one.
        /// </summary>
        private new LicensePage _dataContext => DataContext as LicensePage;
        #endregion

        #region Constructor
        public AboutWindow()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            TCheckingResultInfo info;
            // Handle-use mode lhumNotHandle is passed with a first argument of 0. The check's
            // outcome comes back only through `info`, which LicenseInfo then reads, so these three
            // steps must stay in this order.
            EngineHelper.DaemonEngine.CheckActivation(0, (int)LicenseServer.LSHandleUseMode.lhumNotHandle, out info);
            LicenseInfo licenseInfo = new LicenseInfo();
            licenseInfo.GetLicenseInfo(info);
            DataContext = new LicensePage(licenseInfo);
        }
        #endregion

        #region Events

        /// <summary>
        /// A press of any mouse button anywhere on the window dismisses it.
        /// </summary>
        private void AboutWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void AboutWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C && KeysState.IsCtrlHold)
            {
                // The serial line is added only for a paid license. Otherwise an empty string
                // drops that line and leaves the rest of the block unchanged.
                string serialNumberString = _dataContext.IsPaidLicense ? "Serial Number: " + _dataContext.Serial + Environment.NewLine : "";
                string text = "----------------------" + Environment.NewLine +
                              "DAEMON Tools Lite" + Environment.NewLine +
                              _dataContext.Header + Environment.NewLine +
                              "Version: 10.8.0.0400" + Environment.NewLine +
                              serialNumberString +
                              "System ID: " + _dataContext.HardwareId + Environment.NewLine +
                              "----------------------";

                // Clipboard.SetText throws while another process has the clipboard open, so the
                // copy is tried up to 10 times, 10 ms apart. A success breaks out of the loop;
                // after ten failures nothing is copied and no error is shown.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        Clipboard.SetText(text);
                    }
                    catch
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    break;
                }
            }
        }
        #endregion
    }
}
