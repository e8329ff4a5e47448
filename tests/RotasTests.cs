/*
 * Exercises the route, landmark, radar-zone, image-group and infraction data-access classes
 * against the shared test database. Small factory helpers build entities around a fixed base time,
 * mostly with id 0 so the DAL numbers them. AddGps writes GPS rows directly with chosen ids for
 * the queries that join on them. Most tests use their own race number, then check lookups,
 * updates, deletes and bulk replacement, including that a failing batch leaves earlier rows
 * untouched. Misses are expected as NotInsertedException and database rejections as DBMessage with
 * the server error number, while the infraction-type DAL is read-only.
 */
using System;
using System.Collections;
using System.Linq;
using SRODL.ClassDefinition.Provas;
using SRODL.ClassDefinition.Rotas;
using SRODL.Exceptions.DAL;
using TELNELIO.Rotas;
using Xunit;

namespace TELNELIO.Tests
{
    public class RotasTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public RotasTests(DatabaseFixture db)
        {
            this.db = db;
            // Use runs before every test, since xUnit creates a new instance per test while
            // sharing the fixture.
            db.Use();
        }

        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>
        /// The position argument is 0 because the DAL assigns positions itself. Coordinates, speed
        /// and time all move with the minute, so each point differs, and SafetyID is set after
        /// construction.
        /// </summary>
        private static RotaRaw Raw(int prova, int minute, int safety) =>
            new RotaRaw(prova, 0, T0.AddMinutes(minute), -8.1 - minute, 41.1 + minute, 50 + minute, 0, 90, true) { SafetyID = safety };

        /// <summary>
        /// Unlike Raw, the caller's position is stored as given and also sets the time offset.
        /// Cobertura is true for even positions, so position 2 is covered and position 3 is not.
        /// </summary>
        private static Rota Pt(int prova, int etapa, int pos) =>
            new Rota(prova, pos, T0.AddMinutes(pos), -8.0 - pos, 41.0 + pos, 60, 1, 180, etapa, pos % 2 == 0);

        /// <summary>
        /// excl puts the mark in the exclusion list and chk puts it in the checkpoint list. The id
        /// is 0, so each stage numbers its marks from 1, and every mark has radius 25.
        /// </summary>
        private static Marco Mk(int prova, int etapa, string label, bool excl, bool chk) =>
            new Marco(prova, 0, etapa, -8.5, 41.5, label, 1, excl, 25, chk);

        /// <summary>
        /// ini and fim are the first and last route positions of the zone; the id is 0 so the DAL
        /// numbers zones per stage.
        /// </summary>
        private static ZonaRadar Zona(int prova, int etapa, string nome, int ini, int fim) =>
            new ZonaRadar(0, prova, etapa, nome, ini, fim, 50);

        /// <summary>
        /// rota is the GPS row id that orders the listings; in Infraccoes_by_zone_and_participants
        /// the zona value is tested against zone position ranges.
        /// </summary>
        private static Infraccao Inf(int prova, int etapa, int veiculo, int tipo, int zona, int rota) =>
            new Infraccao(prova, etapa, 0, veiculo, tipo, zona, 90, rota, 12.5, 30);

        /// <summary>
        /// Identity insert lets the row take a chosen id so infractions can point at it. The time
        /// uses a fixed pattern and the coordinates use the invariant culture, so 2.1 is written as
        /// 2.1 and not with a comma that would split the VALUES list. The vehicle is always 1.
        /// </summary>
        private void AddGps(int id, int prova, int etapa, int minute, double lat, double lon) =>
            db.Execute("SET IDENTITY_INSERT RotaGPS ON; INSERT INTO RotaGPS (id, veiculoID, provaID, etapaID, data, latitude, longitude) " +
                $"VALUES ({id}, 1, {prova}, {etapa}, '{T0.AddMinutes(minute):yyyy-MM-dd HH:mm:ss}.000', {lat.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {lon.ToString(System.Globalization.CultureInfo.InvariantCulture)})");

