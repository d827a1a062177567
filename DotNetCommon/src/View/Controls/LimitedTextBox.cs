/*
 * Restricts a text box to letters, digits, space and a fixed set of punctuation, checking both
 * typed characters and pressed keys. For a key, GetCharFromKey asks Windows which character the
 * key would produce under the current keyboard state and layout, and that character goes through
 * the same test as typed text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace DotNetCommon.View.Controls
{
    public class LimitedTextBox : BaseRestrictingTextBox
    {
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /*
         * https://msdn.microsoft.com/en-us/library/windows/desktop/ms646307(v=vs.85).aspx
         */
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// Translates the WPF key to a virtual key, reads the state of all 256 keys, maps the
        /// virtual key to a scan code and lets ToUnicode write into a two-character buffer. A
        /// result of -1 (dead key) or 0 (no translation) leaves the char as 0. A result of one or
        /// more returns only the first character.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {

            char ch = (char)0;

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    ch = stringBuilder[0];
                    break;
                default:
                    ch = stringBuilder[0];
                    break;
            }
            return ch;
        }

        protected override bool IsAllowed(char c, int? position = default(int?))
        {
            if (!(IsSpecialChar(c) || Char.IsLetterOrDigit(c)))
            {
                return false;
            }

            return true;
        }

        protected override bool IsAllowed(Key k)
        {
            // A key passes when the base class allows it, when it produces an allowed character,
            // or when it is Space.
            return base.IsAllowed(k) || this.AllowedKey(k) || k == Key.Space;
        }

        private bool AllowedKey(Key key)
        {
            // A key that produces no character yields char 0, which is neither a letter, a digit
            // nor a listed symbol, so it is rejected here.
            char c = GetCharFromKey(key);

            if (!(IsSpecialChar(c) || Char.IsLetterOrDigit(c)))
            {
                return false;
            }
            return true;
        }

        private bool IsSpecialChar(char c)
        {
            // Letters and digits are checked separately with Char.IsLetterOrDigit, which accepts
            // letters of any script.
            if (c == '+'
                || c == '-'
                || c == '*'
                || c == '?'
                || c == '!'
                || c == '\''
                || c == '"'
                || c == '.'
                || c == ','
                || c == ':'
                || c == '&'
                || c == '^'
                || c == '%'
                || c == '$'
                || c == '#' 
                || c == ' ')
                return true;

            return false;
        }
    }
}
