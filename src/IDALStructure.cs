using System.Collections;

namespace TELNELIO
{
    /// <summary>
    /// The basic operations of a DAL class: insert, delete and update its object, and list all objects.
    /// </summary>
    public interface IDALStructure
    {
        void Insert();
        void Delete();
        void Update();
        ArrayList GetAllObjects();
    }
}
