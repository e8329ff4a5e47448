using System.Collections;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for the roles of people in races.
    /// </summary>
    public interface IDALFuncaoProva
    {
        ArrayList GetFuncaoProvaByProvaID(int provaID);
    }
}
