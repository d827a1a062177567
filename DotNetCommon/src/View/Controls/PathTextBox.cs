/*
 * Path text box that sets the base class's RestrictedSymbols to FolderPathRestriction and also
 * limits where a colon may go.
 */
using System.Windows;

namespace DotNetCommon.View.Controls
{
    public class PathTextBox : BlackListCharactersTextBox
    {
        public static readonly DependencyProperty IsFileNameAllowedProperty = DependencyProperty.Register("IsFileNameAllowed", typeof (bool), typeof (PathTextBox), new PropertyMetadata(false));

        public bool IsFileNameAllowed
        {
            get { return (bool) GetValue(IsFileNameAllowedProperty); }
            set { SetValue(IsFileNameAllowedProperty, value); }
        }

        public static readonly DependencyProperty IsFolderPathAllowedProperty = DependencyProperty.Register("IsFolderPathAllowed", typeof(bool), typeof(PathTextBox), new PropertyMetadata(false));
        public const string FolderPathRestriction = "*?\"<>|/";

        public bool IsFolderPathAllowed
        {
            get { return (bool) GetValue(IsFolderPathAllowedProperty); }
            set { SetValue(IsFolderPathAllowedProperty, value); }
        }

        public PathTextBox()
        {
            // Backslash and colon are not in this list; colon placement is handled separately in
            // IsAllowed.
            RestrictedSymbols = FolderPathRestriction;
        }

        protected override bool IsAllowed(char c, int? position = default(int?))
        {
            // position is where the character would go; without one, the colon rule is skipped.
            // Example: with Text "C:\dir", a colon the base allows is kept at position 1 but
            // rejected at position 4. With Text "C", it passes at any position.
            bool isAllowed = base.IsAllowed(c, position);

            // При тексте длиннее двух символов двоеточие допускается только во второй позиции
            if (isAllowed && position.HasValue && c == ':' && Text.Length > 2 && position != 1)
            {
                return false;
            }

            return isAllowed;
        }
    }
}
