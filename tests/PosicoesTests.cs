/*
 * Exercises the position DALs against the fixture database: GPS route points, SMS positions, a
 * simulated SMS queue, and an in-memory holder of temporary positions. AddProva writes a race and
 * its participations with raw SQL. Gps and Sms build points on stage 2 at minute offsets from the
 * fixed time T0, with safety box id 100 + vehicle. The tests insert points and read them back by
 * race and stage, by participant, by time window and by speed. Several assertions show times read
 * back shifted by the race's gmt value in hours, and a missing point's update or delete raising
 * NotInsertedException.
 */
using System;
using System.Collections;
using System.Linq;
using SRODL.ClassDefinition.Position;
using SRODL.ClassDefinition.Rotas;
using SRODL.Enums;
using SRODL.Exceptions.DAL;
using TELNELIO.Rotas;
using Xunit;

namespace TELNELIO.Tests
{
    public class PosicoesTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;
        /// <summary>
        /// Every point time is T0 plus some minutes, and the assertions turn results back into
        /// minutes with (Data - T0).TotalMinutes.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2020, 5, 1, 10, 0, 0);

        public PosicoesTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        /// <summary>A race with a GMT offset, a stage and participations (vehicle, box, state).</summary>
        private void AddProva(int provaID, int gmt, params (int veiculo, int box, int estado)[] participantes)
        {
            // The gmt column acts as an hour offset on times that are read back shifted. Race 3,
            // with -3, moves 0 minutes to -180. Race 4, with 1, moves 2 minutes to 62.
            db.Execute($"INSERT INTO Prova (provaID, nome, gmt) VALUES ({provaID}, 'Prova {provaID}', {gmt})");
            foreach (var p in participantes)
                db.Execute($"INSERT INTO ParticipacaoProva (SafetyBoxID, VeiculoID, ProvaID, estadoParticipacaoID) VALUES ({p.box}, {p.veiculo}, {provaID}, {p.estado})");
        }

        /// <summary>
        /// PK_ID is 0 and the stage is 2. The safety box is 100 + veiculo, so vehicle 7 gets box
        /// 107. Sensores 7, Cobertura true and LogComunicacaoID 0 are set through the initializer
        /// so that the round trip can check them.
        /// </summary>
        private static RotaGPS Gps(int prova, int veiculo, int minutes, int velocidade, int satelites = 8, double lat = 38.7) =>
            new RotaGPS(0, veiculo, 100 + veiculo, prova, 2, T0.AddMinutes(minutes), lat, -9.1, velocidade, 90, 50.5, satelites, 1, 0, 3, 4)
            { Sensores = 7, Cobertura = true, LogComunicacaoID = 0 };

        /// <summary>
        /// Latitude grows with the minute: minute 5 gives 38.7 + 0.05 = 38.75, which
        /// RotaSMS_positions_are_kept checks. razao becomes RazaoSMSID.
        /// </summary>
        private static RotaSMS Sms(int prova, int veiculo, int minutes, int razao = 1) =>
            new RotaSMS(0, veiculo, 100 + veiculo, prova, 2, T0.AddMinutes(minutes), 38.7 + minutes / 100.0, -9.1, 60, 180, 12.5, 6, 1, 0, 3, 4, razao);

        private static IRotaGPS[] GpsOf(ArrayList list) => list.Cast<IRotaGPS>().ToArray();

        /// <summary>
        /// Single throws if no point, or more than one point, sits at that minute. Race 1 has gmt
        /// 0, so the stored time equals the time read back.
        /// </summary>
        private static IRotaGPS Stored(int prova, int minutes) =>
            GpsOf(new DALRotaGPS(null).GetRotaGPSByProvaEtapaID(prova, 2)).Single(r => r.Data == T0.AddMinutes(minutes));

