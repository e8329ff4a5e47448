/*
 * Integration tests for the Recibos data-access classes, the connection settings and the
 * error-message lookup, run against the database from DatabaseFixture. Helpers insert a bank, a
 * cheque or a deposit and recover the generated key, either by reading rows back or, for deposits,
 * from the object the insert filled in. Most tests run insert, read, update and delete and expect
 * a later write on a deleted row to throw. The cheque tests also check which cheques still count
 * as valid for a race, and that a cheque used by a deposit cannot be deleted.
 */
using System;
using System.Linq;
using SafetyRally.Logger;
using SRODL.ClassDefinition.Recibos;
using SRODL.Exceptions.DAL;
using TELNELIO.ConnectionHelper;
using TELNELIO.Recibos;
using TELNELIO.Utils;
using Xunit;

namespace TELNELIO.Tests
{
    public class RecibosTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public RecibosTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        /// <summary>
        /// Banks are found again by name with Last, so a repeated name returns the last match
        /// instead of throwing.
        /// </summary>
        private static IBanco AddBanco(string nome)
        {
            new DALBanco(new Banco { Nome = nome }).Insert();
            return new DALBanco(null).GetAllObjects().Cast<IBanco>().Last(b => b.Nome == nome);
        }

        private static ICheque AddCheque(string numero, int bancoID, double valor, DateTime data)
        {
            // DataEntrega MinValue leaves the cheque undelivered, and DataRecepcao is set to the
            // cheque's own date.
            new DALCheque(new Cheque { Numero = numero, BancoID = bancoID, Valor = valor, Titular = "Ana", Data = data, DataEntrega = DateTime.MinValue, DataRecepcao = data, Obs = "" }).Insert();
            return new DALCheque(null).GetAllObjects().Cast<ICheque>().Last(c => c.Numero == numero);
        }

        private static ICaucao AddCaucao(int provaID, int veiculoID, int chequeID)
        {
            // Every deposit is worth 100 and marked Original. The object is returned as inserted,
            // so the test relies on Insert storing the generated CaucaoID on it.
            var caucao = new Caucao { ProvaID = provaID, VeiculoID = veiculoID, SafetyBoxID = 1, Original = true, Data = new DateTime(2026, 3, 1), Valor = 100, Numerario = false, ChequeID = chequeID, Contacto = "912345678" };
            new DALCaucao(caucao).Insert();
            return caucao;
        }

        [Fact]
        public void Connection_settings_reach_the_database_or_fail_to_connect()
        {
            // TestarLigacao takes server, database, user and password, and returns normally when
            // it can connect.
            DALConnectionManager.TestarLigacao(db.Server, "SafetyRally", "sa", "x");
            // A password with a semicolon is a value, not the end of a setting.
            DALConnectionManager.TestarLigacao(db.Server, "SafetyRally", "sa", "x;y");
            // The next DAL call uses this static Password, so an ordinary query must work with it
            // too.
            DALConnectionManager.Password = "x;y";
            Assert.NotNull(new DALBanco(null).GetAllObjects());
            // Null credentials with an unknown server or an unknown database must both end in
            // CannotConnectException.
            Assert.Throws<CannotConnectException>(() => DALConnectionManager.TestarLigacao(db.Server + "-missing", "SafetyRally", null, null));
            Assert.Throws<CannotConnectException>(() => DALConnectionManager.TestarLigacao(db.Server, "BaseQueNaoExiste", null, null));
        }

        [Fact]
        public void Error_messages_are_looked_up_by_code_and_nationality()
        {
            var mensagens = new MensagemErro(SRLogManager.GetCommonLogger());
            // The same code resolves for the nationality set on the connection manager, but not
            // for nationality 99, which throws.
            Assert.Equal("Já existe um registo com esta chave.", mensagens.ObterDescricaoErro(2627, DALConnectionManager.GetInstance().Nacionality));
            Assert.Throws<ErrorCodeMessageNotFoundException>(() => mensagens.ObterDescricaoErro(2627, 99));
        }

        [Fact]
        public void Bancos_are_kept()
        {
            IBanco cgd = AddBanco("CGD");
            IBanco bpi = AddBanco("BPI");

            Assert.Equal("BPI", new DALBanco(null).GetBancoByID(bpi.BancoID).Nome);
            // The bank returned by AddBanco is changed and written back, and its BancoID selects
            // the row.
            bpi.Nome = "BPI Norte";
            new DALBanco(bpi).Update();
            new DALBanco(cgd).Delete();

            var names = new DALBanco(null).GetAllObjects().Cast<IBanco>().Select(b => b.Nome).ToList();
            Assert.Contains("BPI Norte", names);
            Assert.DoesNotContain("CGD", names);
            Assert.Null(new DALBanco(null).GetBancoByID(cgd.BancoID));
            Assert.Throws<NotDeletedException>(() => new DALBanco(cgd).Delete());
        }

