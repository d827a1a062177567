/*
 * Forwards mouse events from the border's elements to a WindowResizer built for HostWindow.
 * Hovering shows a resize cursor and pressing resizes, both only when CustomResizeBorderBehaviour
 * allows resizing on that window. Resetting the cursor and dragging are always forwarded.
 */
using System.Windows;
using System.Windows.Input;
using DotNetCommon.Utils.AttachedBehaviours;

namespace DotNetCommon.View.Controls.WindowResizing
{
    public partial class ResizingBorder
    {
        public static readonly DependencyProperty HostWindowProperty = DependencyProperty.Register(
       "HostWindow", typeof (Window), typeof (ResizingBorder), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// This runs on every HostWindow change and replaces the resizer. _windowResizer stays null
        /// until HostWindow is set, so the mouse handlers need HostWindow first.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ResizingBorder)._windowResizer = new WindowResizer((dependencyObject as ResizingBorder).HostWindow);
        }

        public Window HostWindow
        {
            get { return (Window) GetValue(HostWindowProperty); }
            set { SetValue(HostWindowProperty, value); }
        }

        private WindowResizer _windowResizer;
        public ResizingBorder()
        {
            InitializeComponent();
        }

        private void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            if (!CustomResizeBorderBehaviour.GetAllowResize(HostWindow))
            {
                return;
            }
            _windowResizer.displayResizeCursor(sender);
        }

        /// <summary>
        /// Neither ResetCursor nor Drag checks AllowResize, so a window that disallows resizing can
        /// still be dragged through this border.
        /// </summary>
        private void ResetCursor(object sender, MouseEventArgs e)
        {
            _windowResizer.resetCursor();
        }

        private void Resize(object sender, MouseButtonEventArgs e)
        {

            if (!CustomResizeBorderBehaviour.GetAllowResize(HostWindow))
            {
                return;
            }
            _windowResizer.resizeWindow(sender);
        }

        private void Drag(object sender, MouseButtonEventArgs e)
        {
            _windowResizer.dragWindow();
        }
    }
}
