/*
 * File-reader tests. Each writes text to a temp file, sets clsSQLObject options and asserts what
 * the reader returns. They cover delimited and fixed-width layouts, header and generated names,
 * null text, skipped lines, row limits, field load lists and date formats. They also check
 * initialization failures, exceptions for bad definitions and the line-numbered error for a wrong
 * field count.
 */
using System;
using System.IO;
using DaldaTra.DataReader;
using DaldaTra.SQL;
using Xunit;

namespace DaldaTra.Tests
{
    public class FileReaderTests
    {
        private static clsSQLObject SqlObject(String text)
        {
            // Each call writes to a new temp file and returns settings that keep every default
            // except the file name.
            String fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);
            return new clsSQLObject { SourceFileName = fileName };
        }

        private static clsDataReader ExecutedReader(clsSQLObject sqlObject)
        {
            clsDataReader reader = new clsDataReader();
            Assert.True(reader.InitializeReader(sqlObject));
            // Both steps are asserted, so callers start before the first data row.
            Assert.True(reader.ExecuteReader());
            return reader;
        }

        [Fact]
        public void DelimitedFileReadsHeaderNamesQualifiedValuesAndNulls()
        {
            // The header trims to id, name and note. "Smith, J" keeps its comma and `""` becomes
            // one quote. In row two, both the empty field and the text NULL are expected to read
            // as DBNull.
            clsSQLObject sqlObject = SqlObject("id, name ,note\n1, \"Smith, J\" ,\"say \"\"hi\"\"\"\n2,,NULL\n");
            sqlObject.SourceFileHeaderRowCount = 1;
            sqlObject.SourceFileTextQualifierChar = '"';
            sqlObject.SourceFileIsTrimCharValues = true;
            sqlObject.SourceFileNullText = "NULL";
            clsDataReader reader = ExecutedReader(sqlObject);
            Assert.Equal(3, reader.FieldCount);
            Assert.Equal("name", reader.GetName(1));
            Assert.Equal(2, reader.GetOrdinal("note"));
            Assert.True(reader.Read());
            Object[] values = new Object[3];
            reader.GetValues(values);
            Assert.Equal(new Object[] { "1", "Smith, J", "say \"hi\"" }, values);
            Assert.True(reader.Read());
            Assert.Equal("2", reader[0]);
            Assert.Equal(DBNull.Value, reader.GetValue(1));
            Assert.Equal(DBNull.Value, reader.GetValue(2));
            Assert.False(reader.Read());
            Assert.True(reader.EOF);
            // RowCount counts the two data rows, not the header.
            Assert.Equal(2, reader.RowCount);
            reader.Close();

            // Without a header row, names are generated as field_01, field_02 and so on, and the
            // first line is data.
            reader = ExecutedReader(SqlObject("a,b\nc,d\n"));
            Assert.Equal("field_01", reader.GetName(0));
            Assert.Equal("field_02", reader.GetName(1));
            Assert.True(reader.Read());
            Assert.Equal("a", reader.GetValue(0));
        }

        [Fact]
        public void FixedWidthFileReadsTrimmedFieldsFromDefinitions()
        {
            // Each definition uses a 1-based start and a length in parentheses: positions 1-3 give
            // "001", 4-13 give "Alice" padded to ten characters, and 14-17 give "2024".
            clsSQLObject sqlObject = SqlObject("001Alice     2024\n002Bob       2023\n");
            sqlObject.SourceDatastoreType = DatastoreTypeEnum.TextFixedWidth;
            // Spaces around the definition parts are tolerated, as " 4(10) : name : text" shows.
            foreach (String definition in new String[] { "1(3):id:int", " 4(10) : name : text", "14(4):year:int" })
            {
                sqlObject.SourceFileFieldDefinitions.Add(new clsTextFileFieldDefinition(definition, true));
            }
            clsDataReader reader = ExecutedReader(sqlObject);
            Assert.True(reader.Read());
            // The int-typed fields are still expected as strings, such as "001".
            Assert.Equal(new Object[] { "001", "Alice", "2024" }, new Object[] { reader.GetValue(0), reader.GetValue(1), reader.GetValue(2) });
            Assert.True(reader.Read());
            Assert.Equal("Bob", reader.GetValue(reader.GetOrdinal("name")));
            Assert.False(reader.Read());
        }

