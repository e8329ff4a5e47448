using System.Collections;

using SRODL.ClassDefinition;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for protocol alert types.
    /// </summary>
    public interface IDALAlertas
    {
        ArrayList GetAlertasByProtocoloID(int ProtocoloID);
        IAlertas GetAlertasByID(int ProtocoloID, string Valor);
    }
}