        [Fact]
        public void RotaGPS_points_are_kept()
        {
            AddProva(1, 0);
            foreach (var p in new[] { Gps(1, 7, 0, 50), Gps(1, 7, 1, 60), Gps(1, 8, 2, 70) }) new DALRotaGPS(p).Insert();

            IRotaGPS first = Stored(1, 0);
            Assert.Equal(3, GpsOf(new DALRotaGPS(null).GetAllObjects()).Count(r => r.ProvaID == 1));
            IRotaGPS byId = new DALRotaGPS(null).GetRotaGPSByID(1, 2, first.PK_ID);
            // A LogComunicacaoID inserted as 0 reads back as int.MinValue, while a non-zero value
            // (5 below) round-trips unchanged. Box 107 is 100 + 7.
            Assert.Equal((7, 107, 50, 38.7, 50.5, 7, true, int.MinValue), (byId.VeiculoID, byId.SafetyBoxID, byId.Velocidade, byId.Latitude, byId.Altitude, byId.Sensores, byId.Cobertura, byId.LogComunicacaoID));

            var changed = (RotaGPS)first;
            changed.Velocidade = 99;
            changed.LogComunicacaoID = 5;
            new DALRotaGPS(changed).Update();
            Assert.Equal((99, 5), (Stored(1, 0).Velocidade, Stored(1, 0).LogComunicacaoID));

            IRotaGPS second = Stored(1, 1);
            // A Delete given a time that does not match the point raises NotInsertedException, the
            // same type the missing-point test expects.
            Assert.Throws<NotInsertedException>(() => new DALRotaGPS(second).Delete(T0));   // not this point's time
            new DALRotaGPS(second).Delete(T0.AddMinutes(1));
            new DALRotaGPS(first).Delete();
            // Both of vehicle 7's points are gone, so the stage holds only vehicle 8's point.
            Assert.Equal(new[] { 8 }, GpsOf(new DALRotaGPS(null).GetRotaGPSByProvaEtapaID(1, 2)).Select(r => r.VeiculoID));
            Assert.Null(new DALRotaGPS(null).GetRotaGPSByID(1, 2, first.PK_ID));
        }

        [Fact]
        public void RotaGPS_writes_of_a_missing_point_fail()
        {
            var missing = Gps(2, 7, 0, 50);
            missing.PK_ID = 9999;
            // PK_ID 9999 matches no stored point; both the update and the delete raise
            // NotInsertedException.
            Assert.Throws<NotInsertedException>(() => new DALRotaGPS(missing).Update());
            Assert.Throws<NotInsertedException>(() => new DALRotaGPS(missing).Delete());
        }

        [Fact]
        public void RotaGPS_points_of_a_participant_are_read_by_time_speed_and_window()
        {
            // Race 3 uses gmt -3. Its stage 2 starts at 09:00, which is T0 minus one hour. A
            // limited window from 10:10 to 10:20 applies to vehicle 7, with pilotoid -1.
            AddProva(3, -3);
            db.Execute("INSERT INTO Etapa (ProvaID, etapaID, nome, dataInicio) VALUES (3, 2, 'E2', '2020-05-01 09:00:00.000')");
            db.Execute("INSERT INTO LimitacaoHorasRota (provaid, etapaid, veiculoid, pilotoid, hini, hfim) VALUES (3, 2, 7, -1, '2020-05-01 10:10:00.000', '2020-05-01 10:20:00.000')");
            // Vehicle 7's points are inserted out of time order: minutes 30, 0, 15 and 20 with
            // speeds 120, 40, 130 and 90. A single vehicle 8 point must never show up in vehicle
            // 7's results.
            foreach (var p in new[] { Gps(3, 7, 30, 120), Gps(3, 7, 0, 40), Gps(3, 7, 15, 130), Gps(3, 7, 20, 90), Gps(3, 8, 5, 140) }) new DALRotaGPS(p).Insert();
            var dal = new DALRotaGPS(null);

            // Stored times, in time order; then shifted by the race's GMT
            Assert.Equal(new[] { 0, 15, 20, 30 }, GpsOf(dal.GetRotaGPSByParticipante(3, 2, 7, true)).Select(r => (int)(r.Data - T0).TotalMinutes));
            // With false, the same four points come back shifted by -3 hours, so 0 becomes -180.
            // The window query after this takes stored bounds T0+10 to T0+20. It keeps minutes 15
            // and 20, so the upper bound is included, and returns them shifted to -165 and -160.
            Assert.Equal(new[] { -180, -165, -160, -150 }, GpsOf(dal.GetRotaGPSByParticipante(3, 2, 7, false)).Select(r => (int)(r.Data - T0).TotalMinutes));
            // A window of stored times, returned shifted
            Assert.Equal(new[] { -165, -160 }, GpsOf(dal.GetRotaGPSByDatas(3, 2, 7, T0.AddMinutes(10), T0.AddMinutes(20))).Select(r => (int)(r.Data - T0).TotalMinutes));
            // Above a trigger speed; for analysis, leaving out the limited window
            Assert.Equal(new[] { 15, 30 }, GpsOf(dal.GetRotaGPSByParticipante(3, 2, 7, 100)).Select(r => (int)(r.Data - T0).TotalMinutes));
            // Speeds above 100 are minutes 15 (130) and 30 (120). Minute 15 is 10:15, inside the
            // 10:10–10:20 limited window, so the analysis variant keeps only 30. The plain speed
            // query above keeps both, unshifted.
            Assert.Equal(new[] { 30 }, GpsOf(dal.GetRotaGPSByParticipanteForAnalysis(3, 2, 7, 100)).Select(r => (int)(r.Data - T0).TotalMinutes));
            // Latest point; the stage start without points; nothing without a stage
            Assert.Equal(T0.AddMinutes(30), dal.GetLastDataByParticipante(3, 2, 7));
            Assert.Equal(T0.AddHours(-1), dal.GetLastDataByParticipante(3, 2, 9));
            Assert.Equal(DateTime.MinValue, dal.GetLastDataByParticipante(3, 5, 9));
        }

