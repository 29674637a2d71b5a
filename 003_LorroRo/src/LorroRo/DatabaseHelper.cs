using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace LorroRo
{
    /// <summary>
    /// Runs SQL on the two data sources: the point of sale's database (ConexionGlobal) and the
    /// assistance database with the payroll (ConexionAsistencia). The connection strings are ODBC
    /// ("DSN=name;"); each call opens and closes its own connection. Values given after the SQL
    /// fill its "?" parameters in order.
    /// </summary>
    public class DatabaseHelper
    {
        private readonly string _connectionString;
        private readonly string _connectionStringAsistencia;

        public DatabaseHelper(string connectionString, string connectionStringAsistencia)
        {
            _connectionString = connectionString;
            _connectionStringAsistencia = connectionStringAsistencia;
        }

        /// <summary>
        /// OLE DB for a "Provider=" string, ODBC for any other.
        /// </summary>
        public DbProviderFactory GetDbProviderFactory(string connectionString)
        {
            return DbProviderFactories.GetFactory(connectionString.TrimStart().StartsWith("Provider=", StringComparison.OrdinalIgnoreCase)
                ? "System.Data.OleDb" : "System.Data.Odbc");
        }

        public DataTable GetRecordSet(string sql, PSDataSources dataSource, params object[] valores)
        {
            using (DbConnection connection = Open(dataSource))
            {
                DbDataAdapter adapter = GetDbProviderFactory(connection.ConnectionString).CreateDataAdapter();
                adapter.SelectCommand = Command(connection, sql, valores);
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public int ExecuteNonQuery(string sql, PSDataSources dataSource, params object[] valores)
        {
            using (DbConnection connection = Open(dataSource))
                return Command(connection, sql, valores).ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of the first row converted to T, or default(T) when there is no value.
        /// </summary>
        public T ExecuteScalar<T>(string sql, PSDataSources dataSource, params object[] valores)
        {
            object value;
            using (DbConnection connection = Open(dataSource))
                value = Command(connection, sql, valores).ExecuteScalar();
            if (value == null || value == DBNull.Value)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private DbConnection Open(PSDataSources dataSource)
        {
            string connectionString = dataSource == PSDataSources.ConexionAsistencia ? _connectionStringAsistencia : _connectionString;
            DbConnection connection = GetDbProviderFactory(connectionString).CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }

        private static DbCommand Command(DbConnection connection, string sql, object[] valores)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (object valor in valores)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.Value = valor ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
