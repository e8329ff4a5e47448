// SQL Server stand-in: command parameters, bound by name without regard to case.
using System.Collections.Generic;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        internal string ParameterName { get; }

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public object Value { get; set; }
    }

    public sealed class SqlParameterCollection
    {
        private readonly List<SqlParameter> items = new List<SqlParameter>();

        internal IEnumerable<SqlParameter> Items => items;

        public SqlParameter this[string parameterName]
        {
            get
            {
                foreach (SqlParameter p in items)
                    if (string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase))
                        return p;
                throw new IndexOutOfRangeException("An SqlParameter with ParameterName '" + parameterName + "' is not contained by this SqlParameterCollection.");
            }
        }

        /// <summary>
        /// No check for a null or an already added parameter, whereas SqlClient throws in both
        /// cases.
        /// </summary>
        public SqlParameter Add(SqlParameter parameter)
        {
            items.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Ignores the type, unlike SqlClient, which sets SqlDbType from it.
        /// </summary>
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
        {
            return Add(new SqlParameter(parameterName, null));
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlParameter(parameterName, value));
        }
    }
}
