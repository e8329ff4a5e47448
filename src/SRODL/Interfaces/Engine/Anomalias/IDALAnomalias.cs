/*
 * Declares anomaly queries scoped by race and stage IDs, each returning a dictionary keyed by int;
 * two of them have matching count methods with the same arguments, and one of those pairs also
 * takes an integer trigger time.
 */
using System;
using System.Collections.Generic;

using SRODL.ClassDefinition.Engine.Anomalias;

namespace SRODL.Interfaces.Engine.Anomalias
{
    /// <summary>
    /// Queries that find vehicles showing anomalies during a race stage.
    /// </summary>
    public interface IDALAnomalias
    {
        Dictionary<int, int> GetVeiculosByInactividade(int provaid, int etapaid, int triggerTime);
        Dictionary<int, IAnomaliaVelocidadeZero> GetVeiculosByVelocidadeZero(int provaid, int etapaid);
        Dictionary<int, DateTime> GetVeiculosWithouGPS(int provaid, int etapaid);
        int GetVeiculosByInactividadeCount(int provaid, int etapaid, int triggerTime);
        int GetVeiculosByVelocidadeZeroCount(int provaid, int etapaid);
    }
}
