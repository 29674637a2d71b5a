namespace WelreTor.ServiciosElectronicos {
	[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContract(Namespace="http://services.contoso.example/cfdi/v1/", ConfigurationName="ServiciosElectronicos.ServiciosElectronicos")]
	public interface ServiciosElectronicos {
		[System.ServiceModel.OperationContractAttribute(Action="InvokeProcessRequest", ReplyAction="InvokeProcessResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequest))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV2))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoRequest))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.ActivationRequest))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionNuevoEsquemaRequest))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiExtraRequest))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV4))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.ConsultaReactivacionUUIDRequest))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionRequest))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV3))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiResponse))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiTimbradoResponse))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.ErrorResponse))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.ActivationResponse))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiExtraResponse))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.ConsultaReactivacionUUIDResponse))]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiCancelacionResponse))]
		LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResponse InvokeProcess(LansaNix.Framework.CFDi.Business.Entity.Contract.OperationRequest request);
		
		[System.ServiceModel.OperationContractAttribute(Action="InvokeProcessRequest", ReplyAction="InvokeProcessResponse")]
		System.Threading.Tasks.Task<LansaNix.Framework.CFDi.Business.Entity.Contract.OperationResponse> InvokeProcessAsync(LansaNix.Framework.CFDi.Business.Entity.Contract.OperationRequest request);
	}
}
