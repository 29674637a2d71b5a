/*
 * Typed client channel for the IServicioElectronicos contract, bound to the configured endpoint
 * named PSServiceUrl.
 */
using System;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;
using System.ServiceModel;
using WcfContrib.Client;

namespace LansaNix.Framework.CFDi.Engine.Client
{
    internal class ServiciosElectronicClient : ClientChannel<ServiciosElectronicClient, IServicioElectronicos>
    {
        /// <summary>
        /// Endpoint configuration name that every constructor passes to the base channel.
        /// </summary>
        private const String DefaultEndPointName = "PSServiceUrl";

        /// <summary>
        /// Default options ask the base channel to handle both faulted and communication-faulted
        /// states.
        /// </summary>
        public ServiciosElectronicClient()
            : base(DefaultEndPointName, ChannelManageOptions.CommunicationFaulted | ChannelManageOptions.Faulted) { }

        public ServiciosElectronicClient(ChannelManageOptions options)
            : base(DefaultEndPointName, options) { }

        public ServiciosElectronicClient(String Version)
            : base(DefaultEndPointName, ChannelManageOptions.CommunicationFaulted | ChannelManageOptions.Faulted) { }
    }
}
