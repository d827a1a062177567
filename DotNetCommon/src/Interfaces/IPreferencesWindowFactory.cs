/*
 * Factory contract whose single method returns a WPF Window.
 */
using System.Windows; 

namespace DotNetCommon.Interfaces
{
    public interface IPreferencesWindowFactory
    {
        Window CreatePreferencesWindow();       
    }
}
