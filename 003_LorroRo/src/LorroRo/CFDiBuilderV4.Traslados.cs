/*
 * Builds a CFDI 4.0 transfer request (TipoComprobante.Traslado) for one folio and returns it
 * without sending it anywhere. GeneraTraslados_PACIFIC reads the header by document type and warns
 * when the company certificate is close to expiry. It then sets folio data through the Definir
 * helpers, builds concepts from tbltraslados and the invoice or warehouse lines, and makes the
 * receptor a copy of the emisor. Next it settles the payment method and expedition place, then
 * blanks payment and tax fields by comprobante type. When cartaPorte is true it adds a carta porte
 * complement built from XML fragments stored in the tbltraslados row and from the truck and
 * operator tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LorroRo.Models;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business.Entity;
using System.Windows.Forms;
using System.Xml;
using System.Data.Common;
using System.Collections;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3, ICFDiBuilder
    {
        /// <summary>
        /// Returns null for null input; otherwise doubles each single quote so the value can sit
        /// between the quotes of a SQL literal. For example, O'Neil becomes O''Neil. Every folio or
        /// key spliced into SQL text in this method passes through here first.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// strTipoDocto chooses the header table ("00" and "01" invoices, "04" returns, anything
        /// else charges and credits). formaPagoSAT is used as the payment method only when
        /// tblFacturasServ has no row for the folio. strEmails goes to the receptor, and cartaPorte
        /// adds the complement. A bad certificate date ends the method with an
        /// ApplicationException.
        /// </summary>
        private CFDiRequestV4 GeneraTraslados_PACIFIC(string strFacturaFolio, string strTipoDocto, string strEmails, string formaPagoSAT, string cuentaPago, bool cartaPorte)
        {
            string strSQL1, strSQL2, strSQL3;
            DataTable dtMaster;
            DataTable dtRenglones = new DataTable();
            DataTable dtObservaciones;
            IDictionary<int, decimal> impuestosTasa = new Dictionary<int, decimal>();
            string cadenaCredencialesBuzon = "";
            bool notaVtaPorGral = false;

            // "00" goes down the same path as an invoice. The only difference is the
            // notaVtaPorGral flag.
            if (strTipoDocto == "00") { strTipoDocto = "01"; notaVtaPorGral = true; }

            // "04" and the default branch alias their columns to the invoice column names, such as
            // TOT_DOC, SUB_DOC and FEC_FAC, so every branch yields the same shape. The default
            // branch derives SUB_DOC as IMP_DOC - IVA_DOC and trims the folio first.
            switch (strTipoDocto)
            {
                case "01":
                    dtMaster = Repository.FillRecordSet("SELECT COD_CLI, TOT_DOC, SUB_DOC, DES_CLI, IMPORTE_CRED, FEC_VENC, FEC_FAC, HORA_FAC, COD_EMPRESA, CREDITO, NOTA, IMPTO_INT, USO_CFDI, CONF_CFDI, SUSTIT_FACT FROM tblFacturasEnc WHERE FOLIO_FAC = '" + TextoSql(strFacturaFolio) + "'");
                    break;
                case "04":
                    dtMaster = Repository.FillRecordSet("SELECT COD_CLI, TOT_DEV AS TOT_DOC, SUB_DEV + IMPTO_INT AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_REG AS FEC_FAC, HORA_REG AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DEV AS IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT FROM tblEncDevolucion WHERE FOL_DEV = '" + TextoSql(strFacturaFolio) + "'");
                    break;
                default:
                    dtMaster = Repository.FillRecordSet("SELECT COD_CLI, IMP_DOC AS TOT_DOC, IMP_DOC - IVA_DOC AS SUB_DOC, 0.00 AS DES_CLI, 0.00 AS IMPORTE_CRED, '' AS FEC_VENC, FEC_DOC AS FEC_FAC, HORA_DOC AS HORA_FAC, 1 AS COD_EMPRESA, IVA_DOC, 0 AS CREDITO, NOTA, 0 AS IMPTO_INT, '' AS USO_CFDI, CONF_CFDI, '' AS SUSTIT_FACT FROM tblEncCargosAbonos WHERE FOL_DOC = '" + TextoSql(strFacturaFolio.Trim()) + "'");
                    break;
            }

            // Drops the first character so that "01" becomes "1" and "04" becomes "4". A
            // one-character code is left as it is. The shortened code is what the Definir helpers
            // receive and what the payment-method switch below compares against ("1", "2", "3",
            // "4", "7").
            if (strTipoDocto.Length > 1) strTipoDocto = strTipoDocto.Remove(0, 1);

            CFDiRequestV4 reqV3 = new CFDiRequestV4();
            ParametrosGenerales regConfigEmp = Repository.GetEmpresaParametrosGenerales();
            decimal total = 0;
            // The wait cursor stays on through the database work and is reset to the default just
            // before the comprobante-type switch.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // Convert.ToBoolean on an int is true for any non-zero value. sinCertificado is
            // therefore true when at least one tblFacturasServ row exists for the folio, and false
            // when the count is 0.
            int noCertificadosSAT = Repository.ExecuteScalar<int>("SELECT COUNT(*) AS EXISTE FROM tblFacturasServ WHERE FOLIO_FAC = '" + TextoSql(strFacturaFolio) + "'");
            bool sinCertificado = Convert.ToBoolean(noCertificadosSAT);

            Random rdm = new Random();
            // por stays -1 unless the certificate expires within 45 days, and in that case no
            // warning is considered.
            int por = -1;
            try
            {
                DateTime fecVen;
                fecVen = Convert.ToDateTime(regConfigEmp.CertificadoFechaVencimiento);

                // The span in days is rounded by Convert.ToInt32, so 20.4 days gives 20 and por =
                // 50. rdm.Next(0, 100) returns 0 to 99, so a value <= 50 shows the message about
                // 51 times in 100. With por = 100 the message always shows, and that includes a
                // certificate already expired, whose day count is negative.
                int diasVencidos = Convert.ToInt32((fecVen - DateTime.Now).TotalDays);
                if (diasVencidos < 15) { por = 100; }
                else if (diasVencidos < 30) { por = 50; }
                else if (diasVencidos < 45) { por = 25; }

                if (por > 0)
                {
                    if (rdm.Next(0, 100) <= por)
                        MessageBox.Show(string.Format("Faltan {0} días para el vencimiento de su certificado.", diasVencidos));
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); throw new System.ApplicationException("Error de fecha en vencimiento de Certificado. " + strFacturaFolio); }

            // Serie and TipoDeComprobantePS are assigned after these three calls, so the values
            // set here win over any value the helpers put in those two fields.
            DefinirNumeroDelFolio(reqV3, strTipoDocto, strFacturaFolio, regConfigEmp.FacturaElectronicaFolioNumero);
            DefinirPrecomprobante(reqV3);
            DefinirTipoPrecomprobante(reqV3, strTipoDocto);

            reqV3.Serie = "unica";
            reqV3.TipoDeComprobantePS = TipoComprobante.Traslado;

            Descuento descuento = new Descuento();
            string descuentoPorcentaje = string.Empty;
            string descuentoImporte = string.Empty;
            decimal importeBruto = 0;
            decimal descCalculado = 0;
            List<ConceptoV4> conceptos = new List<ConceptoV4>();

            string strUnidadClave = "";
            short regAddIdiomaEquivalencia = regConfigEmp.FacturaDescripcionUnidad;

            string sqlItems = "SELECT * FROM tbltraslados WHERE FOLIO = '" + TextoSql(strFacturaFolio) + "';";
            DataTable dtChecaTabla = Repository.FillRecordSet(sqlItems);
            // Conceptos is filled only when tbltraslados has a row for the folio; otherwise the
            // request goes out with an empty concept list. TIPO_DOC "FA" takes lines from invoice
            // rows, and any other value takes them from warehouse movement rows.
            if (dtChecaTabla.Rows.Count > 0)
            {
                if (dtChecaTabla.Rows[0]["TIPO_DOC"].ToString() == "FA")
                {
                    // The inner joins drop any invoice line whose article or unit has no catalog
                    // row, so those lines never become concepts.
                    dtRenglones = Repository.FillRecordSet(" SELECT tblFacturasRen.* ,tblCatArticulos.DES1_ART, tblCatArticulos.CVE_CFDI, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI AS CVEUND_CFDI FROM (tblFacturasRen INNER JOIN tblCatArticulos ON tblFacturasRen.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades ON tblFacturasRen.COD_UND = tblCatUnidades.COD_UND WHERE tblFacturasRen.FOLIO_FAC='" + TextoSql(strFacturaFolio) + "'");

                    List<ConceptoV4> partidas = new List<ConceptoV4>();
                    foreach (DataRow row in dtRenglones.Rows)
                    {
                        strUnidadClave = row["UND_CFDI"].ToString();
                        ConceptoV4 reg31 = new ConceptoV4();
                        decimal tasaIVA = 0;
                        // tasaIVA is always 0 at this point, so every line gets the nominal unit
                        // amount 0.000001. For CAN_ART = 500, total grows by 0.0005 and Importe
                        // rounds to 0.00. ValorUnitario stays 0 and ObjetoImp "01" marks the line
                        // as not subject to tax.
                        if (tasaIVA == 0) tasaIVA = Convert.ToDecimal(0.000001);
                        reg31.ValorUnitario = 0;
                        total += tasaIVA * Convert.ToDecimal(row["CAN_ART"]);
                        reg31.Importe = Math.Round(tasaIVA * Convert.ToDecimal(row["CAN_ART"]), 2);
                        reg31.Descripcion = row["DES1_ART"].ToString();
                        reg31.Cantidad = Convert.ToDecimal(row["CAN_ART"].ToString());
                        reg31.Clave = row["COD1_ART"].ToString();
                        reg31.ClaveProdServ = row["CVE_CFDI"].ToString();
                        reg31.ClaveDeUnidad = row["CVEUND_CFDI"].ToString();
                        // Unidad takes the internal COD_UND code, and the SAT unit key goes in
                        // ClaveDeUnidad from the unit catalog's CVE_CFDI.
                        reg31.Unidad = row["COD_UND"].ToString();
                        reg31.ObjetoImp = "01";
                        importeBruto += reg31.Importe;
                        conceptos.Add(reg31);
                    }
                }
                else
                {
                    DataTable dtMagen = new DataTable();
                    string folioTemp = "";
                    // Finds the warehouse movement first by REF_MOV and then by REF_ADI, and in
                    // both cases keeps the REF_MOV value. When neither query matches, folioTemp
                    // stays "" and the line query below looks for REF_MOV = ''.
                    dtMagen = Repository.FillRecordSet("SELECT REF_MOV  FROM tblgralalmacen WHERE REF_MOV ='" + TextoSql(strFacturaFolio) + "'");
                    if (dtMagen.Rows.Count > 0)
                    {
                        folioTemp = dtMagen.Rows[0]["REF_MOV"].ToString();
                    }
                    else
                    {
                        dtMagen = Repository.FillRecordSet("SELECT REF_MOV  FROM tblgralalmacen WHERE REF_ADI ='" + TextoSql(strFacturaFolio) + "'");
                        if (dtMagen.Rows.Count > 0)
                        {
                            folioTemp = dtMagen.Rows[0]["REF_MOV"].ToString();
                        }

                    }

                    // The same inner joins apply here. Quantities come from CAN_REN instead of
                    // CAN_ART, and otherwise each line is built the same way as in the invoice
                    // branch.
                    dtRenglones = Repository.FillRecordSet(" SELECT tblrenalmacen.* ,tblCatArticulos.DES1_ART, tblCatArticulos.CVE_CFDI, tblCatArticulos.UND_CFDI, tblCatUnidades.DES_UND, tblCatUnidades.CVE_CFDI AS CVEUND_CFDI FROM (tblrenalmacen INNER JOIN tblCatArticulos ON tblrenalmacen.COD1_ART = tblCatArticulos.COD1_ART) INNER JOIN tblCatUnidades ON tblrenalmacen.COD_UND = tblCatUnidades.COD_UND LEFT JOIN tblgralalmacen ON tblgralalmacen.REF_MOV = tblrenalmacen.REF_MOV WHERE tblrenalmacen.REF_MOV ='" + TextoSql(folioTemp) + "'");

                    List<ConceptoV4> partidas = new List<ConceptoV4>();
                    foreach (DataRow row in dtRenglones.Rows)
                    {
                        strUnidadClave = row["UND_CFDI"].ToString();
                        ConceptoV4 reg31 = new ConceptoV4();
                        decimal tasaIVA = 0;
                        // Same nominal amount as the invoice branch: quantity × 0.000001, rounded
                        // to two decimals for Importe.
                        if (tasaIVA == 0) tasaIVA = Convert.ToDecimal(0.000001);
                        reg31.ValorUnitario = 0;
                        total += tasaIVA * Convert.ToDecimal(row["CAN_REN"]);
                        reg31.Importe = Math.Round(tasaIVA * Convert.ToDecimal(row["CAN_REN"]), 2);
                        reg31.Descripcion = row["DES1_ART"].ToString();
                        reg31.Cantidad = Convert.ToDecimal(row["CAN_REN"].ToString());
                        reg31.Clave = row["COD1_ART"].ToString();
                        reg31.ClaveProdServ = row["CVE_CFDI"].ToString();
                        reg31.ClaveDeUnidad = row["CVEUND_CFDI"].ToString();
                        reg31.Unidad = row["COD_UND"].ToString();
                        reg31.ObjetoImp = "01";
                        importeBruto += reg31.Importe;
                        conceptos.Add(reg31);
                    }
                }
            }

            reqV3.Conceptos = conceptos;
            // SubTotal is fixed at 0 whatever amounts the concepts carry.
            reqV3.SubTotal = 0;

            string dtMaximo = "";

            DataTable dtExpediciones;

            strSQL3 = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            dtExpediciones = Repository.FillRecordSet(strSQL3);

            // The provider name passed on depends on the kind of connection the repository
            // creates: OleDbConnection gives "System.Data.OleDb" and any other kind gives
            // "System.Data.Odbc". "1" is the same company code used by the COD_EMPRESA = 1
            // queries.
            reqV3.Emisor = CacheFacturacion.ObtenerEmisor(Repository.ConnectionString, Repository.Provider.CreateConnection() is System.Data.OleDb.OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc", "1");

            DataTable dtReceptor;
            string sqlReceptor = string.Empty;

            sqlReceptor = "SELECT NOM_CLI FROM tblCatClientes WHERE RFC_CLI='XAXX010101000';";
            dtReceptor = Repository.FillRecordSet(sqlReceptor);

            // In a transfer the receptor is the issuer itself: RFC, name and fiscal postcode are
            // copied from Emisor, with use S01 and regime 616. Emisor.DomicilioFiscal must not be
            // null, or reading its CodigoPostal throws.
            ReceptorV4 receptorV4 = new ReceptorV4();
            receptorV4.RazonSocial = reqV3.Emisor.RazonSocial;
            receptorV4.RFC = reqV3.Emisor.RFC;
            receptorV4.Email = strEmails;
            receptorV4.UsoCFDi = "S01";
            receptorV4.DomicilioFiscalReceptor = reqV3.Emisor.DomicilioFiscal.CodigoPostal;
            receptorV4.RegimenFiscalReceptor = "616";

            // Every address field of the receptor is set to an empty string instead of being left
            // null.
            DomicilioFiscal domicilioFiscal = new DomicilioFiscal();
            domicilioFiscal.Calle = "";
            domicilioFiscal.CodigoPostal = "";
            domicilioFiscal.Colonia = "";
            domicilioFiscal.Ciudad = "";
            domicilioFiscal.Localidad = "";
            domicilioFiscal.EntidadFederativa = "";
            domicilioFiscal.Pais = "";
            domicilioFiscal.NumeroExterior = "";
            domicilioFiscal.NumeroInterior = "";
            receptorV4.Domicilio = domicilioFiscal;

            reqV3.Receptor = receptorV4;

            string sqlMonedas;
            DataTable dtMonedas;

            sqlMonedas = "SELECT DES_MON, TIP_CAM, ABREVIA FROM tblMonedas WHERE COD_MON = 1";
            dtMonedas = Repository.FillRecordSet(sqlMonedas);

            // No currency name, exchange rate 1 and abbreviation XXX, the code used when a
            // document carries no currency amount.
            reqV3.Moneda = "";
            reqV3.TipoDeCambio = 1;
            reqV3.TipoMonedaAbrev = "XXX";
            reqV3.NotaFactura = "";

            List<string> notasDeVenta = new List<string>();
            reqV3.NotaDeVentas = notasDeVenta;

            // A transfer has no payment form: it is left out, as FormaPago and MetodoDePago below.
            reqV3.FormaDePagoFactura = null;
            // When tblFacturasServ has rows, the method defaults to PUE and switches to PPD only
            // when the joined tblFormasPago row has COD_PAG 0. The join must return a row, or
            // Rows[0] throws.
            if (sinCertificado)
            {
                reqV3.MetodoDePago = c_MetodoPago.PUE.ToString();
                string strSQL = "SELECT COD_PAG FROM tblFacturasServ AS FS INNER JOIN tblFormasPago AS FP ON FS.FOLIO_FAC = '" + TextoSql(strFacturaFolio) + "' AND FS.MET_PAGO = FP.COD_FRP";

                DataTable dtSinCert = Repository.FillRecordSet(strSQL);
                decimal codPagoSinCer = Convert.ToInt32(dtSinCert.Rows[0]["COD_PAG"].ToString());
                if (codPagoSinCer.Equals(0)) reqV3.MetodoDePago = c_MetodoPago.PPD.ToString();
            }
            else
            {
                // A non-empty formaPagoSAT from the caller wins. Otherwise the shortened type code
                // decides: "1" reads SAT_MPAGO from the invoice, "3" is PPD, "2" and "7" are PUE,
                // and "4" reads the original invoice's electronic record. Any other code leaves
                // MetodoDePago unset here.
                if (!String.IsNullOrEmpty(formaPagoSAT)) reqV3.MetodoDePago = formaPagoSAT;
                else
                {
                    string strSQL;
                    switch (strTipoDocto)
                    {
                        case "1":
                            DataTable dtMetPago = Repository.FillRecordSet("SELECT SAT_MPAGO FROM tblFacturasEnc WHERE FOLIO_FAC = '" + TextoSql(strFacturaFolio) + "'");
                            reqV3.MetodoDePago = dtMetPago.Rows[0]["SAT_MPAGO"].ToString();
                            break;
                        case "3":
                            reqV3.MetodoDePago = c_MetodoPago.PPD.ToString();
                            break;
                        case "2":
                        case "7":
                            reqV3.MetodoDePago = c_MetodoPago.PUE.ToString();
                            break;
                        case "4":
                            // For a return, the method follows FOLIO_FACT to the electronic
                            // invoice it came from. At least one row must match, or Rows[0]
                            // throws.
                            strSQL = "SELECT METODO_PAGO FROM tblFacturaElectronica INNER JOIN tblEncDevolucion ON tblFacturaElectronica.Folio_interno = tblEncDevolucion.FOLIO_FACT WHERE tblEncDevolucion.FOL_DEV = '" + TextoSql(strFacturaFolio) + "';";
                            DataTable dtMetPag = Repository.FillRecordSet(strSQL);
                            // Whichever branch runs, the result is PPD only when METODO_PAGO is
                            // exactly "PPD"; any other stored value, blank ones included, becomes
                            // PUE.
                            if (dtMetPag.Rows[0]["METODO_PAGO"].ToString() != "PUE" && dtMetPag.Rows[0]["METODO_PAGO"].ToString() != "PPD")
                            {
                                dtMetPag.Clear();
                                strSQL = @"SELECT FE.METODO_PAGO, FE.CVEPAGO_SAT
                                                FROM tblEncDevolucion AS DEV
                                                INNER JOIN tblFacturaElectronica AS FE ON FE.FOLIO_INTERNO = DEV.FOLIO_FACT
                                        WHERE DEV.FOL_DEV = '" + TextoSql(strFacturaFolio) + "'";
                                dtMetPag = Repository.FillRecordSet(strSQL);
                                reqV3.MetodoDePago = dtMetPag.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            else
                            {
                                reqV3.MetodoDePago = dtMetPag.Rows[0]["METODO_PAGO"].ToString() == "PPD" ? c_MetodoPago.PPD.ToString() : c_MetodoPago.PUE.ToString();
                            }
                            break;

                    }
                }
            }


            strSQL3 = "SELECT CP_EMP, DES_EXPED FROM tblEmpresa JOIN tblExpedicion ON tblEmpresa.EXPEDICION = tblExpedicion.COD_EXPED WHERE COD_EMPRESA = 1";
            DataTable dtExpedNumber = Repository.FillRecordSet(strSQL3);

            // The guard checks that a row exists and that its first column, CP_EMP, is not an
            // empty string; otherwise both fields get "No Identificado". A DBNull CP_EMP is not
            // equal to string.Empty, so it passes the check and yields "".
            reqV3.LugarExpedicion = (!dtExpedNumber.Rows.Count.Equals(0) && !dtExpedNumber.Rows[0][0].Equals(string.Empty)) ? dtExpedNumber.Rows[0]["CP_EMP"].ToString() : "No Identificado";
            reqV3.LugarDeExpedicion = (!dtExpedNumber.Rows.Count.Equals(0) && !dtExpedNumber.Rows[0][0].Equals(string.Empty)) ? dtExpedNumber.Rows[0]["DES_EXPED"].ToString() : "No Identificado";

            Cursor.Current = System.Windows.Forms.Cursors.Default;
            // For "T" and "P" the switch nulls MetodoDePago, so the payment-method lookups above
            // only affect the result for other types. "N" keeps FormaPago and MetodoDePago but
            // drops payment conditions and taxes, and any other value changes nothing.
            switch (reqV3.TipoDeComprobante)
            {
                case "T":
                case "P":
                    reqV3.CondicionesDePago = null;
                    reqV3.Impuestos = null;
                    reqV3.FormaPago = null;
                    reqV3.MetodoDePago = null;
                    break;
                case "N":
                    reqV3.CondicionesDePago = null;
                    reqV3.Impuestos = null;
                    break;

                default:
                    break;
            }

            // Gives the request an empty complement by default, which is replaced below only when
            // cartaPorte is true.
            reqV3.Complemento = new Complemento();

            if (cartaPorte)
            {
                // The tbltraslados row must exist here, or Rows[0] throws. Each of the five XML
                // columns must hold well-formed XML, since LoadXml throws XmlException on an empty
                // or malformed string.
                string sqlItems2 = "SELECT * FROM tbltraslados WHERE FOLIO = '" + TextoSql(strFacturaFolio) + "';";

                DataTable dtChecaTabla2 = Repository.FillRecordSet(sqlItems2);

                string strXmlOrigen = dtChecaTabla2.Rows[0]["XML_ORIGEN"].ToString();
                string strXmlDestino = dtChecaTabla2.Rows[0]["XML_DESTINO"].ToString();
                string strXmlDetMerc = dtChecaTabla2.Rows[0]["XML_DETMERC"].ToString();
                string strXmlSeguros = dtChecaTabla2.Rows[0]["XML_SEGUROS"].ToString();
                string strXmlFigura = dtChecaTabla2.Rows[0]["XML_FIGURA"].ToString();

                XmlDocument xmlOrigen = new XmlDocument();
                XmlDocument xmlDestino = new XmlDocument();
                XmlDocument xmlMercancias = new XmlDocument();
                XmlDocument xmlSeguros = new XmlDocument();
                XmlDocument xmlFiguraTrans = new XmlDocument();

                xmlOrigen.LoadXml(strXmlOrigen);
                xmlDestino.LoadXml(strXmlDestino);
                xmlMercancias.LoadXml(strXmlDetMerc);
                xmlSeguros.LoadXml(strXmlSeguros);
                xmlFiguraTrans.LoadXml(strXmlFigura);

                CartaPorteComplemento cartaporte = new CartaPorteComplemento();

                // The complement always declares version 2.0 and a domestic trip.
                cartaporte.TyPe = "CartaPorte";         //Attributes                                       
                cartaporte.Version = "2.0";
                cartaporte.TranspInternac = "No";
                // "0.##" keeps up to two decimals and drops trailing zeros: 125.456 becomes
                // "125.46" and 80 becomes "80". The same DIST_KM value is also written as the
                // distance of the origin and of the destination.
                cartaporte.TotalDistRec = Convert.ToDouble(dtChecaTabla2.Rows[0]["DIST_KM"].ToString()).ToString("0.##");

                List<UbicacionTraslado> ubicaciones = new List<UbicacionTraslado>();
                UbicacionTraslado Origen = new UbicacionTraslado();
                UbicacionTraslado Destino = new UbicacionTraslado();

                Domicilio domicilioOrigen = new Domicilio();
                Domicilio domicilioDestino = new Domicilio();

                // A single Origen object is reused, so when several Origen nodes exist, the last
                // one's attributes are kept. A missing attribute makes Attributes[...] return
                // null, and reading .Value then throws.
                var nodosOrigen = xmlOrigen.SelectNodes("Ubicaciones/Origen");
                foreach (XmlNode nodo in nodosOrigen)
                {
                    Origen.TipoEstacion = "01";                            //Attributes
                    Origen.TipoUbicacion = "Origen";                            //Attributes
                    Origen.IdUbicacion = nodo.Attributes["IdOrigen"].Value.ToString();                  //Attributes
                    Origen.RFCRemitenteDestinatario = nodo.Attributes["RFCRemitente"].Value.ToString();       //Attributes
                    Origen.FechaHoraSalidaLlegada = nodo.Attributes["FechaHoraSalida"].Value.ToString();      //Attributes
                    Origen.NombreRemitenteDestinatario = nodo.Attributes["NombreRemitente"].Value.ToString();     //Attributes
                    Origen.NombreEstacion = "";
                    Origen.DistanciaRecorrida = Convert.ToDouble(dtChecaTabla2.Rows[0]["DIST_KM"].ToString()).ToString("0.##"); //Attributes;
                }

                // Same pattern as the origin: one shared Destino object, with the last matching
                // node winning.
                var nodosDestino = xmlDestino.SelectNodes("Ubicaciones/Destino");
                foreach (XmlNode nodo in nodosDestino)
                {
                    Destino.TipoEstacion = "03";                            //Attributes
                    Destino.TipoUbicacion = "Destino";                            //Attributes
                    Destino.IdUbicacion = nodo.Attributes["IdDestino"].Value.ToString();                  //Attributes
                    Destino.RFCRemitenteDestinatario = nodo.Attributes["RFCDestinatario"].Value.ToString();       //Attributes
                    Destino.FechaHoraSalidaLlegada = nodo.Attributes["FechaHoraProgllegada"].Value.ToString();      //Attributes
                    Destino.NombreRemitenteDestinatario = nodo.Attributes["NombreDestinatario"].Value.ToString();     //Attributes
                    Destino.NombreEstacion = "";
                    Destino.NumRegIdTrib = "";
                    Destino.ResidenciaFiscal = "";
                    Destino.DistanciaRecorrida = Convert.ToDouble(dtChecaTabla2.Rows[0]["DIST_KM"].ToString()).ToString("0.##"); //Attributes;
                }

                // The origin is added to ubicaciones inside the Domicilio loop. Without an
                // Origen/Domicilio node the origin is never listed, and with two such nodes the
                // same object is added twice. The origin is always added before the destination.
                var domiOriNodos = xmlOrigen.SelectNodes("Ubicaciones/Origen/Domicilio");
                foreach (XmlNode nodo in domiOriNodos)
                {
                    domicilioOrigen.Calle = nodo.Attributes["Calle"].Value.ToString();
                    domicilioOrigen.Colonia = nodo.Attributes["Colonia"].Value.ToString();
                    domicilioOrigen.Estado = nodo.Attributes["Estado"].Value.ToString();
                    domicilioOrigen.Localidad = nodo.Attributes["Localidad"].Value.ToString();
                    domicilioOrigen.Municipio = nodo.Attributes["Municipio"].Value.ToString();
                    domicilioOrigen.DescColonia = nodo.Attributes["DescColonia"].Value.ToString();
                    domicilioOrigen.DescEstado = nodo.Attributes["DescEstado"].Value.ToString();
                    domicilioOrigen.DescLocalidad = nodo.Attributes["DescLocalidad"].Value.ToString();
                    domicilioOrigen.DescMunicipio = nodo.Attributes["DescMunicipio"].Value.ToString();
                    domicilioOrigen.CodigoPostal = nodo.Attributes["CodigoPostal"].Value.ToString();
                    domicilioOrigen.NumeroExterior = nodo.Attributes["NumeroExterior"].Value.ToString();
                    domicilioOrigen.NumeroInterior = nodo.Attributes["NumeroInterior"].Value.ToString();
                    domicilioOrigen.Pais = "MEX";

                    Origen.Domicilio = domicilioOrigen;
                    ubicaciones.Add(Origen);
                }

                // Same rule for the destination: it is listed once per Domicilio node and holds
                // the last node's address.
                var domiDesNodos = xmlDestino.SelectNodes("Ubicaciones/Destino/Domicilio");
                foreach (XmlNode nodo in domiDesNodos)
                {
                    domicilioDestino.Calle = nodo.Attributes["Calle"].Value.ToString();
                    domicilioDestino.Colonia = nodo.Attributes["Colonia"].Value.ToString();
                    domicilioDestino.Estado = nodo.Attributes["Estado"].Value.ToString();
                    domicilioDestino.Localidad = nodo.Attributes["Localidad"].Value.ToString();
                    domicilioDestino.Municipio = nodo.Attributes["Municipio"].Value.ToString();
                    domicilioDestino.DescColonia = nodo.Attributes["DescColonia"].Value.ToString();
                    domicilioDestino.DescEstado = nodo.Attributes["DescEstado"].Value.ToString();
                    domicilioDestino.DescLocalidad = nodo.Attributes["DescLocalidad"].Value.ToString();
                    domicilioDestino.DescMunicipio = nodo.Attributes["DescMunicipio"].Value.ToString();
                    domicilioDestino.CodigoPostal = nodo.Attributes["CodigoPostal"].Value.ToString();
                    domicilioDestino.NumeroExterior = nodo.Attributes["NumeroExterior"].Value.ToString();
                    domicilioDestino.NumeroInterior = nodo.Attributes["NumeroInterior"].Value.ToString();
                    domicilioDestino.Pais = "MEX";

                    Destino.Domicilio = domicilioDestino;
                    ubicaciones.Add(Destino);
                }

                cartaporte.Ubicaciones = ubicaciones;


                // One Mercancias element carries the weight totals, the goods list and the truck
                // details.
                List<Mercancias> merc = new List<Mercancias>();
                Mercancias merca = new Mercancias();

                merca.CargoPorTasacion = "";
                // PESOBRUTO is written with up to three decimals, for example 1500.7500 becomes
                // "1500.75".
                merca.PesoBrutoTotal = Convert.ToDecimal(dtChecaTabla2.Rows[0]["PESOBRUTO"].ToString()).ToString("0.###");            //Attributes   
                merca.PesoNetoTotal = "8";                      //Attributes SumaItems       
                merca.UnidadPeso = dtChecaTabla2.Rows[0]["CVE_PESO"].ToString();                 //Attributes
                List<Mercancia> mercancia = new List<Mercancia>();

                // The XPath contains the accented element name "Mercancías", so the stored XML
                // must use exactly that spelling or no goods are read and the totals stay 0.
                var nodosMercan = xmlMercancias.SelectNodes("Mercancías/Mercancia");
                int cnt = 0;
                decimal pesoNeto = 0;
                foreach (XmlNode nodo in nodosMercan)
                {
                    cnt++;
                    Mercancia mercan = new Mercancia();
                    mercan.BienesTransp = nodo.Attributes["BienesTransp"].Value.ToString();                            //Attributes
                    mercan.ClaveSTCC = "";                                                                                  //Attributes
                    mercan.Descripcion = nodo.Attributes["Descripcion"].Value.ToString();                                    //Attributes
                    mercan.Cantidad = Convert.ToDecimal(nodo.Attributes["Cantidad"].Value.ToString()).ToString("0.###");   //Attributes
                    mercan.ClaveUnidad = nodo.Attributes["ClaveUnidad"].Value.ToString();                              //Attributes
                    mercan.Unidad = nodo.Attributes["Unidad"].Value.ToString();                                             //Attributes
                    mercan.Dimensiones = "";                                                                                //Attributes
                    mercan.MaterialPeligroso = "No";                                                                        //Attributes
                    mercan.CveMaterialPeligroso = "";
                    mercan.Embalaje = "";
                    mercan.DescripcionEmbalaje = "";
                    // "0.000" writes exactly three decimals without group separators. For example,
                    // 1234.5 becomes "1234.500".
                    mercan.PesoEnKg = String.Format("{0:0.000}", Convert.ToDouble(nodo.Attributes["PesoEnKg"].Value));   //Attributes
                    // The running total uses the raw attribute value, not the three-decimal
                    // string. For example, 1200.5 and 300.25 add up to 1500.75, which is written
                    // as "1500.75" after the loop.
                    pesoNeto += Convert.ToDecimal(nodo.Attributes["PesoEnKg"].Value);
                    mercan.ValorMercancia = "";                                                                             //Attributes
                    mercan.Moneda = "MXN";                                                                                  //Attributes
                    mercan.Pedimento = nodo.Attributes["Pedimento"].Value.ToString();                                      //Attributes

                    mercancia.Add(mercan);
                }
                merca.PesoNetoTotal = pesoNeto.ToString("0.###");
                // cnt counts the Mercancia nodes read, so it always equals the number of goods in
                // the list.
                merca.NumTotalMercancia = cnt.ToString();                  //Attributes SumaItems
                cnt = 0;

                // The vehicle named in the tbltraslados row must exist in tblcamiones; its first
                // row supplies the permit and vehicle data, and a missing vehicle makes Rows[0]
                // throw.
                var sqlChofer = "SELECT * FROM tblcamiones where NUM_CAM = '" + TextoSql(dtChecaTabla2.Rows[0]["VEHICULO"].ToString()) + "'";
                DataTable dtCamiones = Repository.FillRecordSet(sqlChofer);

                Autotrasporte autotans = new Autotrasporte();                                                         //Element
                autotans.PermSCT = dtCamiones.Rows[0]["TIPO_PERMSCT"].ToString();                  //Attributes
                autotans.NumPermisoSCT = dtCamiones.Rows[0]["PERMISO_SCT"].ToString();             //Attributes

                IdentificacionVehicular idVeh = new IdentificacionVehicular();                                          //Element
                idVeh.ConfigVehicular = dtCamiones.Rows[0]["CONFIG_SAT"].ToString();                 //Attributes
                idVeh.PlacaVM = dtCamiones.Rows[0]["PLA_CAM"].ToString();                              //Attributes
                idVeh.AnioModeloVM = dtCamiones.Rows[0]["MODELO"].ToString();                          //Attributes
                autotans.IdentificacionVehicular = idVeh;

                Seguros seguro = new Seguros();                                                          //Element
                // One Seguros object is reused, so the last node's values are kept, and with no
                // nodes an empty Seguros is attached.
                var nodosSeguros = xmlSeguros.SelectNodes("Seguros/Seguros");
                foreach (XmlNode nodo in nodosSeguros)
                {
                    seguro.AseguraRespCivil = nodo.Attributes["AseguraRespCivil"].Value.ToString();                        //Attributes
                    seguro.PolizaRespCivil = nodo.Attributes["PolizaRespCivil"].Value.ToString();                          //Attributes
                    seguro.AseguraMedAmbiente = nodo.Attributes["AseguraMedAmbiente"].Value.ToString();                    //Attributes
                    seguro.PolizaMedAmbiente = nodo.Attributes["PolizaMedAmbiente"].Value.ToString();                      //Attributes
                    seguro.AseguraCarga = nodo.Attributes["AseguraCarga"].Value.ToString();
                    seguro.PolizaCarga = nodo.Attributes["PolizaCarga"].Value.ToString();                                  //Attributes
                }
                autotans.Seguros = seguro;

                List<Remolque> remolqueLista = new List<Remolque>();                                                    //Element List 0..2
                // Each Remolques node becomes its own Remolque, and when there are no nodes the
                // list is left empty.
                var nodosRemolque = xmlFiguraTrans.SelectNodes("FiguraTransporte/Remolques");
                foreach (XmlNode nodo in nodosRemolque)
                {
                    Remolque remolque = new Remolque();
                    remolque.SubTipoRem = nodo.Attributes["SubTipoRem"].Value.ToString();                                   //Attributes
                    remolque.Placa = nodo.Attributes["Placa"].Value.ToString();                                             //Attributes
                    remolqueLista.Add(remolque);
                }
                autotans.Remolques = remolqueLista;

                merca.AutoTransporte = autotans;
                merca.Mercancia = mercancia;
                cartaporte.Mercancias = merca;

                List<TiposFigura> tipoFigLista = new List<TiposFigura>();
                TiposFigura tipoFig;                                                    //Element
                // Each TiposFigura node gets a new object, and its RFCFigura is looked up in
                // tbloperadores. The first operator row supplies the transport part and the
                // address, with Pais taken from RESIDENCIA. An RFC with no operator row makes
                // Rows[0] throw.
                var nodosTiposF = xmlFiguraTrans.SelectNodes("FiguraTransporte/TiposFigura");
                foreach (XmlNode nodo in nodosTiposF)
                {
                    tipoFig = new TiposFigura();
                    tipoFig.TipoFigura = nodo.Attributes["TipoFigura"].Value.ToString();                                //Attributes
                    tipoFig.RFCFigura = nodo.Attributes["RFCFigura"].Value.ToString();                                  //Attributes
                    tipoFig.ResidenciaFiscalFigura = nodo.Attributes["ResidenciaFiscalFigura"].Value.ToString();        //Attributes
                    tipoFig.NombreFigura = nodo.Attributes["NombreFigura"].Value.ToString();                            //Attributes
                    tipoFig.NumLicencia = nodo.Attributes["NumLicencia"].Value.ToString();                              //Attributes

                    var sqlChofer3 = "SELECT * FROM tbloperadores where RFC_OPE = '" + TextoSql(nodo.Attributes["RFCFigura"].Value.ToString()) + "'";
                    DataTable dtChoferys = Repository.FillRecordSet(sqlChofer3);

                    PartesTransporte partes = new PartesTransporte();                                               //Element 0..99
                    partes.ParteTransporte = dtChoferys.Rows[0]["PARTE_TRANSP"].ToString();                //Attributes

                    DomicilioTiposFigura domicilioTipo = new DomicilioTiposFigura();                                //Element
                    domicilioTipo.Calle = dtChoferys.Rows[0]["CALLE"].ToString();                          //Attributes
                    domicilioTipo.CodigoPostal = dtChoferys.Rows[0]["CP"].ToString();                      //Attributes
                    domicilioTipo.Colonia = dtChoferys.Rows[0]["COLONIA"].ToString();                      //Attributes
                    domicilioTipo.Estado = dtChoferys.Rows[0]["ESTADO"].ToString();                        //Attributes
                    domicilioTipo.Localidad = dtChoferys.Rows[0]["LOCALIDAD"].ToString();                  //Attributes
                    domicilioTipo.Municipio = dtChoferys.Rows[0]["MUNICIPIO"].ToString();                  //Attributes
                    domicilioTipo.NumeroExterior = dtChoferys.Rows[0]["NUM_EXT"].ToString();               //Attributes
                    domicilioTipo.NumeroInterior = dtChoferys.Rows[0]["NUM_INT"].ToString();               //Attributes
                    domicilioTipo.Pais = dtChoferys.Rows[0]["RESIDENCIA"].ToString();                      //Attributes
                    domicilioTipo.Referencia = "Enseguida del oxxo";          //Attributes
                    partes.Domicilio = domicilioTipo;

                    tipoFig.PartesTransporte = partes;
                    tipoFigLista.Add(tipoFig);
                }
                cartaporte.FigurasTransporte = tipoFigLista;

                // A fresh Complemento holding only the carta porte replaces the empty one set
                // earlier.
                Complemento complemento = new Complemento();
                complemento.Complementos.Add(cartaporte);
                reqV3.Complemento = complemento;
            }

            // The request is returned unsent.
            return reqV3;
        }
    }
}
