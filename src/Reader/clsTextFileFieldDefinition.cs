/*
 * Parses one text-file field definition string into a name, a type and, for fixed-width files, a
 * 1-based start and a length. It also holds per-field load, nullability, null-marker and
 * date-format settings that clsDataReader reads while parsing and converting values.
 */
using System;
using System.Text.RegularExpressions;

namespace DaldaTra.DataReader
{
    public class clsTextFileFieldDefinition
    {
        private Boolean _isFixedWidth;
        private Int32 _start;
        private Int32 _length;
        private String _definition = String.Empty;
        /// <summary>
        /// Defaults: every field loads and is nullable; a null _nullValue means no per-field null
        /// marker, while an empty string would count as one, and an empty _dateFormat leaves values
        /// as text.
        /// </summary>
        private Boolean _isLoad = true;
        private String _name = String.Empty;
        private String _datatype = String.Empty;
        private Boolean _isNullable = true;
        private String _nullValue = null;
        private String _dateFormat = String.Empty;
        public clsTextFileFieldDefinition(String definition, Boolean isFixedWidth)
        {
            this._definition = definition;
            this._isFixedWidth = isFixedWidth;
            // Splitting on ':' means a name or type containing a colon yields too many parts and
            // is rejected; parts are trimmed, so " id : int " is accepted.
            String[] defParts = this._definition.Split(':');
            // ok to have spaces around start:length:name // length:name
            for (int i = 0; i < defParts.Length; i++)
            {
                defParts[i] = defParts[i].Trim();
            }
            if (isFixedWidth)
            {
                // Fixed-width form is "start(length):name:type"; e.g. "10(4):code:text" gives
                // start 10, length 4, name code and type text. Only digits are allowed, and digits
                // too large for Int32 make Int32.Parse throw OverflowException.
                Regex regexStartLength = new Regex(@"^\d+\(\d+\)$");
                if (defParts.Length != 3 || !regexStartLength.Match(defParts[0]).Success)
                {
                    throw new Exception("Invalid fixed-width field definition: '" + definition + "' Should be: 'start(length):name:type'");
                }
                Int32 iStart = defParts[0].IndexOf('(');
                Int32 iEnd = defParts[0].IndexOf(')');
                this._start = Int32.Parse(defParts[0].Substring(0, iStart));
                this._length = Int32.Parse(defParts[0].Substring((iStart + 1), (iEnd - iStart - 1)));
                this._name = defParts[1];
                this._datatype = defParts[2];
            }
            else
            {
                // Delimited form is "name:type"; the type may be empty, as in "id:", which the
                // schema table later shows as text.
                if (defParts.Length != 2)
                {
                    throw new Exception("Invalid delimited field definition: '" + definition + "' Should be: 'name:type'");
                }
                this._name = defParts[0];
                this._datatype = defParts[1];
            }
        }
        public String Definition
        {
            get { return this._definition; }
        }
        public Boolean IsFixedWidth
        {
            get { return this._isFixedWidth; }
        }
        public Boolean IsLoad
        {
            get { return this._isLoad; }
            set { this._isLoad = value; }
        }
        public String Name
        {
            get { return this._name; }
        }
        public Int32 Start
        {
            get { return this._start; }
        }
        public Int32 Length
        {
            get { return this._length; }
        }
        public String Datatype
        {
            get { return this._datatype; }
        }
        public Boolean IsNullable
        {
            get { return this._isNullable; }
            set { this._isNullable = value; }
        }
        public String NullValue
        {
            get { return this._nullValue; }
            set { this._nullValue = value; }
        }
        public Boolean IsNullValueDefined
        {
            get { return this._nullValue != null; }
        }
        public String DateFormat
        {
            get { return this._dateFormat; }
            set { this._dateFormat = value; }
        }
        public Boolean IsDateFormatDefined
        {
            get { return this._dateFormat.Length > 0; }
        }
    }
}