        [Fact]
        public void Faulty_points_are_found_in_a_window()
        {
            AddProva(4, 1);
            // Vehicle 7 in the window T0..T0+5 has four kinds of point: good (minute 0), zero
            // satellites (1), a time given twice (2) and zero coordinates (3). Minute 9, outside
            // the window, and vehicle 8 must not be reported.
            foreach (var p in new[] { Gps(4, 7, 0, 50), Gps(4, 7, 1, 50, satelites: 0), Gps(4, 7, 2, 50), Gps(4, 7, 2, 55), Gps(4, 7, 3, 50, lat: 0), Gps(4, 7, 9, 50, satelites: 0), Gps(4, 8, 1, 50, satelites: 0) })
            {
                // Setting the longitude as well gives the minute 3 point both coordinates at zero.
                if (p.Latitude == 0) p.Longitude = 0;
                new DALRotaGPS(p).Insert();
            }

            var errors = new DALRotaGPS(null).GetErrosAoRepararRota(4, 2, 7, T0, T0.AddMinutes(5));

            // Race 4's gmt of 1 shifts results by +60 minutes, which is subtracted here. The
            // expected minutes 1, 2 and 3 each appear once, so the repeated minute 2 is reported a
            // single time.
            Assert.Equal(new[] { 1, 2, 3 }, errors.Select(r => (int)(r.Data - T0).TotalMinutes - 60).OrderBy(m => m));
            Assert.Equal(55, errors.Single(r => r.Data == T0.AddMinutes(62)).Velocidade);   // the repeated time, not the first point at it
        }

