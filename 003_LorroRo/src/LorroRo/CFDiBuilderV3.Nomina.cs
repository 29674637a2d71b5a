/*
 * Builds an electronic payroll invoice request (CFDiRequestV3 with a NominaV2 complement) for one
 * person and pay period, reading the data from database tables through `_databaseHelper` and
 * `Repository`. It checks that a receipt header exists, then fills the header, issuer, receiver
 * and issue postal code. It then builds the payroll perceptions, deductions, other payments and
 * disabilities, and derives the subtotal, discount, total and a single concept from them. The
 * issuer must be loaded before the payroll issuer, which copies its RFC, and deductions must be
 * listed before disabilities append an extra deduction. Failed code conversions and some
 * perception types make it return null, and a missing receipt header throws ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business;
using System.Data.OleDb;

namespace LorroRo
{
    public partial class CFDiBuilderV3
    {
        /// <summary>
        /// Returns the filled request, or null when a code conversion fails or a separation or
        /// shares perception is found. Throws when the receipt header is missing, and also when a
        /// later lookup returns no row, because Rows[0] is then read unguarded. As a side effect it
        /// stores the receipt path from tblEmpresa in `activeDir`.
        /// </summary>
        private CFDiRequestV3 GeneraNomina_PACIFIC(string strPersona, string strPeriodo, string strEmails, string strFacturaFolio)
        {

            // E carries message-box text. S is reused for every SQL statement and, in the first
            // perception loop, for the padded grouping code.
            string E = string.Empty;
            string S = string.Empty;
            DataTable DT;

            CFDiRequestV3 CFDi = new CFDiRequestV3();

            // A null id becomes empty, and each single quote is doubled so the id stays inside the
            // quoted SQL literal. For example, a'b becomes a''b.
            string Persona = (strPersona ?? string.Empty).Replace("'", "''");
            long NumeroPeriodo;
            // A numeric period is written in invariant form, so "15" stays 15. Anything else
            // becomes NULL, and ID_PERIODO = NULL matches no row, so the header query comes back
            // empty and the exception below is thrown.
            string Periodo = long.TryParse(strPeriodo, out NumeroPeriodo) ? NumeroPeriodo.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL";

            #region "CONSULTA DEL RECIBO Y VALIDACIONES"

            DT = _databaseHelper.GetRecordSet("SELECT * FROM tblRecibosEnc WHERE ID_PERSONA = '" + Persona + "' AND ID_PERIODO = " + Periodo + ";", PSDataSources.ConexionAsistencia);
            // Without a receipt header for this person and period, nothing is built and the folio
            // is reported in the exception message.
            if (DT.Rows.Count == 0)
            {
                throw (new ApplicationException("No hay registros en folio: " + strFacturaFolio));
            }

            DefinirNumeroDelFolio(CFDi, "5", strFacturaFolio, 0);

            #endregion
            #region "DATOS DEL COMPROBANTE"

            DefinirPrecomprobante(CFDi);

            DefinirTipoPrecomprobante(CFDi, "5");

            DefinirSerie(CFDi, "", "");

            AsignarFormaDePago(CFDi, "99", FormaPago.MetodoPago_No_Identificado);

            AsignarMetodoDePago(CFDi, c_MetodoPago.NA, "PUE");

            // Only a placeholder: it is replaced near the end by a Descuento that holds the
            // rounded sum of the actual deductions.
            CFDi.InformacionDeDescuento = new Descuento();
            CFDi.InformacionDeDescuento.TotalDescuento = 0M;
            CFDi.InformacionDeDescuento.MotivoDescuento = "Deducciones nómina";

            #endregion
            #region "DATOS DE MONEDA"

            S = "SELECT DES_MON,TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            DataTable DTMoneda = this.Repository.FillRecordSet(S);
            CFDi.Moneda = "MXN";
            CFDi.TipoMonedaAbrev = "MXN";

            #endregion
            #region "LUGAR DE EXPEDICION"

            S = "SELECT tblLugarExpedicion.CP_EXP FROM tblEmpresa JOIN tblLugarExpedicion ON tblEmpresa.EXPEDICION = tblLugarExpedicion.COD_EMPRESA WHERE tblEmpresa.COD_EMPRESA = 1;";
            DataTable DTLugarExpedicion = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionGlobal);
            // Y is the row count of the expedition-place join and decides whether the fallback
            // query runs.
            int Y = DTLugarExpedicion.Rows.Count;
            // Falls back to the company postal code when the join returns no row or CP_EXP holds
            // an empty string or NULL.
            if (!Y.Equals(0) && !DTLugarExpedicion.Rows[0][0].ToString().Equals(string.Empty))
            {
                CFDi.LugarDeExpedicion = DTLugarExpedicion.Rows[0]["CP_EXP"].ToString();
            }
            else
            {
                // The fallback re-queries company 1 for its own postal code. Rows[0] throws if
                // that company row is missing.
                DTLugarExpedicion.Clear();

                S = "SELECT tblEmpresa.CP_EMP FROM tblEmpresa WHERE tblEmpresa.COD_EMPRESA = 1;";
                DTLugarExpedicion = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionGlobal);
                CFDi.LugarDeExpedicion = DTLugarExpedicion.Rows[0]["CP_EMP"].ToString();
            }

            // Both postal-code properties end up holding the same value.
            CFDi.LugarExpedicion = CFDi.LugarDeExpedicion;

            CFDi.Confirmacion = "";

            #endregion
            #region "DATOS DEL EMISOR"

            // The provider name handed to the issuer cache depends on whether the repository's
            // connection type is OleDbConnection. Every other provider is passed as Odbc.
            CFDi.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, (Repository.Provider.CreateConnection() is OleDbConnection) ? "System.Data.OleDb" : "System.Data.Odbc", "1");

            #endregion
            #region "DATOS DEL RECEPTOR"

            ReceptorV3 Receptor = new ReceptorV3();

            // The inner joins mean a person without an employee record or a linked address returns
            // no row, and Rows[0] below then throws instead of returning null.
            S = @"SELECT NOMBRE_PERSONA AS NOM_CLI, RFC AS RFC_CLI, D.CALLE AS CALL_NUM, D.CODIGOPOSTAL AS COP_CLI, D.COLONIA AS COL_CLI, D.LOCALIDAD AS DES_CID, D.MUNICIPIO AS MUN_CID, D.ESTADO AS DES_EST, D.PAIS AS DES_PAIS, D.NUMERO_EXT AS NUM_EXT, D.NUMERO_INT AS NUM_INT FROM tblrhPersonas AS P
                        INNER JOIN tblrhEmpleados AS E ON P.ID_PERSONA = E.ID_PERSONA
                        INNER JOIN tblrhDomicilios AS D ON P.DOMICILIO_PERSONA = D.ID_DOMICILIO
                        WHERE P.ID_PERSONA = '" + Persona + "'";
            DataTable DTPersona = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            Receptor.RazonSocial = DTPersona.Rows[0]["NOM_CLI"].ToString();
            // Spaces, dashes and underscores are removed from the RFC. For example, "ABC-010101
            // XY_Z" becomes "ABC010101XYZ".
            Receptor.RFC = DTPersona.Rows[0]["RFC_CLI"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");
            Receptor.Email = strEmails;
            Receptor.UsoCFDi = "P01";


            DomicilioFiscal DomicilioReceptor = new DomicilioFiscal();
            DomicilioReceptor.Calle = DTPersona.Rows[0]["CALL_NUM"].ToString();
            // An empty or DBNull postal code becomes null, so the property is left unset rather
            // than holding an empty string.
            DomicilioReceptor.CodigoPostal = string.IsNullOrEmpty(DTPersona.Rows[0]["COP_CLI"].ToString()) == true ? null : DTPersona.Rows[0]["COP_CLI"].ToString();
            DomicilioReceptor.Colonia = DTPersona.Rows[0]["COL_CLI"].ToString();
            DomicilioReceptor.Ciudad = DTPersona.Rows[0]["DES_CID"].ToString();
            // When the municipality is empty, the locality falls back to the city column.
            DomicilioReceptor.Localidad = string.IsNullOrEmpty(DTPersona.Rows[0]["MUN_CID"].ToString()) == true ? DTPersona.Rows[0]["DES_CID"].ToString() : DTPersona.Rows[0]["MUN_CID"].ToString();
            DomicilioReceptor.EntidadFederativa = DTPersona.Rows[0]["DES_EST"].ToString();
            DomicilioReceptor.Pais = DTPersona.Rows[0]["DES_PAIS"].ToString();
            DomicilioReceptor.NumeroExterior = DTPersona.Rows[0]["NUM_EXT"].ToString();
            // An empty interior number becomes null in the same way as the postal code.
            DomicilioReceptor.NumeroInterior = string.IsNullOrEmpty(DTPersona.Rows[0]["NUM_INT"].ToString()) == true ? null : DTPersona.Rows[0]["NUM_INT"].ToString(); ;


            Receptor.Domicilio = DomicilioReceptor;
            CFDi.Receptor = Receptor;

            #endregion

            #region "DATOS COMPLEMENTO PARA LA NOMINA"

            NominaV2 NominaV2 = new NominaV2();

            // Reads the period row with the same normalized Periodo. The dates and days below use
            // Convert, which throws on DBNull, and these calls are not wrapped in try blocks.
            S = "SELECT FECHA_PAGO AS FechaPago, FECHA_INICIAL AS FechaInicialPago, FECHA_FINAL AS FechaFinalPago, NUMERO_DIAS AS NumDiasPagados, TIPO_NOMINA AS TipoNomina FROM tblPeriodos WHERE ID_PERIODO = " + Periodo + ";";
            DataTable DTNomina = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);


            NominaV2.TipoNomina = DTNomina.Rows[0]["TipoNomina"].ToString();

            NominaV2.FechaPago = Convert.ToDateTime(DTNomina.Rows[0]["FechaPago"]);
            NominaV2.FechaFinalPago = Convert.ToDateTime(DTNomina.Rows[0]["FechaFinalPago"]);
            NominaV2.FechaInicialPago = Convert.ToDateTime(DTNomina.Rows[0]["FechaInicialPago"]);
            NominaV2.NumDiasPagados = Convert.ToDecimal(DTNomina.Rows[0]["NumDiasPagados"]);

            // Cleared here and later overwritten by the other-payments array, which is always set,
            // even when empty.
            NominaV2.OtrosPagos = null;

            #region "EMISOR"

            NominaEmisor NominaEmisor = new NominaEmisor();
            // Takes the first row of tblEmpresa with no filter, so a table with several companies
            // yields whichever row the database returns first.
            S = "SELECT Registro_Patronal, CURP FROM tblEmpresa;";
            DataTable DTNominaEmisor = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);
            NominaEmisor.RegistroPatronal = DTNominaEmisor.Rows[0]["Registro_Patronal"].ToString();
            // The CURP is assigned only when the column is non-empty. Otherwise the property keeps
            // its default.
            if (!string.IsNullOrEmpty(DTNominaEmisor.Rows[0]["CURP"].ToString())) NominaEmisor.Curp = DTNominaEmisor.Rows[0]["CURP"].ToString();
            // Depends on CFDi.Emisor already being loaded by the cache call above.
            NominaEmisor.RfcPatronOrigen = CFDi.Emisor.RFC;
            NominaV2.Emisor = NominaEmisor;
            NominaEmisor.EntidadSNCF = null;

            #endregion
            #region "RECEPTOR"

            NominaReceptor NominaReceptor = new NominaReceptor();
            // The left joins keep the employee row even when department, bank, address or position
            // is missing, and those columns then arrive as DBNull. Rows[0] still throws if the
            // employee itself is absent.
            S = "SELECT E.ID_PERSONA AS NumEmpleado, E.CURP, E.TIPO_REGIMEN AS TipoRegimen, E.NUM_IMSS AS NumSeguridadSocial, D.NOMBRE AS Departamento, E.CLABE, B.ID AS Banco, E.FECHA_INICIO_LABORAL AS FechaInicioRelLaboral, E.SEMANAS AS Antiguedad, E.SUELDO_DIARIO AS SalarioBaseCotApor, E.SDI AS SalarioDiarioIntegrado , C.ESTADO AS Estado , P.NOMBRE_PUESTO AS Puesto, E.TIPO_CONTRATO AS TipoContrato, E.TIPO_JORNADA AS TipoJornada, E.PERIODICIDAD AS PeriodicidadPago, P.CLAVE_RIESGO AS RiesgoPuesto FROM tblRHEmpleados AS E LEFT JOIN tblRHDepartamentos AS D ON E.ID_DEPARTAMENTO = D.ID LEFT JOIN tblBancos AS B ON E.BANCO = B.ID LEFT JOIN tblRHPersonas AS RHP ON RHP.ID_PERSONA = E.ID_PERSONA LEFT JOIN tblRHDomicilios AS C ON C.ID_DOMICILIO = RHP.DOMICILIO_PERSONA LEFT JOIN tblRHPuestos AS P ON E.ID_PUESTO = P.ID_PUESTO LEFT JOIN tblTipoContrato AS TC ON E.TIPO_CONTRATO = TC.ID LEFT JOIN tblTipoJornada AS TJ ON E.TIPO_CONTRATO = TJ.ID LEFT JOIN tblPeriodicidadPago AS TP ON E.PERIODICIDAD = TP.ID WHERE E.ID_PERSONA = '" + Persona + "';";
            DataTable DTNominaReceptor = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);
            NominaReceptor.Curp = DTNominaReceptor.Rows[0]["CURP"].ToString();
            NominaReceptor.NumSeguridadSocial = DTNominaReceptor.Rows[0]["NumSeguridadSocial"].ToString();
            NominaReceptor.FechaInicioRelLaboral = Convert.ToDateTime(DTNominaReceptor.Rows[0]["FechaInicioRelLaboral"]);
            NominaReceptor.FechaInicioRelLaboralSpecified = true;
            // The week count becomes a duration string such as P52W for 52 weeks. Convert.ToInt32
            // rounds a fractional value and throws on DBNull, which is not caught here.
            NominaReceptor.Antigüedad = "P" + Convert.ToInt32(DTNominaReceptor.Rows[0]["Antiguedad"]).ToString() + "W";
            try
            {
                // The contract type is padded to two digits, so 1 becomes "01". A DBNull or
                // non-numeric value makes the whole method return null.
                NominaReceptor.TipoContrato = Convert.ToInt32(DTNominaReceptor.Rows[0]["TipoContrato"]).ToString("00");
            }
            catch
            {
                return null;
            }
            NominaReceptor.Sindicalizado = NominaReceptorSindicalizado.No;
            NominaReceptor.SindicalizadoSpecified = true;
            // The working-day type and the regime below follow the same rule: pad to two digits,
            // or return null when the value cannot be converted.
            try { NominaReceptor.TipoJornada = Convert.ToInt32(DTNominaReceptor.Rows[0]["TipoJornada"]).ToString("00"); } catch { return null; }
            NominaReceptor.TipoJornadaSpecified = true;
            try { NominaReceptor.TipoRegimen = Convert.ToInt32(DTNominaReceptor.Rows[0]["TipoRegimen"]).ToString("00"); } catch { return null; }
            NominaReceptor.NumEmpleado = DTNominaReceptor.Rows[0]["NumEmpleado"].ToString();
            NominaReceptor.Departamento = DTNominaReceptor.Rows[0]["Departamento"].ToString();
            NominaReceptor.Puesto = DTNominaReceptor.Rows[0]["Puesto"].ToString();
            try { NominaReceptor.RiesgoPuesto = DTNominaReceptor.Rows[0]["RiesgoPuesto"].ToString(); } catch { return null; }
            NominaReceptor.RiesgoPuestoSpecified = true;
            // Prefixing "0" and keeping the last two characters gives two-digit text: "4" becomes
            // "04" and "10" becomes "10". An empty value leaves "0", Substring then throws, and
            // the method returns null.
            try { string PeriodicidadPago = "0" + DTNominaReceptor.Rows[0]["PeriodicidadPago"].ToString(); NominaReceptor.PeriodicidadPago = PeriodicidadPago.Substring(PeriodicidadPago.Length - 2, 2); } catch { return null; }
            // DBNull reads as an empty string, so an employee with no bank gets BancoSpecified
            // false and no bank code.
            if (DTNominaReceptor.Rows[0]["Banco"].ToString() == "")
                NominaReceptor.BancoSpecified = false;
            else
            {
                try
                {
                    // A bank id is padded to three digits, so 2 becomes "002".
                    NominaReceptor.Banco = Convert.ToInt32(DTNominaReceptor.Rows[0]["Banco"]).ToString("000");
                }
                catch
                {
                    return null;
                }
                NominaReceptor.BancoSpecified = true;
            }

            NominaReceptor.CuentaBancaria = DTNominaReceptor.Rows[0]["CLABE"].ToString();
            // The salaries use Convert.ToDecimal outside any try, so DBNull here throws instead of
            // returning null.
            NominaReceptor.SalarioBaseCotApor = Convert.ToDecimal(DTNominaReceptor.Rows[0]["SalarioBaseCotApor"]);
            NominaReceptor.SalarioBaseCotAporSpecified = true;
            NominaReceptor.SalarioDiarioIntegrado = Convert.ToDecimal(DTNominaReceptor.Rows[0]["SalarioDiarioIntegrado"]);
            NominaReceptor.SalarioDiarioIntegradoSpecified = true;
            try { NominaReceptor.ClaveEntFed = DTNominaReceptor.Rows[0]["Estado"].ToString(); } catch { return null; }
            NominaV2.Receptor = NominaReceptor;

            // Runs after the receiver is attached, but because the same object is referenced, the
            // cleared value is what ends up in the complement.
            NominaReceptor.SubContratacion = null;
            #endregion
            #region "PERCEPCIONES"


            NominaPercepciones_v33 NominaPercepciones = new NominaPercepciones_v33();
            List<NominaPercepcionesPercepcion_v33> ListNominaPercepcionesPercepcion = new List<NominaPercepcionesPercepcion_v33>();


            // Loads the perceptions (Tipo 'P') for the person and period, joined to their
            // incidence type, whose Tipo becomes the grouping key.
            S = @"SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClavePercepcion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento, Adicional1 FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'P';";

            DataTable DTCDP = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            if (DTCDP.Rows.Count > 0)
            {

                // The first pass only records which grouping codes are present. The second pass
                // needs these flags to pick the retirement layout before it sees every row.
                bool EsSeparacionIndemnizacion_022 = false;
                bool EsSeparacionIndemnizacion_023 = false;
                bool EsSeparacionIndemnizacion_025 = false;

                bool EsJubilacionPensionRetiro_039 = false;
                bool EsJubilacionPensionRetiro_044 = false;
                bool EsJubilacionPensionRetiro_045 = false;

                bool EsHorasExtras_019 = false;

                foreach (DataRow DR in DTCDP.Rows)
                {

                    try
                    {
                        // Grouping codes are compared as three-digit text, so 19 becomes "019". A
                        // value that cannot be converted returns null.
                        S = Convert.ToInt32(DR["ClaveAgrupadora"]).ToString("000");
                    }
                    catch
                    {
                        return null;
                    }

                    switch (S)
                    {
                        case "022":
                            EsSeparacionIndemnizacion_022 = true;
                            break;
                        case "023":
                            EsSeparacionIndemnizacion_023 = true;
                            break;
                        case "025":
                            EsSeparacionIndemnizacion_025 = true;
                            break;
                        case "039":
                            EsJubilacionPensionRetiro_039 = true;
                            break;
                        case "044":
                            EsJubilacionPensionRetiro_044 = true;
                            break;
                        case "045":
                            EsJubilacionPensionRetiro_045 = true;
                            break;
                        case "019":
                            EsHorasExtras_019 = true;
                            break;
                    }//switch
                }

                bool EsSeparacionIndemnizacion = false;
                decimal totalSepII = 0.0m;

                bool EsJubilacionPensionRetiro = false;
                decimal totalPensionRetiro = 0.0m;

                bool esAccionesTitulos = false;
                bool esHorasExtras = false;

                // Any of 022, 023 or 025 counts as separation, and 039 or 044 counts as
                // retirement. Code 045 is tracked separately as shares.
                if (EsSeparacionIndemnizacion_022 || EsSeparacionIndemnizacion_023 || EsSeparacionIndemnizacion_025) EsSeparacionIndemnizacion = true;

                if (EsJubilacionPensionRetiro_039 || EsJubilacionPensionRetiro_044) EsJubilacionPensionRetiro = true;

                if (EsJubilacionPensionRetiro_045) esAccionesTitulos = true;

                if (EsHorasExtras_019) esHorasExtras = true;

                // Both totals start as unspecified and become specified only inside the matching
                // branches below.
                NominaPercepciones.TotalSeparacionIndemnizacionSpecified = false;
                NominaPercepciones.TotalJubilacionPensionRetiroSpecified = false;

                foreach (DataRow DR in DTCDP.Rows)
                {
                    NominaPercepcionesPercepcion_v33 NominaPercepcionesPercepcion = new NominaPercepcionesPercepcion_v33();
                    // The perception key is the incidence id padded to four digits, so 7 becomes
                    // "0007".
                    NominaPercepcionesPercepcion.Clave = Convert.ToInt32(DR["ClavePercepcion"]).ToString("0000");
                    NominaPercepcionesPercepcion.Concepto = DR["Concepto"].ToString();

                    try { NominaPercepcionesPercepcion.TipoPercepcion = Convert.ToInt32(DR["ClaveAgrupadora"]).ToString("000"); } catch { return null; }
                    if (NominaPercepcionesPercepcion.TipoPercepcion == null) return null;

                    switch (NominaPercepcionesPercepcion.TipoPercepcion)
                    {
                        case "022":
                        case "023":
                        case "025":

                            // The flag is always true when one of these codes is reached, so any
                            // separation row shows a message box and makes the method return null
                            // with no request.
                            if (EsSeparacionIndemnizacion)
                            {
                                NominaPercepciones.SeparacionIndemnizacion = null;
                                NominaPercepciones.TotalSeparacionIndemnizacion += Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.TotalSeparacionIndemnizacionSpecified = true;

                                totalSepII = totalSepII + Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                E = "No Implementado. :: incluirDatosSeparacionIndemnizacion";
                                System.Windows.Forms.MessageBox.Show(E, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                return null;
                            }
                            break;

                        case "039":
                        case "044":
                            // With only 039 present, the row amount (taxed plus exempt) goes to
                            // the single-payment total. These totals are assigned, not added, so
                            // if several rows match, the last one decides.
                            if (EsJubilacionPensionRetiro_039 && !EsJubilacionPensionRetiro_044)
                            {
                                NominaPercepciones.JubilacionPensionRetiro = new NominaPercepcionesJubilacionPensionRetiro();
                                NominaPercepciones.JubilacionPensionRetiro.TotalUnaExhibicion = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.JubilacionPensionRetiro.TotalUnaExhibicionSpecified = true;
                                NominaPercepciones.JubilacionPensionRetiro.TotalParcialidadSpecified = false;
                                NominaPercepciones.JubilacionPensionRetiro.MontoDiarioSpecified = false;

                                NominaPercepciones.TotalJubilacionPensionRetiro = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.TotalJubilacionPensionRetiroSpecified = true;

                                totalPensionRetiro = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                            }

                            // With only 044 present, the amount goes to the partial total, and the
                            // daily amount is taken from the receiver's integrated daily salary.
                            if (EsJubilacionPensionRetiro_044 && !EsJubilacionPensionRetiro_039)
                            {
                                NominaPercepciones.JubilacionPensionRetiro = new NominaPercepcionesJubilacionPensionRetiro();
                                NominaPercepciones.JubilacionPensionRetiro.TotalUnaExhibicionSpecified = false;
                                NominaPercepciones.JubilacionPensionRetiro.TotalParcialidad = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.JubilacionPensionRetiro.TotalParcialidadSpecified = true;
                                NominaPercepciones.JubilacionPensionRetiro.MontoDiario = NominaReceptor.SalarioDiarioIntegrado;
                                NominaPercepciones.JubilacionPensionRetiro.MontoDiarioSpecified = true;

                                NominaPercepciones.TotalJubilacionPensionRetiro = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.TotalJubilacionPensionRetiroSpecified = true;

                                totalPensionRetiro = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                            }

                            // With both 039 and 044 present, each such row fills both the single
                            // and partial totals with its own amount and zeroes the accumulable
                            // incomes. The last matching row again overwrites earlier ones.
                            if (EsJubilacionPensionRetiro && EsJubilacionPensionRetiro_039 && EsJubilacionPensionRetiro_044)
                            {
                                NominaPercepciones.JubilacionPensionRetiro = new NominaPercepcionesJubilacionPensionRetiro();
                                NominaPercepciones.JubilacionPensionRetiro.IngresoAcumulable = 0;
                                NominaPercepciones.JubilacionPensionRetiro.IngresoNoAcumulable = 0;

                                NominaPercepciones.JubilacionPensionRetiro.TotalUnaExhibicion = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.JubilacionPensionRetiro.TotalUnaExhibicionSpecified = true;
                                NominaPercepciones.JubilacionPensionRetiro.TotalParcialidad = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.JubilacionPensionRetiro.TotalParcialidadSpecified = true;
                                NominaPercepciones.JubilacionPensionRetiro.MontoDiario = NominaReceptor.SalarioDiarioIntegrado;
                                NominaPercepciones.JubilacionPensionRetiro.MontoDiarioSpecified = true;

                                NominaPercepciones.TotalJubilacionPensionRetiro = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                                NominaPercepciones.TotalJubilacionPensionRetiroSpecified = true;

                                totalPensionRetiro = Convert.ToDecimal(DR["ImporteGravado"].ToString()) + Convert.ToDecimal(DR["ImporteExento"].ToString());
                            }

                            break;

                        case "045":
                            // Any shares row shows a message box and returns null, so no request
                            // is produced.
                            if (esAccionesTitulos)
                            {
                                NominaPercepcionesPercepcion.AccionesOTitulos = null;
                                E = "No Implementado. :: incluirAccionesOTitulos";
                                System.Windows.Forms.MessageBox.Show(E, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                return null;
                            }
                            break;
                        case "019":

                            if (esHorasExtras)
                            {
                                // Re-reads the perception rows with the same Adicional1 as the
                                // current row and groups them by that value and by paid amount.
                                // Each group gives one overtime entry, with its row count as days
                                // and its summed hours. For example, three rows of type '1' paying
                                // 300 each give one entry with Dias 3 and ImportePagado 300.
                                S = @"SELECT COUNT(*) AS Dias, Adicional1 AS TipoHoras, SUM(Hora) AS HorasExtras, I.Importe+I.Importe_Exento AS ImportePagado FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'P' AND Id = 2 AND Adicional1 = '" + DR["Adicional1"].ToString().Replace("'", "''") + "' GROUP BY Adicional1, I.Importe+I.Importe_Exento HAVING Dias > 0 ";
                                DataTable DTHEXTRAS = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

                                if (DTHEXTRAS.Rows.Count > 0)
                                {
                                    List<NominaPercepcionesPercepcionHorasExtra> HorasExtra = new List<NominaPercepcionesPercepcionHorasExtra>();

                                    foreach (DataRow DR2 in DTHEXTRAS.Rows)
                                    {
                                        NominaPercepcionesPercepcionHorasExtra horaextra = new NominaPercepcionesPercepcionHorasExtra();
                                        horaextra.Dias = Convert.ToInt32(DR2["Dias"]);
                                        // A fractional hour sum is rounded by Convert.ToInt32 to
                                        // the nearest integer, with ties going to the even number.
                                        horaextra.HorasExtra = Convert.ToInt32(DR2["HorasExtras"]);
                                        horaextra.ImportePagado = Convert.ToDecimal(DR2["ImportePagado"]);
                                        // The hour type is padded to two digits. A value that
                                        // cannot be converted makes the method return null.
                                        try { horaextra.TipoHoras = Convert.ToInt32(DR2["TipoHoras"].ToString()).ToString("00"); } catch { return null; }

                                        HorasExtra.Add(horaextra);

                                    }

                                    NominaPercepcionesPercepcion.HorasExtra = HorasExtra.ToArray();

                                }


                            }
                            break;
                        default:
                            break;
                    }

                    // Every perception row reaching this point gets its own taxed and exempt
                    // amounts, whatever branch it passed through, and is added to the list.
                    NominaPercepcionesPercepcion.ImporteGravado = Convert.ToDecimal(DR["ImporteGravado"]);
                    NominaPercepcionesPercepcion.ImporteExento = Convert.ToDecimal(DR["ImporteExento"]);
                    ListNominaPercepcionesPercepcion.Add(NominaPercepcionesPercepcion);
                }
            }

            #region Total gravado y exento
            // The totals come from a separate SUM query rather than from the list. IFNULL turns an
            // empty set into 0, so Rows[0] always exists, and TotalSueldos is their sum, for
            // example 1000 + 200 = 1200.
            S = @"SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'P';";
            DTCDP.Clear();
            DTCDP = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            NominaPercepciones.TotalGravado = Convert.ToDecimal(DTCDP.Rows[0]["TotalGravado"]);
            NominaPercepciones.TotalExento = Convert.ToDecimal(DTCDP.Rows[0]["TotalExento"]);
            NominaPercepciones.TotalSueldos = NominaPercepciones.TotalGravado + NominaPercepciones.TotalExento;
            NominaPercepciones.TotalSueldosSpecified = true;
            #endregion

            // With no perception rows, the Percepcion array is left at its default and only the
            // totals are set.
            if (ListNominaPercepcionesPercepcion.Count > 0) NominaPercepciones.Percepcion = ListNominaPercepcionesPercepcion.ToArray();
            NominaV2.Percepciones = NominaPercepciones;
            #endregion

            #region "DEDUCCIONES"

            NominaDeducciones_v33 NominaDeducciones = new NominaDeducciones_v33();
            List<NominaDeduccionesDeduccion_v33> ListNominaDeduccionesDeduccion = new List<NominaDeduccionesDeduccion_v33>();
            S = @"SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'D';";
            DataTable DTCDD = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            if (DTCDD.Rows.Count > 0)
            {

                foreach (DataRow DR in DTCDD.Rows)
                {
                    NominaDeduccionesDeduccion_v33 NominaDeduccionesDeduccion = new NominaDeduccionesDeduccion_v33();
                    // The deduction key is the incidence id padded to three digits, and its amount
                    // combines both columns. For example, 250 taxed plus 50 exempt gives 300.
                    NominaDeduccionesDeduccion.Clave = Convert.ToInt32(DR["ClaveDeduccion"]).ToString("000");
                    NominaDeduccionesDeduccion.Concepto = DR["Concepto"].ToString();
                    NominaDeduccionesDeduccion.Importe = Convert.ToDecimal(DR["ImporteGravado"]) + Convert.ToDecimal(DR["ImporteExento"]);
                    try { NominaDeduccionesDeduccion.TipoDeduccion = Convert.ToInt32(DR["ClaveAgrupadora"]).ToString("000"); } catch { return null; }
                    ListNominaDeduccionesDeduccion.Add(NominaDeduccionesDeduccion);
                }
            }

            // Sums only deductions whose incidence type is 2. That sum is reported as withheld
            // taxes, and only when it is above zero.
            S = @"SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'D' AND RH.Tipo = 2;";
            DTCDD.Clear();
            DTCDD = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            decimal TotalDIMSS = Convert.ToDecimal(DTCDD.Rows[0]["TotalGravado"]) + Convert.ToDecimal(DTCDD.Rows[0]["TotalExento"]);

            if (TotalDIMSS > 0)
            {
                NominaDeducciones.TotalImpuestosRetenidos = TotalDIMSS;
                NominaDeducciones.TotalImpuestosRetenidosSpecified = true;
            }

            // All other deduction types go to TotalOtrasDeducciones, which is marked specified
            // even when it is 0.
            S = @"SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'D' AND RH.Tipo <> 2;";
            DTCDD.Clear();
            DTCDD = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            NominaDeducciones.TotalOtrasDeducciones = Convert.ToDecimal(DTCDD.Rows[0]["TotalGravado"]) + Convert.ToDecimal(DTCDD.Rows[0]["TotalExento"]);
            NominaDeducciones.TotalOtrasDeduccionesSpecified = true;
            // Always set, even to an empty array. The discount sums further down read this
            // property and would fail on null.
            NominaDeducciones.Deduccion = ListNominaDeduccionesDeduccion.ToArray();
            NominaV2.Deducciones = NominaDeducciones;
            #endregion
            #region "OTROS PAGOS"

            List<NominaOtroPago> ListNominaOtroPago = new List<NominaOtroPago>();
            S = @"SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'O';";
            DataTable DTOP = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            if (DTOP.Rows.Count > 0)
            {

                foreach (DataRow DR in DTOP.Rows)
                {
                    NominaOtroPago NominaOtroPago = new NominaOtroPago();
                    NominaOtroPago.Clave = Convert.ToInt32(DR["ClaveDeduccion"]).ToString("000");
                    NominaOtroPago.Concepto = DR["Concepto"].ToString();
                    NominaOtroPago.Importe = Convert.ToDecimal(DR["ImporteGravado"]) + Convert.ToDecimal(DR["ImporteExento"]);
                    // The other-payment type is padded to three digits, so it is compared as
                    // "002". A conversion failure returns null.
                    try { NominaOtroPago.TipoOtroPago = Convert.ToInt32(DR["ClaveAgrupadora"]).ToString("000"); } catch { return null; }
                    NominaOtroPago.CompensacionSaldosAFavor = null;
                    NominaOtroPago.SubsidioAlEmpleo = null;
                    // Compares the padded TipoOtroPago, so a grouping type of 2 gets a
                    // subsidy node.
                    if (NominaOtroPago.TipoOtroPago.Equals("002"))
                    {
                        NominaOtroPagoSubsidioAlEmpleo OtroPagoSubsidioAlEmpleo = new NominaOtroPagoSubsidioAlEmpleo();
                        OtroPagoSubsidioAlEmpleo.SubsidioCausado = Convert.ToDecimal(DR["ImporteGravado"]) + Convert.ToDecimal(DR["ImporteExento"]);
                        NominaOtroPago.SubsidioAlEmpleo = OtroPagoSubsidioAlEmpleo;
                    }

                    ListNominaOtroPago.Add(NominaOtroPago);
                }
            }

            // Clearing the table does not affect the list, which already holds its own objects.
            DTOP.Clear();

            NominaV2.OtrosPagos = ListNominaOtroPago.ToArray();

            #endregion
            #region "INCAPACIDADES"

            List<NominaIncapacidad_v33> ListNominaIncapacidad = new List<NominaIncapacidad_v33>();
            // Disability rows (Tipo 'I') carry days, a type in Adicional1 and the combined amount.
            S = @"SELECT I.Dias AS DiasIncapacidad, I.Adicional1 AS TipoIncapacidad, (I.Importe + I.Importe_Exento) AS Importe, RH.Tipo FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + Persona + "' AND Periodo = " + Periodo + " AND I.Tipo = 'I';";
            DataTable DTINC = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);

            foreach (DataRow DR in DTINC.Rows)
            {
                NominaIncapacidad_v33 NominaIncapacidad = new NominaIncapacidad_v33();
                NominaIncapacidad.DiasIncapacidad = Convert.ToInt32(DR["DiasIncapacidad"]);
                // The disability type is padded to two digits. Any failure makes the method return
                // null.
                try { NominaIncapacidad.TipoIncapacidad = Convert.ToInt32(DR["TipoIncapacidad"]).ToString("00"); } catch { return null; }
                NominaIncapacidad.ImporteMonetario = Convert.ToDecimal(DR["Importe"]);
                NominaIncapacidad.ImporteMonetarioSpecified = true;
                ListNominaIncapacidad.Add(NominaIncapacidad);
            }

            // When any disability exists, the disabilities are attached and one extra deduction
            // with key and type "006" is appended, carrying their summed amount. For example, 150
            // + 50 adds a 200 deduction.
            if (ListNominaIncapacidad.Count() > 0)
            {
                NominaV2.Incapacidades = ListNominaIncapacidad.ToArray();

                NominaDeduccionesDeduccion_v33 NominaDeduccionExtra = new NominaDeduccionesDeduccion_v33();
                NominaDeduccionExtra.Clave = "006";
                NominaDeduccionExtra.Concepto = "Descuento por Incapacidad";
                NominaDeduccionExtra.Importe = Convert.ToDecimal(ListNominaIncapacidad.Sum(p => p.ImporteMonetario));
                try { NominaDeduccionExtra.TipoDeduccion = "006"; } catch { return null; }
                //agrego el concepto adicional de incapacidad
                ListNominaDeduccionesDeduccion.Add(NominaDeduccionExtra);

                // The Deduccion array is rebuilt because the earlier array does not include the
                // appended disability deduction. Its amount is also added to
                // TotalOtrasDeducciones.
                NominaDeducciones.Deduccion = ListNominaDeduccionesDeduccion.ToArray();
                NominaDeducciones.TotalOtrasDeducciones += NominaDeduccionExtra.Importe;
            }

            #endregion

            // These totals are computed from the in-memory lists, so TotalDeducciones includes the
            // disability deduction, and TotalPercepciones sums each row's taxed and exempt
            // amounts.
            NominaV2.TotalDeducciones = ListNominaDeduccionesDeduccion.Sum(P => P.Importe);
            NominaV2.TotalDeduccionesSpecified = true;
            NominaV2.TotalOtrosPagos = ListNominaOtroPago.Sum(P => P.Importe);
            NominaV2.TotalOtrosPagosSpecified = true;
            NominaV2.TotalPercepciones = ListNominaPercepcionesPercepcion.Sum(P => P.ImporteGravado) + ListNominaPercepcionesPercepcion.Sum(P => P.ImporteExento);
            NominaV2.TotalPercepcionesSpecified = true;
            // The raw period argument is stored, not the normalized Periodo used in the queries.
            NominaV2.PeriodoNomina = strPeriodo;

            Complemento ComplementoNomina = new Complemento();
            ComplementoNomina.Complementos.Add(NominaV2);

            CFDi.Complemento = ComplementoNomina;
            // The subtotal is perceptions plus other payments, and the total subtracts the rounded
            // deductions. For example, 1200 + 50 - 300 gives 950.
            CFDi.SubTotal = NominaV2.TotalPercepciones + NominaV2.TotalOtrosPagos;

            Descuento Descuentos = new Descuento();
            Descuentos.MotivoDescuento = "Deducciones";
            // The discount is rounded to two decimals, while SubTotal itself is not rounded.
            Descuentos.TotalDescuento = Math.Round(NominaDeducciones.Deduccion.Sum(P => P.Importe), 2);
            CFDi.InformacionDeDescuento = Descuentos;

            CFDi.TotalFacturar = CFDi.SubTotal - CFDi.InformacionDeDescuento.TotalDescuento;

            List<ConceptoV33> ListConceptos = new List<ConceptoV33>();
            // The receipt is expressed as one concept with quantity 1, whose unit value and amount
            // are the rounded subtotal and whose discount matches the invoice discount.
            ConceptoV33 CPT = new ConceptoV33();

            CPT.ClaveProdServ = "84111505";
            CPT.Cantidad = 1;
            CPT.ClaveDeUnidad = "ACT";
            CPT.Descripcion = "Pago de nómina";
            CPT.ValorUnitario = Math.Round(NominaV2.TotalPercepciones + NominaV2.TotalOtrosPagos, 2);
            CPT.Importe = CPT.ValorUnitario;
            CPT.Descuento = Math.Round(NominaDeducciones.Deduccion.Sum(P => P.Importe), 2);

            ListConceptos.Add(CPT);

            CFDi.Conceptos = ListConceptos;

            // No tax node is attached to this request.
            CFDi.Impuestos = null;
           
            CFDi.NotaDeVentas = new List<string>();
            CFDi.NotaFactura = string.Empty;
            // Reads the receipt path from the first tblEmpresa row into the `activeDir` field.
            // Rows[0] throws if the table is empty.
            S = "SELECT RUTA_RECIBOS FROM tblEmpresa;";
            DataTable DTR = _databaseHelper.GetRecordSet(S, PSDataSources.ConexionAsistencia);
            
            activeDir = DTR.Rows[0]["RUTA_RECIBOS"].ToString();


            #endregion

            return CFDi;
        }
    }
}
