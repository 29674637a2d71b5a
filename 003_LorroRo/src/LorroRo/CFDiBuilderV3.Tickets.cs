/*
 * Builds a pre-invoice request from a sales ticket, sends it to the CFDi engine, and reads ticket
 * data from the sales tables. GenerarTicketsRequest first gets the request from
 * GenerarTickets_PACIFIC. It then loads credentials from a cache keyed by the repository's
 * connection string and provider, calls GenerarPrefacturaV3, and returns the pre-invoice folio.
 * ObtenerTickets_PACIFIC lists current-year tickets with a given status.
 * ObtenerTickets_DEVOLUCIONES totals the returned amounts and their per-unit taxes for one ticket.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Xml.Serialization;
using ThoughtWorks.QRCode.Codec;
//Grupo PAC
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business.Entity;
using FenveRex.Crypto;
using System.ServiceModel;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Windows.Forms;
//
namespace LorroRo
{
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// An empty result means failure. Request and engine errors are left in strErrorMessage,
        /// but credential errors are only shown in a message box.
        /// </summary>
        public string GenerarTicketsRequest(string strFolioTicket, bool bDescuentoDesglosado, bool desglozarIEPS)
        {
            CFDiRequestV3 cReq = GenerarTickets_PACIFIC(strFolioTicket, bDescuentoDesglosado, desglozarIEPS);
            if (cReq == null)
                return string.Empty;

            bool bOk = false;

            string strUserName = "";
            string strPassword = "";
            string strFolioPrefactura = "";
            Utils u = new Utils();

            try 
            {
                // The provider name given to the credentials cache comes from the repository's
                // connection type, and any connection that is not OleDb counts as Odbc.
                string strConnType = this.Repository.Provider.CreateConnection() is OleDbConnection ? "System.Data.OleDb" : "System.Data.Odbc";
                var credenciales = CacheFacturacion.CredencialesFactura(this.Repository.ConnectionString, strConnType);
                strUserName = credenciales.Key;
                strPassword = credenciales.Value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Northwind FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return string.Empty;
            }

            OperationResult operationResult = new OperationResult();
            // A CodigoErrorMsj of "1" marks a request that could not be built, so the engine is
            // skipped and the request's own ErrorMsj becomes the error.
            if (cReq.CodigoErrorMsj != "1")
            {
                try
                {
                    LansaNix.Framework.CFDi.Engine.CFDi client = new LansaNix.Framework.CFDi.Engine.CFDi();                    
                    bOk = client.GenerarPrefacturaV3(cReq, strUserName, strPassword, out operationResult);
                }
                catch (Exception ex)
                {
                    bOk = false;
                    strErrorMessage = ex.Message;
                    return string.Empty;
                }

                //manejar resultado
                if (bOk)
                {
                    // The casts depend on bOk: on success operationResult is read as a
                    // CFDiResponse, otherwise as an ErrorResponse.
                    CFDiResponse cRes = (CFDiResponse)operationResult; //obtener respuesta si fuera necesario                     
                    strFolioPrefactura = cRes.FolioPrefactura;
                }
                else
                {
                    strErrorMessage = ((ErrorResponse)operationResult).Mensaje; //obtener el error, caso no hubiera respuesta
                }
            }
            else
            {
                strErrorMessage = cReq.ErrorMsj;                
            }
            return strFolioPrefactura;
        }
        /** 
         * El metodo "ObtenerTickets_PACIFIC" obtiene la lista de Tickets del año en curso
         * de la tabla tblGralVentas y los regresa como un DataTable.
         */
        public DataTable ObtenerTickets_PACIFIC(String estatus)
        {
            int estatusValor;
            // A non-numeric status returns an empty table with no columns and no query is run.
            if (!int.TryParse(estatus, out estatusValor))
                return new DataTable();

            int anioActual = DateTime.Now.Year;
            int anioMayor = anioActual+1;
            // FEC_DOC is compared as yyyyMMdd text, and BETWEEN is inclusive, so the first day of
            // next year also matches. Only rows with STS_DOC 2 and CREDITO 0 are listed.
            string strSelect = "SELECT REF_DOC AS FolioTicket, TOT_DOC AS TotalNV FROM tblGralVentas WHERE (FEC_DOC BETWEEN '" + anioActual.ToString() + "0101' AND '" + anioMayor + "0101') AND FACTWEB_STS = "+estatusValor+" AND STS_DOC = 2 AND CREDITO = 0 ORDER BY REF_DOC;";

            DataTable oRS = this.Repository.FillRecordSet(strSelect);

            return oRS;
        }
        public decimal ObtenerTickets_DEVOLUCIONES(String folioTicket)
        {
            decimal devoluciones = 0;
            String impuesto = "";
            // Single quotes are doubled so the folio stays one SQL literal, and a null folio
            // matches an empty REF_DOC.
            string strSelect = "SELECT CAN_ART,CAN_DEV,PCIO_VEN,IMP1_ART,IMP2_ART,IMP1_REG,IMP2_REG FROM tblRenVentas WHERE REF_DOC='"+(folioTicket ?? "").Replace("'", "''")+"';";
            DataTable oRS = this.Repository.FillRecordSet(strSelect);

            foreach (DataRow r in oRS.Rows)
            {
                decimal Imp1 = 0;
                decimal Imp2 = 0;
                decimal can_devuelta = Convert.ToDecimal(r["CAN_DEV"].ToString());
                // Rows with no returned quantity add nothing.
                if (can_devuelta > 0)
                {
                    devoluciones += can_devuelta * Convert.ToDecimal(r["PCIO_VEN"].ToString());
                    // When CAN_ART is zero the taxes are skipped, which avoids dividing by zero,
                    // but the price part is still added.
                    if (Convert.ToDecimal(r["CAN_ART"].ToString()) != 0)
                    {
                        // The per-unit tax is rounded to 4 places before it is multiplied. For
                        // example, IMP1_REG 16, CAN_ART 3 and CAN_DEV 1 give 5.3333, so with
                        // PCIO_VEN 100 this row adds 105.3333.
                        if (Convert.ToDecimal(r["IMP1_ART"].ToString()) > 0)
                            Imp1 = (can_devuelta) * Math.Round(Convert.ToDecimal(r["IMP1_REG"].ToString()) / Convert.ToDecimal(r["CAN_ART"].ToString()), 4);
                        if (Convert.ToDecimal(r["IMP2_ART"].ToString()) > 0)
                            Imp2 = (can_devuelta) * Math.Round(Convert.ToDecimal(r["IMP2_REG"].ToString()) / Convert.ToDecimal(r["CAN_ART"].ToString()), 4);
                    }
                    devoluciones += (Imp1 + Imp2);
                }
            }
            return devoluciones;
        }
    }
}
