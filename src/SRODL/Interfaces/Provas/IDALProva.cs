/*
 * Declares race lookups: one race by its ID, or an ArrayList of races matching a stage state.
 */
using System.Collections;

using SRODL.ClassDefinition.Provas;
using SRODL.Enums;

namespace SRODL.Interfaces.Provas
{
    /// <summary>
    /// Data access for races.
    /// </summary>
    public interface IDALProva
    {
        IProva GetProvaByID(int ProvaID);
        ArrayList GetProvaByEstado(EstadoEtapaProvaEnum estado);
    }
}
