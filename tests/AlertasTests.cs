/*
 * These tests drive the DAL classes for alert definitions per protocol, for alerts armed per race
 * and safety box, and for the latest alert received per vehicle, all through a shared
 * DatabaseFixture. The constructor calls Use on the fixture before each test. Each test then
 * inserts rows through the DAL or with raw SQL, reads them back, updates, deletes and asserts.
 * Protocols, races and boxes differ between tests, and some queries filter by them, so rows left
 * by one test don't change another's counts.
 */
using System;
using System.Linq;
using SRODL.ClassDefinition;
using SRODL.ClassDefinition.Enumeradores;
using SRODL.Enums;
using SRODL.Exceptions.DAL;
using Xunit;

namespace TELNELIO.Tests
{
    public class AlertasTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public AlertasTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        /// <summary>
        /// Builds an alert whose sound is the description plus ".wav", so "Panico" gives
        /// "Panico.wav".
        /// </summary>
        private static Alertas Alerta(int protocolo, string valor, string descricao, short prioridade) =>
            new Alertas { ProtocoloID = protocolo, Valor = valor, Descricao = descricao, Prioridade = prioridade, Som = descricao + ".wav" };

        [Fact]
        public void Alertas_are_kept_per_protocol()
        {
            new DALAlertas(Alerta(1, "10", "Panico", 1)).Insert();
            new DALAlertas(Alerta(1, "11", "Capotamento", 2)).Insert();
            var outro = Alerta(2, "10", "Bateria", 3);
            new DALAlertas(outro).Insert();

            // Only protocol 1's two values come back, not protocol 2's "10". They are sorted
            // because the query's order isn't asserted.
            Assert.Equal(new[] { "10", "11" }, new DALAlertas(null).GetAlertasByProtocoloID(1).Cast<IAlertas>().Select(a => a.Valor).OrderBy(v => v));
            // A lookup takes protocol and value together, so the same value "10" under protocol 2
            // is a separate row.
            IAlertas panico = new DALAlertas(null).GetAlertasByID(1, "10");
            Assert.Equal("Panico", panico.Descricao);
            Assert.Equal((short)1, panico.Prioridade);

            panico.Descricao = "Panico geral";
            panico.Prioridade = 5;
            new DALAlertas(panico).Update();
            new DALAlertas(outro).Delete();

            // The filter on ProtocoloID keeps protocols inserted by the other tests (4 and 7) out
            // of the count. After deleting protocol 2's alert, only protocol 1's two remain.
            var todos = new DALAlertas(null).GetAllObjects().Cast<IAlertas>().Where(a => a.ProtocoloID <= 2).ToList();
            Assert.Equal(2, todos.Count);
            Assert.Equal((short)5, todos.Single(a => a.Valor == "10").Prioridade);
            Assert.Equal("Panico geral", new DALAlertas(null).GetAlertasByID(1, "10").Descricao);
            Assert.Null(new DALAlertas(null).GetAlertasByID(2, "10"));
        }

        [Fact]
        public void Alertas_refuse_duplicates_and_unknown_keys()
        {
            new DALAlertas(Alerta(7, "1", "Panico", 1)).Insert();

            // 2627 is SQL Server's error number for a duplicate key, raised here by a second (7,
            // "1") pair.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALAlertas(Alerta(7, "1", "Outro", 2)).Insert()).Number);
            // Value "2" was never inserted under protocol 7. For this class, Update reports
            // NotInsertedException and Delete reports NotDeletedException.
            Assert.Throws<NotInsertedException>(() => new DALAlertas(Alerta(7, "2", "Nenhum", 1)).Update());
            Assert.Throws<NotDeletedException>(() => new DALAlertas(Alerta(7, "2", "Nenhum", 1)).Delete());
        }

        [Fact]
        public void AlertasProva_are_kept_per_race_and_safety_box()
        {
            var a = new AlertasProva { ProvaID = 1, SafetyBoxID = 5, Valor = "10", ProtocoloID = 1, Activo = true };
            var b = new AlertasProva { ProvaID = 1, SafetyBoxID = 5, Valor = "11", ProtocoloID = 1, Activo = true };
            var c = new AlertasProva { ProvaID = 1, SafetyBoxID = 6, Valor = "10", ProtocoloID = 1, Activo = true };
            foreach (var x in new[] { a, b, c }) new DALAlertasProva(x).Insert();

            Assert.Equal(new[] { "10", "11" }, new DALAlertasProva(null).GetAlertasProvaByProvaAndSafetyBox(1, 5).Cast<IAlertasProva>().Select(x => x.Valor).OrderBy(v => v));
            b.Activo = false;
            new DALAlertasProva(b).Update();
            new DALAlertasProva(a).Delete();

            Assert.False(new DALAlertasProva(null).GetAlertasProvaByID(1, 5, "11").Activo);
            Assert.Null(new DALAlertasProva(null).GetAlertasProvaByID(1, 5, "10"));
            // After a (box 5, "10") is deleted, race 1 keeps b at box 5 and c at box 6.
            Assert.Equal(new[] { 5, 6 }, new DALAlertasProva(null).GetAllObjects().Cast<IAlertasProva>().Where(x => x.ProvaID == 1).Select(x => x.SafetyBoxID).OrderBy(v => v));
        }

