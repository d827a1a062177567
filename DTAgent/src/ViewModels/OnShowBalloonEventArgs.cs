using System;
using Hardcodet.Wpf.TaskbarNotification;

namespace DTAgent.ViewModels
{
    /// <summary>
    /// A balloon the tray icon shows; its type decides what a click on it opens.
    /// </summary>
    public class OnShowBalloonEventArgs : EventArgs
    {
        public enum BalloonType
        {
            Log,
            Offer
        }

        public OnShowBalloonEventArgs(string text, BalloonType type, string title, BalloonIcon icon)
        {
            Text = text;
            Type = type;
            Title = title;
            Icon = icon;
        }

        public string Text { get; }
        public BalloonType Type { get; }
        public string Title { get; }
        public BalloonIcon Icon { get; }
    }
}
