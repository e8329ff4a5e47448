using System;

namespace SRODL.Exceptions.DAL
{
    /// <summary>
    /// Thrown when no message text is found for an error code.
    /// </summary>
    public class ErrorCodeMessageNotFoundException : Exception
    {
        public ErrorCodeMessageNotFoundException(string message)
            : base(message)
        {
        }
    }
}