        [Fact]
        public void AlertasProva_refuse_duplicates_and_unknown_keys()
        {
            var a = new AlertasProva { ProvaID = 2, SafetyBoxID = 5, Valor = "10", ProtocoloID = 1, Activo = true };
            new DALAlertasProva(a).Insert();
            var nenhum = new AlertasProva { ProvaID = 2, SafetyBoxID = 9, Valor = "10", ProtocoloID = 1, Activo = true };

            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALAlertasProva(a).Insert()).Number);
            Assert.Throws<NotInsertedException>(() => new DALAlertasProva(nenhum).Update());
            Assert.Throws<NotDeletedException>(() => new DALAlertasProva(nenhum).Delete());
        }

        [Fact]
        public void UltimosAlertas_give_the_latest_armed_alert_per_vehicle()
        {
            // The third vehicle gets the next state after NaProva, so it takes part in race 3 but
            // not in the in-race state queried below.
            int naProva = (int)EstadoParticipacao.NaProva;
            // vehicle (safety box): 21 (31) and 22 (32) in the race, 23 (33) out of it
            db.Execute($@"INSERT INTO ParticipacaoProva (PilotoID, EquipaID, SafetyBoxID, VeiculoID, ProvaID, estadoParticipacaoID) VALUES
                (1, 1, 31, 21, 3, {naProva}), (2, 1, 32, 22, 3, {naProva}), (3, 1, 33, 23, 3, {naProva + 1});");
            new DALAlertas(Alerta(4, "90", "Panico", 1)).Insert();
            new DALAlertas(Alerta(4, "91", "Acidente", 2)).Insert();
            foreach (int box in new[] { 31, 32, 33 })
                foreach (string valor in new[] { "90", "91" })
                    new DALAlertasProva(new AlertasProva { ProvaID = 3, SafetyBoxID = box, Valor = valor, ProtocoloID = 4, Activo = !(box == 31 && valor == "91") }).Insert();
            // razaoSMSID 91 is not armed for box 31, and 0 is no alert
            db.Execute(@"INSERT INTO RotaSMS (veiculoID, safetyboxID, provaID, etapaID, data, latitude, longitude, velocidade, rumo, altitude, satelites, razaoSMSID) VALUES
                (21, 31, 3, 1, '2024-05-01 10:00:00.000', 41.1, -8.6, 50, 90, 120.5, 7, 90),
                (21, 31, 3, 1, '2024-05-01 10:05:00.000', 41.2, -8.5, 0, 0, 121, 6, 90),
                (21, 31, 3, 1, '2024-05-01 10:10:00.000', 41.3, -8.4, 0, 0, 122, 6, 91),
                (21, 31, 3, 1, '2024-05-01 10:15:00.000', 41.4, -8.3, 0, 0, 123, 6, 0),
                (21, 31, 3, 2, '2024-05-01 11:00:00.000', 41.5, -8.2, 0, 0, 124, 6, 90),
                (22, 32, 3, 1, '2024-05-01 10:20:00.000', 40.1, -7.6, 30, 180, 80, 5, 91),
                (22, 32, 3, 1, '2024-05-01 09:00:00.000', 40.0, -7.5, 30, 180, 80, 5, 90),
                (23, 33, 3, 1, '2024-05-01 10:30:00.000', 39.0, -7.0, 0, 0, 10, 4, 90);");

            // Vehicle 21 at stage 1 has "90" at 10:00 and 10:05, an unarmed "91" at 10:10 and a 0
            // at 10:15. Its 11:00 row is on stage 2. Its latest armed alert is therefore 10:05 at
            // latitude 41.2. For vehicle 22, the 10:20 "91" beats the 09:00 "90", whatever the
            // insert order. Vehicle 23 is out by state.
            var alertas = new DALAlertasRecebidos().GetUltimosAlertas(3, 1, (EstadoParticipacaoEnum)naProva);

            Assert.Equal(new[] { 21, 22 }, alertas.Keys.OrderBy(k => k));
            var v21 = (AlertaRecebido)alertas[21];
            Assert.Equal(new DateTime(2024, 5, 1, 10, 5, 0), v21.Data);
            Assert.Equal("Panico", v21.Descricao);
            Assert.Equal(41.2, v21.Latitude);
            var v22 = (AlertaRecebido)alertas[22];
            Assert.Equal("Acidente", v22.Descricao);
            Assert.Equal((short)2, v22.Prioridade);
        }
    }
}
