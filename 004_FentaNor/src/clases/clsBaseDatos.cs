/*
 * Runs statements over two connections that all instances share: an ODBC one and a SQL Server one,
 * picked by the static connection text cxnBD. Callers set cxnBD first and then create an instance.
 * The constructor reads the first three letters of cxnBD to set the static TipoBaseDatos and
 * passes the text to the matching connection. ejecuta, stringValor and datatableBD then run a
 * statement on that connection, while ejecuta1 relies on the caller having opened it with
 * abreConexion. ConexionBD swaps the ODBC connection for every instance. A separate static pair
 * reads a Jet database file that sits beside the executable.
 */
namespace FentaNor.clases
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Threading;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Windows.Forms;
    class clsBaseDatos
    {
        /// <summary>
        /// Must be set before any instance is built. If it is empty, the constructor leaves
        /// TipoBaseDatos as it was. Text of one or two characters makes Substring(0, 3) throw.
        /// </summary>
        internal static string cxnBD = "";
        internal static string TipoBaseDatos = "";
        /// <summary>
        /// Static, so every instance and thread uses this same connection object.
        /// </summary>
        private static DbConnection conexionMySQL = new System.Data.Odbc.OdbcConnection();
        private static SqlConnection conexionMSSQL = new SqlConnection();
        /// <summary>
        /// Only ConexionBD sets this, and only when its Open succeeds.
        /// </summary>
        string sNombreBD;
        /// <summary>
        /// Holds the last statement run. After a failed ejecuta or ejecuta1, it holds the error
        /// text joined to that statement.
        /// </summary>
        internal string mensaje;
        internal clsBaseDatos() // Constructor
        {
            if (cxnBD.Length > 0)
            {
                // For example, "Server=x;Database=y" gives "SER", which selects MSSQL. Any other
                // prefix leaves TipoBaseDatos unchanged.
                switch (cxnBD.Substring(0, 3).ToUpper())
                {
                    case "DSN":
                        conexionMySQL.ConnectionString = clsBaseDatos.cxnBD;
                        TipoBaseDatos = "MySQL";
                        break;
                    // Only the type is set here, and no connection receives the text. Every method
                    // below then skips its work for this type, returning false, "" or an empty
                    // table.
                    case "DAT":
                        TipoBaseDatos = "MySQLNew";
                        break;
                    case "SER":
                        TipoBaseDatos = "MSSQL";
                        conexionMSSQL.ConnectionString = clsBaseDatos.cxnBD;
                        break;
                }                
            }
        }
        /// <summary>
        /// Builds a new ODBC connection through the provider factory and replaces the shared static
        /// one. The connection is opened only to read the database name, then closed.
        /// </summary>
        internal void ConexionBD(string conexion)
        {
            string cadenaConexion = conexion;
            conexionMySQL = null;
            System.Data.Common.DbProviderFactory proveedorBD = null;
            proveedorBD = System.Data.Common.DbProviderFactories.GetFactory("System.Data.Odbc");
            conexionMySQL = proveedorBD.CreateConnection();
            conexionMySQL.ConnectionString = cadenaConexion;
            try
            {
                conexionMySQL.Open();
                sNombreBD = conexionMySQL.Database.ToString();
                conexionMySQL.Close();
            }
            catch (Exception)
            {
                conexionMySQL.Close();
            }
        }
        
        /// <summary>
        /// Returns "S" when an open and close both succeed, and "N" on any exception. For MySQLNew
        /// or an unset type, neither call does anything, so the result is "S".
        /// </summary>
        internal string TestConexion()
        {
            try
            {
                abreConexion();
                cerrarConexion();
            }
            catch (Exception)
            {
                return "N";
            }
            return "S";
        }
        /// <summary>
        /// Open throws if the connection is already open, so each call must be paired with
        /// cerrarConexion.
        /// </summary>
        internal void abreConexion()
        {
            switch (TipoBaseDatos)
            {
                case "MySQL":
                    conexionMySQL.Open();
                    // Polls every 500 ms until the state reports Open. This blocks the calling
                    // thread, which may be the UI thread.
                    while (conexionMySQL.State != ConnectionState.Open)
                        Thread.Sleep(500);
                    break;
                case "MSSQL":
                    conexionMSSQL.Open();
                    while (conexionMSSQL.State != ConnectionState.Open)
                        Thread.Sleep(500);
                    break;
            }
        }
        internal void cerrarConexion()
        {
            switch (TipoBaseDatos)
            {
                case "MySQL":
                    conexionMySQL.Close();
                    while (conexionMySQL.State != ConnectionState.Closed)
                        Thread.Sleep(500);
                    break;
                case "MSSQL":
                    conexionMSSQL.Close();
                    while (conexionMSSQL.State != ConnectionState.Closed)
                        Thread.Sleep(500);
                    break;
            }
        }
        /// <summary>
        /// Opens the connection, runs the statement as a non-query and closes the connection in
        /// finally. Returns true only when no exception occurred. An empty string returns false
        /// without touching the database.
        /// </summary>
        internal bool ejecuta(string cadena)
        {
            mensaje = cadena;
            bool ejecuta = false;
            if (cadena.Length>0)
            {
                if (TipoBaseDatos == "MySQLNew")
                {

                }
                else
                {
                    DbCommand cmdBD = null;
                    switch (TipoBaseDatos)
                    {
                        case "MySQL":
                            cmdBD = conexionMySQL.CreateCommand();
                            break;
                        case "MSSQL":
                            cmdBD = conexionMSSQL.CreateCommand();
                            break;
                    }
                    cmdBD.CommandText = cadena;
                    try
                    {
                        abreConexion();
                        cmdBD.ExecuteNonQuery();
                        ejecuta = true;
                    }
                    catch (Exception ex)
                    {
                        // InnerException is turned into text by the concatenation, so a null inner
                        // exception adds nothing between the separators.
                        mensaje = ex.Message + " --- " + ex.InnerException + " --- " + cadena;
                        ejecuta = false;
                    }
                    finally
                    {
                        cerrarConexion();
                    }
                }
            }
            return ejecuta;
        }
        /// <summary>
        /// Same as ejecuta but never opens or closes the connection. The caller must call
        /// abreConexion first and cerrarConexion afterwards, which lets several statements share
        /// one open connection.
        /// </summary>
        internal bool ejecuta1(string cadena)
        {
            mensaje = cadena;
            bool ejecuta = false;
            if (cadena.Length > 0)
            {
                if (TipoBaseDatos == "MySQLNew")
                {

                }
                else
                {
                    DbCommand cmdBD = null;
                    switch (TipoBaseDatos)
                    {
                        case "MySQL":
                            cmdBD = conexionMySQL.CreateCommand();
                            break;
                        case "MSSQL":
                            cmdBD = conexionMSSQL.CreateCommand();
                            break;
                    }
                    cmdBD.CommandText = cadena;
                    try
                    {
                        cmdBD.ExecuteNonQuery();
                        ejecuta = true;
                    }
                    catch (Exception ex)
                    {
                        mensaje = ex.Message + " --- " + ex.InnerException + " --- " + cadena;
                        ejecuta = false;
                    }
                    finally
                    {                        
                    }
                }
            }
            return ejecuta;
        }
        /// <summary>
        /// Exceptions are not caught here, so a bad statement reaches the caller.
        /// </summary>
        internal DataTable datatableBD(string sentencia)
        {
            DataTable tabla = new DataTable();
            if (TipoBaseDatos == "MySQLNew")
            {

            }
            else
            {
                mensaje = sentencia;
                DbDataAdapter dataAdapter;
                System.Data.Common.DbProviderFactory proveedorBD = null;
                string nombreProveedor = "System.Data.";
                switch (TipoBaseDatos)
                {
                    case "MySQL":
                        nombreProveedor += "Odbc";
                        break;
                    case "MSSQL":
                        nombreProveedor += "SqlClient";
                        break;
                }
                // The provider name is built from the type. MySQL gives "System.Data.Odbc" and
                // MSSQL gives "System.Data.SqlClient".
                proveedorBD = System.Data.Common.DbProviderFactories.GetFactory(nombreProveedor);
                DbCommand cmdBD = null;
                cmdBD = proveedorBD.CreateCommand();
                cmdBD.CommandText = sentencia;
                switch (TipoBaseDatos)
                {
                    case "MySQL":
                        cmdBD.Connection = conexionMySQL;
                        break;
                    case "MSSQL":
                        cmdBD.Connection = conexionMSSQL;
                        break;
                }
                dataAdapter = proveedorBD.CreateDataAdapter();
                dataAdapter.SelectCommand = cmdBD;
                tabla = new DataTable();
                // Fill opens a closed connection itself and closes it again afterwards, so no
                // abreConexion is needed here.
                dataAdapter.Fill(tabla);
            }
            return tabla;
        }
        /// <summary>
        /// Returns the first column as text. On failure, or when there are no rows, it returns "".
        /// </summary>
        internal string stringValor(string sentencia)
        {
            string valor = "";
            if (TipoBaseDatos == "MySQLNew")
            {

            }
            else
            {
                mensaje = sentencia;
                DbCommand cmdBD = null;
                switch (TipoBaseDatos)
                {
                    case "MySQL":
                        cmdBD = conexionMySQL.CreateCommand();
                        break;
                    case "MSSQL":
                        cmdBD = conexionMSSQL.CreateCommand();
                        break;
                }
                cmdBD.CommandText = sentencia;
                try
                {
                    abreConexion();
                    DbDataReader dr = cmdBD.ExecuteReader();
                    // Each row overwrites valor, so the last row wins. For rows 5 and 7 the result
                    // is "7". A DBNull becomes "".
                    while (dr.Read())
                    {
                        valor = dr.GetValue(0).ToString();
                    }
                }
                catch (Exception)
                {
                    valor = "";
                }
                finally
                {
                    // Closing the connection also ends the open reader.
                    cerrarConexion();
                }
            }
            return valor;
        }
        /// <summary>
        /// Returns an unopened connection to Delfin.mdb in the executable's folder through the Jet
        /// 4.0 provider.
        /// </summary>
        public static OleDbConnection ConexionDelfin()
        {
            OleDbConnection cxn = new OleDbConnection();
            cxn.ConnectionString = @"PROVIDER=Microsoft.Jet.OLEDB.4.0;Data Source="+(Application.StartupPath + "\\Delfin.mdb");
            return cxn;
        }
        /// <summary>
        /// The conexion argument must arrive closed, because Open throws on an already open
        /// connection. It is closed again after the fill.
        /// </summary>
        internal static DataTable ObtieneDatosParaDataTableDelfin(string sentencia, OleDbConnection conexion)
        {
            conexion.Open();
            DbDataAdapter dataAdapter;
            System.Data.Common.DbProviderFactory proveedorBD = null;
            proveedorBD = System.Data.Common.DbProviderFactories.GetFactory("System.Data.OleDb");
            DbCommand cmdBD = proveedorBD.CreateCommand();
            cmdBD.CommandText = sentencia;
            cmdBD.Connection = conexion;
            dataAdapter = proveedorBD.CreateDataAdapter();
            dataAdapter.SelectCommand = cmdBD;
            DataTable tabla = new DataTable();
            dataAdapter.Fill(tabla);
            conexion.Close();
            return tabla;
        }
    }
}
