/*
 * Holds the source-file settings for a file reader. The defaults describe a comma-delimited file
 * with no header row, no trimming, no skipped lines, no row limit and empty null text. Callers
 * fill it with an object initializer and pass it to InitializeReader.
 */
using System;
using System.Collections.Generic;
using DaldaTra.DataReader;

namespace DaldaTra.SQL
{
    public class clsSQLObject
    {
        // the source-file settings that clsDataReader reads
        public String SourceFileName { get; set; }
        public DatastoreTypeEnum SourceDatastoreType { get; set; } = DatastoreTypeEnum.TextDelimited;
        /// <summary>
        /// The tests fill this list for fixed-width layouts and for typed delimited fields.
        /// </summary>
        public List<clsTextFileFieldDefinition> SourceFileFieldDefinitions { get; set; } = new List<clsTextFileFieldDefinition>();
        public List<String> SourceFileFieldLoadList { get; set; } = new List<String>();
        public Int32 SourceFileHeaderRowCount { get; set; } = 0;
        public Char SourceFileFieldSeparatorChar { get; set; } = ',';
        public Char SourceFileTextQualifierChar { get; set; } = default;
        public Boolean SourceFileIsTrimCharValues { get; set; } = false;
        public Boolean SourceFileIsIgnoreEmptyLines { get; set; } = false;
        public String SourceFileIgnoreLinesMatching { get; set; } = String.Empty;
        public Boolean SourceFileIsIgnoreSsmsBlock { get; set; } = false;
        public Boolean SourceFileIsIgnoreSsmsRowsAffected { get; set; } = false;
        /// <summary>
        /// Int64.MaxValue leaves the count unbounded. The tests set 3 and expect exactly three data
        /// rows.
        /// </summary>
        public Int64 SourceFileMaxLoadRowCount { get; set; } = Int64.MaxValue;
        public String SourceFileNullText { get; set; } = String.Empty;
    }
}
