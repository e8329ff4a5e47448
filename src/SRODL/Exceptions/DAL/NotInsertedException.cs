using System;

namespace SRODL.Exceptions.DAL
{
    /// <summary>
    /// Thrown when the database did not report a row of the named entity as inserted.
    /// </summary>
    public class NotInsertedException : Exception
    {
        public NotInsertedException(string entity)
            : base(entity + " was not inserted")
        {
            Entity = entity;
        }

        public string Entity { get; set; }
    }
}
