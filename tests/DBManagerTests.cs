/*
 * Tests race import and deletion through DALDBManager against the shared test database. Export
 * builds a race document with a raw route and stages 2 and 3. Import writes that document to a
 * temporary file and passes the path to ImportRace, and Counts reads back how many rows each table
 * holds for the race. The tests check that an import reaches every table and that deleting one
 * race leaves another intact. They also check that a bad version or a duplicate key leaves no rows
 * behind, and that deleting faulty GPS points is all or nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SRODL.ClassDefinition.Rotas;
using SRODL.Exceptions.DAL;
using TELNELIO.Rotas;
using Xunit;

namespace TELNELIO.Tests
{
    /// <summary>
    /// One DatabaseFixture is shared by every test in this class, so rows from different tests
    /// coexist; each test uses its own race numbers (30 to 34, 40) so its counts are not disturbed
    /// by the others.
    /// </summary>
    public class DBManagerTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public DBManagerTests(DatabaseFixture db)
        {
            this.db = db;
            // Use must run before any DAL call, because the connection settings are static and
            // another test class may have pointed them at its own database.
            db.Use();
        }

        /// <summary>
        /// Attributes shared by every SMS position, spliced into the stage element after its ID and
        /// Data.
        /// </summary>
        private const string Sms = "VeiculoID=\"7\" SafetyBoxID=\"107\" Latitude=\"38.7\" Longitude=\"-9.1\" Velocidade=\"60\" Rumo=\"90\" Altitude=\"12.5\" Satelites=\"6\" Inputs=\"1\" Outputs=\"0\" CustomInput1=\"3\" CustomInput2=\"4\" RazaoSMSID=\"1\"";
        /// <summary>
        /// The GPS attributes differ from the SMS ones in speed 80 and LogComunicacaoID 12, which
        /// the first test reads back to tell a GPS row from other rows.
        /// </summary>
        private const string Gps = "VeiculoID=\"7\" SafetyBoxID=\"107\" Latitude=\"38.7\" Longitude=\"-9.1\" Velocidade=\"80\" Rumo=\"90\" Altitude=\"12.5\" Satelites=\"6\" Inputs=\"1\" Outputs=\"0\" CustomInput1=\"3\" CustomInput2=\"4\" LogComunicacaoID=\"12\" Sensores=\"2\" Cobertura=\"true\"";

        /// <summary>An export of race <paramref name="prova"/>: raw route, and two stages with their route, marks, zones, SMS and GPS.</summary>
        private static string Export(int prova, string versao = "1")
        {
            // SMS and GPS ids are prova * 100 + etapa, and the second GPS point adds 50, so race
            // 30 stage 3 gets GPS ids 3003 and 3053; the stage number is also the minute of its
            // timestamps, so it must be a single digit.
            string Stage(int etapa) =>
                $"<Etapa ID=\"{etapa}\"><Rota>" +
                $"<Marcos><Marco ID=\"1\" Longitude=\"-9.1\" Latitude=\"38.7\" Label=\"Partida {etapa}\" GrupoImagemID=\"1\"/><Marco ID=\"2\" Longitude=\"-9.2\" Latitude=\"38.8\" Label=\"Chegada {etapa}\" GrupoImagemID=\"2\"/></Marcos>" +
                $"<ZonasRadar><ZonaRadar ID=\"1\" Nome=\"Vila {etapa}\" IDInicio=\"1\" IDFim=\"2\" Velocidade=\"50\"/></ZonasRadar>" +
                $"<RotaPositions><RotaPosition ID=\"1\" Data=\"2020-05-01T10:00:00\" Longitude=\"-9.1\" Latitude=\"38.7\" Velocidade=\"50\" Sensores=\"0\" Rumo=\"90\" Cobertura=\"true\"/>" +
                $"<RotaPosition ID=\"2\" Data=\"2020-05-01T10:01:00\" Longitude=\"-9.2\" Latitude=\"38.8\" Velocidade=\"60\" Sensores=\"0\" Rumo=\"90\" Cobertura=\"false\"/></RotaPositions>" +
                $"</Rota>" +
                $"<RotaSMS><RotaSMSPosition ID=\"{prova * 100 + etapa}\" Data=\"2020-05-01T10:0{etapa}:00\" {Sms}/></RotaSMS>" +
                $"<RotaGPS><RotaGPSPosition ID=\"{prova * 100 + etapa}\" Data=\"2020-05-01T10:0{etapa}:00\" {Gps}/><RotaGPSPosition ID=\"{prova * 100 + etapa + 50}\" Data=\"2020-05-01T10:0{etapa}:30\" {Gps}/></RotaGPS>" +
                $"</Etapa>";
            // Each stage adds 2 marks, 1 radar zone, 2 route positions, 1 SMS and 2 GPS points,
            // and the raw route adds two positions with UnidadeID 107 and 108.
            return $"<ExportacaoProva Versao=\"{versao}\"><Prova ID=\"{prova}\"/>" +
                   "<RotaRaw><RotaRawPosition ID=\"1\" Data=\"2020-05-01T09:00:00\" Longitude=\"-9.1\" Latitude=\"38.7\" Velocidade=\"40\" Sensores=\"1\" Rumo=\"10\" Cobertura=\"true\" UnidadeID=\"107\"/>" +
                   "<RotaRawPosition ID=\"2\" Data=\"2020-05-01T09:01:00\" Longitude=\"-9.2\" Latitude=\"38.8\" Velocidade=\"45\" Sensores=\"1\" Rumo=\"20\" Cobertura=\"true\" UnidadeID=\"108\"/></RotaRaw>" +
                   $"<Etapas>{Stage(2)}{Stage(3)}</Etapas></ExportacaoProva>";
        }

        private static void Import(string xml)
        {
            // ImportRace reads from a path, and the finally block removes the file even when the
            // import throws, so refused imports leave no files behind.
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, xml);
                new DALDBManager().ImportRace(file);
            }
            finally { File.Delete(file); }
        }

        /// <summary>Rows of the race in each table the import writes, as the DAL classes read them.</summary>
        private static int[] Counts(int prova) => new[]
        {
            new DALRotaRaw(null).GetRotaRawByProvaID(prova).Count,
            new DALRota(null).GetRotaMainByProvaID(prova, 2).Count + new DALRota(null).GetRotaMainByProvaID(prova, 3).Count,
            new DALMarco(null).GetMarcosByProvaID(prova, 2).Count + new DALMarco(null).GetMarcosByProvaID(prova, 3).Count,
            new DALZonaRadar(null).GetZonasRadar(prova, 2).Count + new DALZonaRadar(null).GetZonasRadar(prova, 3).Count,
            new DALRotaSMS(null).GetByProvaEtapaID(prova, 2).Count + new DALRotaSMS(null).GetByProvaEtapaID(prova, 3).Count,
            new DALRotaGPS(null).GetRotaGPSByProvaEtapaID(prova, 2).Count + new DALRotaGPS(null).GetRotaGPSByProvaEtapaID(prova, 3).Count,
        };

        [Fact]
        public void A_race_is_imported_and_deleted()
        {
            Import(Export(30));
            Import(Export(31));

            // Expected per table: 2 raw positions, 2 route positions times 2 stages, 4 marks, 2
            // zones, 2 SMS and 4 GPS points. Race 31 was imported too, so the final check can show
            // that deleting race 30 leaves race 31 alone.
            Assert.Equal(new[] { 2, 4, 4, 2, 2, 4 }, Counts(30));
            var raw = new DALRotaRaw(null).GetRotaRawByProvaID(30).Cast<IRotaRaw>().OrderBy(r => r.PosicaoID).ToList();
            Assert.Equal(new[] { 107, 108 }, raw.Select(r => r.SafetyID));
            IMarco chegada = new DALMarco(null).GetMarcosByProvaID(30, 3).Cast<IMarco>().Single(m => m.MarcoID == 2);
            // ZonaExcepcao is absent from the export, so it reads back as false.
            Assert.Equal(("Chegada 3", 38.8, false), (chegada.Label, chegada.Latitude, chegada.ZonaExcepcao));
            // 3053 is 30 * 100 + 3 + 50, the second GPS point of stage 3, whose time is the stage
            // minute plus 30 seconds.
            IRotaGPS gps = new DALRotaGPS(null).GetRotaGPSByID(30, 3, 3053);
            Assert.Equal((7, 80, new DateTime(2020, 5, 1, 10, 3, 30), 12, true), (gps.VeiculoID, gps.Velocidade, gps.Data, gps.LogComunicacaoID, gps.Cobertura));
            var sms = new DALRotaSMS(null).GetByProvaEtapaID(30, 2).Cast<IRotaSMS>().Single();
            // 3002 is 30 * 100 + 2, the only SMS of stage 2.
            Assert.Equal((3002, 107, 12.5), (sms.PK_ID, sms.SafetyBoxID, sms.Altitude));

            new DALDBManager().DeleteExportedRace(30);
            Assert.Equal(new int[6], Counts(30));
            Assert.Equal(new[] { 2, 4, 4, 2, 2, 4 }, Counts(31));
        }

        [Fact]
        public void A_race_import_is_refused_whole()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, Export(32, versao: "2"));
            // The version attribute "2" makes ImportRace throw with the message "Invalid version",
            // and the next check shows that none of race 32 was written.
            try { Assert.Equal("Invalid version", Assert.Throws<Exception>(() => new DALDBManager().ImportRace(file)).Message); }
            finally { File.Delete(file); }
            Assert.Equal(new int[6], Counts(32));

            // Race 33 brings GPS ids that race 34 already holds: duplicate key, nothing of race 33 stays
            Import(Export(34).Replace("ID=\"340", "ID=\"330").Replace("ID=\"345", "ID=\"335"));
            // 2627 is the SQL Server error number for a violated primary or unique key; all zero
            // counts afterwards show that race 33's earlier rows were rolled back.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => Import(Export(33))).Number);
            Assert.Equal(new int[6], Counts(33));
            Assert.Throws<ArgumentException>(() => new DALDBManager().ImportRace(""));
        }

        [Fact]
        public void Faulty_GPS_points_are_deleted_together()
        {
            Import(Export(40));
            // points are the two GPS points of stage 2 (4002 and 4052); kept is the first point of
            // stage 3.
            List<IRotaGPS> points = new DALRotaGPS(null).GetRotaGPSByProvaEtapaID(40, 2).Cast<IRotaGPS>().ToList();
            IRotaGPS kept = new DALRotaGPS(null).GetRotaGPSByProvaEtapaID(40, 3).Cast<IRotaGPS>().First();

            // A point that is not there: refused, and the deletions before it are undone
            Assert.Throws<NotDeletedException>(() => new DALDBManager().DeleteRotaGPSErrors(40, 2, 7, new List<IRotaGPS>(points) { new RotaGPS { PK_ID = 9999 } }));
            // Index 5 is the GPS count, which stays 4 because the failed call removed nothing.
            Assert.Equal(4, Counts(40)[5]);

            new DALDBManager().DeleteRotaGPSErrors(40, 2, 7, points);
            // After a successful delete, only the two stage-3 points are left: kept and its +50
            // partner.
            Assert.Equal(new[] { kept.PK_ID, kept.PK_ID + 50 }, new DALRotaGPS(null).GetAllObjects().Cast<IRotaGPS>().Where(r => r.ProvaID == 40).Select(r => r.PK_ID).OrderBy(i => i));
        }
    }
}
