// SQL Server stand-in: the exception SQL Server raises, with its error number, for a failing statement.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(int number, string message, Exception inner = null)
            : base(message, inner)
        {
            Number = number;
        }

        /// <summary>The SQL Server error number (2627 duplicate key, 547 foreign key, ...).</summary>
        public int Number { get; }
    }
}