        [Fact]
        public void RotaRaw_points_are_kept()
        {
            new DALRotaRaw(Raw(10, 0, 7)).Insert();
            new DALRotaRaw(Raw(10, 1, 7)).Insert();
            new DALRotaRaw(Raw(10, 2, 8)).Insert();
            new DALRotaRaw(Raw(11, 0, 9)).Insert();

            var pts = new DALRotaRaw(null).GetRotaRawByProvaID(10).Cast<IRotaRaw>().OrderBy(r => r.PosicaoID).ToList();
            // Positions are numbered per race: race 10 gets 1, 2 and 3, while race 11 starts again
            // at 1.
            Assert.Equal(new[] { 1, 2, 3 }, pts.Select(r => r.PosicaoID));
            Assert.Equal(T0.AddMinutes(1), pts[1].Data);
            Assert.Equal(8, pts[2].SafetyID);

            // Update matches race 10 position 2 and overwrites its time, speed and coverage.
            var p2 = new RotaRaw(10, 2, T0.AddMinutes(5), -1, 1, 99, 3, 45, false) { SafetyID = 7 };
            new DALRotaRaw(p2).Update();
            new DALRotaRaw(pts[0]).Delete();
            // This overload also needs the time to match; pts[2] was stored at minute 2, so it is
            // removed.
            new DALRotaRaw(pts[2]).Delete(T0.AddMinutes(2));

            var left = new DALRotaRaw(null).GetAllObjects().Cast<IRotaRaw>().ToList();
            // Race 10 keeps only position 2 and race 11 keeps its single point, so the whole table
            // holds two rows.
            Assert.Equal(2, left.Count);
            IRotaRaw got = left.Single(r => r.ProvaID == 10);
            Assert.Equal((2, 99, false, T0.AddMinutes(5)), (got.PosicaoID, got.VelocidadeLevantamento, got.Cobertura, got.Data));
            Assert.Equal(1, left.Single(r => r.ProvaID == 11).PosicaoID);
        }

        [Fact]
        public void RotaRaw_misses_are_refused()
        {
            new DALRotaRaw(Raw(12, 0, 7)).Insert();
            var stored = (IRotaRaw)new DALRotaRaw(null).GetRotaRawByProvaID(12)[0];

            // The stored point is at the base time, so a delete naming one minute later matches
            // nothing and is refused.
            Assert.Throws<NotInsertedException>(() => new DALRotaRaw(stored).Delete(T0.AddMinutes(1)));
            Assert.Throws<NotInsertedException>(() => new DALRotaRaw(new RotaRaw(12, 5, T0, 0, 0, 0, 0, 0, false)).Update());
            Assert.Throws<NotInsertedException>(() => new DALRotaRaw(new RotaRaw(12, 5, T0, 0, 0, 0, 0, 0, false)).Delete());
            // A race of int.MinValue makes the database reject the insert, and the error number is
            // expected to be 515.
            Assert.Equal(515, Assert.Throws<DBMessage>(() => new DALRotaRaw(Raw(int.MinValue, 0, 1)).Insert()).Number);
        }

        [Fact]
        public void RotaRaw_bulk_insert_replaces_the_race_points()
        {
            new DALRotaRaw(Raw(13, 0, 1)).Insert();
            // The race inside each item, 99 here, is ignored. All items are stored under race 13,
            // renumbered 1 to 3 with their own times kept, and the earlier point of race 13 is
            // gone.
            new DALRotaRaw(null).BulkInsert(13, new ArrayList { Raw(99, 5, 2), Raw(99, 6, 2), Raw(99, 7, 3) });

            var pts = new DALRotaRaw(null).GetRotaRawByProvaID(13).Cast<IRotaRaw>().OrderBy(r => r.PosicaoID).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, pts.Select(r => r.PosicaoID));
            Assert.Equal(new[] { 5, 6, 7 }, pts.Select(r => r.Data.Minute));

