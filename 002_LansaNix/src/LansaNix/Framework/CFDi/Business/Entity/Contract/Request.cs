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
    public class Request
    {
        

    }
}
