using System.Collections;

using SRODL.ClassDefinition;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for the parameter values of configuration lists.
    /// </summary>
    public interface IDALConfiguracaoParametro
    {
        ArrayList GetConfiguracaoParametrosByComandoID(int ComandoID, int ProtocoloID, int ListaID);
        IConfiguracaoParametro GetConfiguracaoParametroByID(int ListaID, int ComandoID, int ProtocoloID, int ParametroID);
    }
}
