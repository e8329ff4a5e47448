using System;

namespace SRODL.Exceptions.DAL
{
    /// <summary>
    /// Thrown when the database reports an error; carries the SQL Server error number.
    /// </summary>
    public class DBMessage : Exception
    {
        public DBMessage(int number)
            : base("Database error " + number)
        {
            Number = number;
        }

        public int Number { get; set; }
    }
}
