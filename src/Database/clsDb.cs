using System;
using System.Data;
using System.Data.Odbc;

namespace DaldaTra.Database
{
    public static class clsDb
    {
        // "ODBC.<NAME>;<ODBC connection string>" names an ODBC source; the ODBC connection string follows the first ';'
        public static IDbConnection GetDbConnection(String connectionString)
        {
            // The prefix test ignores case. Any string without it is passed to ODBC unchanged.
            if (connectionString.ToUpper().StartsWith("ODBC."))
            {
                // "ODBC.POSTGRESQL;Driver={x};" becomes "Driver={x};". An OdbcConnection is always
                // returned.
                connectionString = connectionString.Substring(connectionString.IndexOf(';') + 1);
            }
            return new OdbcConnection(connectionString);
        }
    }
}
