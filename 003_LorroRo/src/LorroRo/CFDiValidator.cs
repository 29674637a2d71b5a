/*
 * Checks a version-2 CFDi request field by field before it is used and reports whether every check
 * passed. Execute walks the issuer, receiver, place of issue, line items, payment fields, optional
 * payroll and local-tax complements, and the totals in a fixed order. Each text field goes through
 * the inherited ValidaMensaje with a readable label, and any false result clears a single flag.
 * The other checks show a Windows message box and clear that flag too. For payroll regime 1,
 * Execute also changes the request by blanking some fields, so callers see the altered object
 * afterwards.
 */
using System;
using System.Linq;
using System.ServiceModel;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Windows.Forms;

namespace LorroRo
{
    /// <summary>
    /// Implementación de Interfaz de Agente de Negocio.
    /// </summary>
    internal class CFDiValidatorV2 : CFDiValidatorBase, ICFDiValidatorV2, ICFDiValidator
    {
        
        /// <summary>
        /// No check returns early, so one call reports every problem. The result is true only if
        /// none of the calls or checks below failed. Emisor, Receptor, Conceptos and
        /// RegimenesFiscales are read without null tests, so a null value throws
        /// NullReferenceException instead of returning false.
        /// </summary>
        public bool Execute(CFDiRequestV2 CFDiReq)
        {
            // Declarar Tipo de Retorno.
            Boolean bRespuesta = true;
            // Valida RegimenFiscal
            foreach (string regimen in CFDiReq.Emisor.RegimenesFiscales)
                if (ValidaMensaje(regimen, "Régimen Fiscal") == false) bRespuesta = false;
            // Valida Emisor
            if (ValidaMensaje(CFDiReq.Emisor.RFC, "Emisor: RFC") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.RazonSocial, "Emisor: Razón Social") == false) bRespuesta = false;
            // DomicilioFiscal must be non-null, because each of its members is read directly. The
            // same holds for Receptor.Domicilio and Emisor.LugarExpedicion below.
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.Calle, "Emisor: Calle") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.NumeroExterior, "Emisor: No.Exterior") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.Colonia, "Emisor: Colonia") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.CodigoPostal, "Emisor: Código Postal") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.Localidad, "Emisor: Localidad") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.Ciudad, "Emisor: Ciudad") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.EntidadFederativa, "Emisor: Estado") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.DomicilioFiscal.Pais, "Emisor: País") == false) bRespuesta = false;
            // Valida Receptor
            if (ValidaMensaje(CFDiReq.Receptor.RFC, "Receptor: RFC") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.RazonSocial, "Receptor: Razón Social") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.Calle, "Receptor: Calle") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.NumeroExterior, "Receptor: No.Exterior") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.Colonia, "Receptor: Colonia") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.CodigoPostal, "Receptor: Código Postal") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.Localidad, "Receptor: Localidad") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.Ciudad, "Receptor: Ciudad") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.EntidadFederativa, "Receptor: Estado") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Receptor.Domicilio.Pais, "Receptor: País") == false) bRespuesta = false;
            // Valida Lugar De Expedicion
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.Calle, "Lugar Expedicion: Calle") == false) bRespuesta = false;
            // The place of issue is an address held on the issuer, so it goes through the same
            // eight address checks as the issuer's fiscal address.
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.NumeroExterior, "Lugar Expedicion: No.Exterior") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.Colonia, "Lugar Expedicion: Colonia") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.CodigoPostal, "Lugar Expedicion: Código Postal") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.Localidad, "Lugar Expedicion: Localidad") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.Ciudad, "Lugar Expedicion: Ciudad") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.EntidadFederativa, "Lugar Expedicion: Estado") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.Emisor.LugarExpedicion.Pais, "Lugar Expedicion: País") == false) bRespuesta = false;
            // Valida Conceptos
            foreach (Concepto Articulo in CFDiReq.Conceptos)
            {
                // An empty Conceptos collection skips this loop entirely and adds no failures.
                if (ValidaMensaje(Articulo.Clave, "Artículo: Clave") == false) bRespuesta = false;
                if (ValidaMensaje(Articulo.Unidad, "Artículo: Unidad") == false) bRespuesta = false;
                if (ValidaMensaje(Articulo.Descripcion, "Artículo: Descripción") == false) bRespuesta = false;

                // Customs data is optional, so a null collection skips these checks. The article
                // description goes into the label so the message names the item, for example
                // "Artículo: Tornillo, InfoAduana: No.Pedimento".
                if (Articulo.InformacionDeAduana != null)
                {
                    foreach (InformacionAduanal InfoAduana in Articulo.InformacionDeAduana)
                    {
                        if (ValidaMensaje(InfoAduana.NumeroPedimento, "Artículo: " + Articulo.Descripcion + ", InfoAduana: No.Pedimento") == false) bRespuesta = false;
                        if (ValidaMensaje(InfoAduana.NombreAduana, "Artículo: " + Articulo.Descripcion + ", InfoAduana: NombreAduana") == false) bRespuesta = false;
                    }
                }
            }

            // Validar Otros Campos
            if (ValidaMensaje(CFDiReq.Folio, "Folio") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.FormaDePagoFactura, "Forma De Pago") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.CondicionesDePago, "Condiciones De Pago") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.MetodoDePago, "Método De Pago") == false) bRespuesta = false;
            if (ValidaMensaje(CFDiReq.NumeroCuentaPago, "Número De Cuenta Pago") == false) bRespuesta = false;

            // Valida Complemento de Factura
            if (CFDiReq.Complemento != null)
            {
                // OfType keeps only the Nomina entries, and FirstOrDefault yields null when there
                // are none. Only the first payroll complement is checked, even if several are
                // present.
                var complementosNomina = (Nomina)CFDiReq.Complemento.Complementos.OfType<Nomina>().FirstOrDefault<Nomina>();
                // Si el objeto complemento no es vacío SÓLO hacer las validaciones que sean correspondientes.
                if (complementosNomina != null) 
                {
                    // When TipoRegimen equals the integer 1, these three fields are reset instead
                    // of checked. This writes into the caller's request, and the RiesgoPuesto
                    // check in the else branch is skipped.
                    if (complementosNomina.TipoRegimen.Equals(1))
                    {
                        complementosNomina.RegistroPatronal = null;
                        complementosNomina.RiesgoPuesto = 0;
                        complementosNomina.FechaInicioRelLaboral = DateTime.MinValue;
                    }
                    // Valida que no se acepten solo ceros en Riesgo Puesto:
                    else if (complementosNomina.RiesgoPuesto.ToString() == "0")
                    {
                        // This runs only for regimes other than 1. A RiesgoPuesto whose text form
                        // is "0" fails, while any other value passes this check.
                        System.Windows.Forms.MessageBox.Show("Información de Riesgo Puesto no puede ser Clave CERO."
                                                            , "LansaNix FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK
                                                            , System.Windows.Forms.MessageBoxIcon.Asterisk);
                        bRespuesta = false;
                    }

                    // Valida CLABE
                    if (complementosNomina.CLABE != null)
                    {
                        // vnCLABE only receives the TryParse output. Its value is not used after
                        // that.
                        long vnCLABE = 0;
                        // An empty CLABE is accepted, but any other length must be exactly 18, so
                        // "1234" fails here with length 4. The parse prefixes "0" so that an empty
                        // string parses as zero. An 18-digit CLABE becomes 19 characters with a
                        // leading zero, which stays below long.MaxValue (9223372036854775807), so
                        // only non-numeric text fails the parse.
                        if (complementosNomina.CLABE.Length > 0 && complementosNomina.CLABE.Length != 18) { System.Windows.Forms.MessageBox.Show("La longitud de la CLABE debe ser 0 ó 18 dígitos." + Environment.NewLine + "CLABE: " + complementosNomina.CLABE, "LansaNix FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk); bRespuesta = false; }
                        else if (!long.TryParse("0" + complementosNomina.CLABE, out vnCLABE)) { System.Windows.Forms.MessageBox.Show("La CLABE debe contener sólo dígitos 0-9." + Environment.NewLine + "CLABE: " + complementosNomina.CLABE, "LansaNix FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk); bRespuesta = false; }
                    }
                    if (ValidaMensaje(CFDiReq.NumeroCuentaPago, "Número De Cuenta Pago") == false) bRespuesta = false;
                    // Percepciones, Deducciones and their inner collections are read without null
                    // tests. A payroll complement therefore needs both sections present, at least
                    // as empty collections.
                    foreach (NominaPercepcionesPercepcion Percepcion in complementosNomina.Percepciones.Percepcion)
                    {
                        // Each perception and each deduction needs both a key and a description,
                        // and each one is labelled separately so the message says which field
                        // failed.
                        if (ValidaMensaje(Percepcion.Clave, "Clave De Percepción") == false) bRespuesta = false;
                        if (ValidaMensaje(Percepcion.Concepto, "Descripción De Percepción") == false) bRespuesta = false;
                    }
                    foreach (NominaDeduccionesDeduccion Deduccion in complementosNomina.Deducciones.Deduccion)
                    {
                        if (ValidaMensaje(Deduccion.Clave, "Clave De Deducción") == false) bRespuesta = false;
                        if (ValidaMensaje(Deduccion.Concepto, "Descripción De Deducción") == false) bRespuesta = false;
                    }
                }

                // This lookup is independent of the payroll one above. A request can carry both
                // complements, and each is checked on its own.
                var complementosImpLoc = (ImpuestosLocales)CFDiReq.Complemento.Complementos.OfType<ImpuestosLocales>().FirstOrDefault<ImpuestosLocales>();
                //Si el objeto complemento no es vacío SÓLO hacer las validaciones que sean correspondientes.
                if (complementosImpLoc != null)
                {
                    // RetencionesLocales and TrasladosLocales must both be non-null whenever this
                    // complement exists. Only the tax name of each entry is checked, not its rate
                    // or amount.
                    foreach (ImpuestosLocalesRetencionesLocales ImpLocClaveCorta in complementosImpLoc.RetencionesLocales)
                        if (ValidaMensaje(ImpLocClaveCorta.ImpLocRetenido, "Impuesto Local Retenido") == false) bRespuesta = false;
                    foreach (ImpuestosLocalesTrasladosLocales ImpLocClaveLarga in complementosImpLoc.TrasladosLocales)
                        if (ValidaMensaje(ImpLocClaveLarga.ImpLocTrasladado, "Impuesto Local Trasladado") == false) bRespuesta = false;
                }
            }

            // Valida montos de Subtotal y TotalFacturar
            if (CFDiReq.SubTotal <= 0)
            { System.Windows.Forms.MessageBox.Show("El monto de Subtotal de la Factura no puede" + Environment.NewLine + "ser Cero o Negativo. Valor: '" + CFDiReq.SubTotal.ToString() + "'.", "LansaNix FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk); bRespuesta = false; }
            // SubTotal and TotalFacturar are checked separately, so a request with both at 0 shows
            // two messages. The check is strictly greater than zero, so 0.01 passes while 0 and
            // any negative amount fail.
            if (CFDiReq.TotalFacturar <= 0)
            { System.Windows.Forms.MessageBox.Show("El monto de Total de la Factura no puede" + Environment.NewLine + "ser Cero o Negativo. Valor: '" + CFDiReq.TotalFacturar.ToString() + "'.", "LansaNix FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk); bRespuesta = false; }

            // Muestra mensaje general de No pasó la validación.
            if (bRespuesta == false)
            {
                // This summary appears once, after all the individual messages, and only when
                // something failed. It names both parties so the user can tell which invoice the
                // earlier messages belonged to.
                System.Windows.Forms.MessageBox.Show("Se mostró un mensaje de Error para el" + Environment.NewLine + "Emisor: " + CFDiReq.Emisor.RazonSocial + "." + Environment.NewLine
                                                        + "Receptor: " + CFDiReq.Receptor.RazonSocial + "."
                                                        , "LansaNix FE (DLL)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }

            // Devolver resultado.
            return bRespuesta;
        }
    }

    /// <summary>
    /// Adds no members of its own. It only passes its message text to the base Exception.
    /// </summary>
    public class ErrorCfdiException : Exception
    {
        public ErrorCfdiException(string mensaje)
            : base(mensaje)
        { }
    }
}
