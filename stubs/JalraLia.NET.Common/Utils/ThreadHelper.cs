// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): runs work on the application's UI thread.
using System;
using System.Windows;

namespace JalraLia.NET.Common.Utils
{
    public static class ThreadHelper
    {
        public static void ExecuteInMainDispatcher(Action action, bool wait = false)
        {
            if (wait)
                Application.Current.Dispatcher.Invoke(action);
            else
                Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
