using System.Windows;

namespace DotNetCommon.Utils.AttachedBehaviours
{
    /// <summary>
    /// Tells the custom title and resizing border of a borderless window whether it may be resized.
    /// </summary>
    public static class CustomResizeBorderBehaviour
    {
        public static readonly DependencyProperty AllowResizeProperty = DependencyProperty.RegisterAttached(
            "AllowResize", typeof(bool), typeof(CustomResizeBorderBehaviour), new PropertyMetadata(true));

        public static bool GetAllowResize(DependencyObject element)
        {
            return (bool)element.GetValue(AllowResizeProperty);
        }
    }
}
