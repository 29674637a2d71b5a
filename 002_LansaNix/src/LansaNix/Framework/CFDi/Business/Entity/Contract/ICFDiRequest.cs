namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>
    /// Marca las peticiones de comprobante (CFDiRequest, CFDiRequestV3, CFDiRequestV4).
    /// </summary>
    public interface ICFDiRequest
    {
    }

    /// <summary>
    /// Marca los complementos de un comprobante.
    /// </summary>
    public interface IComplementoCfdi
    {
    }
}
