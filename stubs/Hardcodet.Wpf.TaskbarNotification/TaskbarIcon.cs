// Stand-in for the tray icon control: H.NotifyIcon's TaskbarIcon with the balloon call the tray makes.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, (NotificationIcon)symbol);
        }
    }
}
