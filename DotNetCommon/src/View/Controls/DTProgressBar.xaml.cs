/*
 * Extends the progress bar with two dependency properties, FillBrush and CornerRadius, that its
 * XAML and styles can bind to; neither has a change callback, so setting one only stores the value
 * for bindings to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DotNetCommon.View.Controls
{
    /// <summary>
    /// Interaction logic for DTProgressBar.xaml
    /// </summary>
    public partial class DTProgressBar : ProgressBar
    {
        public DTProgressBar()
        {
            InitializeComponent();
        }
        
        public Brush FillBrush
        {
            get { return (Brush)GetValue(FillBrushProperty); }
            set { SetValue(FillBrushProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so no fill brush applies until one is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty FillBrushProperty =
            DependencyProperty.Register("FillBrush", typeof(Brush), typeof(DTProgressBar), new PropertyMetadata(null));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DTProgressBar), new PropertyMetadata(new CornerRadius()));
    }
}
