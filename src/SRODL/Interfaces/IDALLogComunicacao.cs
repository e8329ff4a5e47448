/*
 * Declares race- and stage-scoped communication-log reads and extends IDALStructure. The list
 * reads take an ID and a line count, and can be filtered by command type and by success. Two int
 * queries return a last ID.
 */
using System.Collections;

using SRODL.Enums;
using TELNELIO;

namespace SRODL.Interfaces
{
    /// <summary>
    /// Data access for the communication log.
    /// </summary>
    public interface IDALLogComunicacao : IDALStructure
    {
        ArrayList GetLogComunicacaoByLastIDs(int provaID, int etapaID, int actualID, int numLinhas);
        int GetLastIDLogComunicacao(int provaID, int etapaID);
        ArrayList GetLogComunicacaoByTipo(int provaID, int etapaID, int actualID, int numLinhas, TipoComandoEnum tipoComunicacao);
        int GetLastIDLogComunicacaoByTipo(int provaID, int etapaID, TipoComandoEnum tipoComando);
        ArrayList GetLogComunicacaoByTipoSucesso(int provaID, int etapaID, int actualID, int numLinhas, bool sucesso, TipoComandoEnum tipoComunicacao);
    }
}
