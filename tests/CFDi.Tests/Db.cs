/*
 * Gives the tests a fresh copy of the sample MariaDB database and one-shot statements over ODBC.
 * Reset drops and recreates the database, then runs the schema and sample scripts through the
 * private Execute, which splits each script into statements. Scalar and the public Execute each
 * open their own connection per call, so no connection is shared between calls.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Text.RegularExpressions;

namespace CFDi.Tests
{
    /// <summary>
    /// The sample database of db/ through the DSN "cfdi" (test.sh starts MariaDB and sets ODBCINI).
    /// </summary>
    internal static class Db
    {
        internal const string Dsn = "DSN=cfdi;";

        /// <summary>
        /// Recreates every table from db/schema.sql and db/sample.sql.
        /// </summary>
        internal static void Reset()
        {
            using (var connection = new OdbcConnection(Dsn))
            {
                connection.Open();
                // Without the USE, the scripts' unqualified table names would have no current
                // database after the drop.
                Execute(connection, "DROP DATABASE cfdi;\nCREATE DATABASE cfdi CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;\nUSE cfdi");
                foreach (string file in new[] { "schema.sql", "sample.sql" })
                    Execute(connection, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", file)));
            }
        }

        private static void Execute(OdbcConnection connection, string script)
        {
            // Statements end at a semicolon followed by a line break or the end of the script, so
            // a semicolon inside a line stays in its statement. Pieces holding only blanks or --
            // comments have no word character left and are skipped.
            foreach (string statement in Regex.Split(script, @";\s*(?:\r?\n|$)"))
                if (Regex.IsMatch(Regex.Replace(statement, @"--[^\n]*", ""), @"\w"))
                    new OdbcCommand(statement, connection).ExecuteNonQuery();
        }

        internal static object Scalar(string sql)
        {
            using (var connection = new OdbcConnection(Dsn))
            {
                connection.Open();
                return new OdbcCommand(sql, connection).ExecuteScalar();
            }
        }

        internal static int Execute(string sql)
        {
            using (var connection = new OdbcConnection(Dsn))
            {
                connection.Open();
                return new OdbcCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }
}
