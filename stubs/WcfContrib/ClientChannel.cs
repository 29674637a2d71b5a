// Stand-in for the WcfContrib client library, which no package registry serves. It holds only what
// the engine (001) calls: a client channel built from a named endpoint of the host program's
// .config, over System.ServiceModel's ChannelFactory.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Threading;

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
    /// Base of a typed client: TClient is the derived client, TChannel the service contract. The
    /// clients of one endpoint share one open channel, so that each call does not leave a
    /// connection behind.
    /// </summary>
    public abstract class ClientChannel<TClient, TChannel>
        where TClient : ClientChannel<TClient, TChannel>
        where TChannel : class
    {
        private static readonly Dictionary<string, TChannel> Channels = new Dictionary<string, TChannel>();
        private readonly string endpointConfigurationName;
        private readonly ChannelManageOptions options;

        protected ClientChannel(string endpointConfigurationName, ChannelManageOptions options)
        {
            this.endpointConfigurationName = endpointConfigurationName;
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
                lock (Channels)
                {
                    TChannel channel;
                    Channels.TryGetValue(endpointConfigurationName, out channel);
                    ICommunicationObject current = channel as ICommunicationObject;
                    bool faulted = current != null && current.State == CommunicationState.Faulted;
                    if (faulted && (options & (ChannelManageOptions.Faulted | ChannelManageOptions.CommunicationFaulted)) != 0)
                    {
                        current.Abort();
                        channel = null;
                    }
                    if (channel == null)
                        Channels[endpointConfigurationName] = channel = new ChannelFactory<TChannel>(endpointConfigurationName).CreateChannel();
                    return (TChannel)new SinContexto(channel).GetTransparentProxy();
                }
            }
        }

        /// <summary>
        /// Runs each call on the channel without the caller's SynchronizationContext: under Mono a
        /// synchronous call made from a WinForms thread may otherwise wait for a reply that is
        /// posted to that same, blocked, thread.
        /// </summary>
        private sealed class SinContexto : RealProxy
        {
            private readonly TChannel inner;

            public SinContexto(TChannel inner) : base(typeof(TChannel))
            {
                this.inner = inner;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                SynchronizationContext context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    object result = call.MethodBase.Invoke(inner, call.Args);
                    return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                }
            }
        }
    }
}
