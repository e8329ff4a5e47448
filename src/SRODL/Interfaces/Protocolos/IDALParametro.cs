using System.Collections;

using SRODL.ClassDefinition.Protocolos;

namespace SRODL.Interfaces.Protocolos
{
    /// <summary>
    /// Data access for protocol command parameters.
    /// </summary>
    public interface IDALParametro
    {
        ArrayList GetParametrosByComando(int protocoloID, int comandoID);
        IParametro GetParametroByID(int ProtocoloID, int ComandoID, int ParametroID);
    }
}
