// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): base of a pipe service, with the context its callbacks are posted to.
using System.Threading;

namespace JalraLia.NET.Common.WCF
{
    public abstract class BaseInterProcessCommunicationServiceWCF
    {
        public static SynchronizationContext SynchronizationContext { get; set; }
    }
}
