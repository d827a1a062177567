using System.Windows.Input;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Modifier keys as the keyboard reports them now, left or right key alike.
    /// </summary>
    public static class KeysState
    {
        public static bool IsShiftHold
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) != 0; }
        }

        public static bool IsCtrlHold
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) != 0; }
        }
    }
}
