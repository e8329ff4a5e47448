/*
 * Exercises the human-resources data-access classes against a database shared through an xUnit
 * fixture. Job roles, staff, contact types and contacts are inserted, read back by id, updated,
 * deleted and listed again. Each DAL is built around the entity it acts on, or around null when
 * only its query methods are used. Inserts pass an id of 0, and the helpers find the stored id
 * again by name, so later steps depend on those lookups. The last two tests check which exception
 * type each DAL raises when a row is missing or the database rejects a row.
 */
using System;
using System.Linq;
using SRODL.ClassDefinition.RecursosHumanos;
using SRODL.Enums;
using SRODL.Exceptions.DAL;
using TELNELIO.RecursosHumanos;
using Xunit;

namespace TELNELIO.Tests
{
    public class RecursosHumanosTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        /// <summary>
        /// xUnit builds a new instance for every test but passes the same fixture each time, so Use
        /// runs before each test on the shared database object.
        /// </summary>
        public RecursosHumanosTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        private static IFuncao AddFuncao(string nome, int nivel)
        {
            new DALFuncao(new Funcao(0, nome, nivel)).Insert();
            // Insert does not hand back the new id, so the row is found again by description. Last
            // picks the final match in the returned list, which matters if the same name was
            // inserted earlier.
            return new DALFuncao(null).GetAllObjects().Cast<IFuncao>().Last(f => f.FuncaoDescr == nome);
        }

        private static IFuncionario AddFuncionario(string nome, string numero, DateTime data)
        {
            // Every other field is derived from the two arguments. For name "Luis" and number "32"
            // that gives BI-32, C32, Rua Luis and 2232, the values asserted in
            // Funcionarios_are_kept.
            new DALFuncionario(new Funcionario { Nome = nome, BI = "BI-" + numero, Contribuinte = "C" + numero, Morada = "Rua " + nome, Telefone = "22" + numero, NumeroFuncionario = numero, DataContratacao = data }).Insert();
            return new DALFuncionario(null).GetAllObjects().Cast<IFuncionario>().Last(f => f.Nome == nome);
        }

        private static ITipoContacto AddTipo(string nome)
        {
            new DALTipoContacto(new TipoContacto(0, nome)).Insert();
            return new DALTipoContacto(null).GetAllObjects().Cast<ITipoContacto>().Last(t => t.Designacao == nome);
        }

        [Fact]
        public void Funcoes_are_kept()
        {
            IFuncao juiz = AddFuncao("Juiz", 2);
            IFuncao operador = AddFuncao("Operador", 1);

            IFuncao read = new DALFuncao(null).GetFuncaoByID(operador.PK_ID);
            Assert.Equal(("Operador", 1), (read.FuncaoDescr, read.NivelAcesso));
            // Update is keyed on the id of the entity passed in, so a fresh Funcao carrying
            // operador's id replaces its description and level.
            new DALFuncao(new Funcao(operador.PK_ID, "Operador chefe", 3)).Update();
            new DALFuncao(juiz).Delete();

            var all = new DALFuncao(null).GetAllObjects().Cast<IFuncao>().ToList();
            Assert.Contains(all, f => f.FuncaoDescr == "Operador chefe" && f.NivelAcesso == 3);
            Assert.DoesNotContain(all, f => f.FuncaoDescr == "Juiz");
            // A deleted id reads back as null rather than raising.
            Assert.Null(new DALFuncao(null).GetFuncaoByID(juiz.PK_ID));
        }

        [Fact]
        public void Funcionarios_are_kept()
        {
            IFuncionario eva = AddFuncionario("Eva", "31", new DateTime(2020, 1, 15));
            IFuncionario luis = AddFuncionario("Luis", "32", new DateTime(2021, 6, 1));

            IFuncionario read = new DALFuncionario(null).GetFuncionarioByID(luis.PK_ID);
            Assert.Equal(("Luis", "BI-32", "C32", "Rua Luis", "2232", "32", new DateTime(2021, 6, 1)),
                (read.Nome, read.BI, read.Contribuinte, read.Morada, read.Telefone, read.NumeroFuncionario, read.DataContratacao));
            // The object read from the database is changed in place and handed straight back to
            // Update, so its id stays the stored one.
            read.Telefone = "939";
            read.DataContratacao = new DateTime(2022, 3, 4);
            new DALFuncionario(read).Update();
            new DALFuncionario(eva).Delete();

            var all = new DALFuncionario(null).GetAllObjects().Cast<IFuncionario>().ToList();
            Assert.Contains(all, f => f.Nome == "Luis" && f.Telefone == "939" && f.DataContratacao == new DateTime(2022, 3, 4));
            Assert.DoesNotContain(all, f => f.Nome == "Eva");
            Assert.Null(new DALFuncionario(null).GetFuncionarioByID(eva.PK_ID));
        }

