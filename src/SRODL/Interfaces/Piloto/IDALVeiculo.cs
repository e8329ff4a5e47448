/*
 * Declares vehicle access: a lookup by ID and two race-scoped ArrayList queries, the second of
 * which also takes a vehicle ID.
 */
using System.Collections;

using SRODL.ClassDefinition.Pilotos;

namespace SRODL.Interfaces.Piloto
{
    /// <summary>
    /// Data access for vehicles.
    /// </summary>
    public interface IDALVeiculo
    {
        IVeiculo GetVeiculoByID(int veiculoID);
        ArrayList GetVeiculosNotInProva(int provaID);
        ArrayList GetVeiculosNotInProva(int provaID, int veiculoID);
    }
}