        [Fact]
        public void SsmsOutputSkipsCommentBlockRowsAffectedEmptyAndMatchingLinesUpToMaxRowsAndLoadsListedFields()
        {
            // The comment block and its three lines are skipped. The header is "id,name,city", the
            // dash line matches "^-+,", and the blank line and "(2 rows affected)" are dropped.
            // The limit of 3 then stops before row 4, giving ids "123".
            clsSQLObject sqlObject = SqlObject("/*-----\nselect id, name, city from t\n-----*/\nid,name,city\n--,----,----\n1,Ann,Oslo\n\n(2 rows affected)\n2,Bob,Rome\n3,Cy,Bonn\n4,Di,Pisa\n");
            sqlObject.SourceFileIsIgnoreSsmsBlock = true;
            sqlObject.SourceFileIsIgnoreSsmsRowsAffected = true;
            sqlObject.SourceFileIsIgnoreEmptyLines = true;
            sqlObject.SourceFileIgnoreLinesMatching = "^-+,";
            sqlObject.SourceFileHeaderRowCount = 1;
            sqlObject.SourceFileMaxLoadRowCount = 3;
            // "NAME" matches "name" regardless of case, and the schema keeps file order (id, then
            // name), not list order.
            sqlObject.SourceFileFieldLoadList.AddRange(new String[] { "NAME", "id" });
            clsDataReader reader = ExecutedReader(sqlObject);
            System.Data.DataTable schema = reader.GetSchemaTable();
            // Each schema row holds name, type and nullability, and undefined delimited fields are
            // typed "text".
            Assert.Equal(new Object[] { "id", "text", "null" }, schema.Rows[0].ItemArray);
            Assert.Equal(new Object[] { "name", "text", "null" }, schema.Rows[1].ItemArray);
            Assert.Equal(2, schema.Rows.Count);
            Assert.Equal(new Object[] { 1, "name", "string" }, reader.GetDataProfileSchemaTable().Rows[1].ItemArray);
            String ids = String.Empty;
            while (reader.Read())
            {
                ids += reader.GetValue(0);
            }
            Assert.Equal("123", ids);
        }

        [Fact]
        public void FieldNullValueAndDateFormatTypeValues()
        {
            clsSQLObject sqlObject = SqlObject("1,2001-02-03\n2,n/a\n3,03/02/2001\n");
            sqlObject.SourceFileFieldDefinitions.Add(new clsTextFileFieldDefinition("id:int", false));
            // NullValue and DateFormat apply to this field only: "n/a" reads as DBNull and
            // "2001-02-03" parses with the format.
            sqlObject.SourceFileFieldDefinitions.Add(new clsTextFileFieldDefinition("born:datetime", false) { DateFormat = "yyyy-MM-dd", NullValue = "n/a" });
            clsDataReader reader = ExecutedReader(sqlObject);
            Assert.True(reader.Read());
            Assert.Equal(new DateTime(2001, 2, 3), reader.GetValue(1));
            Assert.True(reader.Read());
            Assert.Equal(DBNull.Value, reader.GetValue(1));
            Assert.True(reader.Read());
            // Read still returns true for "03/02/2001"; only GetValue throws, because the value
            // does not fit the format.
            Assert.Throws<Exception>(() => reader.GetValue(1));
        }

        [Fact]
        public void InitializeReaderReturnsFalseForAnEmptyFileAndAnUnterminatedSsmsBlock()
        {
            clsDataReader reader = new clsDataReader();
            // Initialization failures return false and set a message rather than throwing.
            Assert.False(reader.InitializeReader(SqlObject(String.Empty)));
            Assert.Equal("Empty File.", reader.InitializationFailureMessage);
            clsSQLObject sqlObject = SqlObject("/*-----\nselect 1\n");
            sqlObject.SourceFileIsIgnoreSsmsBlock = true;
            reader = new clsDataReader();
            Assert.False(reader.InitializeReader(sqlObject));
            Assert.Equal("Unterminated SSMS SQL header comment block", reader.InitializationFailureMessage);
        }

        [Fact]
        public void BadFieldDefinitionsThrow()
        {
            // The names "a" and "A" count as duplicates regardless of case, and InitializeReader
            // throws instead of returning false.
            clsSQLObject sqlObject = SqlObject("a,b,A\n1,2,3\n");
            sqlObject.SourceFileHeaderRowCount = 1;
            Assert.Contains("[A] has already been defined", Assert.Throws<Exception>(() => new clsDataReader().InitializeReader(sqlObject)).Message);
            sqlObject = SqlObject("a,b\n1,2\n");
            sqlObject.SourceFileHeaderRowCount = 1;
            sqlObject.SourceFileFieldLoadList.Add("c");
            Assert.Contains("must match defined source file field names", Assert.Throws<Exception>(() => new clsDataReader().InitializeReader(sqlObject)).Message);
            // A dash range is not accepted as a position; only the start(length) form is.
            Assert.Throws<Exception>(() => new clsTextFileFieldDefinition("1-3:id:int", true));
        }

        [Fact]
        public void ReadThrowsNamingTheLineWithTheWrongNumberOfFields()
        {
            clsSQLObject sqlObject = SqlObject("a,b\n1,2\n1,2,3\n");
            sqlObject.SourceFileHeaderRowCount = 1;
            clsDataReader reader = ExecutedReader(sqlObject);
            Assert.True(reader.Read());
            Exception ex = Assert.Throws<Exception>(() => reader.Read());
            Assert.Contains("at line 3: Number of parsed fields (3) does not equal number of defined fields (2)", ex.Message);
        }
    }
}
