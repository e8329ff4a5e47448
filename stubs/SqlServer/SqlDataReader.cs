// SQL Server stand-in: reads the rows a command produced, as the CLR types SQL Server hands back. The rows
// are read to the end when the command runs, so no SQLite statement stays open and another connection can
// write while this reader is in use.
using System.Collections.Generic;
using System.Globalization;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader
    {
        private readonly ResultSet set;
        private int row = -1;

        internal SqlDataReader(List<ResultSet> sets)
        {
            set = sets.Count > 0 ? sets[0] : new ResultSet(new string[0], new bool[0], new List<object[]>());
        }

        public object this[string name] => Current[GetOrdinal(name)];

        private object[] Current
        {
            get
            {
                if (row < 0 || row >= set.Rows.Count)
                    throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return set.Rows[row];
            }
        }

        public bool Read()
        {
            if (row < set.Rows.Count) row++;
            return row < set.Rows.Count;
        }

        public void Close()
        {
            row = set.Rows.Count;
        }

        public int GetOrdinal(string name)
        {
            for (int i = 0; i < set.Names.Length; i++)
                if (string.Equals(set.Names[i], name, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new IndexOutOfRangeException(name);
        }

        public bool IsDBNull(int i) => Current[i] is DBNull;

        public int GetInt32(int i) => Value<int>(i, v => Convert.ToInt32(v, CultureInfo.InvariantCulture));

        public short GetInt16(int i) => Value<short>(i, v => Convert.ToInt16(v, CultureInfo.InvariantCulture));

        public float GetFloat(int i) => Value<float>(i, v => Convert.ToSingle(v, CultureInfo.InvariantCulture));

        public double GetDouble(int i) => Value<double>(i, v => Convert.ToDouble(v, CultureInfo.InvariantCulture));

        public bool GetBoolean(int i) => Value<bool>(i, v => Convert.ToBoolean(v, CultureInfo.InvariantCulture));

        public string GetString(int i) => Value<string>(i, v => Convert.ToString(v, CultureInfo.InvariantCulture));

        public DateTime GetDateTime(int i) => Value<DateTime>(i, SqlValues.ToDateTime);

        /// <summary>
        /// A column of a declared type must hold exactly the asked type, as SqlClient demands; the
        /// value of an expression, which SQLite leaves untyped, is converted.
        /// </summary>
        private T Value<T>(int i, Func<object, T> convert)
        {
            object value = Current[i];
            if (value is DBNull)
                throw new System.Data.SqlTypes.SqlNullValueException("Data is Null. This method or property cannot be called on Null values.");
            if (value is T typed) return typed;
            if (set.Typed[i])
                throw new InvalidCastException("Unable to cast object of type '" + value.GetType() + "' to type '" + typeof(T) + "'.");
            return convert(value);
        }
    }
}
