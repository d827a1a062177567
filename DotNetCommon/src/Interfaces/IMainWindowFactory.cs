/*
 * Factory contract whose single method returns a BaseMainWindow.
 */
using System.Windows; 


namespace DotNetCommon.Interfaces
{
   public  interface IMainWindowFactory
    {
        BaseMainWindow CreateMainWindow();       
    }
}
