using System.Windows;
using ToastNotificationControl.ViewModels;

namespace ToastNotificationControl.Views
{
    /// <summary>
    /// Shown in the bottom right corner of the work area while there are toasts, hidden without.
    /// </summary>
    public partial class ToastContainerWindow : Window
    {
        public ToastContainerWindow(ContainerWindowVM model)
        {
            InitializeComponent();
            DataContext = model;
            model.Tasks.CollectionChanged += (sender, e) =>
            {
                if (model.Tasks.Count == 0)
                    Hide();
                else if (!IsVisible)
                    Show();
            };
            SizeChanged += (sender, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight;
            };
        }
    }
}
