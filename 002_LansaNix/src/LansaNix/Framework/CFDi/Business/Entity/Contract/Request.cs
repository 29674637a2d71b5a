/*
 * Empty base contract whose KnownType list lets DataContract serialization accept the listed
 * request subtypes, such as CFDiRequestV3, where a Request is declared.
 */
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    [KnownType(typeof(CFDiRequest))]
    [KnownType(typeof(CFDiTimbradoRequest))]
    [KnownType(typeof(ActivationRequest))]
    [KnownType(typeof(CFDiCancelacionNuevoEsquemaRequest))]
    [DataContract]
    [KnownType(typeof(CFDiRequestV2))]
    [KnownType(typeof(CFDiExtraRequest))]
    [KnownType(typeof(CFDiRequestV3))]
    [KnownType(typeof(CFDiRequestV4))]
    [KnownType(typeof(CFDiCancelacionRequest))]
    [KnownType(typeof(ConsultaReactivacionUUIDRequest))]
    public class Request
    {
        

    }
}
