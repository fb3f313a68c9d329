/*
 * Integration tests for the query path. They recreate a table through a direct ODBC connection,
 * then check the reader's schema names, profile schema, open connections, field lookups and
 * values. They also check that a connection assigned to SnowflakeConnection is used and left open.
 * One test builds a driver schema table by hand to check BuildSchemaDataTable without a database.
 */
using System;
using System.Data;
using System.Data.Odbc;
using DaldaTra.DataReader;
using Xunit;

namespace DaldaTra.Tests
{
    public class DatabaseReaderTests
    {
        /// <summary>
        /// An environment variable replaces the default connection string when it is set.
        /// </summary>
        private static readonly String OdbcConnectionString = Environment.GetEnvironmentVariable("DALDATRA_TEST_ODBC")
            ?? "Driver={PostgreSQL Unicode};Server=localhost;Database=daldatra_test;Uid=daldatra;Pwd=daldatra;";
        private const String Query = "SELECT id, name, amount, created, note FROM reader_test ORDER BY id";

        private static void CreateTable()
        {
            using (OdbcConnection connection = new OdbcConnection(OdbcConnectionString))
            {
                connection.Open();
                OdbcCommand command = connection.CreateCommand();
                // Dropping and recreating the table lets each run start from the same two rows,
                // one of which has a NULL note.
                command.CommandText = "DROP TABLE IF EXISTS reader_test;"
                    + "CREATE TABLE reader_test (id int NOT NULL, name varchar(20), amount numeric(10,2), created timestamp, note text);"
                    + "INSERT INTO reader_test VALUES (1, 'Ann', 12.50, '2024-05-06 07:08:09', NULL), (2, 'Bob', 3.00, '2023-01-02 03:04:05', 'x');";
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void QueryGivesSchemaAndRows()
        {
            CreateTable();
            clsDataReader reader = new clsDataReader();
            // The "ODBC.POSTGRESQL;" prefix is removed by clsDb.GetDbConnection, which keeps only
            // the text after the first ';'.
            reader.InitializeReader("ODBC.POSTGRESQL;" + OdbcConnectionString, Query);
            DataTable schema = reader.GetSchemaTable();
            Assert.Equal("name", schema.Rows[1][clsDataReader.SCHEMA_FIELD_COLUMN_NAME]);
            // The expected names map varchar(20) to text(20) and numeric(10,2) to decimal(10,2).
            Assert.Equal("text(20)", schema.Rows[1][clsDataReader.SCHEMA_FIELD_DATA_TYPE_NAME]);
            Assert.Equal("decimal(10,2)", schema.Rows[2][clsDataReader.SCHEMA_FIELD_DATA_TYPE_NAME]);
            Assert.StartsWith("datetime(", (String)schema.Rows[3][clsDataReader.SCHEMA_FIELD_DATA_TYPE_NAME]);
            // A profile row holds ordinal, column name and a type category.
            Assert.Equal(new Object[] { 3, "created", "datetime" }, reader.GetDataProfileSchemaTable().Rows[3].ItemArray);
            Assert.True(reader.ExecuteReader());
            using (OdbcConnection connection = new OdbcConnection(OdbcConnectionString))
            {
                // only the executing reader's connection is open: initialization's is closed
                connection.Open();
                OdbcCommand command = connection.CreateCommand();
                // Excluding pg_backend_pid() leaves this checking connection out, so a count of 1
                // means only the reader's own connection is open.
                command.CommandText = "SELECT count(*) FROM pg_stat_activity WHERE datname = current_database() AND backend_type = 'client backend' AND pid <> pg_backend_pid()";
                Assert.Equal(1L, command.ExecuteScalar());
            }
            Assert.Equal(5, reader.FieldCount);
            Assert.Equal("amount", reader.GetName(2));
            Assert.Equal(3, reader.GetOrdinal("created"));
            Assert.True(reader.Read());
            Object[] values = new Object[5];
            reader.GetValues(values);
            // Numeric values are expected to come back as decimal, and the NULL note as
            // DBNull.Value.
            Assert.Equal(new Object[] { 1, "Ann", 12.50m, new DateTime(2024, 5, 6, 7, 8, 9), DBNull.Value }, values);
            Assert.True(reader.Read());
            Assert.Equal(new DateTime(2023, 1, 2, 3, 4, 5), reader.GetDateTime(3));
            Assert.False(reader.Read());
            reader.Close();
        }

        [Fact]
        public void SharedSnowflakeConnectionIsUsedAndLeftOpen()
        {
            CreateTable();
            using (OdbcConnection connection = new OdbcConnection(OdbcConnectionString))
            {
                connection.Open();
                clsDataReader reader = new clsDataReader();
                reader.SnowflakeConnection = connection;
                // The connection text after ';' is "unused", so the query can only succeed through
                // the assigned connection.
                reader.InitializeReader("ODBC.SNOWFLAKE;unused", Query);
                Assert.True(reader.ExecuteReader());
                Assert.True(reader.Read());
                Assert.Equal("Ann", reader.GetValue(1));
                reader.Close();
                // Close must leave the assigned connection open for its owner.
                Assert.Equal(ConnectionState.Open, connection.State);
            }
        }

        [Fact]
        public void SchemaFromDataTypeNameDriverGivesSizesAndNullability()
        {
            // Every column except AllowDBNull is typed as string, as a driver might report sizes.
            DataTable driverSchema = new DataTable();
            foreach (String column in new String[] { "ColumnName", "ColumnSize", "NumericPrecision", "NumericScale", "DataTypeName" })
            {
                driverSchema.Columns.Add(column);
            }
            driverSchema.Columns.Add("AllowDBNull", typeof(Boolean));
            driverSchema.Rows.Add("code", "8", "0", "0", "NVARCHAR", false);
            driverSchema.Rows.Add("price", "9", "12", "3", "Decimal", true);
            DataTable schema = new clsDataReader().BuildSchemaDataTable(driverSchema);
            // ColumnSize 8 gives nvarchar(8), the type name is lowercased and AllowDBNull false
            // gives "not null".
            Assert.Equal(new Object[] { "code", "nvarchar(8)", "nvarchar", "not null" }, schema.Rows[0].ItemArray);
            // For decimal, precision 12 and scale 3 give decimal(12,3), and ColumnSize 9 is not
            // used.
            Assert.Equal(new Object[] { "price", "decimal(12,3)", "decimal", "null" }, schema.Rows[1].ItemArray);
        }
    }
}
