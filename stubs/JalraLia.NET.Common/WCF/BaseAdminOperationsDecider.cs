// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): starts the elevated helper program and talks to it over a named pipe.
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using JalraLia.NET.Common.AdminRightsFeatures;
using JalraLia.NET.Common.Interfaces;

namespace JalraLia.NET.Common.WCF
{
    // TProxy: the helper's pipe contract; TService: the in-process service used when already elevated.
    public abstract class BaseAdminOperationsDecider<TProxy, TService> where TProxy : class, IInterProcessCommunicationServiceWCF
    {
        protected TProxy pipeProxy;
        protected DuplexChannelFactory<TProxy> pipeFactory;
        protected TService adminOperationsService;

        protected abstract string UacHelperApplicationName { get; }
        protected abstract string UacHelperApplicationMutex { get; }
        protected abstract string UacHelperPipeName { get; }

        // Builds pipeFactory for UacHelperPipeName and clears PipeProxy.
        public abstract void RecreateFactory();

        public bool IsAdminRigts
        {
            get { return UACHelper.IsAdministrator; }
        }

        // The open channel to the helper; a faulted or closed one is replaced.
        public TProxy PipeProxy
        {
            get
            {
                IClientChannel channel = pipeProxy as IClientChannel;
                if (pipeProxy == null || channel.State == CommunicationState.Faulted || channel.State == CommunicationState.Closed)
                {
                    if (channel != null && channel.State == CommunicationState.Closed)
                        channel.Dispose();
                    if (pipeFactory == null)
                        RecreateFactory();
                    pipeProxy = pipeFactory.CreateChannel();
                }
                ((IClientChannel)pipeProxy).OperationTimeout = TimeSpan.FromMinutes(10);
                return pipeProxy;
            }
            set { pipeProxy = value; }
        }

        // Up to five tries one second apart, as a helper just started may not listen yet.
        public bool Ping()
        {
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    return PipeProxy.Ping();
                }
                catch (Exception)
                {
                }
                Thread.Sleep(1000);
            }
            return false;
        }

        // True when the helper runs (its mutex exists) or was started in pipe mode.
        protected bool StartWCFService()
        {
            try
            {
                Mutex.OpenExisting(UacHelperApplicationMutex).Dispose();
                return true;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UacHelperApplicationName), "wcfMode"));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
