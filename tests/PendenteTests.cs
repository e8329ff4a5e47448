/*
 * Tests the pending command queue (DALPendente) and the communication log (DALLogComunicacao)
 * against the shared test database. Queue adds a command for a prova and output mode with a fixed
 * protocol, destination, time and command type, and Queued reads back one prova's entries. The
 * Count, Pop and Clear methods are checked to group the modes as follows: Voz alone, Base and BI
 * as data, Router as routes, and GPRS alone. Entries of other provas are left alone. Log helpers
 * insert entries whose PK_ID the insert fills in, and the tests read logs filtered by prova,
 * stage, command type, success and starting id.
 */
using System;
using System.Linq;
using SRODL.ClassDefinition.Logs;
using SRODL.ClassDefinition.Pendente;
using SRODL.Enumerations;
using SRODL.Enums;
using SRODL.Exceptions.DAL;
using SRODL.Interfaces.Pendente;
using TELNELIO.Logs;
using Xunit;

namespace TELNELIO.Tests
{
    /// <summary>
    /// Each test uses its own prova numbers (1 to 5, 10, 20, 21), since all of them share one
    /// database.
    /// </summary>
    public class PendenteTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public PendenteTests(DatabaseFixture db)
        {
            this.db = db;
            // Use repoints the static connection settings, which another test class may have
            // changed.
            db.Use();
        }

        /// <summary>
        /// Hora carries milliseconds, and the round-trip checks compare it exactly.
        /// </summary>
        private static readonly DateTime Hora = new DateTime(2026, 3, 1, 10, 30, 15, 250);

        private static void Queue(int prova, OutputMode modo, string comando) =>
            new DALPendente(new Pendente { ProvaID = prova, ModoSaida = (int)modo, Protocolo = 3, Destino = "912345678", Comando = comando, Data = Hora, TipoComando = 2 }).Insert();

        private static IPendente[] Queued(int prova) =>
            new DALPendente(null).GetAllObjects().Cast<IPendente>().Where(p => p.ProvaID == prova).ToArray();

        [Fact]
        public void Pendentes_are_kept()
        {
            Queue(1, OutputMode.Voz, "a");
            Queue(1, OutputMode.GPRS, "b");

            IPendente[] both = Queued(1);
            // Entries come back in insertion order, which is what lets the test index both[0] and
            // both[1].
            Assert.Equal(new[] { "a", "b" }, both.Select(p => p.Comando));
            Assert.Equal(((int)OutputMode.GPRS, 3, "912345678", Hora, 2), (both[1].ModoSaida, both[1].Protocolo, both[1].Destino, both[1].Data, both[1].TipoComando));
            both[1].Comando = "b2";
            both[1].ModoSaida = (int)OutputMode.Router;
            new DALPendente(both[1]).Update();
            new DALPendente(both[0]).Delete();

            IPendente left = Assert.Single(Queued(1));
            Assert.Equal(("b2", (int)OutputMode.Router), (left.Comando, left.ModoSaida));
            Assert.Throws<NotDeletedException>(() => new DALPendente(both[0]).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALPendente(both[0]).Update());
        }

