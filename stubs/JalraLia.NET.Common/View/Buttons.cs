// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): the buttons the dialogs' XAML names.
using System.Windows.Controls;

namespace JalraLia.NET.Common.View.Controls.Buttons
{
    public class RecolorableImageButton : Button
    {
    }

    public class UacButton : Button
    {
    }
}
