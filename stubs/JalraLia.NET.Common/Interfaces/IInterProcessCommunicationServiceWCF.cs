// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): the base contract of a helper process's pipe service.
using System.ServiceModel;

namespace JalraLia.NET.Common.Interfaces
{
    [ServiceContract]
    public interface IInterProcessCommunicationServiceWCF
    {
        [OperationContract]
        bool Ping();
    }
}
