/*
 * Reads route limitations as an ArrayList by race and vehicle, and updates them from a typed list
 * given race and stage IDs.
 */
using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition.Provas;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for route limitations.
    /// </summary>
    public interface IDALLimitacaoRota
    {
        ArrayList GetLimitacaoRotaByVeiculoID(int provaID, int veiculoID);
        void Update(List<ILimitacaoRota> nova, int provaID, int etapaID);
    }
}
