using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DotNetCommon.Utils;
using DotNetCommon.Utils.AttachedBehaviours;

namespace DotNetCommon.View.Controls
{
    public partial class WindowTitle
    {
       //============开始 界面绑定属性=====================
       // Window图标
       public static DependencyProperty IcoVisibilityProperty = DependencyProperty.Register(
            "IcoVisibility", typeof(Visibility), typeof(WindowTitle), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty IcoWidthProperty =
         DependencyProperty.Register("IcoWidth", typeof(double?), typeof(WindowTitle), new PropertyMetadata(null));

        public static readonly DependencyProperty IcoHeightProperty =
            DependencyProperty.Register("IcoHeight", typeof (double?), typeof (WindowTitle), new PropertyMetadata(null));

        //Window图标显示与否
        public Visibility IcoVisibility
        {
            get { return (Visibility)GetValue(IcoVisibilityProperty); }
            set { SetValue(IcoVisibilityProperty, value); }
        }
       
        public double? IcoWidth
        {
            get { return (double?)GetValue(IcoWidthProperty); }
            set { SetValue(IcoWidthProperty, value); }
        }
        
        public double? IcoHeight
        {
            get { return (double?)GetValue(IcoHeightProperty); }
            set { SetValue(IcoHeightProperty, value); }
        }
        //============结束 界面绑定属性=====================
        private Window _hostWindow;

        public WindowTitle()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        //==============以下是窗体拖动作用的实现
        #region Move
		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // get the window for which this title bar will be displayed
            _hostWindow = VisualTreeHelperExt.FindParent<Window>(this.Parent);
            // set the image to the window icon.
            Image header = Template.FindName("WindowTitleIcon", this) as Image;
            // The icon is shown only if the template defines an Image named WindowTitleIcon.
            if (header != null)
                header.Source = _hostWindow.Icon;

            // Hooked on Loaded rather than in the constructor because every handler uses
            // _hostWindow. MouseDown fires for any button, so the handler checks the left button
            // itself.
            this.MouseDown += Header_MouseLeftButtonDown;
            this.MouseMove += Header_MouseMove;
            this.MouseDoubleClick += OnMouseDoubleClick;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {  
            // Double-click maximizes or restores only when the host window allows resizing.
            if (!CustomResizeBorderBehaviour.GetAllowResize(_hostWindow))
            {
                return;
            }
            SwitchState();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (mouseButtonEventArgs.LeftButton == MouseButtonState.Pressed)
                _hostWindow.DragMove();
        }

        // If the window is maximized, set it back to normal. This code here allows the window
        // to follow its header when being dragged in its maximized state
        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (_hostWindow.WindowState == WindowState.Maximized && e.LeftButton == MouseButtonState.Pressed)
            {
                // get the position of the mouse on the screen, in the same units as the window's Left
                var mousePosition = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(PointToScreen(e.GetPosition(this)));
                var previousWindowWidth = _hostWindow.RestoreBounds.Width;
                // set the window to 0,0 so the restored size will be placed at the top left of the screen, before starting the drag.
                var newWindowLeft = mousePosition.X - previousWindowWidth / 2;
                // Centers the restored width under the cursor, on whichever monitor it is. For
                // example, cursor X 300 and restored width 800 give 300 - 400 = -100, which clamps
                // to the left edge of the virtual screen (0 when the primary monitor is leftmost).
                // Both clamps use the virtual screen, which spans all monitors.
                if (newWindowLeft < SystemParameters.VirtualScreenLeft)
                {
                    newWindowLeft = SystemParameters.VirtualScreenLeft;
                }
                else if (newWindowLeft + previousWindowWidth > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
                {
                    newWindowLeft = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - previousWindowWidth;
                }

                // Left and Top are set before leaving Maximized so the restored window appears at
                // this spot. DragMove then continues the same press.
                _hostWindow.Left = newWindowLeft;
                _hostWindow.Top = 0;
                _hostWindow.WindowState = WindowState.Normal;
                _hostWindow.DragMove();
            }
        }

        private void SwitchState()
        {
            // Minimized is left unchanged.
            switch (_hostWindow.WindowState)
            {
                case WindowState.Normal:
                    _hostWindow.WindowState = WindowState.Maximized;
                    break;
                case WindowState.Maximized:
                    _hostWindow.WindowState = WindowState.Normal;
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
