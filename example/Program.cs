/*
 * Runs a reader from the command line: one argument reads a comma-delimited file whose first line
 * holds the field names, and two arguments run a query against a connection string. The reader
 * prints its schema rows, then executes and prints each data row. Exit codes are 0 on success, 1
 * when file initialization fails and 2 for a wrong argument count.
 */
using System;
using System.Data;
using DaldaTra.DataReader;
using DaldaTra.SQL;

namespace DaldaTra.Example
{
    // dotnet run --project example -- FILE                     a comma-delimited file with one header row
    // dotnet run --project example -- CONNECTIONSTRING QUERY   a query, e.g. "ODBC.POSTGRESQL;Driver={...};..."
    public static class Program
    {
        public static Int32 Main(String[] args)
        {
            clsDataReader reader = new clsDataReader();
            if (args.Length == 1)
            {
                // Only the file name and header count are set, so the separator stays ',', the
                // qualifier stays default(Char) and values are not trimmed.
                clsSQLObject sqlObject = new clsSQLObject { SourceFileName = args[0], SourceFileHeaderRowCount = 1 };
                if (!reader.InitializeReader(sqlObject))
                {
                    Console.Error.WriteLine(reader.InitializationFailureMessage);
                    return 1;
                }
            }
            else if (args.Length == 2)
            {
                // The bool that InitializeReader returns is not checked on this path.
                reader.InitializeReader(args[0], args[1]);
            }
            else
            {
                Console.Error.WriteLine("usage: FILE | CONNECTIONSTRING QUERY");
                return 2;
            }
            // Both paths print the schema before ExecuteReader runs.
            foreach (DataRow schemaRow in reader.GetSchemaTable().Rows)
            {
                Console.WriteLine(String.Join(" ", schemaRow.ItemArray));
            }
            reader.ExecuteReader();
            // The array is sized once from FieldCount after execution and then refilled for every
            // row.
            Object[] values = new Object[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                // DBNull.ToString() yields an empty string, so nulls are printed as "NULL" to tell
                // them apart from empty values.
                Console.WriteLine(String.Join(", ", Array.ConvertAll(values, value => value == DBNull.Value ? "NULL" : value.ToString())));
            }
            reader.Close();
            return 0;
        }
    }
}
