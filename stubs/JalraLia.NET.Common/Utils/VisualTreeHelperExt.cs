// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): visual tree hit testing.
using System.Windows;
using System.Windows.Controls;

namespace JalraLia.NET.Common.Utils
{
    public static class VisualTreeHelperExt
    {
        // The item container under the point, or null over empty space.
        public static DependencyObject HitTestTreeViewItem(ItemsControl control, Point point)
        {
            DependencyObject hit = control.InputHitTest(point) as DependencyObject;
            return hit == null ? null : ItemsControl.ContainerFromElement(control, hit);
        }
    }
}
