/*
 * Tray-based main window. It stays minimized and hidden and works through its notify icon. It
 * relays the view model's balloon events to the icon, keeping the click handler matched to the
 * balloon type. Left clicks open a popup menu, and the context menu refills its list each time it
 * opens. Both menus are suppressed while TrayBaseApp.bTrayIsLocked is set by a modal prompt.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using ElriNex;
using DotNetCommon.Utils;
using DTAgent.App;
using DTAgent.ViewModels;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Interop;

namespace DTAgent.Views
{
    public partial class TrayMainWindow : DTAgentBaseMainWindow
    {
        public TrayMainWindow()
        {
            Loaded += OnLoaded;
            InitializeComponent();
            // Model was set by the base constructor, so these subscriptions are safe to make here.
            Model.OnShowBalloon += ShowBalloon;
            Model.OnUnsubscribeBalloon += UnsubscribeBalloon;
        }

        /// <summary>
        /// A new balloon replaces the one shown before, so only its click handler stays attached.
        /// </summary>
        private void ShowBalloon(object sender, OnShowBalloonEventArgs args)
        {
            // Both handlers are detached before any is attached, so a click never runs a handler
            // from an earlier balloon type.
            notifyIcon.TrayBalloonTipClicked -= (DataContext as MainWindowViewModel).OnLogBalloonClicked;
            notifyIcon.TrayBalloonTipClicked -= (DataContext as MainWindowViewModel).OnOfferExistsBalloonClicked;
            notifyIcon.ShowBalloonTip(args.Title, args.Text, args.Icon);

            // Types other than Log and Offer show the balloon with no click handler.
            switch (args.Type)
            {
                case(OnShowBalloonEventArgs.BalloonType.Log):
                    notifyIcon.TrayBalloonTipClicked += (DataContext as MainWindowViewModel).OnLogBalloonClicked;
                    break;
                case(OnShowBalloonEventArgs.BalloonType.Offer):
                    notifyIcon.TrayBalloonTipClicked += (DataContext as MainWindowViewModel).OnOfferExistsBalloonClicked;
                    break;
            }
        }

        /// <summary>
        /// Detaches only the handler for the given type and leaves the other in place.
        /// </summary>
        private void UnsubscribeBalloon(object sender, OnShowBalloonEventArgs args)
        {
            switch (args.Type)
            {
                case (OnShowBalloonEventArgs.BalloonType.Log):
                    notifyIcon.TrayBalloonTipClicked -= (DataContext as MainWindowViewModel).OnLogBalloonClicked;
                    break;
                case (OnShowBalloonEventArgs.BalloonType.Offer):
                    notifyIcon.TrayBalloonTipClicked -= (DataContext as MainWindowViewModel).OnOfferExistsBalloonClicked;
                    break;
            }
        }



        [DllImport("User32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow([In] System.Runtime.InteropServices.HandleRef hWnd);

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Hidden at load so only the tray icon is visible; the window still handles messages
            // through the hook.
            WindowState = WindowState.Minimized;
            Visibility = Visibility.Hidden;

            HwndSource src = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            src.AddHook(WndProc);
        }

        private void NotifyIcon_OnTrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            if (TrayBaseApp.bTrayIsLocked)
            {
                return;
            }

            // The popup is placed against the icon that raised the click.
            TaskbarIcon notifyIcon = sender as TaskbarIcon;

            ContextMenu cm = FindResource("LeftMousePopup") as ContextMenu;

            cm.PlacementTarget = notifyIcon;

            cm.IsOpen = true;

            // The window is brought to the foreground together with the popup that just opened.
            SetForegroundWindow(new HandleRef(this, new WindowInteropHelper(this).Handle));
        }

        private void NotifyIcon_OnTrayContextMenuOpen(object sender, RoutedEventArgs e)
        {
            // Rebuilt on each open, so the menu reflects the device list at that moment.
            Model.FillICList();
        }

        private void NotifyIcon_OnPreviewTrayContextMenuOpen(object sender, RoutedEventArgs e)
        {
            if (TrayBaseApp.bTrayIsLocked)
            {
                // Marking the preview event handled stops the context menu from opening while a
                // modal prompt holds the lock.
                e.Handled = true;
            }
        }
    }
}
