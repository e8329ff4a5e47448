/*
 * Exercises the DALs for communication protocols, command types, commands with their parameters,
 * configuration lists, and the commands and parameter values stored in a list. Helpers add a
 * protocol, type or command and recover its key by taking the last listed match by name. Keys are
 * composite: commands and parameters are looked up together with their protocol, and configuration
 * values by list, command, protocol and parameter. Each entity gets an insert, read, update and
 * delete round trip, plus an error test of exception types and SQL Server error numbers. The
 * configuration tests also check that SafeInsertWithParameters and SafeUpdateWithParameters
 * replace a whole parameter set or undo everything on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SRODL.ClassDefinition;
using SRODL.ClassDefinition.Protocolos;
using SRODL.Enums;
using SRODL.Exceptions.DAL;
using TELNELIO.Protocolos;
using Xunit;

namespace TELNELIO.Tests
{
    public class ProtocolosTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public ProtocolosTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        private static IProtocolo AddProtocolo(string designacao)
        {
            // Handler is fixed at 1, which Protocolos_are_kept reads back.
            new DALProtocolo(new Protocolo { Designacao = designacao, Handler = 1 }).Insert();
            return new DALProtocolo(null).GetAllObjects().Cast<IProtocolo>().Last(p => p.Designacao == designacao);
        }

        private static ITipoComando AddTipo(string descricao)
        {
            new DALTipoComando(new TipoComando(0, descricao)).Insert();
            return new DALTipoComando(null).GetAllObjects().Cast<ITipoComando>().Last(t => t.Designacao == descricao);
        }

        /// <summary>
        /// The derived fields are FriendlyName designacao + "!", CommandSTR "$" + designacao and
        /// Example "ex". For "Pedir", that gives "Pedir!", "$Pedir" and "ex".
        /// </summary>
        private static Comando NewComando(int protocoloID, int tipo, string designacao) =>
            new Comando { ProtocoloID = protocoloID, TipoComando = tipo, Designacao = designacao, FriendlyName = designacao + "!", CommandSTR = "$" + designacao, Example = "ex" };

        /// <summary>
        /// Each name becomes a Parametro with DefaultValue "0", TipoDados 1 and the name as
        /// Description. The command is then found among its protocol's commands to learn its
        /// CommandoID.
        /// </summary>
        private static IComando AddComando(Comando comando, params string[] parametros)
        {
            new DALComando(comando).InsertWithParameters(parametros.Select(n => (IParametro)new Parametro { Nome = n, DefaultValue = "0", TipoDados = 1, Description = n }).ToList());
            return new DALComando(null).GetComandosByProtocolo(comando.ProtocoloID).Cast<IComando>().Last(c => c.Designacao == comando.Designacao);
        }

        [Fact]
        public void Protocolos_are_kept()
        {
            IProtocolo a = AddProtocolo("Protocolo A");
            IProtocolo b = AddProtocolo("Protocolo B");

            IProtocolo read = new DALProtocolo(null).GetProtocoloByID(b.PK_ID);
            Assert.Equal(("Protocolo B", 1), (read.Designacao, read.Handler));
            b.Designacao = "Protocolo B2";
            b.Handler = 7;
            new DALProtocolo(b).Update();
            new DALProtocolo(a).Delete();

            var all = new DALProtocolo(null).GetAllObjects().Cast<IProtocolo>().ToList();
            Assert.Contains(all, p => p.PK_ID == b.PK_ID && p.Designacao == "Protocolo B2" && p.Handler == 7);
            Assert.DoesNotContain(all, p => p.PK_ID == a.PK_ID);
            Assert.Null(new DALProtocolo(null).GetProtocoloByID(a.PK_ID));
            // Once the row is deleted, both a second Delete and an Update raise exceptions instead
            // of affecting nothing.
            Assert.Throws<NotDeletedException>(() => new DALProtocolo(a).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALProtocolo(a).Update());
        }

        [Fact]
        public void TiposComando_are_kept()
        {
            ITipoComando reset = AddTipo("Reset");
            ITipoComando posicao = AddTipo("Posição");

            Assert.Equal("Posição", new DALTipoComando(null).GetTipoComandoByID(posicao.PK_ID).Designacao);
            // GetTipoComandoByID has an int and a TipoComandoEnum overload. Both find the same
            // row, and both return null once it is deleted.
            Assert.Equal("Reset", new DALTipoComando(null).GetTipoComandoByID((TipoComandoEnum)reset.PK_ID).Designacao);
            new DALTipoComando(new TipoComando(posicao.PK_ID, "Posição actual")).Update();
            new DALTipoComando(reset).Delete();

            var all = new DALTipoComando(null).GetAllObjects().Cast<ITipoComando>().ToList();
            Assert.Contains(all, t => t.PK_ID == posicao.PK_ID && t.Designacao == "Posição actual");
            Assert.DoesNotContain(all, t => t.PK_ID == reset.PK_ID);
            Assert.Null(new DALTipoComando(null).GetTipoComandoByID(reset.PK_ID));
            Assert.Null(new DALTipoComando(null).GetTipoComandoByID((TipoComandoEnum)reset.PK_ID));
            Assert.Throws<NotDeletedException>(() => new DALTipoComando(reset).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALTipoComando(reset).Update());
        }

        /// <summary>
        /// Protocol p uses the new type usado and type 1. q uses none, so every type stays
        /// available to q.
        /// </summary>
        [Fact]
        public void Available_comandos_leave_out_the_types_a_protocol_uses_but_1_and_2()
        {
            IProtocolo p = AddProtocolo("Disponiveis P");
            IProtocolo q = AddProtocolo("Disponiveis Q");
            ITipoComando usado = AddTipo("Usado");
            ITipoComando livre = AddTipo("Livre");
            AddComando(NewComando(p.PK_ID, usado.PK_ID, "c1"));
            AddComando(NewComando(p.PK_ID, 1, "c2"));

            var forP = new DALTipoComando(null).GetAvailableComandos(p.PK_ID).Cast<ITipoComando>().Select(t => t.PK_ID).ToList();
            var forQ = new DALTipoComando(null).GetAvailableComandos(q.PK_ID).Cast<ITipoComando>().Select(t => t.PK_ID).ToList();

            // Types 1 and 2 stay available to p even though p already has a command of type 1.
            Assert.Contains(1, forP);
            Assert.Contains(2, forP);
            Assert.Contains(livre.PK_ID, forP);
            Assert.DoesNotContain(usado.PK_ID, forP);
            // Type 1 is both used and always offered, and it must not appear twice.
            Assert.Equal(forP.Count, forP.Distinct().Count());
            Assert.Contains(usado.PK_ID, forQ);
        }

        [Fact]
        public void Comandos_are_kept_with_their_parametros()
        {
            // Protocol 11 has no Protocolo row in this test; commands are stored under the number
            // alone.
            IComando pedir = AddComando(NewComando(11, 1, "Pedir"), "intervalo", "destino");
            IComando parar = AddComando(NewComando(11, 2, "Parar"));
            AddComando(NewComando(12, 1, "Pedir noutro"));

            // Parameters come back in the order they were given: "intervalo", then "destino".
            var parametros = new DALParametro(null).GetParametrosByComando(11, pedir.CommandoID).Cast<IParametro>().ToList();
            Assert.Equal(new[] { "intervalo", "destino" }, parametros.Select(x => x.Nome));
            Assert.Empty(new DALParametro(null).GetParametrosByComando(11, parar.CommandoID));
            Assert.Equal(new[] { "Pedir", "Parar" }, new DALComando(null).GetComandosByProtocolo(11).Cast<IComando>().Select(c => c.Designacao));
            Assert.Equal(new[] { "Parar" }, new DALComando(null).GetComandosByTipo(11, (TipoComandoEnum)2).Cast<IComando>().Select(c => c.Designacao));
            // The argument order here is (command, protocol), whereas GetParametrosByComando takes
            // (protocol, command).
            IComando read = new DALComando(null).GetComandoByID(pedir.CommandoID, 11);
            Assert.Equal(("Pedir!", "$Pedir", "ex", 1), (read.FriendlyName, read.CommandSTR, read.Example, read.TipoComando));

            read.Designacao = "Pedir posição";
            read.TipoComando = 2;
            // The update writes back the object read above, with a new designation and type 2.
            new DALComando(read).Update();
            new DALComando(parar).Delete();

            var all = new DALComando(null).GetAllObjects().Cast<IComando>().ToList();
            Assert.Contains(all, c => c.CommandoID == pedir.CommandoID && c.Designacao == "Pedir posição" && c.TipoComando == 2);
            Assert.DoesNotContain(all, c => c.CommandoID == parar.CommandoID);
            // Commands of other protocols are untouched by the update and delete.
            Assert.Contains(all, c => c.Designacao == "Pedir noutro");
        }

        [Fact]
        public void Comando_errors()
        {
            IComando comando = AddComando(NewComando(13, 1, "Apagado"));
            new DALComando(comando).Delete();

            Assert.Null(new DALComando(null).GetComandoByID(comando.CommandoID, 13));
            Assert.Throws<NotDeletedException>(() => new DALComando(comando).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALComando(comando).Update());
            // Plain Insert raises InvalidOperationException; these tests add commands only through
            // InsertWithParameters.
            Assert.Throws<InvalidOperationException>(() => new DALComando(comando).Insert());
            var semProtocolo = NewComando(int.MinValue, 1, "Sem protocolo");
            // 515 is SQL Server's error for a NULL in a column that forbids it. int.MinValue as
            // the protocol id reaches the table as NULL, even with an empty parameter list.
            Assert.Equal(515, Assert.Throws<DBMessage>(() => new DALComando(semProtocolo).InsertWithParameters(new List<IParametro>())).Number);
        }

        [Fact]
        public void Parametros_are_kept()
        {
            // No ParameterID is given; the stored one is learned from the listing below.
            new DALParametro(new Parametro { CommandoID = 5, ProtocoloID = 21, Nome = "ip", DefaultValue = "0.0.0.0", TipoDados = 3, Description = "IP" }).Insert();
            new DALParametro(new Parametro { CommandoID = 5, ProtocoloID = 21, Nome = "porta", DefaultValue = "80", TipoDados = 1, Description = "Porta" }).Insert();
            new DALParametro(new Parametro { CommandoID = 6, ProtocoloID = 21, Nome = "outro", TipoDados = 1 }).Insert();

            var doComando = new DALParametro(null).GetParametrosByComando(21, 5).Cast<IParametro>().ToList();
            Assert.Equal(new[] { "ip", "porta" }, doComando.Select(x => x.Nome));
            // Index 1 is "porta" because the listing keeps insertion order.
            IParametro porta = doComando[1];
            // The key order is (protocol, command, parameter).
            IParametro read = new DALParametro(null).GetParametroByID(21, 5, porta.ParameterID);
            Assert.Equal(("80", 1, "Porta"), (read.DefaultValue, read.TipoDados, read.Description));

            porta.DefaultValue = "8080";
            new DALParametro(porta).Update();
            new DALParametro(doComando[0]).Delete();

            var all = new DALParametro(null).GetAllObjects().Cast<IParametro>().ToList();
            Assert.Contains(all, x => x.ParameterID == porta.ParameterID && x.DefaultValue == "8080");
            Assert.DoesNotContain(all, x => x.ParameterID == doComando[0].ParameterID);
            Assert.Contains(all, x => x.Nome == "outro");
        }

        [Fact]
        public void Parametro_errors()
        {
            // This parameter was never stored, so lookup, delete and update all have nothing to
            // match.
            var perdido = new Parametro { ParameterID = 999, CommandoID = 5, ProtocoloID = 22, Nome = "x" };

            Assert.Null(new DALParametro(null).GetParametroByID(22, 5, 999));
            Assert.Throws<NotDeletedException>(() => new DALParametro(perdido).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALParametro(perdido).Update());
            var semComando = new Parametro { CommandoID = int.MinValue, ProtocoloID = 22, Nome = "x" };
            // As with commands, an int.MinValue parent id gives error 515.
            Assert.Equal(515, Assert.Throws<DBMessage>(() => new DALParametro(semComando).Insert()).Number);
        }

        [Fact]
        public void ListasConfiguracoes_are_kept()
        {
            new DALListaConfiguracoes(new ListaConfiguracoes { ProtocoloID = 31, GrupoOperadorID = 7, Nome = "Arranque" }).Insert();
            new DALListaConfiguracoes(new ListaConfiguracoes { ProtocoloID = 31, GrupoOperadorID = 7, Nome = "Noite" }).Insert();
            new DALListaConfiguracoes(new ListaConfiguracoes { ProtocoloID = 31, GrupoOperadorID = 8, Nome = "Outro grupo" }).Insert();

            var doGrupo = new DALListaConfiguracoes(null).GetListaConfiguracoesByOperadorID(31, 7).Cast<IListaConfiguracoes>().ToList();
            // Lists of group 7 come back in insertion order; the group 8 list is left out.
            Assert.Equal(new[] { "Arranque", "Noite" }, doGrupo.Select(l => l.Nome));
            IListaConfiguracoes noite = doGrupo[1];
            // The key order is (list, protocol).
            Assert.Equal("Noite", new DALListaConfiguracoes(null).GetListaConfiguracoesByID(noite.ListaID, 31).Nome);

            noite.Nome = "Noite longa";
            noite.GrupoOperadorID = 8;
            // Moving "Noite" to group 8 gives that group two lists, which the final assertion
            // counts.
            new DALListaConfiguracoes(noite).Update();
            new DALListaConfiguracoes(doGrupo[0]).Delete();

            var all = new DALListaConfiguracoes(null).GetAllObjects().Cast<IListaConfiguracoes>().ToList();
            Assert.Contains(all, l => l.ListaID == noite.ListaID && l.Nome == "Noite longa" && l.GrupoOperadorID == 8);
            Assert.DoesNotContain(all, l => l.ListaID == doGrupo[0].ListaID);
            Assert.Equal(2, new DALListaConfiguracoes(null).GetListaConfiguracoesByOperadorID(31, 8).Count);
        }

        [Fact]
        public void ListaConfiguracoes_errors()
        {
            var perdida = new ListaConfiguracoes { ListaID = 999, ProtocoloID = 32, Nome = "x" };

            Assert.Null(new DALListaConfiguracoes(null).GetListaConfiguracoesByID(999, 32));
            Assert.Throws<NotDeletedException>(() => new DALListaConfiguracoes(perdida).Delete());
            // A missing list's Update raises NotInsertedException, while its Delete raises
            // NotDeletedException.
            Assert.Throws<NotInsertedException>(() => new DALListaConfiguracoes(perdida).Update());
            var semProtocolo = new ListaConfiguracoes { ProtocoloID = int.MinValue, Nome = "x" };
            Assert.Equal(515, Assert.Throws<DBMessage>(() => new DALListaConfiguracoes(semProtocolo).Insert()).Number);
        }

        /// <summary>
        /// Every value belongs to protocol 41; only list, command and parameter vary.
        /// </summary>
        private static ConfiguracaoParametro Valor(int lista, int comando, int parametro, string valor) =>
            new ConfiguracaoParametro { ListaID = lista, ComandoID = comando, ProtocoloID = 41, ParametroID = parametro, Valor = valor };

        /// <summary>
        /// Arguments go in as (command, protocol, list). The values are sorted by ParametroID and
        /// formatted as "id=value", e.g. "1=30".
        /// </summary>
        private static List<string> Valores(int lista, int comando) =>
            new DALConfiguracaoParametro(null).GetConfiguracaoParametrosByComandoID(comando, 41, lista).Cast<IConfiguracaoParametro>()
                .OrderBy(p => p.ParametroID).Select(p => p.ParametroID + "=" + p.Valor).ToList();

        [Fact]
        public void ConfiguracoesComando_are_kept_with_their_parametros()
        {
            var gps = new ConfiguracaoComando { ListaID = 1, ComandoID = 10, ProtocoloID = 41 };
            var sms = new ConfiguracaoComando { ListaID = 1, ComandoID = 11, ProtocoloID = 41 };
            // The command row and its two values are written in one call. The sms command is added
            // without values, and list 2 also gets command 10.
            new DALConfiguracaoComando(gps).SafeInsertWithParameters(new List<IConfiguracaoParametro> { Valor(1, 10, 1, "30"), Valor(1, 10, 2, "on") });
            new DALConfiguracaoComando(sms).Insert();
            new DALConfiguracaoComando(new ConfiguracaoComando { ListaID = 2, ComandoID = 10, ProtocoloID = 41 }).Insert();

            // Only list 1's commands are listed, in the order 10, 11.
            Assert.Equal(new[] { 10, 11 }, new DALConfiguracaoComando(null).GetConfiguracaoComandoByConfigID(1, 41).Cast<IConfiguracaoComando>().Select(c => c.ComandoID));
            Assert.Equal(new[] { "1=30", "2=on" }, Valores(1, 10));

            // Giving the same two parameter ids replaces their values in place.
            new DALConfiguracaoComando(gps).SafeUpdateWithParameters(new List<IConfiguracaoParametro> { Valor(1, 10, 1, "60"), Valor(1, 10, 2, "off") });
            Assert.Equal(new[] { "1=60", "2=off" }, Valores(1, 10));
            // The list replaces the parameters: one not stored yet is added, one left out is removed.
            new DALConfiguracaoComando(gps).SafeUpdateWithParameters(new List<IConfiguracaoParametro> { Valor(1, 10, 1, "90"), Valor(1, 10, 3, "sim") });
            // Parameter 2 is gone and 3 is new.
            Assert.Equal(new[] { "1=90", "3=sim" }, Valores(1, 10));
            new DALConfiguracaoComando(sms).Delete();

            var all = new DALConfiguracaoComando(null).GetAllObjects().Cast<IConfiguracaoComando>().Select(c => (c.ListaID, c.ComandoID)).ToList();
            Assert.Contains((1, 10), all);
            Assert.Contains((2, 10), all);
            Assert.DoesNotContain((1, 11), all);
        }

        [Fact]
        public void ConfiguracaoComando_errors_leave_nothing_half_done()
        {
            var cmd = new ConfiguracaoComando { ListaID = 3, ComandoID = 10, ProtocoloID = 41 };
            new DALConfiguracaoComando(cmd).SafeInsertWithParameters(new List<IConfiguracaoParametro> { Valor(3, 10, 1, "30") });

            // Inserting the same list, command and protocol again fails with duplicate key error
            // 2627. Plain Update is not implemented, so changes go through
            // SafeUpdateWithParameters.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALConfiguracaoComando(cmd).Insert()).Number);
            Assert.Throws<NotImplementedException>(() => new DALConfiguracaoComando(cmd).Update());
            var ausente = new ConfiguracaoComando { ListaID = 3, ComandoID = 99, ProtocoloID = 41 };
            // Command 99 is not in list 3. Delete raises NotDeletedException, and
            // SafeUpdateWithParameters raises NotUpdatedException even with an empty list.
            Assert.Throws<NotDeletedException>(() => new DALConfiguracaoComando(ausente).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALConfiguracaoComando(ausente).SafeUpdateWithParameters(new List<IConfiguracaoParametro>()));

            // A parameter given twice: the command row inserted first is rolled back.
            var novo = new ConfiguracaoComando { ListaID = 3, ComandoID = 12, ProtocoloID = 41 };
            // Both values use key (3, 12, 1), so the second insert fails with 2627.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALConfiguracaoComando(novo).SafeInsertWithParameters(
                new List<IConfiguracaoParametro> { Valor(3, 12, 1, "a"), Valor(3, 12, 1, "b") })).Number);
            // No command 12 row and no values remain after the failure.
            Assert.DoesNotContain(12, new DALConfiguracaoComando(null).GetConfiguracaoComandoByConfigID(3, 41).Cast<IConfiguracaoComando>().Select(c => c.ComandoID));
            Assert.Empty(Valores(3, 12));

            // A parameter given twice: the update is rolled back and the old values are kept.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALConfiguracaoComando(cmd).SafeUpdateWithParameters(
                new List<IConfiguracaoParametro> { Valor(3, 10, 1, "60"), Valor(3, 10, 1, "novo") })).Number);
            // Even the first value, "60", written before the duplicate failed, is undone.
            Assert.Equal(new[] { "1=30" }, Valores(3, 10));
        }

        [Fact]
        public void ConfiguracoesParametro_are_kept()
        {
            new DALConfiguracaoParametro(Valor(5, 20, 1, "a")).Insert();
            new DALConfiguracaoParametro(Valor(5, 20, 2, "b")).Insert();
            new DALConfiguracaoParametro(Valor(5, 21, 1, "c")).Insert();

            Assert.Equal(new[] { "1=a", "2=b" }, Valores(5, 20));
            // The key order is (list, command, protocol, parameter).
            Assert.Equal("b", new DALConfiguracaoParametro(null).GetConfiguracaoParametroByID(5, 20, 41, 2).Valor);
            new DALConfiguracaoParametro(Valor(5, 20, 2, "B")).Update();
            // Delete needs only the key, so Valor may be null.
            new DALConfiguracaoParametro(Valor(5, 20, 1, null)).Delete();

            Assert.Equal(new[] { "2=B" }, Valores(5, 20));
            var all = new DALConfiguracaoParametro(null).GetAllObjects().Cast<IConfiguracaoParametro>().Where(p => p.ListaID == 5).Select(p => p.Valor).ToList();
            // Ordinal order puts "B" (code 66) before "c" (code 99).
            Assert.Equal(new[] { "B", "c" }, all.OrderBy(v => v, StringComparer.Ordinal));
        }

        [Fact]
        public void ConfiguracaoParametro_errors()
        {
            new DALConfiguracaoParametro(Valor(6, 20, 1, "a")).Insert();

            // A value with the same list, command, protocol and parameter is a duplicate key,
            // error 2627.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALConfiguracaoParametro(Valor(6, 20, 1, "b")).Insert()).Number);
            Assert.Null(new DALConfiguracaoParametro(null).GetConfiguracaoParametroByID(6, 20, 41, 2));
            Assert.Throws<NotDeletedException>(() => new DALConfiguracaoParametro(Valor(6, 20, 2, null)).Delete());
            // A missing value's Update raises NotInsertedException, not NotUpdatedException.
            Assert.Throws<NotInsertedException>(() => new DALConfiguracaoParametro(Valor(6, 20, 2, "x")).Update());
        }
    }
}
