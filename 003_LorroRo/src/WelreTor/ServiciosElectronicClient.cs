using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;
using WcfContrib.Client;

namespace WelreTor
{
    /// <summary>
    /// Represents a Service Client channel pool.
    /// </summary>
    public class ServiciosElectronicClient : ClientChannel<ServiciosElectronicClient, IServicioElectronicos>
    {
        /// <summary>
        /// The default endpoint name
        /// </summary>
        private const string DefaultEndPointName = "PSServiceUrl";

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiciosElectronicClient" /> class.
        /// </summary>
        public ServiciosElectronicClient() : base(DefaultEndPointName, ChannelManageOptions.AutoOpen | ChannelManageOptions.CloseAfterOperation)
        {

        }

        /// <summary>
        /// Initializes a new instance of the ClientChannel class.
        /// </summary>
        /// <param name="options">The options.</param>
        public ServiciosElectronicClient(ChannelManageOptions options) : base(DefaultEndPointName, options)
        {

        }
    }
}
