using System;

namespace SRODL.Exceptions.DAL
{
    /// <summary>
    /// Thrown when the connection to the database cannot be established.
    /// </summary>
    public class CannotConnectException : Exception
    {
        public CannotConnectException()
            : base("Cannot connect to the database")
        {
        }

        public CannotConnectException(Exception inner)
            : base("Cannot connect to the database", inner)
        {
        }
    }
}
