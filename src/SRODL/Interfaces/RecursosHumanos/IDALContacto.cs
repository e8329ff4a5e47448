using System.Collections;

using TELNELIO;

namespace SRODL.Interfaces.RecursosHumanos
{
    /// <summary>
    /// Data access for contact details.
    /// </summary>
    public interface IDALContacto : IDALStructure
    {
        ArrayList GetContactosByPessoaID(int pessoaID);
    }
}
