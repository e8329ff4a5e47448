using System;

namespace SRODL.Exceptions.DAL
{
    /// <summary>
    /// Thrown when the database did not report a row of the named entity as updated.
    /// </summary>
    public class NotUpdatedException : Exception
    {
        public NotUpdatedException(string entity)
            : base(entity + " was not updated")
        {
            Entity = entity;
        }

        public string Entity { get; set; }
    }
}