        [Fact]
        public void Pops_take_the_oldest_entry_of_their_mode_and_event()
        {
            Queue(2, OutputMode.Voz, "voz1");
            Queue(2, OutputMode.Base, "base1");
            Queue(2, OutputMode.Voz, "voz2");
            Queue(2, OutputMode.BI, "bi1");
            Queue(2, OutputMode.Router, "rota1");
            Queue(2, OutputMode.GPRS, "gprs1");
            Queue(3, OutputMode.Voz, "outra prova");
            var dal = new DALPendente(null);

            // Prova 2 holds two Voz entries, two data entries (Base and BI), one Router entry and
            // one GPRS entry; the Voz entry of prova 3 is not counted.
            Assert.Equal((2, 2, 1, 1), (dal.CountVoz(2), dal.CountDados(2), dal.CountRotas(2), dal.CountGPRS(2)));
            IPendente voz = dal.PopVoz(2);
            // PopVoz returns Protocolo -1 although the entry was queued with 3, while PopRotas
            // below returns the queued 3.
            Assert.Equal(("voz1", -1), (voz.Comando, voz.Protocolo));
            Assert.Equal("voz2", dal.PopVoz(2).Comando);
            // Each pop removes its entry, and an empty queue gives null.
            Assert.Null(dal.PopVoz(2));
            // Every entry shares the same Data, so taking the oldest here means the first one
            // inserted: Base before BI.
            Assert.Equal(new[] { "base1", "bi1" }, new[] { dal.PopDados(2).Comando, dal.PopDados(2).Comando });
            Assert.Null(dal.PopDados(2));
            IPendente rota = dal.PopRotas(2);
            Assert.Equal(("rota1", 3), (rota.Comando, rota.Protocolo));
            Assert.Equal("gprs1", dal.PopGPRS(2).Comando);
            Assert.Null(dal.PopGPRS(2));
            Assert.Equal((0, 0, 0, 0), (dal.CountVoz(2), dal.CountDados(2), dal.CountRotas(2), dal.CountGPRS(2)));
            Assert.Equal(1, dal.CountVoz(3));
        }

        [Fact]
        public void Clears_empty_only_their_mode_and_event()
        {
            // Each prova gets one entry per OutputMode value, named after the mode, which the
            // checks below compare by name.
            foreach (OutputMode modo in Enum.GetValues(typeof(OutputMode)))
            {
                Queue(4, modo, modo.ToString());
                Queue(5, modo, modo.ToString());
            }
            var dal = new DALPendente(null);

            dal.ClearVoz(4);
            // Voz is gone and the rest stay in insertion order.
            Assert.Equal(new[] { "BI", "Base", "Router", "GPRS" }, Queued(4).Select(p => p.Comando));
            dal.ClearDados(4);
            Assert.Equal(new[] { "Router", "GPRS" }, Queued(4).Select(p => p.Comando));
            dal.ClearRotas(4);
            Assert.Equal(new[] { "GPRS" }, Queued(4).Select(p => p.Comando));
            dal.ClearGPRS(4);
            Assert.Empty(Queued(4));
            // Prova 5 still holds all five entries, one per mode, until ClearAll empties it.
            Assert.Equal(5, Queued(5).Length);
            dal.ClearAll(5);
            Assert.Empty(Queued(5));
        }

        private static LogComunicacao Log(int prova, int etapa, int tipo, bool sucesso, bool terminado, string enviado)
        {
            var log = new LogComunicacao
            {
                ProvaID = prova, EtapaID = etapa, DataInicio = Hora, DataFim = terminado ? Hora.AddSeconds(5) : DateTime.MinValue,
                NumTelefone = "961234567", VeiculoID = 12, TipoComandoID = tipo, ComandoEnviado = enviado,
                TipoComunicacaoID = 1, ComandoRecebido = "OK", Sucesso = sucesso,
            };
            new DALLogComunicacao(log).Insert();
            return log;
        }

        private static string[] Enviados(System.Collections.ArrayList logs) =>
            logs.Cast<ILogComunicacao>().Select(l => l.ComandoEnviado).ToArray();

