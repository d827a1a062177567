/*
 * Attached properties for the WPF WebBrowser: Html renders a string in the control, and
 * IsAutoHeight resizes the control to fit its content. Turning IsAutoHeight on sets a starting
 * height and hooks Navigated. Each navigation then tries to size the control, falling back to
 * LoadCompleted and then Loaded while the document is not yet measurable. Turning it off gives
 * height back to layout and removes the navigation handlers. Sizing also zooms the page by the
 * main window's device scale.
 */
using System;
using System.Windows;

namespace DotNetCommon.Utils
{
    using System.Windows.Controls;

    public static class BrowserBehavior
    {
        /// <summary>
        /// The change callback renders each new value at once; it does nothing on objects that are
        /// not a WebBrowser.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty =
        DependencyProperty.RegisterAttached(
        "Html", typeof(string), typeof(BrowserBehavior), new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static String GetHtml(WebBrowser d)
        {
            return (String)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, String value)
        {
            d.SetValue(HtmlProperty, value);
        }


        static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser wb = d as WebBrowser;
            if (wb != null)
            {
                // Null or empty input loads a minimal empty document, so the previous page is
                // replaced rather than left showing.
                if (e.NewValue == null || (e.NewValue as String) == "")
                {
                    wb.NavigateToString("<html/>");
                    return;
                }
                
                wb.NavigateToString(e.NewValue as String);
            }
        }

        /// <summary>
        /// Defaults to false, so handlers are only attached once it is explicitly set to true.
        /// </summary>
        public static readonly DependencyProperty IsAutoHeightProperty =
            DependencyProperty.RegisterAttached("IsAutoHeight", typeof(bool), typeof(BrowserBehavior), new PropertyMetadata(false, OnIsAutoHeightChanged));

        public static void SetIsAutoHeight(DependencyObject element, bool value)
        {
            element.SetValue(IsAutoHeightProperty, value);
        }
        public static bool GetIsAutoHeight(DependencyObject element)
        {
            return (bool)element.GetValue(IsAutoHeightProperty);
        }

        private static void OnIsAutoHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser wb = d as WebBrowser;
            if (wb != null)
            {
                if (e.NewValue is bool && (bool)e.NewValue == true)
                {
                    wb.Height = 250; // to make sure some size
                    wb.Navigated += WbOnNavigated;
                }
                else
                {
                    // NaN gives height back to layout, and removing the handlers stops later
                    // navigations from resizing.
                    wb.Height = Double.NaN;
                    wb.Navigated -= WbOnNavigated;
                    wb.LoadCompleted -= WbOnLoadCompleted;
                }
            }
        }

        /// <summary>
        /// Runs after every navigation while auto height is on, and defers to LoadCompleted when
        /// the document cannot be measured yet.
        /// </summary>
        private static void WbOnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;
            if (wb != null)
            {
                if (!AutoSizeBrowser(wb))
                {
                    wb.LoadCompleted += WbOnLoadCompleted;
                }
            }
        }

        private static void WbOnLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;
            if (wb != null)
            {
                // The handler is added again by the next navigation that needs it, so it is
                // removed here whether sizing works or not.
                wb.LoadCompleted -= WbOnLoadCompleted;
                if (!AutoSizeBrowser(wb))
                {
                    // If sizing fails again, make one last attempt when the control is loaded.
                    wb.Loaded += WbOnLoaded;
                }
            }
        }

        /// <summary>
        /// This is the last attempt, so its result is ignored and the handler is removed.
        /// </summary>
        private static void WbOnLoaded(object sender, RoutedEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;
            if (wb != null)
            {
                AutoSizeBrowser(wb);
                wb.Loaded -= WbOnLoaded;
            }
        }

        /// <summary>
        /// Returns false without changing anything when the document, body or scroll sizes are
        /// unavailable, which tells callers to retry on a later event.
        /// </summary>
        private static bool AutoSizeBrowser(WebBrowser wb)
        {
            if (wb == null)
                return false;
            dynamic dom = wb.Document; // IHTMLDocument2
            if (dom == null)
                return false;
            dynamic body = dom.body; // IHTMLBodyElement
            if (body == null)
                return false;
            dynamic scrollHeight = body.scrollHeight;
            if (scrollHeight == null)
                return false;
            dynamic scrollWidth = body.scrollWidth;
            if (scrollWidth == null)
                return false;

            // Zoom stays at 1 when the main window has no presentation source or composition
            // target.
            double dpi = 1;
            double dpiaspect = 1;
            PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
            if (source != null)
            {
                if (source.CompositionTarget != null)
                {
                    var trnsformToDevice = source.CompositionTarget.TransformToDevice;
                    dpi = source.CompositionTarget.TransformToDevice.M11;
                }
            }

            // For example, a device scale of 1.25 gives a zoom of 1.3.
            dpi = dpi + 0.05;
            dpiaspect = dpi;


            // The replace keeps the script valid in cultures that write decimals with a comma,
            // turning "1,3" into "1.3".
            dom.parentWindow.execScript("document.body.style.zoom=" + dpiaspect.ToString().Replace(",", ".") + ";");
            // Height is the body's scroll height, capped at 100 below the work area; for example,
            // 900 with a 740 work area gives 640.
            wb.Height = Math.Min(scrollHeight, (int)SystemParameters.WorkArea.Height - 100);
            return true;
        }
    }
}
