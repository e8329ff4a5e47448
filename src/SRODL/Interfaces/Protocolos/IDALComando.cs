/*
 * Declares protocol command access: an insert driven by a list of parameters, ArrayList listings
 * by protocol and by command type, and a lookup that needs both command and protocol IDs.
 */
using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition.Protocolos;
using SRODL.Enums;

namespace SRODL.Interfaces.Protocolos
{
    /// <summary>
    /// Data access for protocol commands.
    /// </summary>
    public interface IDALComando
    {
        void InsertWithParameters(List<IParametro> parametros);
        ArrayList GetComandosByProtocolo(int protocoloID);
        ArrayList GetComandosByTipo(int protocoloID, TipoComandoEnum tipoComandoID);
        IComando GetComandoByID(int ComandoID, int ProtocoloID);
    }
}
