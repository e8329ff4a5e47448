/*
 * Declares safety box data access: a lookup by ID, an insert and an update both driven by a list
 * of card groups, and race-scoped queries returning untyped ArrayLists.
 */
using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition.Cartoes;
using SRODL.ClassDefinition.Dispositivos;

namespace SRODL.Interfaces.Dispositivos
{
    /// <summary>
    /// Data access for safety boxes.
    /// </summary>
    public interface IDALSafetyBox
    {
        ISafetyBox GetSafetyBoxByID(int safetyBoxID);
        void InsertWithCards(List<ICartaoGrupo> cartoes);
        void UpdateWithCards(List<ICartaoGrupo> cartoes);
        ArrayList GetSafetyBoxNotInProva(int provaID);
        ArrayList GetSafetyBoxNotInProva(int provaID, int safetyBoxID);
    }
}
