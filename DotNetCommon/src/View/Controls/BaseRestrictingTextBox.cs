using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DotNetCommon.View.Controls
{
    /// <summary>
    /// TextBox that refuses typed, pasted and key input its subclass does not allow. Space raises no
    /// text input, so keys are checked as well.
    /// </summary>
    public class BaseRestrictingTextBox : TextBox
    {
        public BaseRestrictingTextBox()
        {
            PreviewTextInput += OnPreviewTextInput;
            PreviewKeyDown += OnPreviewKeyDown;
            DataObject.AddPastingHandler(this, OnPasting);
        }

        protected virtual bool IsAllowed(char c, int? position = null)
        {
            return true;
        }

        /// <summary>
        /// Keys that type no character (editing, navigation, function keys) and shortcuts with Ctrl
        /// or Alt are allowed here; subclasses decide about the others.
        /// </summary>
        protected virtual bool IsAllowed(Key k)
        {
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) != 0)
            {
                return true;
            }
            return k == Key.Back || k == Key.Delete || k == Key.Tab || k == Key.Enter || k == Key.Escape
                || k == Key.Left || k == Key.Right || k == Key.Up || k == Key.Down || k == Key.Home || k == Key.End
                || k == Key.PageUp || k == Key.PageDown || k == Key.Insert
                || (k >= Key.F1 && k <= Key.F24)
                || k == Key.LeftShift || k == Key.RightShift || k == Key.LeftCtrl || k == Key.RightCtrl
                || k == Key.LeftAlt || k == Key.RightAlt || k == Key.System || k == Key.CapsLock
                || k == Key.ImeProcessed || k == Key.DeadCharProcessed;
        }

        private bool IsTextAllowed(string text, int position)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsAllowed(text[i], position + i))
                {
                    return false;
                }
            }
            return true;
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text, SelectionStart);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsAllowed(e.Key))
            {
                e.Handled = true;
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text == null || !IsTextAllowed(text, SelectionStart))
            {
                e.CancelCommand();
            }
        }
    }
}
