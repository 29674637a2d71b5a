// Stand-in for the WcfContrib client library, which no package registry serves. It holds only what
// the engine (001) calls: a client channel built from a named endpoint of the host program's
// .config, over System.ServiceModel's ChannelFactory.
using System;
using System.ServiceModel;

namespace WcfContrib.Client
{
    /// <summary>
    /// How the client manages its channel. Faulted and CommunicationFaulted replace a channel that
    /// has faulted with a new one before it is handed out again.
    /// </summary>
    [Flags]
    public enum ChannelManageOptions
    {
        Faulted = 1,
        CommunicationFaulted = 2
    }

    /// <summary>
    /// Base of a typed client: TClient is the derived client, TChannel the service contract.
    /// </summary>
    public abstract class ClientChannel<TClient, TChannel> : IDisposable
        where TClient : ClientChannel<TClient, TChannel>
        where TChannel : class
    {
        private readonly ChannelFactory<TChannel> factory;
        private readonly ChannelManageOptions options;
        private TChannel channel;

        protected ClientChannel(string endpointConfigurationName, ChannelManageOptions options)
        {
            this.factory = new ChannelFactory<TChannel>(endpointConfigurationName);
            this.options = options;
        }

        /// <summary>
        /// The channel to the service, created on first use and again after a fault when the
        /// options ask for it.
        /// </summary>
        public TChannel Channel
        {
            get
            {
                ICommunicationObject current = channel as ICommunicationObject;
                bool faulted = current != null && current.State == CommunicationState.Faulted;
                if (faulted && (options & (ChannelManageOptions.Faulted | ChannelManageOptions.CommunicationFaulted)) != 0)
                {
                    current.Abort();
                    channel = null;
                }
                if (channel == null)
                    channel = factory.CreateChannel();
                return channel;
            }
        }

        public void Dispose()
        {
            ICommunicationObject current = channel as ICommunicationObject;
            if (current != null)
            {
                if (current.State == CommunicationState.Faulted) current.Abort(); else current.Close();
            }
            factory.Abort();
        }
    }
}
