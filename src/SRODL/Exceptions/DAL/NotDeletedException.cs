using System;

namespace SRODL.Exceptions.DAL
{
    /// <summary>
    /// Thrown when the database did not report a row of the named entity as deleted.
    /// </summary>
    public class NotDeletedException : Exception
    {
        public NotDeletedException(string entity)
            : base(entity + " was not deleted")
        {
            Entity = entity;
        }

        public string Entity { get; set; }
    }
}
