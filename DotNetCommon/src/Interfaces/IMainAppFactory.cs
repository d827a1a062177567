/*
 * Factory contract whose single method returns a BaseApp.
 */
using System.Windows; 

namespace DotNetCommon.Interfaces
{
    public interface IMainAppFactory
    {
        BaseApp CreateMainApp();       
    }
}