        [Fact]
        public void Boxes_and_vehicles_are_looked_up_in_a_race()
        {
            // Box 107 is in race 5 with vehicle 7 and in race 6 with vehicle 9, so every lookup
            // takes the race id.
            AddProva(5, 0, (7, 107, 1), (8, 108, 1));
            AddProva(6, 0, (9, 107, 1));
            // Box 109 has a unit id but no participation in any race. It exists to show that a
            // known unit outside the race finds nothing.
            db.Execute("INSERT INTO SafetyBox (dispositivoID, UnitID) VALUES (107, 'U-107'), (108, 'U-108'), (109, 'U-109')");
            db.Execute("INSERT INTO Cartao (numero) VALUES ('+351910000107')");
            db.Execute("INSERT INTO Cartao (numero) VALUES ('+351910000108')");
            // The card ids 1 and 2 are expected to be the two Cartao rows just inserted, in that
            // order. They link sender numbers to boxes 107 and 108.
            db.Execute("INSERT INTO CartaoGrupo (dispositivoID, grupoID, cartaoID) VALUES (107, 1, 1), (108, 1, 2)");

            Assert.Equal(108, new DALRotaGPS(null).GetSafetyBoxIDFromUnit(5, "U-108"));
            Assert.Equal(107, new DALRotaSMS(null).GetSafetyBoxIDFromUnit(5, "U-107"));
            Assert.Equal(108, new DALRotaSMS(null).GetSafetyBoxIDFromSender(5, "+351910000108"));
            // The simulated-SMS DAL resolves a sender the same way, here through box 107 in race
            // 6.
            Assert.Equal(107, new DALRotaSMSSimul(null).GetSafetyBoxIDFromSender(6, "+351910000107"));
            Assert.Equal(8, new DALRotaGPS(null).GetVeiculoIDFromSafetyBox(5, 108));
            Assert.Equal(7, new DALRotaSMS(null).GetVeiculoIDFromSafetyBox(5, 107));
            // The same box gives vehicle 9 in race 6 but vehicle 7 in race 5.
            Assert.Equal(9, new DALRotaSMSSimul(null).GetVeiculoIDFromSafetyBox(6, 107));

            // A box that is not in the race leaves no id: the DAL's cast fails
            Assert.Throws<InvalidCastException>(() => new DALRotaGPS(null).GetSafetyBoxIDFromUnit(5, "U-109"));
            // Box 108 has a card, but it has no participation in race 6.
            Assert.Throws<InvalidCastException>(() => new DALRotaSMS(null).GetSafetyBoxIDFromSender(6, "+351910000108"));
            Assert.Throws<InvalidCastException>(() => new DALRotaSMSSimul(null).GetVeiculoIDFromSafetyBox(6, 108));
        }

        [Fact]
        public void RotaSMS_positions_are_kept()
        {
            // Vehicle 9 has participation state 2 and the others state 1, so a query for state 1
            // leaves vehicle 9 out.
            AddProva(10, 0, (7, 107, 1), (8, 108, 1), (9, 109, 2));
            foreach (var p in new[] { Sms(10, 7, 0), Sms(10, 7, 5), Sms(10, 8, 3), Sms(10, 9, 4) }) new DALRotaSMS(p).Insert();
            // A stage 3 point makes race 10 hold five SMS positions, of which four are on stage 2.
            new DALRotaSMS(new RotaSMS(0, 7, 107, 10, 3, T0.AddMinutes(9), 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1)).Insert();

            var stage = new DALRotaSMS(null).GetByProvaEtapaID(10, 2).Cast<IRotaSMS>().ToList();
            Assert.Equal(4, stage.Count);
            Assert.Equal(5, new DALRotaSMS(null).GetAllObjects().Cast<IRotaSMS>().Count(r => r.ProvaID == 10));

            // The result is keyed by vehicle. Vehicle 7 has minutes 0 and 5, so its entry is
            // minute 5 with latitude 38.75. Vehicle 9 is missing because of its state.
            var latest = new DALRotaSMS(null).ObterUltimasPosicoes(10, 2, (EstadoParticipacaoEnum)1);
            Assert.Equal(new[] { 7, 8 }, latest.Keys.OrderBy(k => k));
            Assert.Equal((T0.AddMinutes(5), 38.75, 1), (latest[7].Data, latest[7].Latitude, latest[7].RazaoSMSID));

            // Moving vehicle 8's point to minute 8 and deleting vehicle 7's minute 5 point changes
            // which point is latest for each vehicle. Vehicle 7 falls back to T0.
            var moved = (RotaSMS)stage.Single(r => r.VeiculoID == 8);
            moved.Data = T0.AddMinutes(8);
            moved.RazaoSMSID = 3;
            new DALRotaSMS(moved).Update();
            new DALRotaSMS(stage.Single(r => r.VeiculoID == 7 && r.Data == T0.AddMinutes(5))).Delete();

            latest = new DALRotaSMS(null).ObterUltimasPosicoes(10, 2, (EstadoParticipacaoEnum)1);
            Assert.Equal((T0, T0.AddMinutes(8), 3), (latest[7].Data, latest[8].Data, latest[8].RazaoSMSID));
            // A stage with no points yields an empty dictionary, not null.
            Assert.Empty(new DALRotaSMS(null).ObterUltimasPosicoes(10, 4, (EstadoParticipacaoEnum)1));

            var missing = Sms(10, 7, 0);
            missing.PK_ID = 9999;
            // As with GPS points, a missing SMS position raises NotInsertedException on both
            // update and delete.
            Assert.Throws<NotInsertedException>(() => new DALRotaSMS(missing).Update());
            Assert.Throws<NotInsertedException>(() => new DALRotaSMS(missing).Delete());
        }

