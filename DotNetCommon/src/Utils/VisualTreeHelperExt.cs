using System.Windows;
using System.Windows.Media;

namespace DotNetCommon.Utils
{
    public static class VisualTreeHelperExt
    {
        /// <summary>
        /// The element itself or its nearest ancestor of type T, through the visual tree and, where an
        /// element has no visual parent, the logical one. Null when there is none.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            }
            return child as T;
        }

        /// <summary>
        /// Depth-first search of the visual children for an element of type T with the given name.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T;
                if (found == null || found.Name != childName)
                {
                    found = child.FindChild<T>(childName);
                }
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static HitTestResult HitTest(this Visual visual, Point point)
        {
            return VisualTreeHelper.HitTest(visual, point);
        }
    }
}
