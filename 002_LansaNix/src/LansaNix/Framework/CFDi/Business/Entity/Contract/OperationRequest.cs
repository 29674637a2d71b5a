using System;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Encabezado de cada llamada a InvokeProcess: la acción, las credenciales y la versión de la
    /// petición (1 a 4, igual a la del tipo de Request que se envía).
    /// </summary>
    [DataContract]
    public class OperationHeader
    {
        [DataMember(IsRequired = true)]
        public Operacion Action { get; set; }

        [DataMember]
        public DateTime DateOperation { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string PasswordEncoded { get; set; }

        [DataMember]
        public int Version { get; set; }
    }

    /// <summary>
    /// Mensaje de entrada del servicio: encabezado más los datos de la petición.
    /// </summary>
    [DataContract]
    public class OperationRequest
    {
        [DataMember(IsRequired = true)]
        public OperationHeader DataOperation { get; set; }

        [DataMember]
        public Request RequestData { get; set; }
    }

    /// <summary>
    /// Mensaje de salida del servicio; Result es un ErrorResponse cuando la operación falla.
    /// </summary>
    [DataContract]
    public class OperationResponse
    {
        [DataMember]
        public OperationResult Result { get; set; }
    }
}