        [Fact]
        public void Cheques_are_kept()
        {
            int banco = AddBanco("Millennium").BancoID;
            ICheque a = AddCheque("A-100", banco, 300, new DateTime(2026, 1, 10, 9, 30, 0));
            ICheque b = AddCheque("A-101", banco, 150, new DateTime(2026, 1, 11));

            ICheque read = new DALCheque(null).GetChequeByID(a.ChequeID);
            // The time of day on Data must survive the round trip, and a DataEntrega of MinValue
            // must come back as MinValue.
            Assert.Equal(("A-100", 300.0, new DateTime(2026, 1, 10, 9, 30, 0), DateTime.MinValue), (read.Numero, read.Valor, read.Data, read.DataEntrega));
            b.Valor = 175;
            new DALCheque(b).Update();
            Assert.Equal(175, new DALCheque(null).GetChequeByID(b.ChequeID).Valor);
            new DALCheque(a).Delete();
            Assert.Null(new DALCheque(null).GetChequeByID(a.ChequeID));
            // Updating a deleted cheque throws NotUpdatedException.
            Assert.Throws<NotUpdatedException>(() => new DALCheque(a).Update());
        }

        [Fact]
        public void Valid_cheques_leave_out_delivered_expired_and_used_up_ones()
        {
            const int prova = 50;
            // The race is written with the fixed key 50 by switching IDENTITY_INSERT on, with a
            // deposit value of 100.
            db.Execute("SET IDENTITY_INSERT Prova ON; INSERT INTO Prova (provaID, nome, caucao) VALUES (50, 'Rali', 100)");
            int banco = AddBanco("Santander").BancoID;
            // Dates are relative to today, so the 30-day limit below gives the same result
            // whenever the test runs.
            DateTime today = DateTime.Now.Date;
            ICheque fresh = AddCheque("V-1", banco, 300, today.AddDays(-2));
            ICheque old = AddCheque("V-2", banco, 300, today.AddDays(-40));
            ICheque delivered = AddCheque("V-3", banco, 300, today.AddDays(-1));
            delivered.DataEntrega = today;
            new DALCheque(delivered).Update();
            ICheque usedUp = AddCheque("V-4", banco, 200, today.AddDays(-1));
            // Cheque V-4 is worth 200 and backs two deposits of 100 in race 50, leaving nothing
            // over. V-1 is worth 300 and backs only one.
            AddCaucao(prova, 1, usedUp.ChequeID);
            AddCaucao(prova, 2, usedUp.ChequeID);
            AddCaucao(prova, 3, fresh.ChequeID);

            // With a limit of 30: V-1, two days old, stays; V-2, forty days old, drops out; V-3
            // has a delivery date; and V-4 is used up.
            var valid = new DALCheque(null).GetChequesValidos(prova, 30).Cast<ICheque>().Select(c => c.Numero).ToList();

            Assert.Contains("V-1", valid);
            Assert.DoesNotContain("V-2", valid);
            Assert.DoesNotContain("V-3", valid);
            Assert.DoesNotContain("V-4", valid);
        }

        [Fact]
        public void Caucoes_are_kept_and_counted_per_cheque()
        {
            int banco = AddBanco("BCP").BancoID;
            ICheque cheque = AddCheque("C-1", banco, 500, new DateTime(2026, 2, 1));
            ICaucao first = AddCaucao(7, 11, cheque.ChequeID);
            ICaucao second = AddCaucao(7, 12, cheque.ChequeID);
            AddCaucao(8, 11, cheque.ChequeID);

            Assert.NotEqual(first.CaucaoID, second.CaucaoID);
            // The count is per race: the third deposit on the same cheque belongs to race 8 and is
            // not counted for race 7.
            Assert.Equal(2, new DALCaucao(null).GetParticipacaoProvaCountWithCheque(7, cheque.ChequeID));
            second.Contacto = "ana@rali.pt";
            new DALCaucao(second).Update();
            new DALCaucao(first).Delete();

            var prova7 = new DALCaucao(null).GetCaucaoByProvaID(7).Cast<ICaucao>().ToList();
            Assert.Equal(new[] { 12 }, prova7.Select(c => c.VeiculoID));
            Assert.Equal(("ana@rali.pt", 100.0, true), (prova7[0].Contacto, prova7[0].Valor, prova7[0].Original));
            Assert.Throws<NotDeletedException>(() => new DALCaucao(first).Delete());
            // The cheque is still used by a deposit, so deleting it is refused by the database.
            Assert.Equal(547, Assert.Throws<DBMessage>(() => new DALCheque(cheque).Delete()).Number);
        }
    }
}
