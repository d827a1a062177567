using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace DotNetCommon.View.Controls.WindowResizing
{
    /// <summary>
    /// Resizes a borderless window from grip elements whose Tag names the edge or corner they sit on
    /// (Left, Right, Top, TopLeft, TopRight, Bottom, BottomLeft, BottomRight).
    /// </summary>
    public class WindowResizer
    {
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;

        /// <summary>
        /// The values are the WMSZ_ edge numbers that SC_SIZE takes.
        /// </summary>
        private enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private readonly Window _window;

        public WindowResizer(Window window)
        {
            _window = window;
        }

        public void displayResizeCursor(object sender)
        {
            switch (GetDirection(sender))
            {
                case ResizeDirection.Left:
                case ResizeDirection.Right:
                    _window.Cursor = Cursors.SizeWE;
                    break;
                case ResizeDirection.Top:
                case ResizeDirection.Bottom:
                    _window.Cursor = Cursors.SizeNS;
                    break;
                case ResizeDirection.TopLeft:
                case ResizeDirection.BottomRight:
                    _window.Cursor = Cursors.SizeNWSE;
                    break;
                case ResizeDirection.TopRight:
                case ResizeDirection.BottomLeft:
                    _window.Cursor = Cursors.SizeNESW;
                    break;
            }
        }

        public void resetCursor()
        {
            _window.Cursor = null;
        }

        /// <summary>
        /// Hands the resize to the system's sizing loop, which follows the mouse until the button is
        /// released.
        /// </summary>
        public void resizeWindow(object sender)
        {
            ResizeDirection? direction = GetDirection(sender);
            if (direction == null)
            {
                return;
            }
            IntPtr handle = new WindowInteropHelper(_window).Handle;
            SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)direction.Value), IntPtr.Zero);
        }

        public void dragWindow()
        {
            _window.DragMove();
        }

        private static ResizeDirection? GetDirection(object sender)
        {
            ResizeDirection direction;
            string tag = (sender as FrameworkElement)?.Tag as string;
            if (Enum.TryParse(tag, out direction))
            {
                return direction;
            }
            return null;
        }
    }
}
