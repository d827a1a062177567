using System.Windows.Input;

namespace DotNetCommon.View.Controls
{
    /// <summary>
    /// Accepts every character except those in RestrictedSymbols.
    /// </summary>
    public class BlackListCharactersTextBox : BaseRestrictingTextBox
    {
        public string RestrictedSymbols { get; set; } = "";

        protected override bool IsAllowed(char c, int? position = null)
        {
            return RestrictedSymbols.IndexOf(c) < 0;
        }

        /// <summary>
        /// Character keys are left to the text check; only Space, which raises no text input, is
        /// checked here.
        /// </summary>
        protected override bool IsAllowed(Key k)
        {
            return k != Key.Space || IsAllowed(' ', SelectionStart);
        }
    }
}
