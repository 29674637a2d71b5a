/*
 * Validates a version-4 CFDi invoice request, showing each problem to the user in a Windows Forms
 * message box as soon as it is found and returning false if any check failed. Both public Execute
 * overloads lead to one routine; the one-argument form runs it with totals checking turned on.
 * Checks run in a fixed order: issuer, receiver, line items, invoice fields, the optional payroll
 * and local-tax complements, then totals. A failure sets a shared result flag but does not stop
 * later checks, so one call can raise several messages followed by a closing summary. For a
 * payroll complement with regime type 1, the routine also clears some of that complement's fields
 * in place.
 */
using System;
using System.Linq;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace LorroRo
{
    /// <summary>
    /// Runs the field and format checks for a CFDi v4 request; the required-text checks go through
    /// the inherited ValidaMensaje, and each false return counts as a failure.
    /// </summary>
    public class CFDiValidatorV4 : CFDiValidatorBase, ICFDiValidatorV4
    {
        #region ICFDiValidatorV4 Members

        /// <summary>
        /// Same as calling the two-argument overload with validarTotales set to true, so subtotal
        /// and total must both be positive.
        /// </summary>
        public Boolean Execute(CFDiRequestV4 request)
        {
            return this.Execute(request, true);
        }

        #endregion

        #region ICFDiValidatorV4 Members

        /// <summary>
        /// Returns true only if every check passes. With validarTotales false, the SubTotal and
        /// TotalFacturar checks are skipped, but every other check still runs.
        /// </summary>
        public Boolean Execute(CFDiRequestV4 request, Boolean validarTotales)
        {
            // Starts true and is only ever set to false, so once one check fails, later passing
            // checks cannot restore it.
            Boolean result = true;

            // Verificar que regimenes fiscales no esté vacío.
            if (request.Emisor.RegimenesFiscales.Count == 0)
            {
                MessageBox.Show("Debe especificar al menos un Régimen Fiscal.");
                result = false;
            }

            // Si las aduanas vienen definidas en los Conceptos, validar que concuerden con el formato:
            // ##  ##  ####  #######
            String regularExpresion = "[0-9]{2}  [0-9]{2}  [0-9]{4}  [0-9]{7}";
            // Built once before the loops and reused for every pedimento. The pattern wants digit
            // groups of 2, 2, 4 and 7 separated by two spaces each, e.g. "12  34  5678  1234567";
            // a single space between groups does not match.
            Regex expresionRegular = new Regex(regularExpresion);
            Match match;
            foreach (ConceptoV4 concepto in request.Conceptos)
            {
                // Concepts with no customs list are skipped; an empty list simply yields no
                // iterations.
                if (concepto.InformacionDeAduana != null)
                {
                    foreach (InformacionAduanal informacionAduanal in concepto.InformacionDeAduana)
                    {
                        match = expresionRegular.Match(informacionAduanal.NumeroPedimento);
                        if (!match.Success)
                        {
                            MessageBox.Show(String.Format("NúmeroPedimento: {0} no concuerda con el formato: ##  ##  ####  #######", informacionAduanal.NumeroPedimento), "Facturador FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            result = false;
                        }

                    }
                }
            }

            // Emisor:
            if (!ValidaMensaje(request.Emisor.RFC, "Emisor: RFC")) result = false;
            // Each field is checked in its own statement with a label for the message, so every
            // missing field is reported rather than only the first.
            if (!ValidaMensaje(request.Emisor.RazonSocial, "Emisor: Razón Social")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Calle, "Emisor: Calle")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.NumeroExterior, "Emisor: No.Exterior")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Colonia, "Emisor: Colonia")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.CodigoPostal, "Emisor: Código Postal")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Localidad, "Emisor: Localidad")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Ciudad, "Emisor: Ciudad")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.EntidadFederativa, "Emisor: Estado")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Pais, "Emisor: País")) result = false;

            // Receptor:
            if (!ValidaMensaje(((Receptor)request.Receptor).RFC, "Receptor: RFC")) result = false;
            if (!ValidaMensaje(((Receptor)request.Receptor).RazonSocial, "Receptor: Razón Social")) result = false;

            // Artículos:
            foreach (ConceptoV4 concepto in request.Conceptos)
            {
                // Runs per line item, after the pedimento format loop above, so a bad pedimento
                // can produce both a format message there and a field message here.
                if (!ValidaMensaje(concepto.Clave, "Artículo: Clave")) result = false;
                if (!ValidaMensaje(concepto.Unidad, "Artículo: Unidad")) result = false;
                if (!ValidaMensaje(concepto.Descripcion, "Artículo: Descripción")) result = false;
                if (concepto.InformacionDeAduana != null)
                {
                    foreach (InformacionAduanal informacionAduanal in concepto.InformacionDeAduana)
                    {
                        // The label carries the item's Descripcion so the user can tell which line
                        // item the customs entry belongs to.
                        if (!ValidaMensaje(informacionAduanal.NumeroPedimento, "Artículo: " + concepto.Descripcion + ", InfoAduana: No.Pedimento")) result = false;
                        if (!ValidaMensaje(informacionAduanal.NombreAduana, "Artículo: " + concepto.Descripcion + ", InfoAduana: NombreAduana")) result = false;
                    }

                }
            }

            // Factura:
            if (!ValidaMensaje(request.Folio, "Folio")) result = false;
            // Invoice-level payment fields go through the same ValidaMensaje check as the issuer
            // and receiver fields.
            if (!ValidaMensaje(request.FormaDePagoFactura, "Forma De Pago")) result = false;
            if (!ValidaMensaje(request.CondicionesDePago, "Condiciones De Pago")) result = false;
            if (!ValidaMensaje(request.MetodoDePago, "Método De Pago")) result = false;
            if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago")) result = false;

            // Complementos: dada la estructura que manejamos
            if (request.Complemento != null)
            {
                 // OfType also returns instances of derived types; the check that follows keeps
                 // only an object whose runtime type name is exactly "Nomina".
                 Nomina nomina32 =
                    request.Complemento.Complementos.OfType<Nomina>()
                        .FirstOrDefault();
                if (nomina32 != null && nomina32.GetType().Name.Equals("Nomina"))
                {
                    // For regime type 1, the employer registration, risk class and start date are
                    // cleared on the request itself, so the caller sees these changes after
                    // validation. Any other regime must not have a risk class that prints as "0".
                    if (nomina32.TipoRegimen.Equals(1))
                    {
                        nomina32.RegistroPatronal = null;
                        nomina32.RiesgoPuesto = 0;
                        nomina32.FechaInicioRelLaboral = DateTime.MinValue;
                    }
                    else if (nomina32.RiesgoPuesto.ToString() == "0")
                    {
                        MessageBox.Show("Información de Riesgo Puesto no puede ser Clave CERO.",
                                        "Facturador FE (DLL)",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        result = false;
                    }

                    // validar CLABE:
                    if (nomina32.CLABE != null)
                    {
                        // x only receives the parse result and is not used afterwards.
                        Int64 x = 0;
                        // An empty CLABE passes: prefixing "0" makes it parse as zero. Only
                        // lengths 0 and 18 reach the digit check; for example "012345678901234567"
                        // becomes "0012345678901234567", which fits in an Int64.
                        if (nomina32.CLABE.Length > 0 && nomina32.CLABE.Length != 18)
                        {
                            MessageBox.Show("La longitud de la CLABE debe ser 0 ó 18 dígitos." +
                                Environment.NewLine + "CLABE: " + nomina32.CLABE,
                                        "Facturador FE (DLL)",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                            result = false;
                        }
                        else if (!Int64.TryParse("0"+nomina32.CLABE, out x))
                        {
                            MessageBox.Show("La CLABE debe contener sólo dígitos 0-9." +
                                Environment.NewLine + "CLABE: " + nomina32.CLABE,
                                        "Facturador FE (DLL)",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            result = false;
                        }
                    }

                    if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago")) result = false;

                    // Each perception and deduction of the payroll complement must carry both a
                    // key and a description.
                    foreach (NominaPercepcionesPercepcion percepcion in nomina32.Percepciones.Percepcion)
                    {
                        if (!ValidaMensaje(percepcion.Clave, "Clave De Percepción")) result = false;
                        if (!ValidaMensaje(percepcion.Concepto, "Descripción De Percepción")) result = false;
                    }
                    foreach (NominaDeduccionesDeduccion deduccion in nomina32.Deducciones.Deduccion)
                    {
                        if (!ValidaMensaje(deduccion.Clave, "Clave De Deducción")) result = false;
                        if (!ValidaMensaje(deduccion.Concepto, "Descripción De Deducción")) result = false;
                    }
                }

                // Nómina v3.3:
                NominaV2 nomina33 =
                   request.Complemento.Complementos.OfType<NominaV2>()
                       .FirstOrDefault();
                // Handled independently of the Nomina block above, so a request carrying both
                // complement kinds has both validated.
                if (nomina33 != null && nomina33.GetType().Name.Equals("NominaV2"))
                {
                    // validar periodicidad para Nóminas Extraordinaria y Ordinaria:
                    if (nomina33.TipoNomina != null)
                    {
                        // Only "O" (ordinary) and "E" (extraordinary) are checked. Ordinary
                        // payroll may not use periodicity "99", extraordinary must use it, and any
                        // other TipoNomina value passes unchecked.
                        switch (nomina33.TipoNomina)
                        {
                            case "O":
                                if (nomina33.Receptor.PeriodicidadPago.Equals("99"))
                                {
                                    MessageBox.Show("El valor PeriodicidadPago no puede ser '99'" +
                                                    Environment.NewLine + "para la nómina Ordinaria.",
                                        "Facturador FE (DLL)",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    result = false;
                                }
                                break;
                            case "E":
                                if (!nomina33.Receptor.PeriodicidadPago.Equals("99"))
                                {
                                    MessageBox.Show("El valor PeriodicidadPago debe ser '99'" +
                                                    Environment.NewLine + "para la nómina Extraordinaria.",
                                        "Facturador FE (DLL)",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    result = false;
                                }
                                break;
                        }
                    }

                    // Same key and description checks as for the Nomina complement, applied to the
                    // v3.3 perception and deduction types.
                    foreach (NominaPercepcionesPercepcion_v33 percepcion in nomina33.Percepciones.Percepcion)
                    {
                        if (!ValidaMensaje(percepcion.Clave, "Clave De Percepción")) result = false;
                        if (!ValidaMensaje(percepcion.Concepto, "Descripción De Percepción")) result = false;
                    }
                    foreach (NominaDeduccionesDeduccion_v33 deduccion in nomina33.Deducciones.Deduccion)
                    {
                        if (!ValidaMensaje(deduccion.Clave, "Clave De Deducción")) result = false;
                        if (!ValidaMensaje(deduccion.Concepto, "Descripción De Deducción")) result = false;
                    }
                }

                // Impuestos Locales:
                ImpuestosLocales impuestosLocales = request.Complemento.Complementos.OfType<ImpuestosLocales>()
                .FirstOrDefault();
                // When present, every local withholding and every local transfer must name its
                // tax.
                if (impuestosLocales != null)
                {
                    foreach (ImpuestosLocalesRetencionesLocales retencionLocal in impuestosLocales.RetencionesLocales)
                        if (!ValidaMensaje(retencionLocal.ImpLocRetenido, "Impuesto Local Retenido")) result = false;

                    foreach (ImpuestosLocalesTrasladosLocales trasladoLocal in impuestosLocales.TrasladosLocales)
                        if (!ValidaMensaje(trasladoLocal.ImpLocTrasladado, "Impuesto Local Trasladado")) result = false;
                }
            }

            // A SubTotal or TotalFacturar of zero or below is rejected, with the offending value
            // shown in the message.
            if (validarTotales)
            {
                if (request.SubTotal <= 0)
                {
                    MessageBox.Show("El monto de Subtotal de la Factura no puede" +
                        Environment.NewLine +
                        "ser Cero o Negativo. Valor: '" + request.SubTotal + "'.",
                        "Facturador FE (DLL)",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    result = false;
                }
                if (request.TotalFacturar <= 0)
                {
                    MessageBox.Show("El monto de Total de la Factura no puede" +
                        Environment.NewLine +
                        "ser Cero o Negativo. Valor: '" + request.TotalFacturar + "'.",
                        "Facturador FE (DLL)",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    result = false;
                }
            }

            // After all individual messages, one summary names the issuer and receiver, so the
            // user knows which invoice failed.
            if (!result)
            {
                MessageBox.Show("Se mostró un mensaje de Error para el" +
                    Environment.NewLine +
                    "Emisor: " + request.Emisor.RazonSocial + "." +
                    Environment.NewLine +
                    "Receptor: " + ((Receptor)request.Receptor).RazonSocial + ".",
                    "Facturador FE (DLL)",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            // The caller gets a single pass/fail flag; the details have already been shown to the
            // user.
            return result;
        }

        #endregion
    }
}