        [Fact]
        public void Logs_are_kept()
        {
            LogComunicacao a = Log(10, 1, 1, true, true, "a");
            LogComunicacao b = Log(10, 1, 1, false, false, "b");

            // Insert fills in PK_ID on the object it was given, and ids grow with each insert.
            Assert.True(b.PK_ID > a.PK_ID && a.PK_ID > 0);
            ILogComunicacao read = new DALLogComunicacao(null).GetAllObjects().Cast<ILogComunicacao>().Single(l => l.PK_ID == b.PK_ID);
            Assert.Equal((Hora, DateTime.MinValue, "961234567", 12, 1, "OK", false), (read.DataInicio, read.DataFim, read.NumTelefone, read.VeiculoID, read.TipoComunicacaoID, read.ComandoRecebido, read.Sucesso));
            b.DataFim = Hora.AddMinutes(1);
            b.Sucesso = true;
            new DALLogComunicacao(b).Update();
            new DALLogComunicacao(a).Delete();

            var all = new DALLogComunicacao(null).GetAllObjects().Cast<ILogComunicacao>().ToList();
            Assert.Contains(all, l => l.PK_ID == b.PK_ID && l.Sucesso && l.DataFim == Hora.AddMinutes(1));
            Assert.DoesNotContain(all, l => l.PK_ID == a.PK_ID);
            Assert.Throws<NotDeletedException>(() => new DALLogComunicacao(a).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALLogComunicacao(a).Update());
            b.EtapaID = 2;
            // With EtapaID changed, Delete finds no row, so the stage is part of what a delete
            // matches.
            Assert.Throws<NotDeletedException>(() => new DALLogComunicacao(b).Delete());
            // A negative row limit makes the database reject the query with error number 1014.
            Assert.Equal(1014, Assert.Throws<DBMessage>(() => new DALLogComunicacao(null).GetLogComunicacaoByLastIDs(10, 1, a.PK_ID, -1)).Number);
        }

        [Fact]
        public void Logs_are_read_by_event_stage_and_type()
        {
            var dal = new DALLogComunicacao(null);
            // With no logs for the prova and stage, both last-id readers return 0 instead of
            // failing.
            Assert.Equal(0, dal.GetLastIDLogComunicacao(20, 1));
            Assert.Equal(0, dal.GetLastIDLogComunicacaoByTipo(20, 1, (TipoComandoEnum)1));

            LogComunicacao first = Log(20, 1, 1, true, true, "t1 ok");
            Log(20, 1, 2, false, true, "t2 falhou");
            Log(20, 1, 1, false, true, "t1 falhou");
            LogComunicacao open = Log(20, 1, 1, true, false, "t1 aberto");
            Log(20, 2, 1, true, true, "outra etapa");
            Log(21, 1, 1, true, true, "outra prova");

            // Starting at first's id with a limit of 10, the logs of prova 20 stage 1 come back in
            // id order, while the other stage and the other prova are left out.
            Assert.Equal(new[] { "t1 ok", "t2 falhou", "t1 falhou", "t1 aberto" }, Enviados(dal.GetLogComunicacaoByLastIDs(20, 1, first.PK_ID, 10)));
            // A start of first + 1 skips "t1 ok", and the limit of 2 stops before "t1 aberto".
            Assert.Equal(new[] { "t2 falhou", "t1 falhou" }, Enviados(dal.GetLogComunicacaoByLastIDs(20, 1, first.PK_ID + 1, 2)));
            Assert.Equal(open.PK_ID, dal.GetLastIDLogComunicacao(20, 1));
            // Type 1 without a success filter leaves out "t1 aberto", the log with no end time.
            Assert.Equal(new[] { "t1 ok", "t1 falhou" }, Enviados(dal.GetLogComunicacaoByTipo(20, 1, first.PK_ID, 10, (TipoComandoEnum)1)));
            // The last type-1 id also skips the open log, giving the id just before it, that of
            // "t1 falhou".
            Assert.Equal(open.PK_ID - 1, dal.GetLastIDLogComunicacaoByTipo(20, 1, (TipoComandoEnum)1));
            // With the success filter, the open log is returned again alongside the finished
            // successful one.
            Assert.Equal(new[] { "t1 ok", "t1 aberto" }, Enviados(dal.GetLogComunicacaoByTipoSucesso(20, 1, first.PK_ID, 10, true, (TipoComandoEnum)1)));
            Assert.Equal(new[] { "t1 falhou" }, Enviados(dal.GetLogComunicacaoByTipoSucesso(20, 1, first.PK_ID, 10, false, (TipoComandoEnum)1)));
        }
    }
}
