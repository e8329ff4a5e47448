/*
 * Keeps an IReport and a shared logger, both set by the constructor. Its Insert, Delete, Update
 * and GetAllObjects members each throw a plain Exception when called, so nothing is read from or
 * written to the database through this class.
 */
using System;
using System.ComponentModel.Design;

using System.Data.SqlClient;

using SRODL.Interfaces;
using SRODL.Exceptions;


using SRODL.ClassDefinition.Report;

using TELNELIO.ConnectionHelper;
using TELNELIO.Utils;

using SafetyRally.Logger;

namespace TELNELIO
{
    public class DALReport : IDALReport, IDALStructure
    {
        private IReport report;

        private ISRLog log;

        public DALReport(IReport report)
        {
            log = SRLogManager.GetCommonLogger();
            log.Debug("Creating object DALReport");
            // The report is stored as given, with no null check; no member of this class reads it.
            this.report = report;
        }

        public void Insert()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Delete()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Update()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public System.Collections.ArrayList GetAllObjects()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
