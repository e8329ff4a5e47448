namespace TELNELIO.Utils
{
    using System;
    using System.Text;
    using System.Data.SqlClient;

    /// <summary>
    /// This object is used to create an easy to use object from SqlDataReader that returns default values
    /// </summary>
    public sealed class SmartDataReader
    {
        /// <summary>
        /// Returned by both GetDateTime overloads when the column is NULL, so callers test for
        /// DateTime.MinValue to detect a missing date.
        /// </summary>
        private DateTime defaultDate =
            DateTime.MinValue;

        /// <summary>
        /// Read and IsDBNull go straight to this reader, so whoever creates the wrapper decides
        /// when the reader is closed.
        /// </summary>
        private SqlDataReader reader;

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="reader">reader</param>
        public SmartDataReader(SqlDataReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Get the value of the collumn if its an integer
        /// </summary>
        /// <param name="column">string</param>
        /// <returns>integer</returns>
        public int GetInt32(string column)
        {
            // NULL becomes int.MinValue, so a stored int.MinValue cannot be told apart from NULL.
            // The unboxing cast needs an int column; a smallint or bigint column throws
            // InvalidCastException.
            int result = (reader.IsDBNull(reader.GetOrdinal(column))) ? 
                int.MinValue : (int)reader[column];

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its an integer
        /// </summary>
        /// <param name="column">integer</param>
        /// <returns>integer</returns>
        public int GetInt32(int column)
        {
            // Uses the typed getter, so the column must be SQL int. The name-based overload shares
            // the same NULL sentinel.
            int result = (reader.IsDBNull(column)) ? 
                int.MinValue : reader.GetInt32(column);

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a short
        /// </summary>
        /// <param name="column">string</param>
        /// <returns>short</returns>
        public short GetInt16(string column)
        {
            // NULL becomes short.MinValue. The unboxing cast needs a smallint column, otherwise it
            // throws InvalidCastException.
            short result = (reader.IsDBNull(reader.GetOrdinal(column))) ? 
                short.MinValue : (short)reader[column];

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a short
        /// </summary>
        /// <param name="column">integer</param>
        /// <returns>short</returns>
        public short GetInt16(int column)
        {
            short result = (reader.IsDBNull(column)) ? 
                short.MinValue : reader.GetInt16(column);

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a float
        /// </summary>
        /// <param name="column">string</param>
        /// <returns>float</returns>
        public float GetFloat(string column)
        {
            // Goes through ToString and float.Parse, so any numeric column type is accepted, such
            // as decimal or float. Parsing uses the current culture, so the decimal separator
            // depends on the thread's culture. NULL becomes float.MinValue.
            float result = (reader.IsDBNull(reader.GetOrdinal(column))) ? 
                float.MinValue : float.Parse(reader[column].ToString());

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a float
        /// </summary>
        /// <param name="column">integer</param>
        /// <returns>float</returns>
        public float GetFloat(int column)
        {
            // The typed getter needs a SQL real column, unlike the name-based overload, which
            // parses text.
            float result = (reader.IsDBNull(column)) ? float.MinValue : reader.GetFloat(column);

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a double
        /// </summary>
        /// <param name="column">string</param>
        /// <returns>double</returns>
        public double GetDouble(string column)
        {
            // Parses the text form with the current culture, so decimal, real and float columns
            // all work. NULL becomes double.MinValue.
            double result = (reader.IsDBNull(reader.GetOrdinal(column))) ?
                double.MinValue : double.Parse(reader[column].ToString());

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a double
        /// </summary>
        /// <param name="column">integer</param>
        /// <returns>double</returns>
        public double GetDouble(int column)
        {
            // The typed getter needs a SQL float column, unlike the name-based overload.
            double result = (reader.IsDBNull(column)) ? double.MinValue : reader.GetDouble(column);

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a boolean
        /// </summary>
        /// <param name="column">string</param>
        /// <returns>boolean</returns>
        public bool GetBoolean(string column)
        {
            // NULL gives false, so a missing value reads the same as a stored false. The
            // short-circuit keeps the cast from running on DBNull.
            bool result = (!reader.IsDBNull(reader.GetOrdinal(column))) && ((bool)reader[column]);

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a boolean
        /// </summary>
        /// <param name="column">integer</param>
        /// <returns>boolean</returns>
        public bool GetBoolean(int column)
        {
            // NULL and false give the same result here too.
            bool result = (!reader.IsDBNull(column)) && (reader.GetBoolean(column));

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a string
        /// </summary>
        /// <param name="column">string</param>
        /// <returns>string</returns>
        public string GetString(string column)
        {
            // NULL becomes an empty string, and any column type is turned into its text form.
            string result = (reader.IsDBNull(reader.GetOrdinal(column))) ?
                "" : reader[column].ToString();

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a string
        /// </summary>
        /// <param name="column">integer</param>
        /// <returns>string</returns>
        public string GetString(int column)
        {
            // GetString needs a character column, whereas the name-based overload accepts any
            // type.
            string result = (reader.IsDBNull(column)) ? "" : reader.GetString(column);

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a datetime
        /// </summary>
        /// <param name="column">string</param>
        /// <returns>datetime</returns>
        public DateTime GetDateTime(string column)
        {
            // The unboxing cast needs a date/time column that maps to DateTime. NULL gives
            // defaultDate.
            DateTime result = (reader.IsDBNull(reader.GetOrdinal(column))) ? 
                defaultDate : (DateTime)reader[column];

            return result;
        }

        /// <summary>
        /// Get the value of the collumn if its a datetime
        /// </summary>
        /// <param name="column">integer</param>
        /// <returns>datetime</returns>
        public DateTime GetDateTime(int column)
        {
            DateTime result = (reader.IsDBNull(column)) ? defaultDate : reader.GetDateTime(column);

            return result;
        }

        /// <summary>
        /// Read the next row of the datareader
        /// </summary>
        /// <returns>True if the row was read false if it couldnt read more causing the end of the cycle</returns>
        public bool Read()
        {
            // Returns false once the rows run out, which ends the callers' while loops.
            return this.reader.Read();
        }
    }
}
