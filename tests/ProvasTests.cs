/*
 * Integration tests for the Provas data-access classes, run against the database that
 * DatabaseFixture supplies. Each test writes rows through one DAL instance and reads them back
 * through fresh instances. Most DAL classes are built around the object they write, or around null
 * when only their query methods are used, and most tests run insert, read, update and delete, then
 * expect a second delete to throw NotDeletedException. Helpers insert a race and recover its
 * generated key, and build participations and route windows whose derived fields can be checked
 * after a round trip. The last tests cover writes that match no row, replacements that must roll
 * back, and database errors raised as DBMessage with their number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SRODL.ClassDefinition.Provas;
using SRODL.Enums;
using SRODL.Exceptions.DAL;
using TELNELIO.Provas;
using Xunit;

namespace TELNELIO.Tests
{
    /// <summary>
    /// xUnit builds one DatabaseFixture for the whole class and a new ProvasTests instance for each
    /// test. Tests therefore keep to their own names and key ranges (501, 601, 701, 801, 901 and so
    /// on) so their rows do not collide.
    /// </summary>
    public class ProvasTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;
        /// <summary>
        /// Fixed timestamp used as the base for every date the tests write, so read-back values can
        /// be compared exactly. Stages and windows offset it by whole days or hours to tell rows
        /// apart.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2026, 5, 1, 9, 30, 0);

        public ProvasTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        /// <summary>
        /// Inserts a Prova with key 0, GMT 1, OrganizadorID 3, GrupoOperadorID 4 and Caucao 250.5,
        /// then reloads all races to learn the key the insert produced. Last rather than Single
        /// keeps a repeated name from throwing, and the caller gets the last match in the order
        /// GetAllObjects returns.
        /// </summary>
        private static IProva AddProva(string nome, int estado = 1)
        {
            new DALProva(new Prova(0, nome, "Lisboa", 1, 3, 4, estado, 250.5)).Insert();
            return new DALProva(null).GetAllObjects().Cast<IProva>().Last(p => p.Nome == nome);
        }

        /// <summary>
        /// PilotoID is vehicle + 100 and SafetyBoxID is vehicle + 200, with EquipaID fixed at 7, so
        /// vehicle 12 must read back as (112, 7, 212). The same arguments also rebuild an existing
        /// row's key for Update and Delete.
        /// </summary>
        private static ParticipacaoProva Part(int prova, int veiculo, int estado) =>
            new ParticipacaoProva { PilotoID = veiculo + 100, EquipaID = 7, SafetyBoxID = veiculo + 200, VeiculoID = veiculo, ProvaID = prova, EstadoParticiacaoID = estado };

        /// <summary>
        /// Reduces a DAL result to its sorted vehicle IDs, so assertions compare sets without
        /// depending on the order rows come back in.
        /// </summary>
        private static List<int> Veiculos(System.Collections.ArrayList list) =>
            list.Cast<IParticipacaoProva>().Select(p => p.VeiculoID).OrderBy(v => v).ToList();

        [Fact]
        public void Provas_are_kept()
        {
            IProva rali = AddProva("Rali de Portugal", 1);
            IProva baja = AddProva("Baja 500", 2);

            // Reads the row back through a separate DAL instance, so every column in the tuple is
            // checked after a real round trip and not taken from the inserted object.
            IProva lido = new DALProva(null).GetProvaByID(baja.PK_ID);
            Assert.Equal(("Baja 500", "Lisboa", 1, 3, 4, 2, 250.5),
                (lido.Nome, lido.Localizacao, lido.GMT, lido.OrganizadorID, lido.GrupoOperadorID, lido.EstadoProvaID, lido.Caucao));
            // Update finds the race by the PK_ID passed in and overwrites its columns. Setting the
            // state to 1 puts it in the same state as the first race.
            new DALProva(new Prova(baja.PK_ID, "Baja 1000", "Porto", 0, 3, 4, 1, 100)).Update();
            // Both races now have EstadoProvaID 1, so both names must appear in the state-1 query.
            // The state enum is cast from a plain number here.
            var emPlaneamento = new DALProva(null).GetProvaByEstado((EstadoEtapaProvaEnum)1).Cast<IProva>().Select(p => p.Nome).ToList();
            Assert.Contains("Baja 1000", emPlaneamento);
            Assert.Contains("Rali de Portugal", emPlaneamento);
            Assert.Equal("Porto", new DALProva(null).GetProvaByID(baja.PK_ID).Localizacao);

            new DALProva(rali).Delete();
            Assert.Null(new DALProva(null).GetProvaByID(rali.PK_ID));
            Assert.Contains(new DALProva(null).GetAllObjects().Cast<IProva>(), p => p.PK_ID == baja.PK_ID);
            // Deleting a race that no longer exists must throw rather than do nothing.
            Assert.Throws<NotDeletedException>(() => new DALProva(rali).Delete());
        }

        [Fact]
        public void Etapas_are_kept_with_the_virtual_stage_apart()
        {
            int prova = AddProva("Rali das Etapas").PK_ID;
            // The Etapa arguments are ProvaID, EtapaID, Nome, InicioPrevisto, a second date and
            // EstadoEtapaID. EtapaID 0 is not the number that gets stored, since these stages read
            // back as 2 and 3.
            new DALEtapa(new Etapa(prova, 0, "Arganil", Dia, DateTime.MinValue, 1)).Insert();
            new DALEtapa(new Etapa(prova, 0, "Fafe", Dia.AddDays(1), DateTime.MinValue, 2)).Insert();

            // This test never inserted stage 1, yet it must exist for the new race as its virtual
            // stage, and the stages added here are numbered after it, starting at 2.
            Assert.Equal(1, new DALEtapa(null).GetEtapaVirtual(prova).EtapaID);
            // GetEtapasByProvaID must leave the virtual stage out: only the two inserted stages, 2
            // and 3, come back.
            var etapas = new DALEtapa(null).GetEtapasByProvaID(prova).Cast<IEtapa>().OrderBy(e => e.EtapaID).ToList();
            Assert.Equal(new[] { (2, "Arganil"), (3, "Fafe") }, etapas.Select(e => (e.EtapaID, e.Nome)));
            Assert.Equal(Dia, etapas[0].InicioPrevisto);
            // Only the second stage was inserted with EstadoEtapaID 2, so the state filter must
            // return exactly one row.
            Assert.Equal("Fafe", Assert.Single(new DALEtapa(null).GetEtapasByProvaIDAndEstado(prova, (EstadoEtapaProvaEnum)2).Cast<IEtapa>()).Nome);

            // Update is keyed by ProvaID and EtapaID together, and here it changes the name and
            // state of stage 2 only.
            new DALEtapa(new Etapa(prova, 2, "Arganil 2", Dia, DateTime.MinValue, 3)).Update();
            IEtapa arganil = new DALEtapa(null).GetEtapaByID(prova, 2);
            Assert.Equal(("Arganil 2", 3), (arganil.Nome, arganil.EstadoEtapaID));
            // Only ProvaID and EtapaID carry real values for the delete.
            new DALEtapa(new Etapa(prova, 3, null, DateTime.MinValue, DateTime.MinValue, 0)).Delete();
            Assert.Null(new DALEtapa(null).GetEtapaByID(prova, 3));
            // GetAllObjects includes the virtual stage: stages 1 and 2 remain once stage 3 is
            // deleted, which gives 2.
            Assert.Equal(2, new DALEtapa(null).GetAllObjects().Cast<IEtapa>().Count(e => e.ProvaID == prova));
            Assert.Throws<NotDeletedException>(() => new DALEtapa(new Etapa(prova, 3, null, DateTime.MinValue, DateTime.MinValue, 0)).Delete());
        }

        [Fact]
        public void Estados_de_etapa_are_kept()
        {
            var dal = new DALEstadoEtapaProva(null);
            // State 2 must already exist with this name before the test writes anything.
            Assert.Equal("Em curso", dal.GetEstadoEtapaProvaByID((EstadoEtapaProvaEnum)2).Estado);
            new DALEstadoEtapaProva(new EstadoEtapaProva(0, "Suspensa")).Insert();
            new DALEstadoEtapaProva(new EstadoEtapaProva(0, "Anulada")).Insert();
            // The new states are found by name with Single, so each name must appear only once in
            // the table at this point.
            IEstadoEtapaProva suspensa = dal.GetAllObjects().Cast<IEstadoEtapaProva>().Single(e => e.Estado == "Suspensa");
            IEstadoEtapaProva anulada = dal.GetAllObjects().Cast<IEstadoEtapaProva>().Single(e => e.Estado == "Anulada");

            // The rename keeps the key, and the lookup by PK_ID must see the new text.
            new DALEstadoEtapaProva(new EstadoEtapaProva(suspensa.PK_ID, "Interrompida")).Update();
            Assert.Equal("Interrompida", dal.GetEstadoEtapaProvaByID(suspensa.PK_ID).Estado);
            new DALEstadoEtapaProva(anulada).Delete();
            Assert.Null(dal.GetEstadoEtapaProvaByID(anulada.PK_ID));
            Assert.Throws<NotDeletedException>(() => new DALEstadoEtapaProva(anulada).Delete());
        }

        [Fact]
        public void Estados_de_participacao_are_read_only_lookups()
        {
            var dal = new DALEstadoParticipacao(null);
            // The lookup table must hold exactly the IDs 0, 1 and 2.
            var todos = dal.GetAllObjects().Cast<EstadoParticipacao>().Select(e => e.EstadoParticipacaoID).ToList();
            Assert.Equal(new[] { 0, 1, 2 }, todos.OrderBy(i => i));
            // The lookup is checked both with a plain int and with an EstadoParticipacaoEnum
            // value.
            Assert.Equal("Na prova", ((EstadoParticipacao)dal.GetEstadoParticipacaoByID(0)).Estado);
            Assert.Equal("Terminou", ((EstadoParticipacao)dal.GetEstadoParticipacaoByID((EstadoParticipacaoEnum)2)).Estado);
            // Writes on this lookup are refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => dal.Insert());
        }

        [Fact]
        public void Participacoes_are_kept()
        {
            int prova = AddProva("Rali das Participacoes").PK_ID;
            new DALParticipacoesProva(Part(prova, 11, 0)).Insert();
            new DALParticipacoesProva(Part(prova, 12, 0)).Insert();
            // Vehicle 13 is the only one inserted with state 1, so it drops out of the state-0
            // query below.
            new DALParticipacoesProva(Part(prova, 13, 1)).Insert();
            var dal = new DALParticipacoesProva(null);

            Assert.Equal(new[] { 11, 12, 13 }, Veiculos(dal.GetParticipacaoProvaByProvaID(prova)));
            Assert.Equal(new[] { 11, 12 }, Veiculos(dal.GetParticipacaoProvaByEstadoParticipacao(prova, (EstadoParticipacaoEnum)0)));
            // The lookup is by race and vehicle. The returned PilotoID, EquipaID and SafetyBoxID
            // confirm the values derived in Part.
            IParticipacaoProva doze = dal.GetParticipacaoProvaByVeiculoID(prova, 12);
            Assert.Equal((112, 7, 212), (doze.PilotoID, doze.EquipaID, doze.SafetyBoxID));

            // The object the query returned is changed and written back as it is, so Update must
            // find the row by its race and vehicle.
            doze.EstadoParticiacaoID = 2;
            new DALParticipacoesProva(doze).Update();
            Assert.Equal(2, dal.GetParticipacaoProvaByVeiculoID(prova, 12).EstadoParticiacaoID);
            // The two-argument Update replaces the row given to the constructor with a new one.
            // Vehicle 13 in state 1 becomes vehicle 14 in state 0, which changes part of the key.
            new DALParticipacoesProva(Part(prova, 13, 1)).Update(Part(prova, 14, 0));
            // After the replacement and this delete the race holds 12 and 14: 11 is deleted, 13 is
            // replaced, and 12 stays with state 2.
            new DALParticipacoesProva(Part(prova, 11, 0)).Delete();

            Assert.Equal(new[] { 12, 14 }, Veiculos(dal.GetParticipacaoProvaByProvaID(prova)));
            Assert.Equal(2, dal.GetAllObjects().Cast<IParticipacaoProva>().Count(p => p.ProvaID == prova));
            Assert.Null(dal.GetParticipacaoProvaByVeiculoID(prova, 11));
            Assert.Throws<NotDeletedException>(() => new DALParticipacoesProva(Part(prova, 11, 0)).Delete());
        }

        [Fact]
        public void Participacoes_without_caucao_leave_out_the_vehicles_that_paid()
        {
            int prova = AddProva("Rali das Caucoes").PK_ID;
            foreach (int v in new[] { 21, 22, 23 }) new DALParticipacoesProva(Part(prova, v, 0)).Insert();
            // Deposits are written straight into the Caucao table: one for vehicle 22 in this race
            // and one for vehicle 23 in a different race, 1000 further on.
            db.Execute($"INSERT INTO Caucao (provaID, veiculoID, valor) VALUES ({prova}, 22, 100), ({prova + 1000}, 23, 100)");
            var dal = new DALParticipacoesProva(null);

            // Vehicle 22 paid for this race and is left out. Vehicle 23 paid only for another
            // race, so it still counts as having no deposit.
            Assert.Equal(new[] { 21, 23 }, Veiculos(dal.GetParticipacaoProvaWithoutCaucao(prova)));
            // Passing a vehicle as the second argument keeps that vehicle in the result even
            // though it paid, so 22 returns along with the other two.
            Assert.Equal(new[] { 21, 22, 23 }, Veiculos(dal.GetParticipacaoProvaWithoutCaucao(prova, 22)));
            // Vehicle 21 has not paid, so naming it changes nothing and the result is still 21 and
            // 23.
            Assert.Equal(new[] { 21, 23 }, Veiculos(dal.GetParticipacaoProvaWithoutCaucao(prova, 21)));
        }

        [Fact]
        public void Participacoes_with_infraccoes_are_those_inside_the_radar_zone()
        {
            int prova = AddProva("Rali das Infraccoes").PK_ID;
            foreach (int v in new[] { 31, 32, 33, 34 }) new DALParticipacoesProva(Part(prova, v, 0)).Insert();
            // Two radar zones on stage 2 of this race: zone 1 covers positions 10 to 15 and zone 2
            // covers 40 to 50.
            db.Execute($"INSERT INTO ZonaRadar (ZonaID, ProvaID, EtapaID, posicaoInicio, posicaoFim) VALUES (1, {prova}, 2, 10, 15), (2, {prova}, 2, 40, 50)");
            // The value in the Infraccoes ZonaID column is matched against a zone's position
            // range. Here 10 and 12 lie in zone 1, 15 is its upper bound, 16 lies outside, and
            // vehicle 34's 12 is on stage 3.
            db.Execute($"INSERT INTO Infraccoes (ProvaID, EtapaID, VeiculoID, ZonaID) VALUES ({prova}, 2, 31, 10), ({prova}, 2, 31, 12), ({prova}, 2, 32, 15), ({prova}, 2, 33, 16), ({prova}, 3, 34, 12)");

            // For stage 2 and zone 1 the expected vehicles are 31, whose two hits are reported
            // once, and 32 at the inclusive bound 15. Vehicle 33 at 16 and vehicle 34 on another
            // stage are excluded.
            Assert.Equal(new[] { 31, 32 }, Veiculos(new DALParticipacoesProva(null).GetParticipacaoProvaWithInfraccoes(prova, 2, 1)));
        }

        [Fact]
        public void Organizadores_are_kept()
        {
            new DALOrganizador(new Organizador(0, "ACP")).Insert();
            new DALOrganizador(new Organizador(0, "FPAK")).Insert();
            var dal = new DALOrganizador(null);
            // Names are the only way to recover the generated keys, so each name must be unique at
            // this point.
            IOrganizador acp = dal.GetAllObjects().Cast<IOrganizador>().Single(o => o.Nome == "ACP");
            IOrganizador fpak = dal.GetAllObjects().Cast<IOrganizador>().Single(o => o.Nome == "FPAK");

            // Update writes the name stored under the given PK_ID.
            new DALOrganizador(new Organizador(fpak.PK_ID, "FPAK Norte")).Update();
            Assert.Equal("FPAK Norte", dal.GetOrganizadorByID(fpak.PK_ID).Nome);
            new DALOrganizador(acp).Delete();
            Assert.Null(dal.GetOrganizadorByID(acp.PK_ID));
            Assert.Throws<NotDeletedException>(() => new DALOrganizador(acp).Delete());
        }

        [Fact]
        public void Funcoes_na_prova_are_kept()
        {
            // The FuncaoProva arguments are PessoaID, FuncaoID and ProvaID, and these rows differ
            // only in part of that triple.
            new DALFuncaoProva(new FuncaoProva(1, 2, 501)).Insert();
            new DALFuncaoProva(new FuncaoProva(1, 3, 501)).Insert();
            new DALFuncaoProva(new FuncaoProva(4, 2, 502)).Insert();
            var dal = new DALFuncaoProva(null);

            Assert.Equal(new[] { (1, 2), (1, 3) }, dal.GetFuncaoProvaByProvaID(501).Cast<IFuncaoProva>().Select(f => (f.PessoaID, f.FuncaoID)).OrderBy(f => f));
            // Updating a row with its own values must still match it and not throw.
            new DALFuncaoProva(new FuncaoProva(1, 3, 501)).Update();
            // Deleting person 1 in function 2 on race 501 leaves person 1 in function 3, so
            // FuncaoID takes part in the match.
            new DALFuncaoProva(new FuncaoProva(1, 2, 501)).Delete();
            Assert.Equal(3, Assert.Single(dal.GetFuncaoProvaByProvaID(501).Cast<IFuncaoProva>()).FuncaoID);
            // The row for race 502 is untouched by the writes on race 501.
            Assert.Contains(dal.GetAllObjects().Cast<IFuncaoProva>(), f => f.ProvaID == 502);
            Assert.Throws<NotDeletedException>(() => new DALFuncaoProva(new FuncaoProva(1, 2, 501)).Delete());
        }

        [Fact]
        public void Indicativos_are_kept()
        {
            // The Indicativo arguments are the key, Codigo and Pais. Codes are unique here, so
            // they are used to recover the generated keys.
            new DALIndicativo(new Indicativo(0, "CT", "Portugal")).Insert();
            new DALIndicativo(new Indicativo(0, "EA", "Espanha")).Insert();
            var dal = new DALIndicativo(null);
            IIndicativo ct = dal.GetAllObjects().Cast<IIndicativo>().Single(i => i.Codigo == "CT");
            IIndicativo ea = dal.GetAllObjects().Cast<IIndicativo>().Single(i => i.Codigo == "EA");

            Assert.Equal("Portugal", dal.GetIndicativoByID(ct.PK_ID).Pais);
            // Only the code changes, and the key from the earlier lookup still finds the row.
            new DALIndicativo(new Indicativo(ea.PK_ID, "EB", "Espanha")).Update();
            Assert.Equal("EB", dal.GetIndicativoByID(ea.PK_ID).Codigo);
            new DALIndicativo(ct).Delete();
            Assert.Null(dal.GetIndicativoByID(ct.PK_ID));
            Assert.Throws<NotDeletedException>(() => new DALIndicativo(ct).Delete());
        }

        [Fact]
        public void Modos_de_funcionamento_are_kept()
        {
            var dal = new DALModoFuncionamento(null);
            // Mode 2 must already be present with this name.
            Assert.Equal("Teste", dal.GetModoFuncionamentoByID((ModoFuncionamentoEnum)2).Modo);
            new DALModoFuncionamento(new ModoFuncionamento(0, "Simulacao")).Insert();
            new DALModoFuncionamento(new ModoFuncionamento(0, "Manutencao")).Insert();
            IModoFuncionamento sim = dal.GetAllObjects().Cast<IModoFuncionamento>().Single(m => m.Modo == "Simulacao");
            IModoFuncionamento man = dal.GetAllObjects().Cast<IModoFuncionamento>().Single(m => m.Modo == "Manutencao");

            // Renames the mode in place under its existing key.
            new DALModoFuncionamento(new ModoFuncionamento(sim.PK_ID, "Simulado")).Update();
            Assert.Equal("Simulado", dal.GetModoFuncionamentoByID(sim.PK_ID).Modo);
            new DALModoFuncionamento(man).Delete();
            Assert.Null(dal.GetModoFuncionamentoByID(man.PK_ID));
            Assert.Throws<NotDeletedException>(() => new DALModoFuncionamento(man).Delete());
        }

        [Fact]
        public void Configuracoes_de_modem_are_kept()
        {
            // The ConfigModem arguments are DispositivoID, ProvaID and ModoID. Device 41 is
            // configured for both race 601 and race 602.
            new DALConfigModem(new ConfigModem(41, 601, 1)).Insert();
            new DALConfigModem(new ConfigModem(42, 601, 1)).Insert();
            new DALConfigModem(new ConfigModem(41, 602, 2)).Insert();
            var dal = new DALConfigModem(null);

            Assert.Equal(new[] { 41, 42 }, dal.GetConfigModemByProvaID(601).Cast<IConfigModem>().Select(c => c.DispositivoID).OrderBy(d => d));
            // GetConfigModemByModemID takes the race first and the device second.
            Assert.Equal(2, dal.GetConfigModemByModemID(602, 41).ModoID);
            // A plain Update changes the mode of the row that matches the device and race.
            new DALConfigModem(new ConfigModem(42, 601, 2)).Update();
            Assert.Equal(2, dal.GetConfigModemByModemID(601, 42).ModoID);
            // Replacing device 41 with device 43 in race 601 changes a key field. Together with
            // the delete below, race 601 ends with devices 42 and 43 and race 602 with none.
            new DALConfigModem(new ConfigModem(41, 601, 1)).Update(new ConfigModem(43, 601, 1));
            new DALConfigModem(new ConfigModem(41, 602, 2)).Delete();

            Assert.Equal(new[] { 42, 43 }, dal.GetConfigModemByProvaID(601).Cast<IConfigModem>().Select(c => c.DispositivoID).OrderBy(d => d));
            Assert.Null(dal.GetConfigModemByModemID(602, 41));
            Assert.Equal(2, dal.GetAllObjects().Cast<IConfigModem>().Count(c => c.ProvaID == 601));
            Assert.Throws<NotDeletedException>(() => new DALConfigModem(new ConfigModem(41, 602, 2)).Delete());
        }

        [Fact]
        public void Configuracoes_de_safety_box_are_kept()
        {
            // The second argument is ComandoID. Two commands are written for device 51; the second
            // is then updated and the first deleted.
            new DALConfigSB(new ConfigSB(51, 1, 1, "Intervalo", Dia)).Insert();
            new DALConfigSB(new ConfigSB(51, 2, 1, "Servidor", Dia)).Insert();
            // Data changes here yet the row is still found, so the date is not part of the match.
            // The new description and date must read back exactly.
            new DALConfigSB(new ConfigSB(51, 2, 1, "Servidor novo", Dia.AddHours(1))).Update();
            new DALConfigSB(new ConfigSB(51, 1, 1, null, DateTime.MinValue)).Delete();

            // Only the updated second command remains for device 51, dated Dia plus one hour.
            var sb = Assert.Single(new DALConfigSB(null).GetAllObjects().Cast<IConfigSB>(), c => c.DispositivoID == 51);
            Assert.Equal((2, "Servidor novo", Dia.AddHours(1)), (sb.ComandoID, sb.Descricao, sb.Data));
            Assert.Throws<NotDeletedException>(() => new DALConfigSB(new ConfigSB(51, 1, 1, null, DateTime.MinValue)).Delete());
        }

        [Fact]
        public void Detalhes_de_configuracao_de_safety_box_are_kept()
        {
            new DALConfigSBDetalhe(new ConfigSBDetalhe(52, 1, 1, 1, "60", "segundos")).Insert();
            // Observacoes may be null on insert.
            new DALConfigSBDetalhe(new ConfigSBDetalhe(52, 1, 1, 2, "10.0.0.1", null)).Insert();
            // The fourth argument is ParametroID. Parameter 1 gets a new value and note, and
            // parameter 2 is deleted next.
            new DALConfigSBDetalhe(new ConfigSBDetalhe(52, 1, 1, 1, "30", "meio minuto")).Update();
            new DALConfigSBDetalhe(new ConfigSBDetalhe(52, 1, 1, 2, null, null)).Delete();

            var d = Assert.Single(new DALConfigSBDetalhe(null).GetAllObjects().Cast<IConfigSBDetalhe>(), c => c.DispositivoID == 52);
            Assert.Equal((1, "30", "meio minuto"), (d.ParametroID, d.ParamValue, d.Observacoes));
            Assert.Throws<NotDeletedException>(() => new DALConfigSBDetalhe(new ConfigSBDetalhe(52, 1, 1, 2, null, null)).Delete());
        }

        /// <summary>
        /// Builds a route window for race 701 whose HoraFIm is Dia plus the given hours, so each
        /// window can be recognised by its end time.
        /// </summary>
        private static LimitacaoRota Janela(int etapa, int veiculo, int piloto, int horas) =>
            new LimitacaoRota { ProvaID = 701, EtapaID = etapa, VeiculoID = veiculo, PilotoID = piloto, HoraInicio = Dia, HoraFIm = Dia.AddHours(horas) };

        [Fact]
        public void Limitacoes_de_rota_are_replaced_per_stage_and_read_per_vehicle()
        {
            // Update replaces every window of one stage of one race with the list given, and
            // leaves other stages alone.
            var dal = new DALLimitacaoRota();
            dal.Update(new List<ILimitacaoRota> { Janela(2, 61, 5, 1), Janela(2, 61, 5, 2), Janela(2, 62, int.MinValue, 3) }, 701, 2);
            dal.Update(new List<ILimitacaoRota> { Janela(3, 61, 5, 4) }, 701, 3);
            // Stage 2 is written a second time, so its three earlier windows must be gone, leaving
            // those ending at hours 5 and 6. Stage 3 keeps its window ending at hour 4.
            dal.Update(new List<ILimitacaoRota> { Janela(2, 61, 5, 5), Janela(2, 62, int.MinValue, 6) }, 701, 2);

            var de61 = dal.GetLimitacaoRotaByVeiculoID(701, 61).Cast<LimitacaoRota>().OrderBy(l => l.EtapaID).ToList();
            // Vehicle 61 ends with one window per stage: stage 2 from the second write and stage 3
            // from its only write.
            Assert.Equal(new[] { (2, 5, Dia.AddHours(5)), (3, 5, Dia.AddHours(4)) }, de61.Select(l => (l.EtapaID, l.PilotoID, l.HoraFIm)));
            // A pilot written as int.MinValue reads back as -1.
            Assert.Equal(-1, Assert.Single(dal.GetLimitacaoRotaByVeiculoID(701, 62).Cast<LimitacaoRota>()).PilotoID);
            // An unknown race gives an empty result, not null.
            Assert.Empty(dal.GetLimitacaoRotaByVeiculoID(702, 61));
        }

        [Fact]
        public void Writes_that_match_no_row_are_refused()
        {
            // Inserting a stage for a race that does not exist is reported as NotInsertedException
            // rather than as a database error.
            Assert.Throws<NotInsertedException>(() => new DALEtapa(new Etapa(99999, 0, "Sem prova", Dia, DateTime.MinValue, 1)).Insert());
            // Each update below targets key 99999, which no row has, and must throw
            // NotUpdatedException instead of doing nothing.
            Assert.Throws<NotUpdatedException>(() => new DALProva(new Prova(99999, "X", "Y", 0, 1, 1, 1, 0)).Update());
            Assert.Throws<NotUpdatedException>(() => new DALEtapa(new Etapa(99999, 2, "X", Dia, DateTime.MinValue, 1)).Update());
            Assert.Throws<NotUpdatedException>(() => new DALEstadoEtapaProva(new EstadoEtapaProva(99999, "X")).Update());
            Assert.Throws<NotUpdatedException>(() => new DALParticipacoesProva(Part(99999, 1, 0)).Update());
            Assert.Throws<NotUpdatedException>(() => new DALOrganizador(new Organizador(99999, "X")).Update());
            Assert.Throws<NotUpdatedException>(() => new DALFuncaoProva(new FuncaoProva(9, 9, 99999)).Update());
            Assert.Throws<NotUpdatedException>(() => new DALIndicativo(new Indicativo(99999, "X", "Y")).Update());
            Assert.Throws<NotUpdatedException>(() => new DALModoFuncionamento(new ModoFuncionamento(99999, "X")).Update());
            Assert.Throws<NotUpdatedException>(() => new DALConfigModem(new ConfigModem(9, 99999, 1)).Update());
            Assert.Throws<NotUpdatedException>(() => new DALConfigSB(new ConfigSB(9, 9, 99999, "X", Dia)).Update());
            Assert.Throws<NotUpdatedException>(() => new DALConfigSBDetalhe(new ConfigSBDetalhe(9, 9, 99999, 1, "X", "Y")).Update());
        }

        [Fact]
        public void Replacing_a_missing_row_rolls_back_and_inserts_nothing()
        {
            // Replacing a row that does not exist throws NotDeletedException, and the replacement
            // row must not have been stored.
            Assert.Throws<NotDeletedException>(() => new DALParticipacoesProva(Part(801, 1, 0)).Update(Part(801, 2, 0)));
            Assert.Empty(new DALParticipacoesProva(null).GetParticipacaoProvaByProvaID(801));
            // The same rule holds for modem configurations: race 801 ends with no rows.
            Assert.Throws<NotDeletedException>(() => new DALConfigModem(new ConfigModem(1, 801, 1)).Update(new ConfigModem(2, 801, 1)));
            Assert.Empty(new DALConfigModem(null).GetConfigModemByProvaID(801));
        }

        [Fact]
        public void Duplicate_keys_and_missing_values_surface_as_DBMessage()
        {
            int prova = AddProva("Rali dos Duplicados").PK_ID;
            // One row of each kind is written first, so a second insert with the same key fields
            // collides with it.
            new DALParticipacoesProva(Part(prova, 1, 0)).Insert();
            new DALFuncaoProva(new FuncaoProva(1, 1, 901)).Insert();
            new DALConfigModem(new ConfigModem(1, 901, 1)).Insert();
            new DALConfigSB(new ConfigSB(1, 1, 901, "X", Dia)).Insert();
            new DALConfigSBDetalhe(new ConfigSBDetalhe(1, 1, 901, 1, "X", "Y")).Insert();

            // The colliding rows differ at most in non-key values, such as the participation state
            // or the modem mode, yet each insert must fail with number 2627.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALParticipacoesProva(Part(prova, 1, 1)).Insert()).Number);
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALFuncaoProva(new FuncaoProva(1, 1, 901)).Insert()).Number);
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALConfigModem(new ConfigModem(1, 901, 2)).Insert()).Number);
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALConfigSB(new ConfigSB(1, 1, 901, "Z", Dia)).Insert()).Number);
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALConfigSBDetalhe(new ConfigSBDetalhe(1, 1, 901, 1, "Z", "Z")).Insert()).Number);
            // A replacement that collides with another row is rolled back: the old row stays.
            new DALParticipacoesProva(Part(prova, 2, 0)).Insert();
            // Replacing vehicle 2 with vehicle 1 collides with the existing vehicle 1 and fails
            // with the same number.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALParticipacoesProva(Part(prova, 2, 0)).Update(Part(prova, 1, 0))).Number);
            Assert.Equal(new[] { 1, 2 }, Veiculos(new DALParticipacoesProva(null).GetParticipacaoProvaByProvaID(prova)));
            // A window without a vehicle breaks NOT NULL.
            var semVeiculo = new LimitacaoRota { ProvaID = 901, EtapaID = 2, VeiculoID = int.MinValue, PilotoID = 1, HoraInicio = Dia, HoraFIm = Dia };
            var janela = new LimitacaoRota { ProvaID = 901, EtapaID = 2, VeiculoID = 5, PilotoID = 1, HoraInicio = Dia, HoraFIm = Dia };
            // Gives stage 2 of race 901 a window for vehicle 5, so the failed replacement below
            // has something to preserve.
            new DALLimitacaoRota().Update(new List<ILimitacaoRota> { janela }, 901, 2);
            // The replacement list holds only the window without a vehicle, so the expected number
            // here is 515 and not 2627.
            Assert.Equal(515, Assert.Throws<DBMessage>(() => new DALLimitacaoRota().Update(new List<ILimitacaoRota> { semVeiculo }, 901, 2)).Number);
            // The failed replacement is undone: the stage keeps its window.
            Assert.Single(new DALLimitacaoRota().GetLimitacaoRotaByVeiculoID(901, 5));
        }
    }
}
