/*
 * These tests drive stop reports per race stage and three anomaly queries over vehicles taking
 * part in a race: silence past a trigger, runs of zero speed, and a latest position without
 * satellites. Rows for participation and positions are inserted with raw SQL into
 * ParticipacaoProva, RotaGPS and RotaSMS before each query. Each test uses its own race number, so
 * rows from the other tests fall outside its queries.
 */
using System;
using System.Globalization;
using System.Linq;
using SRODL.ClassDefinition.Anomalias;
using SRODL.ClassDefinition.Engine.Anomalias;
using SRODL.ClassDefinition.Enumeradores;
using SRODL.Exceptions.DAL;
using TELNELIO.Anomalias;
using Xunit;

namespace TELNELIO.Tests
{
    public class AnomaliasTests : IClassFixture<DatabaseFixture>
    {
        private static readonly int NaProva = (int)EstadoParticipacao.NaProva;
        private readonly DatabaseFixture db;

        public AnomaliasTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        /// <summary>
        /// Inserts only vehicle, race and state. Vehicles given NaProva + 1 are in the race but in
        /// another state, so the queries leave them out.
        /// </summary>
        private void Participa(int prova, int veiculo, int estado) =>
            db.Execute($"INSERT INTO ParticipacaoProva (VeiculoID, ProvaID, estadoParticipacaoID) VALUES ({veiculo}, {prova}, {estado});");

        /// <summary>One position in RotaGPS or RotaSMS.</summary>
        private void Posicao(string tabela, int prova, int etapa, int veiculo, DateTime data, int velocidade = 0, int satelites = 6) =>
            db.Execute($"INSERT INTO {tabela} (veiculoID, provaID, etapaID, data, velocidade, satelites) VALUES ({veiculo}, {prova}, {etapa}, " +
                $"'{data.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)}', {velocidade}, {satelites});");

        private static AnomaliaParagem Paragem(int prova, int etapa, int veiculo, string obs) => new AnomaliaParagem
        {
            ProvaID = prova, EtapaID = etapa, VeiculoID = veiculo, DataParagem = new DateTime(2024, 5, 1, 10, 0, 0),
            Latitude = 41.5f, Longitude = -8.25f, Observacoes = obs, DataImpressao = new DateTime(2024, 5, 1, 10, 1, 0),
        };

        [Fact]
        public void AnomaliasParagem_are_kept_per_race_stage()
        {
            var a = Paragem(1, 1, 10, "furo");
            var b = Paragem(1, 1, 11, "avaria");
            var c = Paragem(1, 2, 10, "acidente");
            foreach (var p in new[] { a, b, c }) new DALAnomaliaParagem(p).Insert();
            // Insert sets each object's PK_ID, giving three different identities.
            Assert.Equal(3, new[] { a.PK_ID, b.PK_ID, c.PK_ID }.Distinct().Count());

            // Stage 1 of race 1 has vehicles 10 and 11. Stop c is on stage 2. Both stage-1 rows
            // share latitude and date, so checking the first one holds whichever comes first.
            var etapa1 = new DALAnomaliaParagem(null).GetAnomaliaParagemByProvaID(1, 1).Cast<IAnomaliaParagem>().ToList();
            Assert.Equal(new[] { 10, 11 }, etapa1.Select(p => p.VeiculoID).OrderBy(v => v));
            Assert.Equal(41.5f, etapa1[0].Latitude);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), etapa1[0].DataParagem);

            b.Observacoes = "avaria resolvida";
            new DALAnomaliaParagem(b).Update();
            new DALAnomaliaParagem(a).Delete();

