/*
 * Plain window variant: after load, it attaches the base WndProc hook to its native window handle
 * to receive the registered messages.
 */
using System.Windows;
using System.Windows.Threading;
using DotNetCommon.Utils;
using DTAgent.ViewModels;
using System.Windows.Interop;
using DTAgent.App;

namespace DTAgent.Views
{
    public partial class MainWindow : DTAgentBaseMainWindow
    {
        public MainWindow()
        {
            Loaded += OnLoaded;
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Done in Loaded because the native handle exists only after the window has been
            // created.
            HwndSource src = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            src.AddHook(WndProc);
        }

    }
}
