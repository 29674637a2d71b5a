/*
 * Builds a CFDI payroll request for one person and one pay period by running a fixed sequence of
 * queries and copying their rows into a CFDiRequestV4. Header fields come first, then issuer and
 * receiver, then the payroll complement: period, employer, employee, perceptions, deductions,
 * other payments and incapacities. The lists built in those sections feed the totals, the single
 * concept and the discount at the end. Most queries go through _databaseHelper on the
 * ConexionAsistencia or ConexionGlobal source, while the currency query and the issuer cache use
 * Repository. A failed code conversion inside a try, or certain perception kinds, yields null;
 * missing rows or values elsewhere raise exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business;
using System.Windows.Forms;
namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        /// <summary>
        /// Returns the filled request, or null when a catalog code fails to convert or a perception
        /// with grouping code 022, 023, 025 or 045 is present. strPersona is embedded as a quoted
        /// SQL literal and strPeriodo as a number. strEmails becomes the receiver email, and
        /// strFacturaFolio becomes the folio and part of the no-rows message. Exceptions from
        /// queries, missing first rows or unwrapped conversions propagate to the caller. The method
        /// also writes activeDir just before returning.
        /// </summary>
        private CFDiRequestV4 GeneraNomina_PACIFIC(string strPersona, string strPeriodo, string strEmails, string strFacturaFolio)
        {

            #region MENSAJES DE ERRORES

                // Holds the message text passed to MessageBox.Show in the 022/023/025 and 045
                // branches right before they return null.
                string strFidAus = "";

            #endregion


                // Reused for every query below; each assignment replaces the previous statement
                // entirely.
                string strSql;

                // Single quotes are doubled so the id can sit inside a quoted SQL literal: an id
                // of AB'C becomes AB''C. A null id becomes an empty string, which matches no
                // header row unless a row has an empty ID_PERSONA.
                string strPersonaSql = (strPersona ?? string.Empty).Replace("'", "''");
                long lPeriodo;
                // The period is parsed with NumberStyles.Integer and the invariant culture, so
                // surrounding spaces and a leading sign are accepted: " 15 " becomes 15. Anything
                // unparsable, such as "15a" or null, becomes the text NULL. An equality comparison
                // with NULL matches no row in SQL, so the header check below throws.
                string strPeriodoSql = long.TryParse(strPeriodo, NumberStyles.Integer, CultureInfo.InvariantCulture, out lPeriodo) ? lPeriodo.ToString(CultureInfo.InvariantCulture) : "NULL";

                DataTable dtRecibosEncabezado;


                //Generar CFDi
                CFDiRequestV4 envio = new CFDiRequestV4();

                // This header query only proves that a receipt exists for the person and period;
                // its columns are not read anywhere below. It must stay first so that an unknown
                // person or period stops with an ApplicationException before any other work is
                // done.
                strSql = "SELECT * FROM tblRecibosEnc WHERE ID_PERSONA = '" + strPersonaSql + "' AND ID_PERIODO = " + strPeriodoSql + ";";
                dtRecibosEncabezado = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                if (dtRecibosEncabezado.Rows.Count == 0)
                {
                    throw new ApplicationException("No hay registros en folio: " + strFacturaFolio);
                }

                // These base-class setup calls run before any payroll data is read. The same type
                // value "5" is passed to the folio and to the precomprobante type, and the series
                // is left empty.
                this.DefinirNumeroDelFolio(envio, "5", strFacturaFolio, 0);
                this.DefinirPrecomprobante(envio);
                this.DefinirTipoPrecomprobante(envio, "5");    //EN ESTE CAMPO SE ENCUENTRA EL VALOR DEL EMISOR | DEPENDENCIA QUE EMITE EL DOCUMENTO |  EN ESTE CASO SERIA UNA NOMINA
                this.DefinirSerie(envio, "", "");

                // Payment form and payment method are fixed strings paired with the NA enum
                // values, so they do not depend on any row read here.
                AsignarFormaDePago(envio, "99", FormaPago.NA);
                AsignarMetodoDePago(envio, c_MetodoPago.NA, "PUE");
                // Descuentos

                envio.InformacionDeDescuento = new Descuento();
                envio.InformacionDeDescuento.TotalDescuento = 0;
                envio.InformacionDeDescuento.MotivoDescuento = "Deducciones nómina";

                DataTable dtMon, dtLE;

                strSql = "SELECT DES_MON,TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
                dtMon = Repository.FillRecordSet(strSql);

                envio.Moneda = "MXN";
                envio.TipoMonedaAbrev = "MXN";

                strSql = "SELECT tblLugarExpedicion.CP_EXP FROM tblEmpresa JOIN tblLugarExpedicion ON tblEmpresa.EXPEDICION = tblLugarExpedicion.COD_EMPRESA WHERE tblEmpresa.COD_EMPRESA = 1;";
                dtLE = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionGlobal);
                // regs is the number of joined rows. Zero means company 1 has no linked expedition
                // place, which sends control to the fallback branch.
                int regs = dtLE.Rows.Count;
                // The expedition postal code comes from the linked expedition place. When there is
                // no linked row or its value is empty or NULL, the company's own postal code is used.
                if (!regs.Equals(0) && !dtLE.Rows[0][0].ToString().Equals(string.Empty))
                {
                    envio.LugarDeExpedicion = dtLE.Rows[0]["CP_EXP"].ToString();
                }
                else
                {
                    // The first table is cleared and its variable is then pointed at a new result.
                    // The fallback reads CP_EMP from company 1 and throws IndexOutOfRangeException
                    // if that company row does not exist.
                    dtLE.Clear();

                    strSql = "SELECT tblEmpresa.CP_EMP FROM tblEmpresa WHERE tblEmpresa.COD_EMPRESA = 1;";
                    dtLE = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionGlobal);

                    envio.LugarDeExpedicion = dtLE.Rows[0]["CP_EMP"].ToString();
                }

                // LugarExpedicion mirrors LugarDeExpedicion, so both properties of the request
                // carry the same postal code.
                envio.LugarExpedicion = envio.LugarDeExpedicion;

                envio.Confirmacion = "";
                // The issuer comes from CacheFacturacion, keyed by the repository connection
                // string. The provider name is chosen by creating a connection only to test its
                // type: an OleDbConnection gives System.Data.OleDb, and anything else gives
                // System.Data.Odbc. The employer section later copies the issuer RFC, so this call
                // must come first.
                envio.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");

                // Receptor
                ReceptorV4 receptor = new ReceptorV4();
                // Inner joins require the person to have an employee row and a linked address;
                // otherwise the table is empty and the first Rows[0] access below throws. Columns
                // are aliased to the names read below, and only the first row is used.
                strSql = new StringBuilder("SELECT ")
                      .AppendLine("NOMBRE_PERSONA AS NOM_CLI, RFC AS RFC_CLI, D.CALLE AS CALL_NUM, D.CODIGOPOSTAL AS COP_CLI, D.COLONIA AS COL_CLI, D.LOCALIDAD AS DES_CID, D.MUNICIPIO AS MUN_CID, D.ESTADO AS DES_EST, D.PAIS AS DES_PAIS, D.NUMERO_EXT AS NUM_EXT, D.NUMERO_INT AS NUM_INT FROM tblrhPersonas AS P ")
                         .AppendLine("INNER JOIN tblrhEmpleados AS E ON P.ID_PERSONA = E.ID_PERSONA")
                         .AppendLine("INNER JOIN tblrhDomicilios AS D ON P.DOMICILIO_PERSONA = D.ID_DOMICILIO")
                      .AppendLine("WHERE P.ID_PERSONA = '" + strPersonaSql + "'").ToString();

                DataTable dtRec = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                receptor.RazonSocial = dtRec.Rows[0]["NOM_CLI"].ToString();
                // Spaces, hyphens and underscores are removed from the RFC, so AB C-12_3 becomes
                // ABC123.
                receptor.RFC = dtRec.Rows[0]["RFC_CLI"].ToString().Replace(" ", string.Empty).Replace("-", string.Empty).Replace("_", string.Empty);
                // The email string is passed through unchanged from the caller.
                receptor.Email = strEmails;
                receptor.UsoCFDi = "P01";
                DomicilioFiscal domicilioFiscal = new DomicilioFiscal();
                domicilioFiscal.Calle = dtRec.Rows[0]["CALL_NUM"].ToString();
                // DBNull turns into an empty string through ToString. A missing postal code or
                // interior number is therefore stored as null rather than as an empty string.
                domicilioFiscal.CodigoPostal = string.IsNullOrEmpty(dtRec.Rows[0]["COP_CLI"].ToString()) ? null : dtRec.Rows[0]["COP_CLI"].ToString();
                domicilioFiscal.Colonia = dtRec.Rows[0]["COL_CLI"].ToString(); 
                domicilioFiscal.Ciudad = dtRec.Rows[0]["DES_CID"].ToString();
                // Localidad falls back to the locality column when the municipality is empty. With
                // MUN_CID empty and DES_CID set, both Ciudad and Localidad get the DES_CID value.
                domicilioFiscal.Localidad = string.IsNullOrEmpty(dtRec.Rows[0]["MUN_CID"].ToString()) ? dtRec.Rows[0]["DES_CID"].ToString() : dtRec.Rows[0]["MUN_CID"].ToString();
                domicilioFiscal.EntidadFederativa = dtRec.Rows[0]["DES_EST"].ToString();
                domicilioFiscal.Pais = dtRec.Rows[0]["DES_PAIS"].ToString();
                domicilioFiscal.NumeroExterior = dtRec.Rows[0]["NUM_EXT"].ToString();
                domicilioFiscal.NumeroInterior = string.IsNullOrEmpty(dtRec.Rows[0]["NUM_INT"].ToString()) ? null : dtRec.Rows[0]["NUM_INT"].ToString();
                receptor.Domicilio = domicilioFiscal;
                envio.Receptor = receptor;

                NominaV2 nomina = new NominaV2();

                // Period dates and days come from the first tblPeriodos row. Convert.ToDateTime
                // and Convert.ToDecimal throw on DBNull, and these calls are outside any try, so
                // an incomplete period raises an exception instead of returning null.
                strSql = "SELECT FECHA_PAGO AS FechaPago, FECHA_INICIAL AS FechaInicialPago, FECHA_FINAL AS FechaFinalPago, NUMERO_DIAS AS NumDiasPagados, TIPO_NOMINA AS TipoNomina FROM tblPeriodos WHERE ID_PERIODO = " + strPeriodoSql + ";";
                DataTable dtNom = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                nomina.TipoNomina = dtNom.Rows[0]["TipoNomina"].ToString();
                nomina.FechaPago = Convert.ToDateTime(dtNom.Rows[0]["FechaPago"]);
                nomina.FechaFinalPago = Convert.ToDateTime(dtNom.Rows[0]["FechaFinalPago"]);
                nomina.FechaInicialPago = Convert.ToDateTime(dtNom.Rows[0]["FechaInicialPago"]);
                nomina.NumDiasPagados = Convert.ToDecimal(dtNom.Rows[0]["NumDiasPagados"]);
                // OtrosPagos starts as null and is replaced with an array, possibly empty, once
                // the other-payments section runs.
                nomina.OtrosPagos = null;

                NominaEmisor nominaEmisor = new NominaEmisor();

                // No company filter is applied, so the first row returned from tblEmpresa supplies
                // the employer registration and CURP.
                strSql = "SELECT Registro_Patronal, CURP FROM tblEmpresa;";
                DataTable dtEmisor = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                nominaEmisor.RegistroPatronal = dtEmisor.Rows[0]["Registro_Patronal"].ToString();

                if (!string.IsNullOrEmpty(dtEmisor.Rows[0]["CURP"].ToString())) //SOLO SI EL EMISOR ES UNA PERSONA FISICA
                    nominaEmisor.Curp = dtEmisor.Rows[0]["CURP"].ToString();
                // Reads the issuer loaded from the cache earlier, so that call must come before
                // this one.
                nominaEmisor.RfcPatronOrigen = envio.Emisor.RFC;

                nomina.Emisor = nominaEmisor;
                nominaEmisor.EntidadSNCF = null;

                NominaReceptor nominaReceptor = new NominaReceptor();

                //Persona
                strSql = "SELECT E.ID_PERSONA AS NumEmpleado, E.CURP, E.TIPO_REGIMEN AS TipoRegimen, E.NUM_IMSS AS NumSeguridadSocial, D.NOMBRE AS Departamento, E.CLABE, B.ID AS Banco, E.FECHA_INICIO_LABORAL AS FechaInicioRelLaboral, E.SEMANAS AS Antiguedad, E.SUELDO_DIARIO AS SalarioBaseCotApor, E.SDI AS SalarioDiarioIntegrado , C.ESTADO AS Estado , P.NOMBRE_PUESTO AS Puesto, E.TIPO_CONTRATO AS TipoContrato, E.TIPO_JORNADA AS TipoJornada, E.PERIODICIDAD AS PeriodicidadPago, P.CLAVE_RIESGO AS RiesgoPuesto " +
                          " FROM tblRHEmpleados AS E " +
                          " LEFT JOIN tblRHDepartamentos AS D ON E.ID_DEPARTAMENTO = D.ID" +
                          " LEFT JOIN tblBancos AS B ON E.BANCO = B.ID" +
                          " LEFT JOIN tblRHPersonas AS RHP ON RHP.ID_PERSONA = E.ID_PERSONA" +
                          " LEFT JOIN tblRHDomicilios AS C ON C.ID_DOMICILIO = RHP.DOMICILIO_PERSONA" +
                          " LEFT JOIN tblRHPuestos AS P ON E.ID_PUESTO = P.ID_PUESTO " +
                          " LEFT JOIN tblTipoContrato AS TC ON E.TIPO_CONTRATO = TC.ID " +
                          " LEFT JOIN tblTipoJornada AS TJ ON E.TIPO_CONTRATO = TJ.ID " +
                          " LEFT JOIN tblPeriodicidadPago AS TP ON E.PERIODICIDAD = TP.ID " +
                          "WHERE E.ID_PERSONA = '" + strPersonaSql + "';";
                // Left joins keep the employee row even when the department, bank, position or
                // address link is missing; those columns then arrive as DBNull and read as empty
                // strings. Only the first row is used, and when there is no row the first access
                // throws.
                DataTable dtEmpleado = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                nominaReceptor.Curp = dtEmpleado.Rows[0]["CURP"].ToString();
                nominaReceptor.NumSeguridadSocial = dtEmpleado.Rows[0]["NumSeguridadSocial"].ToString();
                nominaReceptor.FechaInicioRelLaboral = Convert.ToDateTime(dtEmpleado.Rows[0]["FechaInicioRelLaboral"]);
                nominaReceptor.FechaInicioRelLaboralSpecified = true;
                // Seniority is written as a week duration: a SEMANAS value of 52 gives P52W. A
                // DBNull value throws, since this conversion is not wrapped.
                nominaReceptor.Antigüedad = "P" + Convert.ToInt32(dtEmpleado.Rows[0]["Antiguedad"]).ToString() + "W";
                // Contract, workday and regime codes are zero-padded to two digits, so 3 becomes
                // 03. An empty or non-numeric value makes Convert.ToInt32 throw, and the whole
                // method returns null.
                try { nominaReceptor.TipoContrato = Convert.ToInt32(dtEmpleado.Rows[0]["TipoContrato"]).ToString("00"); } catch { return null; }
                // Union membership is fixed to No for every employee, and its Specified flag is
                // set so the value counts as present.
                nominaReceptor.Sindicalizado = NominaReceptorSindicalizado.No;
                nominaReceptor.SindicalizadoSpecified = true;
                try { nominaReceptor.TipoJornada = Convert.ToInt32(dtEmpleado.Rows[0]["TipoJornada"]).ToString("00"); } catch { return null; }
                nominaReceptor.TipoJornadaSpecified = true;
                try { nominaReceptor.TipoRegimen = Convert.ToInt32(dtEmpleado.Rows[0]["TipoRegimen"]).ToString("00"); } catch { return null; }
                nominaReceptor.NumEmpleado = dtEmpleado.Rows[0]["NumEmpleado"].ToString();
                nominaReceptor.Departamento = dtEmpleado.Rows[0]["Departamento"].ToString();
                nominaReceptor.Puesto = dtEmpleado.Rows[0]["Puesto"].ToString();
                // RiesgoPuesto is copied as text with no padding, unlike the neighbouring codes.
                try { nominaReceptor.RiesgoPuesto = dtEmpleado.Rows[0]["RiesgoPuesto"].ToString(); } catch { return null; }
                nominaReceptor.RiesgoPuestoSpecified = true;
                // PeriodicidadPago keeps the last two characters after a zero is prefixed. 4 gives
                // 04; 04 gives 004 and then 04; 123 gives 0123 and then 23. An empty value leaves
                // only 0, so Substring gets a negative start, throws, and the method returns null.
                try { string S = "0" + dtEmpleado.Rows[0]["PeriodicidadPago"].ToString(); nominaReceptor.PeriodicidadPago = S.Substring(S.Length - 2, 2); } catch { return null; }
                //PeriodicidadPago es el valor en días que el empleado da a ganar su sueldo (semanal, bisemanal, diario, quincenal, mensual, etc.)
                if (dtEmpleado.Rows[0]["Banco"].ToString() == "")
                    nominaReceptor.BancoSpecified = false;  //Este atributo (Banco) es opcional
                else
                {
                    // The bank id is padded to three digits, so 2 becomes 002. In the empty case
                    // above, BancoSpecified is false and Banco stays unset.
                    try { nominaReceptor.Banco = Convert.ToInt32(dtEmpleado.Rows[0]["Banco"]).ToString("000"); } catch { return null; }
                    nominaReceptor.BancoSpecified = true;
                }
                nominaReceptor.CuentaBancaria = dtEmpleado.Rows[0]["CLABE"].ToString();
                // Both salaries are unwrapped conversions, so DBNull throws.
                // SalarioDiarioIntegrado is later reused as the daily amount for retirement
                // installments.
                nominaReceptor.SalarioBaseCotApor = Convert.ToDecimal(dtEmpleado.Rows[0]["SalarioBaseCotApor"]);
                nominaReceptor.SalarioBaseCotAporSpecified = true;
                nominaReceptor.SalarioDiarioIntegrado = Convert.ToDecimal(dtEmpleado.Rows[0]["SalarioDiarioIntegrado"]);
                nominaReceptor.SalarioDiarioIntegradoSpecified = true;
                // The federal entity key is the ESTADO text of the employee's address, copied as
                // stored.
                try { nominaReceptor.ClaveEntFed = dtEmpleado.Rows[0]["Estado"].ToString(); } catch { return null; }

                nomina.Receptor = nominaReceptor;

                nominaReceptor.SubContratacion = null;


                //Percepciones
                NominaPercepciones_v33 nomPercepciones = new NominaPercepciones_v33();
                // Holds one entry per perception row that passes the switch below. Its sums become
                // TotalPercepciones and feed SubTotal and the concept value.
                List<NominaPercepcionesPercepcion_v33> lstPercepciones = new List<NominaPercepcionesPercepcion_v33>();

                // Perception rows are incidences of type P for the person and period, joined to
                // their incidence type for the grouping code and name. Adicional1 is kept for the
                // overtime lookup.
                strSql = "SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClavePercepcion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento, Adicional1 " +
                         " FROM tblIncidencias AS I" +
                         " INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia" +
                         " WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'P';";

                DataTable dtPercepciones = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                if (dtPercepciones.Rows.Count > 0)
                {
                    // A first pass only records which grouping codes appear. The retirement branch
                    // must know whether 039 and 044 both exist before it handles any single row.
                    Boolean bDpPrimaTipo = false, bDpSepaTipo = false, bDpIndeTipo = false, bDpJubiTipo = false, bDpJubiParcTipo = false, bDpAccionesTipo = false, bDpHEAus = false;
                    foreach (DataRow drPer in dtPercepciones.Rows)
                    {
                        string strClaveAgrupadora;
                        // The grouping code is padded to three digits to match the case labels, so
                        // 22 becomes 022. A non-numeric value returns null from the whole method,
                        // so the second pass never meets an unconvertible grouping code.
                        try { strClaveAgrupadora = Convert.ToInt32(drPer["ClaveAgrupadora"]).ToString("000"); } catch { return null; }

                        switch (strClaveAgrupadora)
                        {
                            case "022": bDpPrimaTipo = true; break;
                            case "023": bDpSepaTipo = true; break;
                            case "025": bDpIndeTipo = true; break;
                            case "039": bDpJubiTipo = true; break;
                            case "044": bDpJubiParcTipo = true; break;
                            case "045": bDpAccionesTipo = true; break;
                            case "019": bDpHEAus = true; break;
                        }
                    }

                    // The derived flags collapse related codes: any of 022, 023 or 025 sets
                    // bIncIndeTipo, and either 039 or 044 sets bIncJubiTipo.
                    Boolean bIncIndeTipo = false, bIncAcciones = false, bIncHorasExtra = false;
                    Decimal dTotIndeTipo = 0, dTotJubiTipo = 0;
                    Boolean bIncJubiTipo = false;
                    if ((bDpPrimaTipo == true) || (bDpSepaTipo == true) || (bDpIndeTipo == true)) bIncIndeTipo = true;
                    if ((bDpJubiTipo == true) || (bDpJubiParcTipo == true)) bIncJubiTipo = true;
                    if (bDpAccionesTipo == true) bIncAcciones = true;
                    if (bDpHEAus == true) bIncHorasExtra = true;

                    // Both totals start unspecified, and only the separation and retirement
                    // branches switch them on.
                    nomPercepciones.TotalSeparacionIndemnizacionSpecified = false;
                    nomPercepciones.TotalJubilacionPensionRetiroSpecified = false;

                    foreach (DataRow drPer in dtPercepciones.Rows)
                    {

                        NominaPercepcionesPercepcion_v33 nomPerc = new NominaPercepcionesPercepcion_v33();

                        // The perception key is padded to four digits, so 7 becomes 0007. This
                        // conversion is unwrapped and throws on a non-numeric id.
                        nomPerc.Clave = Convert.ToInt32(drPer["ClavePercepcion"]).ToString("0000");
                        nomPerc.Concepto = drPer["Concepto"].ToString();
                        // TipoPercepcion is converted again for each row, so the switch compares
                        // the same three-digit text produced in the first pass.
                        try { nomPerc.TipoPercepcion = Convert.ToInt32(drPer["ClaveAgrupadora"]).ToString("000"); } catch { return null; }
                        //CATALOGO DEL SAT coc_TipoPercepcion de los tipos de Percepcion
                        switch (nomPerc.TipoPercepcion)
                        {

                            case "022":  //Prima por Antigüedad
                            case "023": //Pagos por Separación
                            case "025": //Indemnizaciones
                                // The first pass set bIncIndeTipo for every row with these codes,
                                // so this block runs whenever such a row is reached. It adds
                                // gravado plus exento to the total and then stops the whole build.
                                if (bIncIndeTipo == true)
                                {
                                    nomPercepciones.SeparacionIndemnizacion = null;
                                    nomPercepciones.TotalSeparacionIndemnizacion += Convert.ToDecimal(drPer["ImporteGravado"].ToString()) + Convert.ToDecimal(drPer["ImporteExento"].ToString());
                                    nomPercepciones.TotalSeparacionIndemnizacionSpecified = true;

                                    dTotIndeTipo = dTotIndeTipo + Convert.ToDecimal(drPer["ImporteGravado"].ToString()) + Convert.ToDecimal(drPer["ImporteExento"].ToString());

                                    strFidAus = "No Implementado. :: incluirDatosSeparacionIndemnizacion";
                                    // MessageBox.Show blocks until the user closes the box.
                                    // Afterwards null is returned, and no request is produced for
                                    // this person and period.
                                    MessageBox.Show(strFidAus, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return null;
                                }
                                break;

                            case "039": //Jubilaciones, pensiones o haberes de retiro en una exhibición
                            case "044":  //Jubilaciones, pensiones o haberes de retiro en parcialidades
                                {
                                    decimal dImporteJubi;
                                    NominaPercepcionesJubilacionPensionRetiro jubilacion;

                                    // Exactly one of the three blocks runs for a 039 or 044 row,
                                    // chosen by the flags from the first pass. Each row replaces
                                    // JubilacionPensionRetiro and the totals rather than adding to
                                    // them. With a 039 row of 1000 followed by a 044 row of 500,
                                    // the third block runs twice and the final total is 500.
                                    if (bDpJubiTipo == true && bDpJubiParcTipo == false)
                                    {
                                        dImporteJubi = Convert.ToDecimal(drPer["ImporteGravado"].ToString()) + Convert.ToDecimal(drPer["ImporteExento"].ToString());
                                        jubilacion = new NominaPercepcionesJubilacionPensionRetiro();
                                        jubilacion.TotalUnaExhibicion = dImporteJubi;
                                        jubilacion.TotalUnaExhibicionSpecified = true;
                                        jubilacion.TotalParcialidadSpecified = false;
                                        jubilacion.MontoDiarioSpecified = false;
                                        nomPercepciones.JubilacionPensionRetiro = jubilacion;
                                        nomPercepciones.TotalJubilacionPensionRetiro = dImporteJubi;
                                        nomPercepciones.TotalJubilacionPensionRetiroSpecified = true;
                                        dTotJubiTipo = dImporteJubi;
                                    }

                                    if (bDpJubiParcTipo == true && bDpJubiTipo == false)
                                    {
                                        dImporteJubi = Convert.ToDecimal(drPer["ImporteGravado"].ToString()) + Convert.ToDecimal(drPer["ImporteExento"].ToString());
                                        jubilacion = new NominaPercepcionesJubilacionPensionRetiro();
                                        jubilacion.TotalUnaExhibicionSpecified = false;
                                        jubilacion.TotalParcialidad = dImporteJubi;
                                        jubilacion.TotalParcialidadSpecified = true;
                                        // MontoDiario reuses the integrated daily salary set in
                                        // the employee section, so that section must run before
                                        // the perceptions.
                                        jubilacion.MontoDiario = nominaReceptor.SalarioDiarioIntegrado;
                                        jubilacion.MontoDiarioSpecified = true;
                                        nomPercepciones.JubilacionPensionRetiro = jubilacion;
                                        nomPercepciones.TotalJubilacionPensionRetiro = dImporteJubi;
                                        nomPercepciones.TotalJubilacionPensionRetiroSpecified = true;
                                        dTotJubiTipo = dImporteJubi;
                                    }

                                    // This block runs only when 039 and 044 are both present,
                                    // where neither block above runs.
                                    if (bDpJubiTipo == true && bDpJubiParcTipo == true)
                                    {
                                        dImporteJubi = Convert.ToDecimal(drPer["ImporteGravado"].ToString()) + Convert.ToDecimal(drPer["ImporteExento"].ToString());
                                        jubilacion = new NominaPercepcionesJubilacionPensionRetiro();
                                        // When both codes appear, accumulable and non-accumulable
                                        // income are set to 0. The same row amount is written as
                                        // both the one-time total and the installment total.
                                        jubilacion.IngresoAcumulable = 0;
                                        jubilacion.IngresoNoAcumulable = 0;
                                        jubilacion.TotalUnaExhibicion = dImporteJubi;
                                        jubilacion.TotalUnaExhibicionSpecified = true;
                                        jubilacion.TotalParcialidad = dImporteJubi;
                                        jubilacion.TotalParcialidadSpecified = true;
                                        jubilacion.MontoDiario = nominaReceptor.SalarioDiarioIntegrado;
                                        jubilacion.MontoDiarioSpecified = true;
                                        nomPercepciones.JubilacionPensionRetiro = jubilacion;
                                        nomPercepciones.TotalJubilacionPensionRetiro = dImporteJubi;
                                        nomPercepciones.TotalJubilacionPensionRetiroSpecified = true;
                                        dTotJubiTipo = dImporteJubi;
                                    }
                                }
                                break;

                            case "045": //Ingresos en acciones o títulos
                                // bIncAcciones is true whenever a 045 row reaches this point. Any
                                // such row clears AccionesOTitulos, shows the message box and
                                // returns null.
                                if (bIncAcciones == true)
                                {
                                    nomPerc.AccionesOTitulos = null;

                                    strFidAus = "No Implementado. :: incluirAccionesOTitulos";
                                    MessageBox.Show(strFidAus, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return null;
                                }
                                break;

                            case "019": //Horas extra
                                if (bIncHorasExtra == true)
                                {
                                    // For each overtime row, a second query takes the period's
                                    // incidences with Id 2 and the same Adicional1, grouped by
                                    // hour type and paid amount; Dias is the row count and
                                    // HorasExtras the summed hours. Two type 1 rows paying 100
                                    // each, with 2 and 3 hours, form one group: Dias 2,
                                    // HorasExtras 5, ImportePagado 100. The Adicional1 value has
                                    // its quotes doubled like the person id.
                                    strSql = "SELECT COUNT(*) AS Dias, Adicional1 AS TipoHoras, SUM(Hora) AS HorasExtras, I.Importe+I.Importe_Exento AS ImportePagado" +
                                             " FROM tblIncidencias AS I" +
                                             " INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia" +
                                             " WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'P' AND Id = 2 AND Adicional1 = '" + drPer["Adicional1"].ToString().Replace("'", "''") + "'" +
                                             " GROUP BY Adicional1, I.Importe+I.Importe_Exento HAVING Dias > 0 ";

                                    DataTable dtPercepcionesHorasExtras = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                                    // When the grouped query finds nothing, HorasExtra stays unset
                                    // on this perception, while the perception itself is still
                                    // added.
                                    if (dtPercepcionesHorasExtras.Rows.Count > 0)
                                    {
                                        List<NominaPercepcionesPercepcionHorasExtra> lstHorasExtra = new List<NominaPercepcionesPercepcionHorasExtra>();

                                        foreach (DataRow drHrsEx in dtPercepcionesHorasExtras.Rows)
                                        {
                                            NominaPercepcionesPercepcionHorasExtra hrsEx = new NominaPercepcionesPercepcionHorasExtra();
                                            hrsEx.Dias = Convert.ToInt32(drHrsEx["Dias"]);
                                            // When the sum arrives as a fractional value,
                                            // Convert.ToInt32 rounds to the nearest integer with
                                            // halves going to even, so 2.5 hours becomes 2 and 3.5
                                            // becomes 4.
                                            hrsEx.HorasExtra = Convert.ToInt32(drHrsEx["HorasExtras"]);
                                            hrsEx.ImportePagado = Convert.ToDecimal(drHrsEx["ImportePagado"]);
                                            // The hour type is padded to two digits, so 1 becomes
                                            // 01. A non-numeric Adicional1 returns null from the
                                            // method.
                                            try { hrsEx.TipoHoras = Convert.ToInt32(drHrsEx["TipoHoras"].ToString()).ToString("00"); } catch { return null; }
                                            lstHorasExtra.Add(hrsEx);
                                        }
                                        nomPerc.HorasExtra = lstHorasExtra.ToArray();
                                    }
                                }
                                break;

                        }


                        // Amounts are copied for every perception not stopped by a return,
                        // including retirement and overtime rows. DBNull amounts throw here.
                        nomPerc.ImporteGravado = Convert.ToDecimal(drPer["ImporteGravado"]);
                        nomPerc.ImporteExento = Convert.ToDecimal(drPer["ImporteExento"]);
                        lstPercepciones.Add(nomPerc);
                    }
                }

                // The perception totals are recomputed in SQL over the same rows instead of being
                // summed from the list. IFNULL makes a period without perceptions give 0 rather
                // than NULL. With gravado 800 and exento 200, the sueldos total is 1000.
                strSql = "SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento" +
                         " FROM tblIncidencias AS I" +
                         " INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia" +
                         " WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'P';";
                // Clearing empties the old table before the variable is pointed at the single-row
                // totals result.
                dtPercepciones.Clear();
                dtPercepciones = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                nomPercepciones.TotalGravado = Convert.ToDecimal(dtPercepciones.Rows[0]["TotalGravado"]);
                nomPercepciones.TotalExento = Convert.ToDecimal(dtPercepciones.Rows[0]["TotalExento"]);
                nomPercepciones.TotalSueldos = nomPercepciones.TotalGravado + nomPercepciones.TotalExento;
                nomPercepciones.TotalSueldosSpecified = true;

                // Percepcion stays unset when there were no rows, while the totals above are still
                // filled with zeros.
                if (lstPercepciones.Count > 0)
                    nomPercepciones.Percepcion = lstPercepciones.ToArray();

                nomina.Percepciones = nomPercepciones;

                //Deducciones
                NominaDeducciones_v33 nomDeducciones = new NominaDeducciones_v33();
                // Collects each deduction row and, later, the incapacity deduction. Its sum drives
                // TotalDeducciones, the header discount and the concept discount.
                List<NominaDeduccionesDeduccion_v33> lstDescuentos = new List<NominaDeduccionesDeduccion_v33>();

                strSql = "SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I" +
                         " INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia" +
                         " WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'D';";
                DataTable dtDeducciones = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                if (dtDeducciones.Rows.Count > 0)
                {
                    foreach (DataRow drDed in dtDeducciones.Rows)
                    {
                        NominaDeduccionesDeduccion_v33 Deduccion = new NominaDeduccionesDeduccion_v33();
                        // Deduction key and type are padded to three digits, so 5 becomes 005.
                        // Only the type conversion is wrapped to return null.
                        Deduccion.Clave = Convert.ToInt32(drDed["ClaveDeduccion"]).ToString("000");
                        Deduccion.Concepto = drDed["Concepto"].ToString();
                        Deduccion.Importe = Convert.ToDecimal(drDed["ImporteGravado"]) + Convert.ToDecimal(drDed["ImporteExento"]);
                        try { Deduccion.TipoDeduccion = Convert.ToInt32(drDed["ClaveAgrupadora"]).ToString("000"); } catch { return null; }
                        lstDescuentos.Add(Deduccion);
                    }
                }

                // Withheld taxes are the deductions whose incidence type is 2, the same column
                // read as ClaveAgrupadora above. The total is only marked as specified when it is
                // above zero, so a period with no such rows leaves it absent.
                strSql = "SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento" +
                    " FROM tblIncidencias AS I" +
                    " INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia" +
                    " WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'D' AND RH.Tipo = 2;";
                dtDeducciones.Clear();
                dtDeducciones = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);

                Decimal dTotImpRetenidos = Convert.ToDecimal(dtDeducciones.Rows[0]["TotalGravado"]) + Convert.ToDecimal(dtDeducciones.Rows[0]["TotalExento"]);

                if (dTotImpRetenidos > 0)
                {
                    nomDeducciones.TotalImpuestosRetenidos = dTotImpRetenidos;
                    nomDeducciones.TotalImpuestosRetenidosSpecified = true;
                }

                // Other deductions sum every type except 2 and are always specified, even at 0.
                // Rows with a NULL type match neither query. With a type 2 row of 150 and a type 1
                // row of 50, withheld taxes are 150 and other deductions are 50.
                strSql = "SELECT IFNULL(SUM(I.Importe),0) AS TotalGravado, IFNULL(SUM(I.Importe_Exento),0) AS TotalExento" +
                 " FROM tblIncidencias AS I" +
                 " INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia" +
                 " WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'D' AND RH.Tipo <> 2;";
                dtDeducciones.Clear();
                dtDeducciones = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                nomDeducciones.TotalOtrasDeducciones = Convert.ToDecimal(dtDeducciones.Rows[0]["TotalGravado"]) + Convert.ToDecimal(dtDeducciones.Rows[0]["TotalExento"]);
                nomDeducciones.TotalOtrasDeduccionesSpecified = true;

                // ToArray copies the list as it is now. The incapacity section adds to the list
                // afterwards and therefore assigns the array again.
                nomDeducciones.Deduccion = lstDescuentos.ToArray();
                nomina.Deducciones = nomDeducciones;


                //OtrosPagos
                List<NominaOtroPago> lstOtrosPagos = new List<NominaOtroPago>();

                // Other payments are incidences of type O and reuse the deduction column aliases,
                // so ClaveDeduccion here is the payment key.
                strSql = "SELECT RH.Tipo AS ClaveAgrupadora, I.Id AS ClaveDeduccion, RH.Nombre_Incidencia AS Concepto, I.Importe AS ImporteGravado, I.Importe_Exento AS ImporteExento FROM tblIncidencias AS I" +
                         " INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia" +
                         " WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'O';";
                DataTable dtOtrosPagos = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                if (dtOtrosPagos.Rows.Count > 0)
                {
                    foreach (DataRow drDed in dtOtrosPagos.Rows)
                    {
                        NominaOtroPago otroPago = new NominaOtroPago();
                        otroPago.Clave = Convert.ToInt32(drDed["ClaveDeduccion"]).ToString("000");
                        otroPago.Concepto = drDed["Concepto"].ToString();
                        otroPago.Importe = Convert.ToDecimal(drDed["ImporteGravado"]) + Convert.ToDecimal(drDed["ImporteExento"]);

                        try { otroPago.TipoOtroPago = Convert.ToInt32(drDed["ClaveAgrupadora"]).ToString("000"); } catch { return null; }

                        // Both sub-objects are reset to null. Only type 002 gets a
                        // SubsidioAlEmpleo, whose caused subsidy equals the row's gravado plus
                        // exento.
                        otroPago.CompensacionSaldosAFavor = null;
                        otroPago.SubsidioAlEmpleo = null;
                        if (otroPago.TipoOtroPago.Equals("002"))
                        {
                            NominaOtroPagoSubsidioAlEmpleo nomSubEmpleo = new NominaOtroPagoSubsidioAlEmpleo();
                            nomSubEmpleo.SubsidioCausado = Convert.ToDecimal(drDed["ImporteGravado"]) + Convert.ToDecimal(drDed["ImporteExento"]);
                            otroPago.SubsidioAlEmpleo = nomSubEmpleo;
                        }

                        lstOtrosPagos.Add(otroPago);
                    }
                }
                dtOtrosPagos.Clear();
                // OtrosPagos is always assigned here, as an empty array when no type O rows exist.
                // The same list supplies TotalOtrosPagos.
                nomina.OtrosPagos = lstOtrosPagos.ToArray();

                //Incapacidades 
                List<NominaIncapacidad_v33> lstIncapacidades = new List<NominaIncapacidad_v33>();

                // Incapacity rows are incidences of type I. Each becomes one entry with its days,
                // padded type and combined amount.
                strSql = "SELECT I.Dias AS DiasIncapacidad, I.Adicional1 AS TipoIncapacidad, (I.Importe + I.Importe_Exento) AS Importe, RH.Tipo FROM tblIncidencias AS I INNER JOIN tblrhTipoIncidencias AS RH ON I.id = RH.Id_Incidencia WHERE Persona = '" + strPersonaSql + "' AND Periodo = " + strPeriodoSql + " AND I.Tipo = 'I';";
                DataTable dtIncapacidades = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                foreach (DataRow drInca in dtIncapacidades.Rows)
                {
                    NominaIncapacidad_v33 nomInca = new NominaIncapacidad_v33();
                    // Days are an unwrapped conversion, so DBNull throws instead of returning
                    // null.
                    nomInca.DiasIncapacidad = Convert.ToInt32(drInca["DiasIncapacidad"]);
                    //CATALOGO DEL SAT c_TipoIncapacidad de los tipos de Incapacidades
                    try { nomInca.TipoIncapacidad = Convert.ToInt32(drInca["TipoIncapacidad"]).ToString("00"); } catch { return null; }
                    nomInca.ImporteMonetario = Convert.ToDecimal(drInca["Importe"]);
                    nomInca.ImporteMonetarioSpecified = true;
                    lstIncapacidades.Add(nomInca);
                }
                // Any incapacity also adds one deduction with key and type 006, whose amount sums
                // every ImporteMonetario: entries of 300 and 200 give 500. It is added both to
                // lstDescuentos and to TotalOtrasDeducciones, so this section must run before the
                // totals below.
                if (lstIncapacidades.Count() > 0)
                {
                    nomina.Incapacidades = lstIncapacidades.ToArray();
                    NominaDeduccionesDeduccion_v33 Deduccion = new NominaDeduccionesDeduccion_v33();
                    Deduccion.Clave = "006"; //COMO LA CLAVE 006 ES PARA: INCAPACIDADES ESTA EN DURO
                    Deduccion.Concepto = "Descuento por Incapacidad";
                    Deduccion.Importe = Convert.ToDecimal(lstIncapacidades.Sum(p => p.ImporteMonetario));
                    //CATALOGO SAT c_TipoDeduccion de tipo de Deducciones
                    try { Deduccion.TipoDeduccion = "006"; } catch { return null; }
                    lstDescuentos.Add(Deduccion);
                    // The array is rebuilt so that it includes the new incapacity entry.
                    nomDeducciones.Deduccion = lstDescuentos.ToArray();
                    nomDeducciones.TotalOtrasDeducciones += Deduccion.Importe;
                }

                //Sumas totales
                nomina.TotalDeducciones = lstDescuentos.Sum(P => P.Importe);
                nomina.TotalDeduccionesSpecified = true;
                nomina.TotalOtrosPagos = lstOtrosPagos.Sum(P => P.Importe);
                nomina.TotalOtrosPagosSpecified = true;
                // Unlike TotalSueldos, this total is summed from the list built row by row: rows
                // of 800 plus 0 and 100 plus 100 give 1000. The deduction and other-payment totals
                // set just before are also list sums, so the deduction total includes the
                // incapacity entry.
                nomina.TotalPercepciones = lstPercepciones.Sum(P => P.ImporteGravado) + lstPercepciones.Sum(P => P.ImporteExento);
                nomina.TotalPercepcionesSpecified = true;

                // The raw period string is stored, not the parsed value, so an input of " 15 "
                // keeps its spaces here.
                nomina.PeriodoNomina = strPeriodo;
                Complemento complemento = new Complemento();
                complemento.Complementos.Add(nomina);
                envio.Complemento = complemento;

                // SubTotal adds perceptions and other payments: 1000 plus 50 gives 1050.
                envio.SubTotal = nomina.TotalPercepciones + nomina.TotalOtrosPagos;

                Descuento descuento = new Descuento();
                descuento.MotivoDescuento = "Deducciones";
                // The discount equals all collected deductions rounded to two decimals with
                // Math.Round's default half-to-even rule, so 200.125 becomes 200.12.
                descuento.TotalDescuento = Math.Round(lstDescuentos.Sum(P => P.Importe), 2);
                envio.InformacionDeDescuento = descuento;

                // The total is SubTotal minus the rounded discount: 1050 minus 200 gives 850.
                // SubTotal itself is not rounded.
                envio.TotalFacturar = envio.SubTotal - envio.InformacionDeDescuento.TotalDescuento;
                //Concepto del comprobante
                List<ConceptoV4> conceptos = new List<ConceptoV4>();
                // The request carries a single concept of quantity 1, whose discount equals the
                // header discount computed above.
                ConceptoV4 concepto = new ConceptoV4();
                concepto.ClaveProdServ = "84111505";
                concepto.Cantidad = 1;
                concepto.ClaveDeUnidad = "ACT"; //84111505	servicios de nómina	ACT	Actividad
                concepto.Descripcion = "Pago de nómina";
                // Rounded the same way as the discount, so 1050.005 becomes 1050.00 under
                // half-to-even.
                concepto.ValorUnitario = Math.Round(nomina.TotalPercepciones + nomina.TotalOtrosPagos, 2);
                concepto.Importe = concepto.ValorUnitario;
                concepto.Descuento = Math.Round(lstDescuentos.Sum(P => P.Importe), 2);


                conceptos.Add(concepto);
                envio.Conceptos = conceptos;

                //IMPUESTOS DR ECR NR SE OBVIA POR QUE
                //LOS TOTALES DE IMPUESTOS SE DECLARAN MAS DETALLADAMENTE EN EL COMPLEMENTO 

                envio.Impuestos = null;

                // Sale notes start as an empty list and the invoice note as an empty string.
                envio.NotaDeVentas = new List<string>();
                envio.NotaFactura = string.Empty;
                strSql = "SELECT RUTA_RECIBOS FROM tblEmpresa;";
                DataTable dtRutaRecibos = _databaseHelper.GetRecordSet(strSql, PSDataSources.ConexionAsistencia);
                // The receipts path from the first tblEmpresa row is stored in the activeDir field
                // as a side effect. Any earlier null return or exception leaves the field
                // unchanged.
                activeDir = dtRutaRecibos.Rows[0]["RUTA_RECIBOS"].ToString();
                return envio;
            }
        }
        }