            var todas = new DALAnomaliaParagem(null).GetAllObjects().Cast<IAnomaliaParagem>().ToList();
            Assert.Equal(new[] { "acidente", "avaria resolvida" }, todas.Select(p => p.Observacoes).OrderBy(o => o));
            // After a is deleted, its PK_ID matches no row, so a second Delete or an Update
            // throws.
            Assert.Throws<NotDeletedException>(() => new DALAnomaliaParagem(a).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALAnomaliaParagem(a).Update());
        }

        [Fact]
        public void Inactive_vehicles_are_those_silent_past_the_trigger_or_never_heard()
        {
            // The current time is used because inactivity is measured against now.
            DateTime agora = DateTime.Now;
            Participa(5, 1, NaProva); Posicao("RotaGPS", 5, 2, 1, agora.AddMinutes(-40));
            Participa(5, 2, NaProva); Posicao("RotaGPS", 5, 2, 2, agora.AddMinutes(-50)); Posicao("RotaSMS", 5, 2, 2, agora.AddMinutes(-5));
            Participa(5, 3, NaProva);
            Participa(5, 4, NaProva + 1); Posicao("RotaGPS", 5, 2, 4, agora.AddMinutes(-60));
            Participa(5, 5, NaProva); Posicao("RotaGPS", 5, 3, 5, agora.AddMinutes(-60));

            // With a 30-minute trigger, vehicle 1 is silent for 40 minutes. Vehicle 2's GPS is 50
            // minutes old, but its SMS from 5 minutes ago keeps it active. Vehicle 3 was never
            // heard and gives -1. Vehicle 4 is in another state. Vehicle 5, heard only on stage 3,
            // is not returned. The range 39–41 allows for time passing while the test runs.
            var inactivos = new DALAnomalias().GetVeiculosByInactividade(5, 2, 30);

            Assert.Equal(new[] { 1, 3 }, inactivos.Keys.OrderBy(k => k));
            Assert.InRange(inactivos[1], 39, 41);
            Assert.Equal(-1, inactivos[3]);
            Assert.Equal(2, new DALAnomalias().GetVeiculosByInactividadeCount(5, 2, 30));
        }

        [Fact]
        public void Stopped_vehicles_count_their_stops_since_they_last_moved()
        {
            DateTime t = new DateTime(2024, 5, 1, 10, 0, 0);
            Participa(6, 1, NaProva);
            Posicao("RotaGPS", 6, 1, 1, t, 50); Posicao("RotaGPS", 6, 1, 1, t.AddMinutes(1)); Posicao("RotaGPS", 6, 1, 1, t.AddMinutes(2)); Posicao("RotaSMS", 6, 1, 1, t.AddMinutes(3));
            Participa(6, 2, NaProva);
            Posicao("RotaGPS", 6, 1, 2, t); Posicao("RotaGPS", 6, 1, 2, t.AddMinutes(1));
            Participa(6, 3, NaProva);
            Posicao("RotaGPS", 6, 1, 3, t); Posicao("RotaGPS", 6, 1, 3, t.AddMinutes(1), 40);
            Participa(6, 4, NaProva + 1);
            Posicao("RotaGPS", 6, 1, 4, t);

            // Vehicle 1 moved at t, then reported zero speed at t+1 and t+2 (GPS) and t+3 (SMS):
            // three stops, the last at t+3. Vehicle 2 has two zero readings. Vehicle 3's latest
            // reading has speed 40, and vehicle 4 is in another state.
            var parados = new DALAnomalias().GetVeiculosByVelocidadeZero(6, 1);

            Assert.Equal(new[] { 1, 2 }, parados.Keys.OrderBy(k => k));
            Assert.Equal(3, ((AnomaliaVelocidadeZero)parados[1]).ParagensConsecutivas);
            Assert.Equal(t.AddMinutes(3), ((AnomaliaVelocidadeZero)parados[1]).UltimaPosicao);
            Assert.Equal(2, ((AnomaliaVelocidadeZero)parados[2]).ParagensConsecutivas);
            Assert.Equal(2, new DALAnomalias().GetVeiculosByVelocidadeZeroCount(6, 1));
        }

        [Fact]
        public void Vehicles_without_GPS_are_those_whose_latest_position_has_no_fix()
        {
            DateTime t = new DateTime(2024, 5, 1, 10, 0, 0);
            Participa(7, 1, NaProva);
            Posicao("RotaGPS", 7, 1, 1, t, satelites: 8); Posicao("RotaSMS", 7, 1, 1, t.AddMinutes(1), satelites: 0);
            Posicao("RotaGPS", 7, 1, 2, t, satelites: 0); Posicao("RotaGPS", 7, 1, 2, t.AddMinutes(1), satelites: 6);
            Posicao("RotaGPS", 7, 2, 3, t, satelites: 0);

            // Vehicle 1's latest position is the SMS at t+1 with 0 satellites, and its date is the
            // value. Vehicle 2's latest has 6 satellites, and vehicle 3's only position is on
            // stage 2, so neither appears.
            var semGps = new DALAnomalias().GetVeiculosWithouGPS(7, 1);

            Assert.Equal(new[] { 1 }, semGps.Keys);
            Assert.Equal(t.AddMinutes(1), semGps[1]);
        }
    }
}
