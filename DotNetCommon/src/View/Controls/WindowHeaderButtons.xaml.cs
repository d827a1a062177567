/*
 * Supplies the minimize, maximize/restore and close buttons for a custom window header. The click
 * handlers change or close the Window found above this control in the visual tree. Two read-only
 * icon properties switch between maximize and restore images according to that window's state. The
 * window and the four icons are looked up only on Loaded, so every member that reads _hostWindow
 * needs Loaded to have run first. Each host window's StateChanged calls
 * EventAggregator.FireWindowStateChanged. This control raises PropertyChanged for both icon
 * properties whenever EventAggregator.OnWindowStateChanged fires, so bound images follow the
 * state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DotNetCommon.Utils;

namespace DotNetCommon.View.Controls
{
    public partial class WindowHeaderButtons : INotifyPropertyChanged
    {
       //============开始 界面绑定属性=====================
        private Window _hostWindow   ;
        /// <summary>
        /// The restore icons are shown on the maximize button whenever the window is not Normal.
        /// Each icon field is null if its resource key is missing or the resource is not an
        /// ImageSource.
        /// </summary>
        private ImageSource _normalizeIcoDefault;
        private ImageSource _normalizeIcoHover;
        /// <summary>
        /// The maximize icons are shown only while the window is Normal.
        /// </summary>
        private ImageSource _maximizeIcoDefault;
        private ImageSource _maximizeIcoHover;

        /// <summary>
        /// Each of the three visibility properties defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty VisibilityMinimizeButtonProperty =
            DependencyProperty.Register("VisibilityMinimizeButton", typeof(Visibility), typeof(WindowHeaderButtons), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty VisibilityMaximizeButtonProperty =
            DependencyProperty.Register("VisibilityMaximizeButton", typeof(Visibility), typeof(WindowHeaderButtons), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty VisibilityCloseButtonProperty =
            DependencyProperty.Register("VisibilityCloseButton", typeof(Visibility), typeof(WindowHeaderButtons), new UIPropertyMetadata(Visibility.Visible));

        public Visibility VisibilityMinimizeButton
        {
            get { return (Visibility)GetValue(VisibilityMinimizeButtonProperty); }
            set { SetValue(VisibilityMinimizeButtonProperty, value); }
        }

        public Visibility VisibilityMaximizeButton
        {
            get { return (Visibility)GetValue(VisibilityMaximizeButtonProperty); }
            set { SetValue(VisibilityMaximizeButtonProperty, value); }
        }


        public Visibility VisibilityCloseButton
        {
            get { return (Visibility)GetValue(VisibilityCloseButtonProperty); }
            set { SetValue(VisibilityCloseButtonProperty, value); }
        }

        /// <summary>
        /// Any state other than Normal, Minimized as well as Maximized, yields the restore icon.
        /// For example, Normal gives _maximizeIcoDefault and Maximized gives _normalizeIcoDefault.
        /// </summary>
        public ImageSource MaximizeIcoDefault
        {
            get
            {
                if (_hostWindow.WindowState == WindowState.Normal)
                {
                    return _maximizeIcoDefault;
                }              
                return _normalizeIcoDefault;
            }
        }

        public ImageSource MaximizeIcoHover
        {
            get
            {
                if (_hostWindow.WindowState == WindowState.Normal)
                {
                    return _maximizeIcoHover;
                }
                return _normalizeIcoHover;
            }
        }
        //============结束 界面绑定属性=====================

        public WindowHeaderButtons()
        {
            InitializeComponent();
            // Register the Loaded event handler
            this.Loaded += WindowHeaderButtons_Loaded;
            //订阅窗体状态变化事件用于更新界面
            EventAggregator.OnWindowStateChanged += OnWindowStateChanged;
        }

        /// <summary>
        /// Both icon getters compute their value from the window state on each read, so raising
        /// PropertyChanged is what makes bindings fetch the other icon.
        /// </summary>
        private void OnWindowStateChanged()
        {
            OnPropertyChanged("MaximizeIcoDefault");
            OnPropertyChanged("MaximizeIcoHover");
        }

        // Event handler for the Loaded event
        private void WindowHeaderButtons_Loaded(object sender, RoutedEventArgs e)
        {
            _hostWindow = VisualTreeHelperExt.FindParent<Window>(this);
            _hostWindow.StateChanged += (o, args) => EventAggregator.FireWindowStateChanged();
            // The static event would otherwise keep this control and its window alive after the
            // window closes.
            _hostWindow.Closed += (o, args) => EventAggregator.OnWindowStateChanged -= OnWindowStateChanged;
            //三个按钮共用的图标资源
            _normalizeIcoDefault = Application.Current.TryFindResource("IcoNormalizeDefault") as ImageSource;
            _normalizeIcoHover = Application.Current.TryFindResource("IcoNormalizeHover") as ImageSource;
            _maximizeIcoDefault = Application.Current.TryFindResource("IcoMaximizeDefault") as ImageSource;
            _maximizeIcoHover = Application.Current.TryFindResource("IcoMaximizeHover") as ImageSource;
            // This is set last, after the icon fields are filled, so bindings evaluated against
            // this control find the icons already loaded.
            DataContext = this;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _hostWindow.Close();
        }


        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            _hostWindow.WindowState = WindowState.Minimized;
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            MaximizeNormalize();
        }

        private void MaximizeNormalize()
        {
            // The button toggles only between Maximized and Normal, so a Minimized window is left
            // unchanged.
            if (_hostWindow.WindowState == WindowState.Maximized)
            {
                _hostWindow.WindowState = WindowState.Normal;
            }
            else if (_hostWindow.WindowState == WindowState.Normal)
            {
                _hostWindow.WindowState = WindowState.Maximized;
            }
        }
        //界面属性和方法声明
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