        [Fact]
        public void Simulated_SMS_positions_are_consumed_oldest_first_one_per_vehicle()
        {
            // The queue rows, in insert order, are 7@1, 7@2, 9@3, 7@4, 9@5 and 8@6.
            foreach (var p in new[] { Sms(20, 7, 1), Sms(20, 7, 2), Sms(20, 9, 3), Sms(20, 7, 4), Sms(20, 9, 5), Sms(20, 8, 6) })
                new DALRotaSMSSimul(p).Insert();
            // This ordinary RotaSMS row for race 20 is the one the final cleanup must remove as
            // well.
            new DALRotaSMS(Sms(20, 7, 0)).Insert();
            Assert.Contains(new DALRotaSMSSimul(null).GetAllObjects().Cast<IRotaSMS>(), r => r.ProvaID == 20);   // as written, it lists RotaSMS

            // With 5, the call covers rows 1 to 5 and returns each vehicle's oldest: 7@1 and 9@3.
            // Vehicle 8's row 6 lies beyond the count.
            var batch = new DALRotaSMSSimul(null).ObterUltimasPosicoes(5);
            Assert.Equal((T0.AddMinutes(1), T0.AddMinutes(3)), (batch[7].Data, batch[9].Data));
            Assert.Equal(2, batch.Count);

            // A consumed row is gone: its update and delete fail; the next call goes on from there
            var consumed = (RotaSMS)batch[7];
            // Only the two returned rows are removed. The next call with 2 then covers 7@2 and
            // 7@4, which yields just 7@2 and leaves vehicle 9's second row queued.
            Assert.Throws<NotInsertedException>(() => new DALRotaSMSSimul(consumed).Update());
            Assert.Throws<NotInsertedException>(() => new DALRotaSMSSimul(consumed).Delete());
            var next = new DALRotaSMSSimul(null).ObterUltimasPosicoes(2);
            Assert.Equal(T0.AddMinutes(2), next[7].Data);
            Assert.Single(next);

            // The rows are numbered as inserted: row 4 (vehicle 7, minute 4) moves before the others
            var early = Sms(20, 7, -10, razao: 2);
            // PK_ID 4 is the 7@4 row, which is still queued. The update moves its time to T0-10
            // and its reason to 2.
            early.PK_ID = 4;
            new DALRotaSMSSimul(early).Update();
            Assert.Equal(2, new DALRotaSMSSimul(null).ObterUltimasPosicoes(1)[7].RazaoSMSID);

            // One call clears both the queued simulated rows and the RotaSMS rows of race 20.
            new DALRotaSMSSimul(null).DeleteFromRotaSMSandRotaSMSSimul(20);
            Assert.Empty(new DALRotaSMSSimul(null).ObterUltimasPosicoes(10));
            Assert.DoesNotContain(new DALRotaSMS(null).GetAllObjects().Cast<IRotaSMS>(), r => r.ProvaID == 20);
        }

        [Fact]
        public void Temporary_positions_give_the_latest()
        {
            var temp = new tempPositions();
            // A holder with no positions returns null.
            Assert.Null(temp.GetUltimaPosicao());

            // The second argument varies (11, 12). The latest position is chosen by Data, not by
            // insertion order: the third insert, at T0, is older. 41.25 and -8.5 are exact in
            // binary floating point, so comparing floats for equality is reliable.
            temp.Insert(new Position(0, T0.AddMinutes(5), 38.5f, -9.25f, 0, 270, 0, 0, 0, 0, 0, 0, 0, true), 11);
            temp.Insert(new Position(0, T0.AddMinutes(9), 41.25f, -8.5f, 0, 90, 0, 0, 0, 0, 0, 0, 0, true), 12);
            temp.Insert(new Position(0, T0, 37.0f, -8.0f, 0, 10, 0, 0, 0, 0, 0, 0, 0, true), 11);

            IPosition last = temp.GetUltimaPosicao();
            Assert.Equal((T0.AddMinutes(9), 41.25f, -8.5f, 90), (last.Data, last.Latitude, last.Longitude, last.Rumo));
        }
    }
}
