using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for the commands of configuration lists.
    /// </summary>
    public interface IDALConfiguracaoComando
    {
        ArrayList GetConfiguracaoComandoByConfigID(int ListaID, int ProtocoloID);
        void SafeInsertWithParameters(List<IConfiguracaoParametro> parameters);
        void SafeUpdateWithParameters(List<IConfiguracaoParametro> parameters);
    }
}
