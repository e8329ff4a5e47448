using System.Collections.Generic;

using SRODL.ClassDefinition.Rotas;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for simulated positions received by SMS.
    /// </summary>
    public interface IDALRotaSMSSimul
    {
        Dictionary<int, IRotaSMS> ObterUltimasPosicoes(int numRows);
        int GetSafetyBoxIDFromSender(int provaID, string sender);
        int GetVeiculoIDFromSafetyBox(int provaID, int safetyBox);
        void DeleteFromRotaSMSandRotaSMSSimul(int prova);
    }
}