        [Fact]
        public void Tipos_de_contacto_are_kept_next_to_the_seeded_ones()
        {
            ITipoContacto pager = AddTipo("Pager");
            ITipoContacto radio = AddTipo("Radio");

            Assert.Equal("Radio", new DALTipoContacto(null).GetTipoContactoByID(radio.PK_ID).Designacao);
            // Type 4 is not inserted here; it is expected among the seeded types as Email, and
            // Telefone further down is likewise seeded.
            Assert.Equal("Email", new DALTipoContacto(null).GetTipoContactoByID((TipoContactoEnum)4).Designacao);
            new DALTipoContacto(new TipoContacto(radio.PK_ID, "Radio VHF")).Update();
            new DALTipoContacto(pager).Delete();

            var names = new DALTipoContacto(null).GetAllObjects().Cast<ITipoContacto>().Select(t => t.Designacao).ToList();
            Assert.Contains("Radio VHF", names);
            Assert.Contains("Telefone", names);
            Assert.DoesNotContain("Pager", names);
            Assert.Null(new DALTipoContacto(null).GetTipoContactoByID(pager.PK_ID));
            // Both lookup overloads, by int and by TipoContactoEnum, must return null for the
            // deleted id.
            Assert.Null(new DALTipoContacto(null).GetTipoContactoByID((TipoContactoEnum)pager.PK_ID));
        }

        [Fact]
        public void Contactos_are_kept_per_person()
        {
            IFuncionario ana = AddFuncionario("Ana C", "41", new DateTime(2019, 2, 2));
            IFuncionario rui = AddFuncionario("Rui C", "42", new DateTime(2019, 3, 3));
            // The third argument links the contact to its owner; the email's stored PK_ID is later
            // checked to survive its update.
            new DALContacto(new Contacto("210000001", 1, ana.PK_ID, 0)).Insert();
            new DALContacto(new Contacto("ana@x.pt", 4, ana.PK_ID, 0)).Insert();
            new DALContacto(new Contacto("210000002", 1, rui.PK_ID, 0)).Insert();

            // Only Ana's two rows come back, not Rui's. They are sorted by value before the
            // comparison because no order is asserted.
            var anas = new DALContacto(null).GetContactosByPessoaID(ana.PK_ID).Cast<IContacto>().ToList();
            Assert.Equal(new[] { "210000001", "ana@x.pt" }, anas.Select(c => c.Valor).OrderBy(v => v));
            Assert.All(anas, c => Assert.Equal(ana.PK_ID, c.Owner));
            IContacto email = anas.Single(c => c.TipoID == 4);
            email.Valor = "ana@y.pt";
            new DALContacto(email).Update();
            // Deleting the type 1 row removes value 210000001, which the final list must no longer
            // contain, while Rui's contact stays.
            new DALContacto(anas.Single(c => c.TipoID == 1)).Delete();

            var all = new DALContacto(null).GetAllObjects().Cast<IContacto>().ToList();
            Assert.Contains(all, c => c.Owner == ana.PK_ID && c.PK_ID == email.PK_ID && c.Valor == "ana@y.pt" && c.TipoID == 4);
            Assert.DoesNotContain(all, c => c.Valor == "210000001");
            Assert.Contains(all, c => c.Owner == rui.PK_ID && c.Valor == "210000002");
        }

        [Fact]
        public void Changes_to_missing_rows_are_refused()
        {
            // Id 9999 is assumed not to exist. Each DAL must raise instead of quietly affecting no
            // rows: update misses as NotUpdatedException, and delete misses as NotDeletedException
            // except for staff.
            Assert.Throws<NotUpdatedException>(() => new DALFuncao(new Funcao(9999, "x", 1)).Update());
            Assert.Throws<NotDeletedException>(() => new DALFuncao(new Funcao(9999, "x", 1)).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALFuncionario(new Funcionario { PK_ID = 9999, Nome = "x" }).Update());
            // The staff DAL reports a failed delete as NotUpdatedException.
            Assert.Throws<NotUpdatedException>(() => new DALFuncionario(new Funcionario { PK_ID = 9999, Nome = "x" }).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALTipoContacto(new TipoContacto(9999, "x")).Update());
            Assert.Throws<NotDeletedException>(() => new DALTipoContacto(new TipoContacto(9999, "x")).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALContacto(new Contacto("x", 1, 9999, 9999)).Update());
            Assert.Throws<NotDeletedException>(() => new DALContacto(new Contacto("x", 1, 9999, 9999)).Delete());
        }

        [Fact]
        public void A_contact_without_a_person_is_refused_by_the_database()
        {
            // An owner of int.MinValue matches no person, so the database refuses the insert. The
            // DAL surfaces that as DBMessage carrying the server's error number, expected to be
            // 515.
            DBMessage e = Assert.Throws<DBMessage>(() => new DALContacto(new Contacto("x", 1, int.MinValue, 0)).Insert());
            Assert.Equal(515, e.Number);
        }
    }
}