            // an item that is not a point aborts the batch: the old points stay
            Assert.Throws<InvalidCastException>(() => new DALRotaRaw(null).BulkInsert(13, new ArrayList { Raw(13, 9, 1), "x" }));
            Assert.Equal(3, new DALRotaRaw(null).GetRotaRawByProvaID(13).Count);
        }

        [Fact]
        public void RotaMain_points_are_kept()
        {
            // Positions are taken from the entity, so stage 2 holds 1 to 4 and stage 3 holds 1.
            foreach (int pos in new[] { 1, 2, 3, 4 }) new DALRota(Pt(20, 2, pos)).Insert();
            new DALRota(Pt(20, 3, 1)).Insert();

            Assert.Equal(4, new DALRota(null).GetRotaMainByProvaID(20, 2).Count);
            // The position range is inclusive at both ends: 2 to 3 returns exactly positions 2 and
            // 3.
            var zone = new DALRota(null).GetRotaMainByPosicoesZona(20, 2, 2, 3).Cast<IRota>().ToList();
            Assert.Equal(new[] { 2, 3 }, zone.Select(r => r.PosicaoID).OrderBy(p => p));
            Assert.True(zone.Single(r => r.PosicaoID == 2).Cobertura);

            var moved = Pt(20, 2, 2);
            moved.Rumo = 270;
            // The point is found by race, stage and position, so a fresh entity with a new heading
            // replaces the stored one.
            new DALRota(moved).Update();
            new DALRota(Pt(20, 2, 4)).Delete();

            var all = new DALRota(null).GetAllObjects().Cast<IRota>().ToList();
            // Stage 2 keeps positions 1 to 3 and stage 3 keeps its one point, four in all.
            Assert.Equal(4, all.Count);
            Assert.Equal(270, all.Single(r => r.EtapaID == 2 && r.PosicaoID == 2).Rumo);
            Assert.DoesNotContain(all, r => r.EtapaID == 2 && r.PosicaoID == 4);
            Assert.Single(all, r => r.EtapaID == 3);
        }

        [Fact]
        public void RotaMain_duplicates_and_misses_are_refused()
        {
            new DALRota(Pt(21, 1, 1)).Insert();

            // Positions are not renumbered here, so a second row with the same race, stage and
            // position is rejected by the database with error 2627.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALRota(Pt(21, 1, 1)).Insert()).Number);
            Assert.Throws<NotInsertedException>(() => new DALRota(Pt(21, 1, 9)).Update());
            Assert.Throws<NotInsertedException>(() => new DALRota(Pt(21, 1, 9)).Delete());
        }

        [Fact]
        public void RotaMain_bulk_insert_replaces_the_stage_or_nothing()
        {
            new DALRota(Pt(22, 1, 1)).Insert();
            new DALRota(Pt(22, 2, 1)).Insert();
            // Items carry race and stage 0. BulkInsert stores them under race 22 stage 1 with
            // their own positions and replaces only that stage.
            new DALRota(null).BulkInsert(22, 1, new ArrayList { Pt(0, 0, 5), Pt(0, 0, 6) });

            Assert.Equal(new[] { 5, 6 }, new DALRota(null).GetRotaMainByProvaID(22, 1).Cast<IRota>().Select(r => r.PosicaoID).OrderBy(p => p));
            Assert.Single(new DALRota(null).GetRotaMainByProvaID(22, 2));

            // Two items share position 7, so the batch fails and stage 1 still holds 5 and 6: the
            // replacement is all or nothing.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALRota(null).BulkInsert(22, 1, new ArrayList { Pt(0, 0, 7), Pt(0, 0, 7) })).Number);
            Assert.Equal(new[] { 5, 6 }, new DALRota(null).GetRotaMainByProvaID(22, 1).Cast<IRota>().Select(r => r.PosicaoID).OrderBy(p => p));
        }

        [Fact]
        public void Marcos_are_kept_and_filtered()
        {
            new DALMarco(Mk(30, 2, "A", false, false)).Insert();
            new DALMarco(Mk(30, 2, "B", true, false)).Insert();
            new DALMarco(Mk(30, 2, "C", false, true)).Insert();
            new DALMarco(Mk(30, 3, "D", true, true)).Insert();

            var dal = new DALMarco(null);
            // The exclusion and checkpoint flags each filter on their own; D is in stage 3 and so
            // appears in none of these lists.
            Assert.Equal(new[] { "A", "B", "C" }, dal.GetMarcosByProvaID(30, 2).Cast<IMarco>().Select(m => m.Label).OrderBy(l => l));
            Assert.Equal("B", dal.GetExcludeMarcosByProvaID(30, 2).Cast<IMarco>().Single().Label);
            Assert.Equal("C", dal.GetCheckpointMarcosByProvaID(30, 2).Cast<IMarco>().Single().Label);
            // Marks are numbered per stage in insert order, so C is id 3 in stage 2 and D is id 1
            // in stage 3.
            var c = (Marco)dal.GetMarcosByProvaIDAndMarcoID(30, 2, 3);
            Assert.Equal(("C", 2, 25), (c.Label, c.EtapaID, c.Raio));
            Assert.Equal("D", dal.GetMarcosByProvaIDAndMarcoID(30, 3, 1).Label);

            c.Label = "C2";
            c.ZonaExcepcao = true;
            new DALMarco(c).Update();
            new DALMarco(dal.GetMarcosByProvaIDAndMarcoID(30, 2, 1)).Delete();

            // Setting ZonaExcepcao moved C2 into the exclusion list, and A, id 1, was deleted.
            Assert.Equal(new[] { "B", "C2" }, dal.GetExcludeMarcosByProvaID(30, 2).Cast<IMarco>().Select(m => m.Label).OrderBy(l => l));
            Assert.Null(dal.GetMarcosByProvaIDAndMarcoID(30, 2, 1));
            Assert.Equal(3, dal.GetAllObjects().Cast<IMarco>().Count(m => m.ProvaID == 30));
        }

        [Fact]
        public void Marcos_bulk_insert_replaces_the_stage_and_misses_are_refused()
        {
            new DALMarco(Mk(31, 1, "old", false, false)).Insert();
            // The old mark is replaced, and the new ones are numbered 1 and 2 in list order under
            // race 31 stage 1.
            new DALMarco(null).BulkInsert(31, 1, new ArrayList { Mk(0, 0, "n1", false, true), Mk(0, 0, "n2", true, false) });

            var marcos = new DALMarco(null).GetMarcosByProvaID(31, 1).Cast<IMarco>().OrderBy(m => m.MarcoID).ToList();
            Assert.Equal(new[] { ("n1", 1), ("n2", 2) }, marcos.Select(m => (m.Label, m.MarcoID)));

            Assert.Throws<NotInsertedException>(() => new DALMarco(new Marco(31, 9, 1, 0, 0, "x", 1, false, 0, false)).Update());
            Assert.Throws<NotInsertedException>(() => new DALMarco(new Marco(31, 9, 1, 0, 0, "x", 1, false, 0, false)).Delete());
            Assert.Equal(515, Assert.Throws<DBMessage>(() => new DALMarco(Mk(int.MinValue, 1, "x", false, false)).Insert()).Number);
        }

        [Fact]
        public void Approx_rota_id_is_the_nearest_point()
        {
            // Points 501 to 503 are in stage 1; 504 is in stage 2 at exactly the queried spot.
            AddGps(501, 32, 1, 0, 5, 2.1);
            AddGps(502, 32, 1, 1, 1, 2.2);
            AddGps(503, 32, 1, 2, 1, 3.0);
            AddGps(504, 32, 2, 0, 1, 2.0);

            // For the query (1, 2), 502 differs by 0.2 in the second coordinate, 503 by 1.0, and
            // 501 by 4 in the first coordinate, so 502 wins. 504 would be exact but is in stage 2
            // and is skipped. At 2.9 the gap to 503 is 0.1, against 0.7 for 502.
            Assert.Equal(502, new DALMarco(null).GetApproxRotaID(32, 1, 1, 2).PK_ID);
            Assert.Equal(503, new DALMarco(null).GetApproxRotaID(32, 1, 1, 2.9).PK_ID);
            // With no points in the stage, the result is an object whose PK_ID is 0 rather than
            // null.
            Assert.Equal(0, new DALMarco(null).GetApproxRotaID(32, 9, 1, 2).PK_ID);
        }

        [Fact]
        public void ZonasRadar_are_kept_and_found_by_position()
        {
            new DALZonaRadar(Zona(40, 1, "Z1", 10, 20)).Insert();
            new DALZonaRadar(Zona(40, 1, "Z2", 30, 40)).Insert();
            new DALZonaRadar(Zona(40, 2, "Z3", 10, 20)).Insert();

            var dal = new DALZonaRadar(null);
            Assert.Equal(new[] { ("Z1", 1), ("Z2", 2) }, dal.GetZonasRadar(40, 1).Cast<IZonaRadar>().OrderBy(z => z.ZonaID).Select(z => (z.ZonaNome, z.ZonaID)));
            // Position 35 lies in Z2, which covers 30 to 40; 25 falls between the two zones and
            // yields null.
            Assert.Equal("Z2", dal.GetZonaRadarByPosicaoID(40, 1, 35).ZonaNome);
            Assert.Null(dal.GetZonaRadarByPosicaoID(40, 1, 25));

            // Position 30 is Z2's first position, so the start bound is inclusive.
            var z2 = (ZonaRadar)dal.GetZonaRadarByPosicaoID(40, 1, 30);
            z2.ZonaNome = "Z2b";
            z2.PosicaoFim = 45;
            new DALZonaRadar(z2).Update();
            new DALZonaRadar(dal.GetZonaRadarByPosicaoID(40, 1, 10)).Delete();

            var all = dal.GetAllObjects().Cast<IZonaRadar>().Where(z => z.ProvaID == 40).ToList();
            Assert.Equal(new[] { "Z2b", "Z3" }, all.Select(z => z.ZonaNome).OrderBy(n => n));
            // After the end moved to 45, position 44 falls inside the renamed zone.
            Assert.Equal("Z2b", dal.GetZonaRadarByPosicaoID(40, 1, 44).ZonaNome);
        }

        [Fact]
        public void ZonasRadar_bulk_insert_replaces_the_stage_and_misses_are_refused()
        {
            new DALZonaRadar(Zona(41, 1, "old", 1, 2)).Insert();
            new DALZonaRadar(null).BulkInsert(41, 1, new ArrayList { Zona(0, 0, "a", 1, 5), Zona(0, 0, "b", 6, 9) });

            Assert.Equal(new[] { ("a", 1), ("b", 2) },
                new DALZonaRadar(null).GetZonasRadar(41, 1).Cast<IZonaRadar>().OrderBy(z => z.ZonaID).Select(z => (z.ZonaNome, z.ZonaID)));

            // Zone id 9 does not exist in race 41 stage 1.
            var missing = new ZonaRadar(9, 41, 1, "x", 0, 0, 0);
            Assert.Throws<NotInsertedException>(() => new DALZonaRadar(missing).Update());
            Assert.Throws<NotInsertedException>(() => new DALZonaRadar(missing).Delete());
            Assert.Equal(515, Assert.Throws<DBMessage>(() => new DALZonaRadar(Zona(int.MinValue, 1, "x", 0, 0)).Insert()).Number);
        }

        [Fact]
        public void GruposImagem_are_kept()
        {
            new DALGrupoImagem(new GrupoImagem(0, "img/bandeira", "Bandeiras")).Insert();
            new DALGrupoImagem(new GrupoImagem(0, "img/radar", "Radares")).Insert();

            var all = new DALGrupoImagem(null).GetAllObjects().Cast<IGrupoImagem>().ToList();
            var radar = (GrupoImagem)all.Single(g => g.Descricao == "Radares");
            IGrupoImagem bandeiras = all.Single(g => g.Descricao == "Bandeiras");
            // Ids come from the database, so the group is found by description before it is read
            // back by id.
            Assert.Equal("img/radar", new DALGrupoImagem(null).GetGrupoImagemByID(radar.GrupoImagemID).Caminho);

            radar.Caminho = "img/radar2";
            new DALGrupoImagem(radar).Update();
            new DALGrupoImagem(bandeiras).Delete();

            Assert.Equal("img/radar2", new DALGrupoImagem(null).GetGrupoImagemByID(radar.GrupoImagemID).Caminho);
            Assert.Null(new DALGrupoImagem(null).GetGrupoImagemByID(bandeiras.GrupoImagemID));
            // Repeating a delete or an update on the removed group is refused.
            Assert.Throws<NotInsertedException>(() => new DALGrupoImagem(bandeiras).Delete());
            Assert.Throws<NotInsertedException>(() => new DALGrupoImagem(bandeiras).Update());
        }

        [Fact]
        public void TiposInfraccao_are_read_only()
        {
            var all = new DALTipoInfraccao(null).GetAllObjects().Cast<TipoInfraccao>().ToList();
            // Types are seeded, so at least two must already exist; the second is read back by its
            // id.
            Assert.True(all.Count >= 2);
            Assert.Equal(all[1].Tipo, ((TipoInfraccao)new DALTipoInfraccao(null).GetTipoInfraccaoByID(all[1].TipoInfraccaoID)).Tipo);
            Assert.Null(new DALTipoInfraccao(null).GetTipoInfraccaoByID(-1));

            var dal = new DALTipoInfraccao(new TipoInfraccao(9, "x"));
            // Every write on this DAL raises InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => dal.Insert());
            Assert.Throws<InvalidOperationException>(() => dal.Update());
            Assert.Throws<InvalidOperationException>(() => dal.Delete());
        }

        [Fact]
        public void Infraccoes_are_kept_and_listed()
        {
            // GPS times are 602 at minute 1, 603 at minute 2 and 601 at minute 3, which decides
            // the order within a vehicle.
            AddGps(601, 50, 1, 3, 0, 0);
            AddGps(602, 50, 1, 1, 0, 0);
            AddGps(603, 50, 1, 2, 0, 0);
            new DALInfraccao(Inf(50, 1, 7, 1, 15, 601)).Insert();
            new DALInfraccao(Inf(50, 1, 7, 1, 12, 602)).Insert();
            new DALInfraccao(Inf(50, 1, 7, 2, 13, 603)).Insert();
            new DALInfraccao(Inf(50, 1, 5, 1, 40, 603)).Insert();
            new DALInfraccao(Inf(50, 2, 7, 1, 15, 601)).Insert();

            var dal = new DALInfraccao(null);
            // ordered by vehicle, then by the time of the GPS point
            Assert.Equal(new[] { (5, 603), (7, 602), (7, 603), (7, 601) },
                dal.GetInfraccaoByProvaID(50, 1).Cast<IInfraccao>().Select(i => (i.VeiculoID, i.RotaID)));
            // For type 1 in race 50 stage 1, vehicle 5 with zone 40 comes first, then vehicle 7
            // with zone 12 at minute 1 and zone 15 at minute 3. The stage 2 row is left out.
            Assert.Equal(new[] { 40, 12, 15 }, dal.GetInfraccaoByProvaIDAndTipoInfraccaoID(50, 1, 1).Cast<IInfraccao>().Select(i => i.ZonaID));

            // Only one row has type 2 (zone 13); it is changed in place and written back under its
            // own id.
            var first = dal.GetInfraccaoByProvaIDAndTipoInfraccaoID(50, 1, 2).Cast<Infraccao>().Single();
            first.Penalizacao = 120;
            first.Distancia = 3.25;
            new DALInfraccao(first).Update();
            IInfraccao last = dal.GetAllObjects().Cast<IInfraccao>().Single(i => i.ProvaID == 50 && i.EtapaID == 2);
            new DALInfraccao(last).Delete();

            var all = dal.GetAllObjects().Cast<IInfraccao>().Where(i => i.ProvaID == 50).ToList();
            // Five rows less the stage 2 row leaves four for race 50.
            Assert.Equal(4, all.Count);
            Assert.Equal((120, 3.25), all.Where(i => i.TipoInfraccao == 2).Select(i => (i.Penalizacao, i.Distancia)).Single());
        }

        [Fact]
        public void Infraccoes_by_zone_and_participants()
        {
            // zone 1 of race 51 covers positions 1 to 5; zone 1 of race 52 covers the others
            new DALZonaRadar(Zona(51, 1, "Z0", 1, 5)).Insert();
            // Race 52 also has a zone over positions 10 to 40, so the queries below must filter by
            // race.
            new DALZonaRadar(Zona(52, 1, "Z0", 10, 40)).Insert();
            // Zones in race 51 stage 1 are numbered 1 to 3: Z0 covers 1 to 5, Z1 10 to 20 and Z2
            // 30 to 40.
            new DALZonaRadar(Zona(51, 1, "Z1", 10, 20)).Insert();
            new DALZonaRadar(Zona(51, 1, "Z2", 30, 40)).Insert();
            // Participations are written directly, linking vehicles 7, 8 and 9 to safety boxes 11,
            // 12 and 13 in race 51.
            db.Execute("INSERT INTO ParticipacaoProva (PilotoID, EquipaID, SafetyBoxID, VeiculoID, ProvaID, estadoParticipacaoID) VALUES " +
                "(1, 1, 11, 7, 51, 1), (2, 1, 12, 8, 51, 1), (3, 2, 13, 9, 51, 1)");
            new DALInfraccao(Inf(51, 1, 7, 1, 12, 0)).Insert();
            new DALInfraccao(Inf(51, 1, 7, 1, 18, 0)).Insert();
            new DALInfraccao(Inf(51, 1, 7, 2, 15, 0)).Insert();
            new DALInfraccao(Inf(51, 1, 7, 1, 35, 0)).Insert();
            new DALInfraccao(Inf(51, 1, 8, 1, 32, 0)).Insert();
            new DALInfraccao(Inf(51, 1, 9, 1, 50, 0)).Insert();

            var dal = new DALInfraccao(null);
            // Zone 2 spans 10 to 20. Vehicle 7's type 1 rows at 12 and 18 match, while 15 is type
            // 2 and 35 lies outside.
            Assert.Equal(new[] { 12, 18 }, dal.GetInfraccoesByZonaParticipante(51, 1, 2, 7, 1).Cast<IInfraccao>().Select(i => i.ZonaID).OrderBy(z => z));
            // Zone 3 spans 30 to 40. Vehicle 7 has 35 and vehicle 8 has 32, while vehicle 9's 50
            // is outside, so boxes 11 and 12 are returned. Zone 1, covering 1 to 5, has none.
            Assert.Equal(new[] { (7, 11), (8, 12) },
                dal.GetParticipacaoProvaComInfraccoes(51, 1, 3).Cast<IParticipacaoProva>().Select(p => (p.VeiculoID, p.SafetyBoxID)).OrderBy(p => p));
            Assert.Empty(dal.GetParticipacaoProvaComInfraccoes(51, 1, 1));

            // A zone id that does not exist raises a plain Exception with this message instead of
            // returning an empty list.
            Assert.Equal("Erro ao obter posições", Assert.Throws<Exception>(() => dal.GetInfraccoesByZonaParticipante(51, 1, 9, 7, 1)).Message);
        }

        [Fact]
        public void Infraccoes_bulk_insert_and_delete_by_type()
        {
            new DALInfraccao(Inf(52, 1, 7, 1, 1, 0)).Insert();
            new DALInfraccao(Inf(52, 1, 7, 2, 2, 0)).Insert();
            new DALInfraccao(Inf(52, 1, 8, 1, 3, 0)).Insert();

            var dal = new DALInfraccao(null);
            // Only vehicle 7's type 1 rows in race 52 stage 1 are replaced: zone 1 goes and 10 and
            // 11 come in, while 2 (type 2) and 3 (vehicle 8) stay.
            dal.BulkInsert(52, 1, 7, 1, new ArrayList { Inf(52, 1, 7, 1, 10, 0), Inf(52, 1, 7, 1, 11, 0) });
            Func<int[]> zonas = () => dal.GetAllObjects().Cast<IInfraccao>().Where(i => i.ProvaID == 52).Select(i => i.ZonaID).OrderBy(z => z).ToArray();
            Assert.Equal(new[] { 2, 3, 10, 11 }, zonas());

            dal.deleteByProvaAndEtapaAndVeiculoAndTipoInfraccao(52, 1, 7, 1);
            Assert.Equal(new[] { 2, 3 }, zonas());
            // With nothing left to remove, a second delete is refused.
            Assert.Throws<NotInsertedException>(() => dal.deleteByProvaAndEtapaAndVeiculoAndTipoInfraccao(52, 1, 7, 1));

            // The second item has race int.MinValue, so the batch fails. Vehicle 8's type 1 row,
            // zone 3, is still there afterwards, so nothing was removed or added.
            Assert.Equal(515, Assert.Throws<DBMessage>(() => dal.BulkInsert(52, 1, 8, 1, new ArrayList { Inf(52, 1, 8, 1, 20, 0), Inf(int.MinValue, 1, 8, 1, 21, 0) })).Number);
            Assert.Equal(new[] { 2, 3 }, zonas());

            var missing = Inf(52, 1, 7, 1, 0, 0);
            // No infraction has id 999.
            missing.InfraccaoID = 999;
            Assert.Throws<NotInsertedException>(() => new DALInfraccao(missing).Update());
            Assert.Throws<NotInsertedException>(() => new DALInfraccao(missing).Delete());
        }
    }
}
