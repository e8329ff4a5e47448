/*
 * Declares access to vehicle GPS points by race and stage: reads by date window, by participant or
 * by ID, and a last-date query. It also has int lookups from a unit string to a safety box and
 * from a safety box to a vehicle, and a Delete by date alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition.Rotas;

namespace SRODL.Interfaces.Rotas
{
    /// <summary>
    /// Data access for GPS positions reported by vehicles.
    /// </summary>
    public interface IDALRotaGPS
    {
        ArrayList GetRotaGPSByDatas(int provaID, int etapaID, int participanteID, DateTime dataIni, DateTime dataFim);
        ArrayList GetRotaGPSByParticipanteForAnalysis(int ProvaID, int EtapaID, int VeiculoID, int velocidadeDisparo);
        ArrayList GetRotaGPSByParticipante(int provaID, int etapaID, int participanteID, bool bUnitTime);
        DateTime GetLastDataByParticipante(int provaID, int etapaID, int participanteID);
        int GetSafetyBoxIDFromUnit(int provaID, string unit);
        int GetVeiculoIDFromSafetyBox(int provaID, int safety);
        /// <summary>
        /// This shares its name with the bool overload above; an int fourth argument selects this
        /// one.
        /// </summary>
        ArrayList GetRotaGPSByParticipante(int ProvaID, int EtapaID, int VeiculoID, int velocidadeDisparo);
        IRotaGPS GetRotaGPSByID(int ProvaID, int EtapaID, int RotaGPSID);
        void Delete(DateTime dataTrigger);
        List<IRotaGPS> GetErrosAoRepararRota(int provaID, int etapaID, int VeiculoID, DateTime dataInicio, DateTime dataFim);
        ArrayList GetRotaGPSByProvaEtapaID(int provaID, int etapaID);
    }
}
