/*
 * Keeps one shared database connection and the billing data read through it in static fields, with
 * every entry point serialized by a single lock. The three internal entry points first make sure
 * the connection matches the given connection string. When it differs they rebuild the connection
 * and clear the loaded flags. They then read a property whose getter runs the matching query when
 * its flag is false. The issuer query finishes by reading the certificate entries through the same
 * cache and decoding the certificate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Data;
using System.Data.Common;

namespace LorroRo
{
    public static class CacheFacturacion
    {
        /// <summary>
        /// Single connection shared by all queries; it is replaced only when a caller passes a
        /// different connection string.
        /// </summary>
        private static DbConnection oConn = null;
        /// <summary>
        /// Resolved once from proveedorDb and then reused, even if a later call passes another
        /// provider name.
        /// </summary>
        private static DbProviderFactory factory = null;
        private static string proveedorDb = null;
        private static KeyValuePair<string, string> _credenciales; 
        /// <summary>
        /// Loaded flags checked by the property getters; false makes the next read run its query,
        /// and a connection string change resets all three.
        /// </summary>
        private static Boolean _valorAsignadoCredenciales = false;
        private static Boolean _valorAsignadoEmisor = false;
        private static Boolean _valorAsignadoCSD = false;
        private static IDictionary<string, string> _infoCSD;
        private static Emisor _emisor;
        /// <summary>
        /// Lock taken by every internal entry point, so the connection swap and the lazy query that
        /// follows run as one step per caller.
        /// </summary>
        private static object cacheLock = new object();
        /// <summary>
        /// Set by ObtenerEmisor before the lazy read so the Emisor getter can pass it to
        /// ConsultarEmisor.
        /// </summary>
        private static string _empresaID = null;


        /// <summary>
        /// Looks the factory up by the provider invariant name on first use only, so proveedorDb
        /// must be set before the first connection is created.
        /// </summary>
        private static DbProviderFactory FactoryDb
        {
            get
            {
                if (factory == null)
                    factory = System.Data.Common.DbProviderFactories.GetFactory(proveedorDb);

                return factory;
            }
        }
        /// <summary>
        /// Returns the service user and password, loading them on first use. A different connection
        /// string drops the connection and every loaded flag, so the next read of each value queries
        /// the new database.
        /// </summary>
        internal static KeyValuePair<string, string> CredencialesFactura(string cadenaConexion, string proveedor)
        {
            lock (cacheLock)
            {
                // Runs at most twice: a mismatched connection string nulls the connection and
                // loops, and the second pass builds a new one. For example, a call with "A" and
                // then one with "B" clears the "A" connection and creates one for "B".
                while (true)
                {
                    if (oConn == null)
                    {
                        proveedorDb = proveedor;
                        oConn = FactoryDb.CreateConnection();
                        oConn.ConnectionString = cadenaConexion;
                        break;
                    }
                    else
                    {
                        if (oConn.ConnectionString != cadenaConexion)
                        {
                            oConn = null;
                            _valorAsignadoCredenciales = _valorAsignadoEmisor = _valorAsignadoCSD = false;

                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // The getter queries only while the credentials flag is false.
                return Credenciales;
            }
        }
        /// <summary>
        /// Same connection check as CredencialesFactura, then returns the issuer, building it on
        /// first read. The company id is stored before the check so the lazy query filters by it.
        /// </summary>
        internal static Emisor ObtenerEmisor(string cadenaConexion, string proveedor, string empresaID)
        {
            lock (cacheLock)
            {
                _empresaID = empresaID;
                while (true)
                {
                    if (oConn == null)
                    {
                        proveedorDb = proveedor;
                        oConn = FactoryDb.CreateConnection();
                        oConn.ConnectionString = cadenaConexion;
                        break;
                    }
                    else
                    {
                        if (oConn.ConnectionString != cadenaConexion)
                        {
                            oConn = null;
                            _valorAsignadoCredenciales = _valorAsignadoEmisor = _valorAsignadoCSD = false;

                        }
                        else
                        {
                            break;
                        }
                    }
                }
                return Emisor;
            }
        }
        
        /// <summary>
        /// Same connection check as the other entry points, then returns the certificate, private
        /// key and key password entries.
        /// </summary>
        internal static IDictionary<string, string> ObtenerInfoCSD(string cadenaConexion, string proveedor)
        {
            lock (cacheLock)
            {
                while (true)
                {
                    if (oConn == null)
                    {
                        proveedorDb = proveedor;
                        oConn = FactoryDb.CreateConnection();
                        oConn.ConnectionString = cadenaConexion;
                        break;
                    }
                    else
                    {
                        if (oConn.ConnectionString != cadenaConexion)
                        {
                            oConn = null;
                            _valorAsignadoCredenciales = _valorAsignadoEmisor = _valorAsignadoCSD = false;

                        }
                        else
                        {
                            break;
                        }
                    }
                }
                return InfoCSD;
            }
        }
        #region Propiedades
        /// <summary>
        /// Runs ConsultaCSD whenever the CSD flag is false, then returns the dictionary it filled.
        /// </summary>
        private static IDictionary<string,string> InfoCSD
        {
            get
            {
                if (!_valorAsignadoCSD)
                    ConsultaCSD();

                return _infoCSD;
            }
            set
            {
                _infoCSD = value;
            }
        }
        private static KeyValuePair<string, string> Credenciales
        {
            get
            {
                if (!_valorAsignadoCredenciales)
                ConsultarCredenciales();

                return _credenciales;
            }
            set
            {
                _credenciales = value;
            }
        }
        private static Emisor Emisor
        {
            get
            {
                if (!_valorAsignadoEmisor)
                    ConsultarEmisor(_empresaID);

                return _emisor;
            }
        }

        #endregion
        #region Obtener info
        /// <summary>
        /// Reads only the first row. With no row or a failed query the flag stays false and the
        /// pair holds null key and value, so the next read queries again.
        /// </summary>
        private static void ConsultarCredenciales()
        {
            var cmd = oConn.CreateCommand();
            
            _credenciales = new KeyValuePair<string, string>();
            cmd.CommandText = "SELECT FE_USUARIO,FE_CONTRASENA FROM tblParametrosGenerales";
            cmd.Connection = oConn;
            try
            {
                // Opens the connection only when closed and closes it after reading, so nothing
                // stays open between calls.
                if (oConn.State == ConnectionState.Closed)
                    oConn.Open();

                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    _credenciales = new KeyValuePair<string, string>(reader.GetString(0), reader.GetString(1));
                    _valorAsignadoCredenciales = true;
                    break;
                }
                reader.Close();
                oConn.Close();
            }
            catch
            { 
                
            }
        }
        private static void ConsultarEmisor(string empresaID)
        {
            var cmd = oConn.CreateCommand();

            string sql;
            // A null id becomes empty and single quotes are doubled so the value sits inside the
            // quoted SQL literal; ab'c becomes ab''c.
            string empresaSql = (empresaID ?? string.Empty).Replace("'", "''");

            sql = @"SELECT  tblEmpresa.NOM_EMP,  tblEmpresa.RFC1_EMP,  tblEmpresa.DIR1_EMP,  tblEmpresa.EXT_EMP,  tblEmpresa.INT_EMP,  tblEmpresa.COL_EMP,  tblEmpresa.CP_EMP , tblCiudad.DES_CID,  tblCiudad.MUN_CID,tblEstado.DES_EST, tblPais.DES_PAIS  FROM tblEmpresa INNER JOIN tblCiudad on tblEmpresa.COD_CD = tblCiudad.COD_CID 
            INNER JOIN tblEstado on tblEmpresa.COD_EDO=tblEstado.COD_EST
            INNER JOIN tblPais on tblEmpresa.COD_PAIS = tblPais.COD_PAIS
            Where COD_EMPRESA ='" + empresaSql + "'";

           
            cmd.CommandText = sql;
            cmd.Connection = oConn;
            // One command and one adapter are reused for every query below. Fill opens the
            // connection when it is closed and closes it again afterwards.
            var cmdSql = FactoryDb.CreateDataAdapter();
            
            cmdSql.SelectCommand = cmd;
            DataTable dtEmpresa = new DataTable(); DataTable dtLugarExp = new DataTable();
            DataTable dtInstalacion = new DataTable() ; DataTable dtRegimenHistorico = new DataTable();

            cmdSql.Fill(dtEmpresa);

            sql = @"SELECT  tblLugarExpedicion.CALLE_EXP,tblLugarExpedicion.EXT_EXP, tblLugarExpedicion.INT_EXP, tblLugarExpedicion.COL_EXP, tblLugarExpedicion.CP_EXP,  tblCiudad.DES_CID,  tblCiudad.MUN_CID,tblEstado.DES_EST, tblPais.DES_PAIS  FROM tblLugarExpedicion 
                        INNER JOIN tblCiudad on tblLugarExpedicion.CD_EXP = tblCiudad.COD_CID 
                        INNER JOIN tblEstado on tblLugarExpedicion.EDO_EXP=tblEstado.COD_EST
                        INNER JOIN tblPais on tblLugarExpedicion.PAIS_EXP = tblPais.COD_PAIS
                        WHERE COD_EMPRESA ='" + empresaSql + "'";
            cmd.CommandText = sql;
            cmdSql.SelectCommand = cmd;
            cmdSql.Fill(dtLugarExp);
            // This query has no company filter; the branch comes from the general parameters row.
            sql = @"SELECT tblSucursales.COD_SUCU, tblSucursales.DES_SUCU FROM tblSucursales 
                        INNER JOIN  tblParametrosGenerales on tblSucursales.COD_SUCU= tblParametrosGenerales.COD_SUCU";
            cmd.CommandText = sql;
            cmdSql.SelectCommand = cmd;
            cmdSql.Fill(dtInstalacion);

            // A missing company aborts before any issuer object is built.
            if (dtEmpresa.Rows.Count == 0)
                throw new ApplicationException("No se encontraron registros con la información de la empresa para emitir factura electronica");
            
            Emisor emisor = new Emisor();
            emisor.RazonSocial = dtEmpresa.Rows[0]["NOM_EMP"].ToString();
            // Spaces, hyphens and underscores are stripped, so "ABC-010101 X1_Y" becomes
            // "ABC010101X1Y".
            emisor.RFC = dtEmpresa.Rows[0]["RFC1_EMP"].ToString().Replace(" ", "").Replace("-", "").Replace("_", "");


            DomicilioFiscal diom = new DomicilioFiscal();
            diom.Calle = dtEmpresa.Rows[0]["DIR1_EMP"].ToString();
            // An empty postal code becomes null rather than an empty string; the interior number
            // below follows the same rule.
            diom.CodigoPostal = String.IsNullOrEmpty(dtEmpresa.Rows[0]["CP_EMP"].ToString()) ? null : dtEmpresa.Rows[0]["CP_EMP"].ToString();
            diom.Colonia = dtEmpresa.Rows[0]["COL_EMP"].ToString();
            diom.Ciudad = dtEmpresa.Rows[0]["DES_CID"].ToString();
            // Localidad falls back to the city description when the municipality is empty.
            diom.Localidad = String.IsNullOrEmpty(dtEmpresa.Rows[0]["MUN_CID"].ToString())
                                ? dtEmpresa.Rows[0]["DES_CID"].ToString()
                                : dtEmpresa.Rows[0]["MUN_CID"].ToString();
            diom.EntidadFederativa = dtEmpresa.Rows[0]["DES_EST"].ToString();
            diom.Pais = dtEmpresa.Rows[0]["DES_PAIS"].ToString();
            diom.NumeroExterior = dtEmpresa.Rows[0]["EXT_EMP"].ToString();
            diom.NumeroInterior = String.IsNullOrEmpty(dtEmpresa.Rows[0]["INT_EMP"].ToString()) ? null : dtEmpresa.Rows[0]["INT_EMP"].ToString();
            emisor.DomicilioFiscal = diom;

            DomicilioFiscal lugarExp = new DomicilioFiscal();

            // Without an expedition-place row the fiscal address object itself is reused as the
            // expedition place.
            if (dtLugarExp.Rows.Count == 0)
                lugarExp = diom;
            else
            {
                lugarExp.Calle = dtLugarExp.Rows[0]["CALLE_EXP"].ToString();
                lugarExp.CodigoPostal = dtLugarExp.Rows[0]["CP_EXP"].ToString();
                lugarExp.Colonia = dtLugarExp.Rows[0]["COL_EXP"].ToString();
                lugarExp.Ciudad = dtLugarExp.Rows[0]["DES_CID"].ToString();
                // Unlike the fiscal address, an empty municipality here gives a null Localidad
                // rather than falling back to the city.
                lugarExp.Localidad = String.IsNullOrEmpty(dtLugarExp.Rows[0]["MUN_CID"].ToString()) ? null : dtLugarExp.Rows[0]["MUN_CID"].ToString();
                lugarExp.EntidadFederativa = dtLugarExp.Rows[0]["DES_EST"].ToString();
                lugarExp.Pais = dtLugarExp.Rows[0]["DES_PAIS"].ToString();
                lugarExp.NumeroExterior = dtLugarExp.Rows[0]["EXT_EXP"].ToString();
                lugarExp.NumeroInterior = dtLugarExp.Rows[0]["INT_EXP"].ToString();
            }
            emisor.LugarExpedicion = lugarExp;

            // A missing branch row throws before _emisor is assigned.
            if (dtInstalacion.Rows.Count == 0)
                throw new ApplicationException("No se encontraron datos de sucursal");

            emisor.ClaveSucursal = dtInstalacion.Rows[0]["COD_SUCU"].ToString();
            emisor.Sucursal = dtInstalacion.Rows[0]["DES_SUCU"].ToString();

            // The same object receives regimes and certificate below, after this assignment.
            _emisor = emisor;

            #endregion

            #region Regimen Fiscal

            DataTable dtVersion = new DataTable();
            cmd.CommandText = "SELECT FE_VERSION FROM tblParametrosGenerales";
            cmdSql.SelectCommand = cmd;
            cmdSql.Fill(dtVersion);

            // Only the first parameter row is used.
            int version = Convert.ToInt32(dtVersion.Rows[0]["FE_VERSION"]);

            List<string> regimenes = new List<string>();

            // The version picks the regime source: 32 or less lists active regime descriptions,
            // and 33 or more takes CFDI regime codes.
            if (version <= 32)
            {
                sql = "SELECT DES_REGIMEN FROM tblRegimenEmpresa WHERE ACTIVO <> 0";
                bool regimenDefault = false;
                // Tries the active regimes first. If none come back it retries once with regime
                // code 1, and regimenDefault stops a second retry. Fill appends to the same table,
                // which is still empty when the retry runs.
                while (true)
                {
                    cmd.CommandText = sql;
                    cmdSql.SelectCommand = cmd;
                    cmdSql.Fill(dtRegimenHistorico);
                    if (dtRegimenHistorico.Rows.Count.Equals(0) && !regimenDefault)
                    {
                        sql = @"SELECT DES_REGIMEN FROM tblRegimenEmpresa WHERE COD_REGIMEN = 1";
                        regimenDefault = true;
                        continue;
                    }

                    else break;

                }


                foreach (DataRow item in dtRegimenHistorico.Rows)
                    regimenes.Add(item["DES_REGIMEN"].ToString());
            }

            else
            {
                cmd.CommandText = "SELECT CFDI_REGIMEN, DES_REGIMEN FROM tblRegimenEmpresa WHERE ACTIVO <> 0 AND CFDI_REGIMEN <> ''";
                cmdSql.SelectCommand = cmd;
                cmdSql.Fill(dtRegimenHistorico);

                // Only the first matching regime code is added, because of the break.
                foreach (DataRow item in dtRegimenHistorico.Rows)
                {
                    regimenes.Add(item["CFDI_REGIMEN"].ToString());
                    break;
                }
            }

            emisor.RegimenesFiscales = regimenes;
            #endregion CargarRegimenesEmpresa

                      
            // Reading InfoCSD runs ConsultaCSD while its flag is false; the stored certificate
            // text is expected in Base64.
            emisor.CertificadoDigital = Convert.FromBase64String(InfoCSD["Certificado"]);
            // Marked loaded only once regimes and certificate are set; if a step throws, the next
            // read queries again.
            _valorAsignadoEmisor = true;
        }
        /// <summary>
        /// Fills the dictionary that callers index by the keys Certificado, LlavePrivada and
        /// PasswordLlavePrivada. It is replaced with a new empty dictionary before each query.
        /// </summary>
        private static void ConsultaCSD()
        {
            var cmd = oConn.CreateCommand();

            _infoCSD = new Dictionary<string, string>();
            cmd.CommandText = "SELECT FE_CERTIFICADO, FE_LLAVE, FE_LLAVEPWD FROM tblParametrosGenerales";
            cmd.Connection = oConn;
            try
            {
                if (oConn.State == ConnectionState.Closed)
                    oConn.Open();

                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    _infoCSD.Add("Certificado", reader.GetString(0));
                    _infoCSD.Add("LlavePrivada", reader.GetString(1));
                    _infoCSD.Add("PasswordLlavePrivada", reader.GetString(2));
                }
                reader.Close();

            }
            catch
            {
            }
            finally
            { 
                // Closes the connection whether the read succeeded or not.
                oConn.Close();
            }
        }
    }

}
