/*
 * Declares race-stage access on top of IDALStructure: ArrayList listings by race, optionally by
 * state, and single-stage lookups by race alone or by race and stage.
 */
using System.Collections;

using SRODL.ClassDefinition.Provas;
using SRODL.Enums;
using TELNELIO;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for race stages.
    /// </summary>
    public interface IDALEtapa : IDALStructure
    {
        ArrayList GetEtapasByProvaID(int ProvaID);
        ArrayList GetEtapasByProvaIDAndEstado(int ProvaID, EstadoEtapaProvaEnum estado);
        IEtapa GetEtapaVirtual(int ProvaID);
        IEtapa GetEtapaByID(int provaID, int etapaID);
    }
}
