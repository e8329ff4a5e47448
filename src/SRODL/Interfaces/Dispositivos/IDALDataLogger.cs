/*
 * Declares data logger access on top of IDALStructure: lookup by ID, insertion with a list of SIM
 * card group entries, and two GetDataLoggerNotInProva overloads returning untyped ArrayLists.
 */
using System.Collections;
using System.Collections.Generic;

using SRODL.ClassDefinition.Cartoes;
using SRODL.ClassDefinition.Dispositivos;
using TELNELIO;

namespace SRODL.Interfaces.Dispositivos
{
    /// <summary>
    /// Data access for data loggers.
    /// </summary>
    public interface IDALDataLogger : IDALStructure
    {
        IDataLogger GetDataLoggerByID(int DataLoggerID);
        void InsertWithCards(List<ICartaoGrupo> cartoes);
        ArrayList GetDataLoggerNotInProva(int provaID);
        ArrayList GetDataLoggerNotInProva(int provaID, int DataLoggerID);
    }
}
