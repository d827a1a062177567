// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): the application base, which sets up localization at startup.
using System.Windows;

namespace JalraLia.NET.Common.DSBaseApp
{
    public abstract class DSBaseApplication : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            InitLocalization();
            base.OnStartup(e);
        }

        protected virtual void InitLocalization()
        {
        }
    }
}
