/*
 * Checks a CFDi request before it is built by running every check and never stopping at the first
 * failure. Each failing check clears one shared flag, and the checks that show their own
 * MessageBox do so on the spot. The order is: issuer regimes, customs number format, required
 * issuer, receiver, concept and invoice fields, then any payroll (v1 and v2) and local-tax
 * complements, and finally optional totals. If anything failed, one closing box names the issuer
 * and receiver. Besides checking, the payroll section can change the request's Nomina complement.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Windows.Forms;

namespace LorroRo
{
    public class CFDiValidatorV3 : CFDiValidatorBase, ICFDiValidatorV3, ICFDiValidator
    {
        /// <summary>
        /// Default overload: totals are always checked.
        /// </summary>
        public bool Execute(CFDiRequestV3 request)
        {
            return this.Execute(request, true);
        }
        /// <summary>
        /// When validarTotales is false, only the subtotal and total positivity checks are skipped.
        /// Every other check still runs.
        /// </summary>
        public bool Execute(CFDiRequestV3 request, Boolean validarTotales)
        {
            Boolean ok = true;

            // This is the only message shown without a caption or icon.
            if (request.Emisor.RegimenesFiscales.Count == 0)
            {
                MessageBox.Show("Debe especificar al menos un Régimen Fiscal.");
                ok = false;
            }
            #region Formato Pedimento
            //                2 - 2 - 4 - 7
            //                99 99 9999 9999999
            Regex regexObj = new Regex(@"[0-9]{2}  [0-9]{2}  [0-9]{4}  [0-9]{7}");
            Match matchResults;
            foreach(ConceptoV33 cConcepto in request.Conceptos)
            {
                Concepto concepto = cConcepto;
                if (concepto.InformacionDeAduana != null)
                {
                    foreach (InformacionAduanal infoAduana in concepto.InformacionDeAduana)
                    {
                        matchResults = regexObj.Match(infoAduana.NumeroPedimento);
                        if (!matchResults.Success)
                        {
                            MessageBox.Show(string.Format("NúmeroPedimento: {0} no concuerda con el formato: ##{{ESP}}{{ESP}}##{{ESP}}{{ESP}}####{{ESP}}{{ESP}}#######", infoAduana.NumeroPedimento), "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            ok = false;
                        }
                    }
                }
            }
            #endregion
            #region Valores obligatorios del Emisor
            // After this point each ValidaMensaje result only clears ok, so every later check
            // still runs on a request that has already failed.
            if (!ValidaMensaje(request.Emisor.RFC, "Emisor: RFC"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.RazonSocial, "Emisor: Razón Social"))
                ok = false;
            // DomicilioFiscal is dereferenced without a check, so it must be non-null or these
            // lines throw.
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Calle, "Emisor: Calle"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.NumeroExterior, "Emisor: No.Exterior"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Colonia, "Emisor: Colonia"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.CodigoPostal, "Emisor: Código Postal"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Localidad, "Emisor: Localidad"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Ciudad, "Emisor: Ciudad"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.EntidadFederativa, "Emisor: Estado"))
                ok = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Pais, "Emisor: País"))
                ok = false;
            #endregion

            #region Valores obligatorios del Receptor
            // Receptor must be the concrete Receptor type, or the cast throws
            // InvalidCastException.
            if (!ValidaMensaje(((Receptor)request.Receptor).RFC, "Receptor: RFC"))
                ok = false;
            if (!ValidaMensaje(((Receptor)request.Receptor).RazonSocial, "Receptor: Razón Social"))
                ok = false;
            #endregion


            #region Valores obligatorios del comprobante
            foreach (ConceptoV33 cConcepto in request.Conceptos)
            {
                Concepto concepto = cConcepto;

                if (!ValidaMensaje(concepto.Clave, "Artículo: Clave"))
                    ok = false;
                if (!ValidaMensaje(concepto.Unidad, "Artículo: Unidad"))
                    ok = false;
                if (!ValidaMensaje(concepto.Descripcion, "Artículo: Descripción"))
                    ok = false;
                if (concepto.InformacionDeAduana != null)
                {
                    foreach (InformacionAduanal infoAduana in concepto.InformacionDeAduana)
                    {
                        // The concept's description is added to the label so the failing customs
                        // entry can be found among several concepts.
                        if (!ValidaMensaje(infoAduana.NumeroPedimento, "Artículo: " + concepto.Descripcion + ", InfoAduana: No.Pedimento"))
                            ok = false;
                        if (!ValidaMensaje(infoAduana.NombreAduana, "Artículo: " + concepto.Descripcion + ", InfoAduana: NombreAduana"))
                            ok = false;
                    }
                }

            }
            #endregion
            #region Datos de la factura
            if (!ValidaMensaje(request.Folio, "Folio"))
                ok = false;
            if (!ValidaMensaje(request.FormaDePagoFactura, "Forma De Pago"))
                ok = false;
            if (!ValidaMensaje(request.CondicionesDePago, "Condiciones De Pago"))
                ok = false;
            if (!ValidaMensaje(request.MetodoDePago, "Método De Pago"))
                ok = false;
            if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago"))
                ok = false;
            #endregion
            if (request.Complemento != null)
            {
                // Only the first Nomina complement is checked. The exact type-name test also skips
                // any instance whose runtime type is a subclass with a different name.
                Nomina recibo = request.Complemento.Complementos.OfType<Nomina>().FirstOrDefault();
                if (recibo != null && recibo.GetType().Name.Equals("Nomina"))
                {
                    // With regime 1, the employer registration, job risk and start date are
                    // cleared on the request itself instead of being checked. A caller that reuses
                    // the request afterwards sees those cleared values.
                    if (recibo.TipoRegimen.Equals(1))
                    {
                        recibo.RegistroPatronal = null;
                        recibo.RiesgoPuesto = 0;
                        recibo.FechaInicioRelLaboral = DateTime.MinValue;
                    }
                    else
                    {
                        // The job risk is compared as text, so only a value whose string form is
                        // exactly "0" is rejected here.
                        if (recibo.RiesgoPuesto.ToString() == "0")
                        {
                            MessageBox.Show("Información de Riesgo Puesto no puede ser Clave CERO.", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            ok = false;
                        }
                    }
                    // A null CLABE skips these checks, and an empty one passes both of them.
                    if (recibo.CLABE != null)
                    {
                        long numCLABE = 0;
                        // Any length other than 0 or 18 fails. A failing length skips the digit
                        // check, so only one CLABE message appears.
                        if (recibo.CLABE.Length > 0 && recibo.CLABE.Length != 18)
                        {
                            MessageBox.Show("La longitud de la CLABE debe ser 0 ó 18 dígitos." + Environment.NewLine +
                                    "CLABE: " + recibo.CLABE, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            ok = false;
                        }
                        else
                        {
                            // The "0" prefix lets an empty CLABE parse as zero. With 18 digits the
                            // total is 19, and even eighteen nines stay below long.MaxValue, so a
                            // digit-only CLABE never overflows.
                            if (!(long.TryParse("0" + recibo.CLABE, out numCLABE)))
                            {
                                MessageBox.Show("La CLABE debe contener sólo dígitos 0-9." + Environment.NewLine +
                                    "CLABE: " + recibo.CLABE, "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                ok = false;
                            }
                        }

                    }
                    if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago"))
                        ok = false;
                    // Percepciones and Deducciones, and their lists, are enumerated without null
                    // checks, so a receipt must supply both.
                    foreach (var percepcion in recibo.Percepciones.Percepcion)
                    {
                        if (!ValidaMensaje(percepcion.Clave, "Clave De Percepción"))
                            ok = false;
                        if (!ValidaMensaje(percepcion.Concepto, "Descripción De Percepción"))
                            ok = false;
                    }
                    foreach (var deduccion in recibo.Deducciones.Deduccion)
                    {
                        if (!ValidaMensaje(deduccion.Clave, "Clave De Deducción"))
                            ok = false;
                        if (!ValidaMensaje(deduccion.Concepto, "Descripción De Deducción"))
                            ok = false;
                    }
                }
                // The v2 payroll complement is looked up on its own, so a request carrying both
                // versions gets both sets of checks.
                NominaV2 reciboV2 = request.Complemento.Complementos.OfType<NominaV2>().FirstOrDefault();
                if (reciboV2 != null && reciboV2.GetType().Name.Equals("NominaV2"))
                {
                    // Only "O" and "E" are constrained. Any other TipoNomina skips the periodicity
                    // check. For example, "O" with PeriodicidadPago "99" fails, and "E" with "04"
                    // fails.
                    switch (reciboV2.TipoNomina)
                    {
                        case "O": // Ordinaria
                            if (reciboV2.Receptor.PeriodicidadPago.Equals("99"))
                            {
                                MessageBox.Show("El valor PeriodicidadPago no puede ser '99'" + Environment.NewLine +
                                    "para la nómina Ordinaria.", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                ok = false;
                            }
                            break;
                        case "E": // Extraordinaria
                            if (!reciboV2.Receptor.PeriodicidadPago.Equals("99"))
                            {
                                MessageBox.Show("El valor PeriodicidadPago debe ser '99'" + Environment.NewLine +
                                    "para la nómina Extraordinaria.", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                ok = false;
                            }
                            break;
                    }
                    foreach (var percepcion in reciboV2.Percepciones.Percepcion)
                    {
                        if (!ValidaMensaje(percepcion.Clave, "Clave De Percepción"))
                            ok = false;
                        if (!ValidaMensaje(percepcion.Concepto, "Descripción De Percepción"))
                            ok = false;
                    }
                    foreach (var deduccion in reciboV2.Deducciones.Deduccion)
                    {
                        if (!ValidaMensaje(deduccion.Clave, "Clave De Deducción"))
                            ok = false;
                        if (!ValidaMensaje(deduccion.Concepto, "Descripción De Deducción"))
                            ok = false;
                    }
                }
                // Only the first local-tax complement is checked. Each retention and each transfer
                // must name its tax.
                ImpuestosLocales impLocales = request.Complemento.Complementos.OfType<ImpuestosLocales>().FirstOrDefault();
                if (impLocales != null)
                {
                    foreach (ImpuestosLocalesRetencionesLocales retLocal in impLocales.RetencionesLocales)
                        if (!ValidaMensaje(retLocal.ImpLocRetenido, "Impuesto Local Retenido"))
                            ok = false;
                    foreach (ImpuestosLocalesTrasladosLocales transLocal in impLocales.TrasladosLocales)
                        if (!ValidaMensaje(transLocal.ImpLocTrasladado, "Impuesto Local Trasladado"))
                            ok = false;
                }
            }
            if (validarTotales)
            {
                // Zero counts as invalid as well as negative values, so a subtotal of 0 fails.
                if (request.SubTotal <= 0)
                {
                    MessageBox.Show("El monto de Subtotal de la Factura no puede" + Environment.NewLine +
                        "ser Cero o Negativo. Valor: '" + request.SubTotal.ToString() + "'.", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ok = false;
                }
                if (request.TotalFacturar <= 0)
                {
                    MessageBox.Show("El monto de Total de la Factura no puede" + Environment.NewLine +
                        "ser Cero o Negativo. Valor: '" + request.TotalFacturar.ToString() + "'.", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ok = false;
                }
            }
            // The summary appears after all the individual messages, so the user can tell which
            // issuer and receiver they belong to.
            if (!ok)
            {
                MessageBox.Show("Se mostró un mensaje de Error para el" + Environment.NewLine + "Emisor: " + request.Emisor.RazonSocial + "." +
                                Environment.NewLine + "Receptor: " + ((Receptor)request.Receptor).RazonSocial + ".", "LansaNix FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return ok;
        }
    }
}
