/*
 * Presents either a database query or a delimited or fixed-width text file as an IDataReader, with
 * the path chosen by which InitializeReader overload was called. The database overload opens a
 * connection and runs the query schema-only to capture the provider's schema table; ExecuteReader
 * later reconnects and runs the query in full. A preset SnowflakeConnection is shared and kept
 * open instead of being created and closed. The file overload reads the first line, after an
 * optional SSMS comment block, to build or check field definitions, then closes the file.
 * ExecuteReader reopens the file and skips the header lines, and Read filters, parses and counts
 * each line into _parsedLine for GetValue. Calls must run InitializeReader, then ExecuteReader,
 * then Read until false, then Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using DaldaTra.Common;
using DaldaTra.Database;
using DaldaTra.SQL;



namespace DaldaTra.DataReader
{
    public class clsDataReader : IDataReader
    {
        // used to determine how to process the data source
        private DataReaderTypeEnum _sourceReaderType = DataReaderTypeEnum.None;
        #region source file reader variables
        // used to parse text files defined by SQL Studio - these are simple comment lines, and a separator line
        private int _ssmsSqlHeaderLineCount;
        /// <summary>
        /// A file read opens this stream three times: in InitializeReader to inspect the first
        /// line, again there to confirm the header rows exist, and in ExecuteReader for the actual
        /// read.
        /// </summary>
        private StreamReader _sr;            // streamreader for the sql source file
        /// <summary>
        /// Guards Close, so a stream that Read has already closed at end of file, at the row limit
        /// or on a parse error is not closed again.
        /// </summary>
        private Boolean _isStreamReaderOpen;  // flag to tell if the streamreader is open or not
        /// <summary>
        /// Holds the first line's fields after InitializeReader and the current record's fields
        /// after each successful Read; GetValue, GetValues and the int indexer read it by
        /// definition position.
        /// </summary>
        private String[] _parsedLine;
        /// <summary>
        /// Current raw text line; null marks end of file, which EOF reports and Read uses to stop.
        /// </summary>
        private String _rawLine;
        /// <summary>
        /// Fixed culture for DateTime.TryParseExact in GetValue, so month or day names in a
        /// DateFormat are parsed the same on every machine.
        /// </summary>
        private CultureInfo _dateTimeTestCultureInfo = new CultureInfo("en-US");
        /// <summary>
        /// Set, together with the regex below, only when the SQL object supplies a non-empty ignore
        /// pattern; Read tests each trimmed line against it and skips matches.
        /// </summary>
        private Boolean _sourceFileIsIgnoreLinesMatching;
        private Regex _regexSourceFileIgnoreLinesMatching;
        /// <summary>
        /// Matches the trimmed row-count messages SSMS writes into saved results, such as "(1 row
        /// affected)", "(12 rows affected)" or "(1 row(s) affected)".
        /// </summary>
        private Regex _regexSourceFileIgnoreSsmsRowsAffected = new Regex(@"^\(\d+ row\(?s?\)? affected\)$");
        /// <summary>
        /// Maps each field definition name, in its defined case, to its position so GetOrdinal
        /// avoids a list scan; a name not present makes the dictionary throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Int32> _sourceFileFieldDefsOrdinals = new Dictionary<string, Int32>();
        /// <summary>
        /// Counts the data lines Read accepts after skipping, including the one that pushes past
        /// SourceFileMaxLoadRowCount; nothing in this class resets it.
        /// </summary>
        public long RowCount { get; private set; }
        #endregion
        #region source database variables
        // passed on initialization
        private string _initializationFailureMessage = string.Empty;
        /// <summary>
        /// Reason the last file InitializeReader or ExecuteReader returned false, such as an empty
        /// file or an unterminated SSMS block; the database path never sets it.
        /// </summary>
        public string InitializationFailureMessage
        {
            get { return _initializationFailureMessage; }
        }
        private string _sourceDatabaseConnectionString = string.Empty;
        private string _sourceDatabaseQuery = string.Empty;
        /// <summary>
        /// SQL object passed to the file InitializeReader; it supplies the file name, parsing
        /// options and field definitions that every file-path member reads.
        /// </summary>
        private clsSQLObject _sqlObject;
        public clsSQLObject SQLObject
        {
            get { return _sqlObject;  }
        }
        // used when reading from database
        private IDbConnection _sourceDatabaseConnection;
        /// <summary>
        /// Command from the most recent InitializeReader or ExecuteReader; CancelReader cancels
        /// through it.
        /// </summary>
        private IDbCommand _sourceDatabaseCommand;
        private IDataReader _sourceDatabaseReader;
        /// <summary>
        /// Schema captured by the schema-only execution in the database InitializeReader;
        /// GetSchemaTable and GetDataProfileSchemaTable convert it later without rerunning the
        /// query.
        /// </summary>
        private DataTable _sourceDatabaseSchemaTable;
        /// <summary>
        /// When this is set before InitializeReader and the connection string starts with
        /// ODBC.SNOWFLAKE in any case, this connection is used and left open instead of a new one.
        /// Close skips closing any connection while this field is set.
        /// </summary>
        public OdbcConnection SnowflakeConnection = null;
        #endregion
        #region class constants
        // accomodates two source db drivers with different datatable fieldanmes
        public const string SCHEMA_FIELD_COLUMN_NAME = "ColumnName";
        public const string SCHEMA_FIELD_DATA_TYPE = "DataType";
        public const string SCHEMA_FIELD_COLUMN_ORDINAL = "ColumnOrdinal";
        public const string SCHEMA_FIELD_DATA_TYPE_NAME = "DataTypeName";
        /// <summary>
        /// Output column holding the lower-cased provider type name before any size, precision or
        /// scale is appended.
        /// </summary>
        public const string SCHEMA_FIELD_DATA_TYPE_NAME_ORIGINAL = "DataTypeNameOriginal";
        public const string SCHEMA_FIELD_COLUMN_SIZE = "ColumnSize";
        public const string SCHEMA_FIELD_NUMERIC_PRECISION = "NumericPrecision";
        public const string SCHEMA_FIELD_NUMERIC_SCALE = "NumericScale";
        /// <summary>
        /// AllowDBNull is read from the provider's schema table when that column is present;
        /// Nullability is the column this class writes, holding "null" or "not null".
        /// </summary>
        public const string SCHEMA_FIELD_ALLOW_DB_NULL = "AllowDBNull";
        public const string SCHEMA_FIELD_NULLABILITY = "Nullability";
        #endregion
        #region private methods
        #endregion
        #region public methods used by sbDataTransfer class to process sql file
        /// <summary>
        /// Database setup: stores the query and runs it with CommandBehavior.SchemaOnly only to
        /// capture its schema table. Except on a shared SnowflakeConnection, it then closes the
        /// reader and the connection. ExecuteReader must be called afterwards to fetch rows, and
        /// errors from Open or ExecuteReader reach the caller.
        /// </summary>
        public void InitializeReader(String sourceDatabaseConnectionString, String sourceDatabaseQuery)
            // database constructor
        {
            this._sourceReaderType = DataReaderTypeEnum.DatabaseReader;
            this._sourceDatabaseConnectionString = sourceDatabaseConnectionString;
            this._sourceDatabaseQuery = sourceDatabaseQuery;
            // Both the ODBC.SNOWFLAKE prefix, compared after upper-casing, and a preset
            // SnowflakeConnection are required; a matching string without the preset connection
            // goes through clsDb like any other.
            Boolean isSnowflake = this._sourceDatabaseConnectionString.ToUpper().StartsWith("ODBC.SNOWFLAKE") && this.SnowflakeConnection != null;
            if (isSnowflake)
            {
                this._sourceDatabaseConnection = this.SnowflakeConnection;
                // Opening an ADO.NET connection that is already open throws, so the shared
                // connection is opened only when it is not open.
                if (this._sourceDatabaseConnection.State != ConnectionState.Open)
                {
                    this._sourceDatabaseConnection.Open();
                }
            }
            else
            {
                this._sourceDatabaseConnection = clsDb.GetDbConnection(this._sourceDatabaseConnectionString);
                this._sourceDatabaseConnection.Open();
            }
            this._sourceDatabaseCommand = this._sourceDatabaseConnection.CreateCommand();
            this._sourceDatabaseCommand.CommandText = this._sourceDatabaseQuery;
            // The timeout comes from application settings and is set the same way for this
            // schema-only run and for the full run in ExecuteReader.
            this._sourceDatabaseCommand.CommandTimeout = clsAppSettings.Query_Timeout;
            this._sourceDatabaseReader = this._sourceDatabaseCommand.ExecuteReader(CommandBehavior.SchemaOnly);
            this._sourceDatabaseSchemaTable = this._sourceDatabaseReader.GetSchemaTable();
            // On the shared connection, the schema-only reader and the connection are both left
            // open here.
            if (!isSnowflake)
            {
                this._sourceDatabaseReader.Close();
                this._sourceDatabaseConnection.Close();
            }
        }
        /// <summary>
        /// File setup returns false, with InitializationFailureMessage set, for an empty file, an
        /// unterminated SSMS block or too few header rows. It throws for duplicate or malformed
        /// field names and for load-list names that match no field. It only inspects the file and
        /// closes it before returning; ExecuteReader opens it again for reading.
        /// </summary>
        public Boolean InitializeReader(clsSQLObject sqlObject)
        {
            // file constructor
            this._sourceReaderType = DataReaderTypeEnum.FileReader;
            // Must be stored before ParseLine runs below, because ParseLine reads every parsing
            // option from _sqlObject.
            this._sqlObject = sqlObject;
            // An empty pattern leaves line filtering off; otherwise the regex is built once here
            // and reused by Read for every line, and an invalid pattern throws from the Regex
            // constructor.
            if (sqlObject.SourceFileIgnoreLinesMatching != String.Empty)
            {
                this._regexSourceFileIgnoreLinesMatching = new Regex(sqlObject.SourceFileIgnoreLinesMatching);
                this._sourceFileIsIgnoreLinesMatching = true;
            }
            this._ssmsSqlHeaderLineCount = 0;
            Regex regexSsmsSql_line1 = new Regex(@"^\/\*-+$");
            Regex regexSsmsSql_line2 = new Regex(@"^-+\*\/$");
            this._sr = new System.IO.StreamReader(sqlObject.SourceFileName);
            this._isStreamReaderOpen = true;
            this._rawLine = this._sr.ReadLine();
            if (this._rawLine == null)
            {
                this._initializationFailureMessage = "Empty File.";
                this._sr.Close();
                this._isStreamReaderOpen = false;
                return false;
            }
            if (sqlObject.SourceFileIsIgnoreSsmsBlock)
            {
                if (regexSsmsSql_line1.Match(this._rawLine.Trim()).Success)
                {
                    this._ssmsSqlHeaderLineCount = 1;
                    do
                    {
                        this._rawLine = this._sr.ReadLine();
                        if (this._rawLine == null)
                        {
                            this._initializationFailureMessage = "Unterminated SSMS SQL header comment block";
                            this._sr.Close();
                            this._isStreamReaderOpen = false;
                            return false;
                        }
                        else
                        {
                            this._ssmsSqlHeaderLineCount++;
                        }
                    } while (!regexSsmsSql_line2.Match(this._rawLine.Trim()).Success);
                    // The line after the block becomes the first line examined, either a header
                    // row or the first data row.
                    this._rawLine = this._sr.ReadLine();
                    if (this._rawLine == null)
                    {
                        this._initializationFailureMessage = "Empty File.";
                        this._sr.Close();
                        this._isStreamReaderOpen = false;
                        return false;
                    }
                }
            }
            // if there is no field definintion data (use field_01 => field_N)
            this.ParseLine();
            // Field definitions are inferred from the parsed first line only when none were
            // supplied.
            if (sqlObject.SourceFileFieldDefinitions.Count == 0)
            {
                // With no header row, the first line only supplies a field count; with a header
                // row, the first line's values become the field names.
                switch (sqlObject.SourceFileHeaderRowCount == 0)
                {
                    case true:
                        // use field_01 => field_N if there are no field definitions given and no header row to define them
                        int C_MIN_WIDTH = Math.Max(2, this._parsedLine.Length.ToString().Length);
                        for (int i = 0; i < this._parsedLine.Length; i++)
                        {
                            // Built as "name:text" for the delimited constructor form, so every
                            // inferred field has type text and the default load and nullability
                            // settings.
                            sqlObject.SourceFileFieldDefinitions.Add(new clsTextFileFieldDefinition("field_" + (i + 1).ToString().PadLeft(C_MIN_WIDTH, '0') + ":text", false));
                        }
                        break;
                    case false:
                        // use @all_the_field_names
                        int noNameCount = 0;
                        for (int i = 0; i < this._parsedLine.Length; i++)
                        {
                            String fieldName = this._parsedLine[i].Trim();
                            if (fieldName.Length == 0)
                            {
                                noNameCount++;
                                fieldName = "no_name_" + noNameCount.ToString();
                            }
                            // A header value containing ':' splits into more than two parts, which
                            // the constructor rejects with an exception.
                            sqlObject.SourceFileFieldDefinitions.Add(new clsTextFileFieldDefinition(fieldName + ":text", false));
                        }
                        break;
                }
            }
            // validate all field names (after adding any missing)
            List<String> fieldNamesChecked = new List<string>();
            // Duplicates are detected case-insensitively, so "Id" and "ID" together throw,
            // including names taken from a header row.
            for (int i = 0; i < sqlObject.SourceFileFieldDefinitions.Count; i++)
            {
                String fieldName = sqlObject.SourceFileFieldDefinitions[i].Name;
                if (fieldNamesChecked.Contains(fieldName.ToLower()))
                {
                    throw new Exception(String.Format("Error Parsing Field Names - A field named [{0}] has already been defined.",
                        fieldName));
                }
                fieldNamesChecked.Add(fieldName.ToLower());
            }
            // create fast lookup table so we don't have to call for ordinal
            for (int i = 0; i < sqlObject.SourceFileFieldDefinitions.Count; i++)
            {
                // Keys keep their defined case, which makes GetOrdinal exact-case; Dictionary.Add
                // would throw on a repeated key, which the check above already rules out.
                this._sourceFileFieldDefsOrdinals.Add(sqlObject.SourceFileFieldDefinitions[i].Name, i);
            }
            // load field load list if there was one
            if (sqlObject.SourceFileFieldLoadList.Count > 0)
            {
                // start by setting all fields to do not load
                foreach (clsTextFileFieldDefinition fieldDef in sqlObject.SourceFileFieldDefinitions)
                {
                    // An explicit load list replaces the default, in which every field loads;
                    // unlisted fields are still parsed and counted by FieldCount but are left out
                    // of the schema tables.
                    fieldDef.IsLoad = false;
                }
                // mark the ones to load
                int loadCount = 0;
                // Each listed name must match some definition case-insensitively or an exception
                // is thrown; a name listed twice counts twice toward loadCount.
                foreach (String loadFieldName in sqlObject.SourceFileFieldLoadList)
                {
                    Boolean fieldFound = false;
                    foreach (clsTextFileFieldDefinition fieldDef in sqlObject.SourceFileFieldDefinitions)
                    {
                        if (fieldDef.Name.ToLower() == loadFieldName.ToLower())
                        {
                            fieldFound = true;
                            fieldDef.IsLoad = true;
                            loadCount++;
                            break;
                        }
                    }
                    if (!fieldFound)
                    {
                        throw new Exception("All values in src_file_field_load_list must match defined source file field names");
                    }
                }
                if (loadCount == 0)
                {
                    throw new Exception("At least one source file field name must defined if the src_file_field_load_list parameter used");
                }
            }
            // close file and note it is not open
            this._sr.Close();
            this._isStreamReaderOpen = false;
            // re-open and read the file
            this._sr = new System.IO.StreamReader(sqlObject.SourceFileName);
            this._isStreamReaderOpen = true;
            for (int i = 0; i < this._ssmsSqlHeaderLineCount; i++)
            {
                this._sr.ReadLine();
            }
            // Confirms the file has at least SourceFileHeaderRowCount lines after any SSMS block;
            // e.g. a header count of 2 on a file with only one such line returns false.
            for (int i = 0; i < sqlObject.SourceFileHeaderRowCount; i++)
            {
                this._rawLine = this._sr.ReadLine();
                if (this._rawLine == null)
                {
                    this._initializationFailureMessage = "Empty File.";
                    this._sr.Close();
                    this._isStreamReaderOpen = false;
                    return false;
                }
            }
            // The stream is also closed on success, so no file handle is held between
            // InitializeReader and ExecuteReader.
            this._sr.Close();
            this._isStreamReaderOpen = false;
            // initialize was successful
            return true;
        }
        /// <summary>
        /// Only a database read can be cancelled, through the current command's Cancel; for files
        /// this does nothing.
        /// </summary>
        public void CancelReader()
        {
            if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                this._sourceDatabaseCommand.Cancel();
            }
        }
        /// <summary>
        /// Starts the actual read. For a database, it reconnects or reuses the shared
        /// SnowflakeConnection and opens a full data reader. For a file, it reopens the stream and
        /// skips the SSMS block and header rows counted during InitializeReader, returning false
        /// with "Empty File." if the header rows run out. Rows are then pulled with Read.
        /// </summary>
        public Boolean ExecuteReader()
        {
            if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                Boolean isSnowflake = this._sourceDatabaseConnectionString.ToUpper().StartsWith("ODBC.SNOWFLAKE") && this.SnowflakeConnection != null;
                if (isSnowflake)
                {
                    this._sourceDatabaseConnection = this.SnowflakeConnection;
                    if (this._sourceDatabaseConnection.State != ConnectionState.Open)
                    {
                        this._sourceDatabaseConnection.Open();
                    }
                }
                else
                {
                    this._sourceDatabaseConnection = clsDb.GetDbConnection(this._sourceDatabaseConnectionString);
                    this._sourceDatabaseConnection.Open();
                }
                this._sourceDatabaseCommand = this._sourceDatabaseConnection.CreateCommand();
                this._sourceDatabaseCommand.CommandText = this._sourceDatabaseQuery;
                this._sourceDatabaseCommand.CommandTimeout = clsAppSettings.Query_Timeout;
                // Full execution without SchemaOnly; this reader stays open until Close and serves
                // Read, GetValue and the other forwarded members.
                this._sourceDatabaseReader = this._sourceDatabaseCommand.ExecuteReader();
            }
            else
            {
                this._sr = new System.IO.StreamReader(this._sqlObject.SourceFileName);
                this._isStreamReaderOpen = true;
                // Reuses the SSMS line count measured in InitializeReader, so the file must be
                // unchanged between the two calls.
                for (int i = 0; i < this._ssmsSqlHeaderLineCount; i++)
                {
                    this._sr.ReadLine();
                }
                for (int i = 0; i < this._sqlObject.SourceFileHeaderRowCount; i++)
                {
                    this._rawLine = this._sr.ReadLine();
                    if (this._rawLine == null)
                    {
                        this._initializationFailureMessage = "Empty File.";
                        this._sr.Close();
                        this._isStreamReaderOpen = false;
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// True while _rawLine is null, which Read causes at end of file; only the file path
        /// assigns _rawLine.
        /// </summary>
        public Boolean EOF
        {
            get
            {
                return this._rawLine == null;
            }
        }
        /// <summary>
        /// Splits _rawLine into _parsedLine according to the source datastore type; for any other
        /// type, _parsedLine keeps its previous value.
        /// </summary>
        private void ParseLine()
        {
            // called by InitializeReader and Read to parse a raw line
            if (_sqlObject.SourceDatastoreType == DatastoreTypeEnum.TextDelimited)
            {
                // A qualifier equal to default(char) means none, so a plain Split on the separator
                // is used; e.g. "a, b" with ',' gives "a" and " b", and " b" is trimmed to "b"
                // only when SourceFileIsTrimCharValues is set.
                if (_sqlObject.SourceFileTextQualifierChar == default)
                {
                    this._parsedLine = this._rawLine.Split(_sqlObject.SourceFileFieldSeparatorChar);
                    if (_sqlObject.SourceFileIsTrimCharValues)
                    {
                        for (int i = 0; i < this._parsedLine.Length; i++)
                        {
                            this._parsedLine[i] = this._parsedLine[i].Trim();
                        }
                    }
                }
                else
                {
                    // Qualified values are handled by clsAppUtility.ParseDelimitedQualifiedString,
                    // which receives the same separator, qualifier and trim option.
                    _parsedLine = clsAppUtility.ParseDelimitedQualifiedString(this._rawLine,
                        this._sqlObject.SourceFileFieldSeparatorChar, this._sqlObject.SourceFileTextQualifierChar,
                        this._sqlObject.SourceFileIsTrimCharValues);
                }
            }
            else if (_sqlObject.SourceDatastoreType == DatastoreTypeEnum.TextFixedWidth)
            {
                // Fixed-width values come from the definitions, so the array has exactly one entry
                // per definition and matches FieldCount.
                this._parsedLine = new string[_sqlObject.SourceFileFieldDefinitions.Count];
                for (int i = 0; i < _sqlObject.SourceFileFieldDefinitions.Count; i++)
                {
                    // Start is 1-based and every value is trimmed regardless of the trim option;
                    // e.g. Start 3 and Length 5 on "AB12345XYZ" give "12345". A line shorter than
                    // Start-1+Length makes Substring throw ArgumentOutOfRangeException, which Read
                    // rewraps with the line text.
                    this._parsedLine[i] = this._rawLine.Substring(_sqlObject.SourceFileFieldDefinitions[i].Start - 1,
                       _sqlObject.SourceFileFieldDefinitions[i].Length).Trim();
                }
            }
        }

        /// <summary>
        /// Describes loaded columns as rows of name, data type text and nullability text; the file
        /// path builds these rows from the definitions, while the database path converts the schema
        /// table captured at initialization.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            #region nested methods
            #endregion

            if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                #region create data table
                DataTable dtSchema = new DataTable();
                // set up fields
                dtSchema.Columns.Add(SCHEMA_FIELD_COLUMN_NAME, Type.GetType("System.String"));
                dtSchema.Columns.Add(SCHEMA_FIELD_DATA_TYPE_NAME, Type.GetType("System.String"));
                dtSchema.Columns.Add(SCHEMA_FIELD_NULLABILITY, Type.GetType("System.String"));
                #endregion
                #region populate from source list
                dtSchema.BeginLoadData();
                foreach (clsTextFileFieldDefinition fieldDef in this._sqlObject.SourceFileFieldDefinitions)
                {
                    // Fields excluded by the load list are left out, so this table can have fewer
                    // rows than FieldCount, and row positions need not equal field ordinals.
                    if (fieldDef.IsLoad)
                    {
                        // An empty Datatype is shown as "text", and nullability comes from
                        // IsNullable, which defaults to true.
                        dtSchema.Rows.Add(new object[] {
                            fieldDef.Name,
                            (fieldDef.Datatype.Length == 0) ? "text" : fieldDef.Datatype,
                            (fieldDef.IsNullable) ? "null" : "not null"
                        });
                    }
                }
                dtSchema.EndLoadData();
                #endregion
                return dtSchema;
            }
            else if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this.BuildSchemaDataTable(this._sourceDatabaseSchemaTable);
            }
            else
            {
                // Reached when neither InitializeReader overload has run.
                throw new NotImplementedException("GetSchemaTable is not implemented");
            }
        }

        /// <summary>
        /// Converts a provider schema table into rows of name, type, original type and nullability,
        /// one output row per source row. The source must have ColumnName, ColumnSize,
        /// NumericPrecision and NumericScale columns, or the row indexer throws.
        /// </summary>
        public DataTable BuildSchemaDataTable(DataTable dtGetSchemaTable)
        {
            #region create data table
            DataTable dtSchema = new DataTable();
            // set up fields
            dtSchema.Columns.Add(SCHEMA_FIELD_COLUMN_NAME, Type.GetType("System.String"));
            dtSchema.Columns.Add(SCHEMA_FIELD_DATA_TYPE_NAME, Type.GetType("System.String"));
            dtSchema.Columns.Add(SCHEMA_FIELD_DATA_TYPE_NAME_ORIGINAL, Type.GetType("System.String"));
            dtSchema.Columns.Add(SCHEMA_FIELD_NULLABILITY, Type.GetType("System.String"));
            #endregion
            #region populate from schema table
            dtSchema.BeginLoadData();
            for (int i = 0; i < dtGetSchemaTable.Rows.Count; i++)
            {
                string columnName = dtGetSchemaTable.Rows[i][SCHEMA_FIELD_COLUMN_NAME].ToString();
                string columnSize = dtGetSchemaTable.Rows[i][SCHEMA_FIELD_COLUMN_SIZE].ToString();
                string columnPrecision = dtGetSchemaTable.Rows[i][SCHEMA_FIELD_NUMERIC_PRECISION].ToString();
                string columnScale = dtGetSchemaTable.Rows[i][SCHEMA_FIELD_NUMERIC_SCALE].ToString();
                String DataTypeName, DataTypeNameOriginal;
                // When the provider reports a DataTypeName column, its native type name is used
                // after lower-casing; otherwise the CLR type in DataType is used.
                if (dtGetSchemaTable.Columns.Contains(SCHEMA_FIELD_DATA_TYPE_NAME))
                {
                    DataTypeNameOriginal = dtGetSchemaTable.Rows[i][SCHEMA_FIELD_DATA_TYPE_NAME].ToString().ToLower();
                    DataTypeName = DataTypeNameOriginal;
                }
                else
                {
                    // E.g. "System.String" becomes "string" and is then mapped to "text", and
                    // "System.DateTime" becomes "datetime".
                    DataTypeNameOriginal = dtGetSchemaTable.Rows[i][SCHEMA_FIELD_DATA_TYPE].ToString().Replace("System.", String.Empty).ToLower();
                    DataTypeName = DataTypeNameOriginal;
                    if (DataTypeName == "string")
                    {
                        DataTypeName = "text";
                    }
                    // ODBC does not have the same column size definitions as other ADO databases
                    // all other ADO datatabses have datetime column size 3 or 8, ODBC has 23 adn 16
                    if (DataTypeName == "datetime")
                    {
                        // E.g. size 23, precision 23 and scale 3 give "datetime(23 [23,3])".
                        DataTypeName = string.Format("{0}({1} [{2},{3}])", DataTypeName, columnSize, columnPrecision, columnScale);
                    }
                }
                // Size is appended to any name containing char or text, so "varchar" with
                // ColumnSize 50 becomes "varchar(50)"; names containing decimal get precision and
                // scale instead, e.g. "decimal(18,2)".
                if (DataTypeName.Contains("char") || DataTypeName.Contains("text"))
                {
                    DataTypeName = DataTypeName + "(" + columnSize + ")";
                }
                else if (DataTypeName.ToLower().Contains("decimal"))
                {
                    DataTypeName = DataTypeName + "(" + columnPrecision + "," + columnScale + ")";
                }
                // Stays "null" when the provider gives no AllowDBNull column; an AllowDBNull value
                // of false turns it into "not null".
                string nullability = "null";
                // ADO does not include AllowDBNull
                if (dtGetSchemaTable.Columns.Contains(SCHEMA_FIELD_ALLOW_DB_NULL))
                {
                    if (!(Boolean)dtGetSchemaTable.Rows[i][SCHEMA_FIELD_ALLOW_DB_NULL])
                    {
                        nullability = "not null";
                    }
                }
                dtSchema.Rows.Add(new object[] {
                    columnName, DataTypeName, DataTypeNameOriginal, nullability});
            }
            dtSchema.EndLoadData();
            #endregion
            return dtSchema;
        }

        /// <summary>
        /// Profiling schema with ordinal, name and type-name columns; every file field is given the
        /// type "string", while database rows come from the captured schema table.
        /// </summary>
        public DataTable GetDataProfileSchemaTable()
        {
            #region nested methods
            #endregion

            if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                #region create data table
                DataTable dtSchema = new DataTable();
                // set up fields
                dtSchema.Columns.Add(SCHEMA_FIELD_COLUMN_ORDINAL, Type.GetType("System.Int32"));
                dtSchema.Columns.Add(SCHEMA_FIELD_COLUMN_NAME, Type.GetType("System.String"));
                dtSchema.Columns.Add(SCHEMA_FIELD_DATA_TYPE, Type.GetType("System.String"));
                #endregion
                #region populate from source list
                // Counts every definition, loaded or not, so ordinals match the positions GetValue
                // uses; e.g. fields a, b and c with b not loaded give the rows (0, a) and (2, c).
                Int32 sourceFileFieldDefinitionsOrdinal = -1;
                dtSchema.BeginLoadData();
                foreach (clsTextFileFieldDefinition fieldDef in this._sqlObject.SourceFileFieldDefinitions)
                {
                    sourceFileFieldDefinitionsOrdinal++;
                    if (fieldDef.IsLoad)
                    {
                        dtSchema.Rows.Add(new object[] {
                            sourceFileFieldDefinitionsOrdinal,
                            fieldDef.Name,
                            "string"
                        });
                    }
                }
                dtSchema.EndLoadData();
                #endregion
                return dtSchema;
            }
            else if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this.BuildDataProfileDatabaseSchemaTable(this._sourceDatabaseSchemaTable);
            }
            else
            {
                throw new NotImplementedException("GetSchemaTable is not implemented");
            }
        }

        /// <summary>
        /// Copies ordinal and name from a provider schema table and strips a leading "system." from
        /// the lower-cased DataType, so "System.Int32" becomes "int32"; the source must have
        /// ColumnOrdinal, ColumnName and DataType columns.
        /// </summary>
        public DataTable BuildDataProfileDatabaseSchemaTable(DataTable dtGetSchemaTable)
        {
            #region create data table
            DataTable dtSchema = new DataTable();
            // set up fields
            dtSchema.Columns.Add(SCHEMA_FIELD_COLUMN_ORDINAL, Type.GetType("System.Int32"));
            dtSchema.Columns.Add(SCHEMA_FIELD_COLUMN_NAME, Type.GetType("System.String"));
            dtSchema.Columns.Add(SCHEMA_FIELD_DATA_TYPE, Type.GetType("System.String"));
            #endregion
            #region populate from schema table
            dtSchema.BeginLoadData();
            foreach (DataRow dtGetSchemaTableRow in dtGetSchemaTable.Rows)
            {
                String datatype = dtGetSchemaTableRow[SCHEMA_FIELD_DATA_TYPE].ToString().ToLower();
                if (datatype.StartsWith("system."))
                {
                    datatype = datatype.Substring(7);
                }
                dtSchema.Rows.Add(new object[] {
                    dtGetSchemaTableRow[SCHEMA_FIELD_COLUMN_ORDINAL],
                    dtGetSchemaTableRow[SCHEMA_FIELD_COLUMN_NAME],
                    datatype
                });
            }
            dtSchema.EndLoadData();
            #endregion
            return dtSchema;
        }

        #endregion
        #region IDataReader methods
        /// <summary>
        /// Database reads forward to the provider reader. File reads skip ignorable lines and stop
        /// at end of file or after SourceFileMaxLoadRowCount accepted lines. Each accepted line is
        /// then parsed and must yield exactly FieldCount values.
        /// </summary>
        public bool Read()
        {
            if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this._sourceDatabaseReader.Read();
            }
            else if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                // Loops until a line passes every enabled filter or the file ends; each filter
                // tests the trimmed line, so a line of only spaces counts as empty.
                while (true)
                {
                    this._rawLine = this._sr.ReadLine();
                    if (this._rawLine == null)
                    {
                        break;
                    }
                    else
                    {
                        if (this._sqlObject.SourceFileIsIgnoreEmptyLines)
                        {
                            if (this._rawLine.Trim().Length == 0)
                            {
                                continue;
                            }
                        }
                        if (this._sourceFileIsIgnoreLinesMatching)
                        {
                            if (this._regexSourceFileIgnoreLinesMatching.Match(this._rawLine.Trim()).Success)
                            {
                                continue;
                            }
                        }
                        if (this._sqlObject.SourceFileIsIgnoreSsmsRowsAffected)
                        {
                            if (this._regexSourceFileIgnoreSsmsRowsAffected.Match(this._rawLine.Trim()).Success)
                            {
                                continue;
                            }
                        }
                        // if made it here without needing to continue it is a good line, break out of loop
                        break;
                    }
                }
                // At end of file, the stream is closed and disposed and the open flag is cleared,
                // so a later Close does not touch it.
                if (this._rawLine == null)
                {
                    this._sr.Close();
                    this._isStreamReaderOpen = false;
                    this._sr.Dispose();
                    return false;
                }
                else
                {
                    // record successfully read
                    this.RowCount++;
                    // got all the records already
                    if (this.RowCount > this._sqlObject.SourceFileMaxLoadRowCount)
                    {
                        // RowCount already includes this line, so with a maximum of 100 the 101st
                        // accepted line ends the read unparsed and Read returns false.
                        this._sr.Close();
                        this._isStreamReaderOpen = false;
                        this._sr.Dispose();
                        return false;
                    }
                }
                try
                {
                    this.ParseLine();
                    // Delimited lines can yield more or fewer values than there are definitions;
                    // e.g. 4 values against 5 definitions throw here.
                    if (this._parsedLine.Length != this.FieldCount)
                    {
                        throw new Exception(String.Format("Number of parsed fields ({0}) does not equal number of defined fields ({1})",
                            this._parsedLine.Length,
                            this.FieldCount));
                    }
                }
                catch (Exception ex)
                {
                    // The stream is closed before rethrowing. The line number reported is the SSMS
                    // block line count plus RowCount plus one, so 3 block lines and RowCount 5
                    // give 9, and tabs in the shown text appear as {tab}.
                    this._sr.Close();
                    this._isStreamReaderOpen = false;
                    throw new Exception(String.Format("Error parsing file at line {1}: {2}{0}line {1} = [{3}]",
                        Environment.NewLine,
                        this._ssmsSqlHeaderLineCount + this.RowCount + 1,
                        ex.Message,
                        this._rawLine.Replace("\t", "{tab}")));
                }
                return true;
            }
            else
            {
                throw new NotImplementedException("Read is not implemented");
            }
        }
        /// <summary>
        /// For files, this is the number of definitions, including fields excluded by the load
        /// list.
        /// </summary>
        public int FieldCount
        {
            get
            {
                if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
                {
                    return this._sqlObject.SourceFileFieldDefinitions.Count;
                }
                else if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
                {
                    return this._sourceDatabaseReader.FieldCount;
                }
                else
                {
                    throw new NotImplementedException("FieldCount is not implemented");
                }
            }
        }
        /// <summary>
        /// For files, the index is a definition position, and an index out of range throws from the
        /// list.
        /// </summary>
        public String GetName(int i)
        {
            if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                return this._sqlObject.SourceFileFieldDefinitions[i].Name;
            }
            else if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this._sourceDatabaseReader.GetName(i);
            }
            else
            {
                throw new NotImplementedException("GetName is not implemented");
            }
        }
        /// <summary>
        /// File lookups go through the dictionary built at initialization and are exact-case,
        /// unlike the case-insensitive checks used while building it.
        /// </summary>
        public Int32 GetOrdinal(String name)
        {
            if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                return this._sourceFileFieldDefsOrdinals[name];
            }
            else if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this._sourceDatabaseReader.GetOrdinal(name);
            }
            else
            {
                throw new NotImplementedException("GetOrdinal is not implemented");
            }
        }
        /// <summary>
        /// File values: an empty field, a value equal to the file-wide SourceFileNullText, or one
        /// equal to the field's own NullValue gives DBNull. A field with a DateFormat is parsed
        /// with that exact format in the en-US culture and throws if the value does not match. Any
        /// other value is returned as a string.
        /// </summary>
        public object GetValue(int i)
        {
            if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this._sourceDatabaseReader.GetValue(i);
            }
            else if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                // Empty is tested first, so an empty value never reaches the date parse.
                if (this._parsedLine[i].Length == 0)
                {
                    return DBNull.Value;
                }
                else if (this._parsedLine[i] == this._sqlObject.SourceFileNullText)
                {
                    return DBNull.Value;
                }
                else if (this._sqlObject.SourceFileFieldDefinitions[i].IsNullValueDefined)
                {
                    if (this._parsedLine[i] == this._sqlObject.SourceFileFieldDefinitions[i].NullValue)
                    {
                        return DBNull.Value;
                    }
                }
                // Reached only for non-null values; e.g. with DateFormat "dd.MM.yyyy", a value in
                // any other layout throws "invalid datetime" instead of being returned as text.
                if (this._sqlObject.SourceFileFieldDefinitions[i].IsDateFormatDefined)
                {
                    DateTime datetime;
                    if (DateTime.TryParseExact(this._parsedLine[i], this._sqlObject.SourceFileFieldDefinitions[i].DateFormat,
                        this._dateTimeTestCultureInfo, DateTimeStyles.None, out datetime))
                    {
                        return datetime;
                    }
                    else
                    {
                        throw new Exception("invalid datetime");
                    }
                }
                return this._parsedLine[i];
            }
            else
            {
                throw new NotImplementedException("GetValue is not implemented");
            }
        }
        /// <summary>
        /// Unlike GetValue, only the empty and SourceFileNullText checks apply here; a field's
        /// NullValue and DateFormat are not consulted, so values stay strings.
        /// </summary>
        public object this[int i]
        {
            get
            {
                if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
                {
                    if (this._parsedLine[i].Length == 0)
                    {
                        return DBNull.Value;
                    }
                    else if (this._parsedLine[i] == this._sqlObject.SourceFileNullText)
                    {
                        return DBNull.Value;
                    }
                    return this._parsedLine[i];
                }
                else if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
                {
                    return this._sourceDatabaseReader.GetValue(i);
                }
                else
                {
                    throw new NotImplementedException("this[i] is not implemented");
                }
            }
        }
        /// <summary>
        /// Typed date access is forwarded only for databases; file dates come through GetValue when
        /// a DateFormat is defined.
        /// </summary>
        public DateTime GetDateTime(Int32 i)
        {
            if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this._sourceDatabaseReader.GetDateTime(i);
            }
            else
            {
                throw new NotImplementedException("GetDateTime is not implemented");
            }
        }
        /// <summary>
        /// values must have at least FieldCount slots; every field is filled, including those
        /// excluded by the load list, and FieldCount is returned.
        /// </summary>
        public int GetValues(object[] values)
        {
            if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                return this._sourceDatabaseReader.GetValues(values);
            }
            else if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                for (int i = 0; i < this.FieldCount; i++)
                {
                    values[i] = this.GetValue(i);
                }
                return this.FieldCount;
            }
            else
            {
                throw new NotImplementedException("GetValues is not implemented");
            }
        }
        /// <summary>
        /// Dispose only delegates to Close, so a using block releases the stream or the connection
        /// in the same way.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
        /// <summary>
        /// For databases, the connection is closed only when no SnowflakeConnection is set, and the
        /// reader, command and connection references are cleared either way; for files, the stream
        /// is closed only if it is still open.
        /// </summary>
        public void Close()
        {
            if (this._sourceReaderType == DataReaderTypeEnum.DatabaseReader)
            {
                if (this.SnowflakeConnection == null)
                {
                    if (this._sourceDatabaseConnection != null)
                    {
                        if (this._sourceDatabaseConnection.State != ConnectionState.Closed)
                        {
                            this._sourceDatabaseConnection.Close();
                        }
                    }
                }
                this._sourceDatabaseReader = null;
                this._sourceDatabaseCommand = null;
                this._sourceDatabaseConnection = null;

            }
            else if (this._sourceReaderType == DataReaderTypeEnum.FileReader)
            {
                if (this._isStreamReaderOpen)
                {
                    this._sr.Close();
                    this._isStreamReaderOpen = false;
                }
            }
        }
        /// <summary>
        /// Depth, IsClosed, NextResult and RecordsAffected throw for both reader kinds.
        /// </summary>
        public int Depth
        {
            get
            {
                throw new NotImplementedException("Depth is not implemented");
            }
        }
        public Boolean IsClosed
        {
            get
            {
                throw new NotImplementedException("IsClosed is not implemented");
            }
        }
        public Boolean NextResult()
        {
            throw new NotImplementedException("NextResult is not implemented");
        }
        public int RecordsAffected
        {
            get
            {
                throw new NotImplementedException("RecordsAffected is not implemented");
            }
        }
        #endregion
        #region IDataRecord not implemented
        /// <summary>
        /// The typed getters, IsDBNull and the name indexer below throw NotImplementedException on
        /// every call; values are read through GetValue, GetValues, the int indexer or, for
        /// databases, GetDateTime.
        /// </summary>
        public bool GetBoolean(int i)
        {
            throw new NotImplementedException("GetBoolean is not implemented");
        }
        public byte GetByte(int i)
        {
            throw new NotImplementedException("GetByte is not implemented");
        }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetBytes is not implemented");
        }
        public char GetChar(int i)
        {
            throw new NotImplementedException("GetChar is not implemented");
        }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetChars is not implemented");
        }
        public IDataReader GetData(int i)
        {
            throw new NotImplementedException("GetData is not implemented");
        }
        public string GetDataTypeName(int i)
        {
            throw new NotImplementedException("GetDataTypeName is not implemented");
        }
        public decimal GetDecimal(int i)
        {
            throw new NotImplementedException("GetDecimal is not implemented");
        }
        public double GetDouble(int i)
        {
            throw new NotImplementedException("GetDouble is not implemented");
        }
        public Type GetFieldType(int i)
        {
            throw new NotImplementedException("GetFieldType is not implemented");
        }
        public float GetFloat(int i)
        {
            throw new NotImplementedException("GetFloat is not implemented");
        }
        public Guid GetGuid(int i)
        {
            throw new NotImplementedException("GetGuid is not implemented");
        }
        public short GetInt16(int i)
        {
            throw new NotImplementedException("GetInt16 is not implemented");
        }
        public int GetInt32(int i)
        {
            throw new NotImplementedException("GetInt32 is not implemented");
        }
        public long GetInt64(int i)
        {
            throw new NotImplementedException("GetInt64 is not implemented");
        }
        public string GetString(int i)
        {
            throw new NotImplementedException("GetString is not implemented");
        }
        public bool IsDBNull(int i)
        {
            throw new NotImplementedException("IsDBNull is not implemented");
        }
        public Object this[String name]
        {
            get
            {
                throw new NotImplementedException("this[name] is not implemented");
            }
        }
        #endregion
    }
}
