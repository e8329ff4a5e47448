/*
 * These tests drive the DAL classes for SIM cards, card ranges, card groups per device, card
 * states and operator groups against a shared DatabaseFixture. Each test inserts, reads back,
 * updates and deletes, then checks that later calls on deleted or unknown keys throw the DAL's
 * exceptions. Cards are found again by number through GetAllObjects, since the database assigns
 * their PK_ID. Number prefixes and device numbers differ per test, so the shared rows don't
 * collide.
 */
using System.Linq;
using SRODL.ClassDefinition.Cartoes;
using SRODL.Exceptions.DAL;
using TELNELIO.Cartoes;
using Xunit;

namespace TELNELIO.Tests
{
    public class CartoesTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public CartoesTests(DatabaseFixture db)
        {
            this.db = db;
            db.Use();
        }

        /// <summary>
        /// Single throws unless exactly one card has this number.
        /// </summary>
        private static ICartaoSIM Cartao(string numero) =>
            new DALCartao(null).GetAllObjects().Cast<ICartaoSIM>().Single(c => c.Numero == numero);

        /// <summary>
        /// HasPin follows from whether a PIN is given. The card is read back so the caller gets the
        /// PK_ID the database assigned.
        /// </summary>
        private static ICartaoSIM AddCartao(string numero, string nome, string pin)
        {
            new DALCartao(new CartaoSIM { Numero = numero, Nome = nome, HasPin = pin != null, Pin = pin, StatusID = 1 }).Insert();
            return Cartao(numero);
        }

        [Fact]
        public void Cartoes_are_kept()
        {
            ICartaoSIM a = AddCartao("961000001", "Vodafone 1", "1234");
            ICartaoSIM b = AddCartao("961000002", "Vodafone 2", null);
            // The leading zero of "0123" survives, so the PIN is kept as text.
            Assert.Equal("0123", AddCartao("961000003", "Vodafone 3", "0123").Pin);

            ICartaoSIM read = new DALCartao(null).GetCartaoByID(a.PK_ID);
            Assert.Equal(("961000001", "Vodafone 1", true, "1234", 1), (read.Numero, read.Nome, read.HasPin, read.Pin, read.StatusID));
            Assert.False(Cartao("961000002").HasPin);

            b.Nome = "TMN 2";
            b.HasPin = true;
            b.Pin = "4321";
            new DALCartao(b).Update();
            new DALCartao(a).Delete();

            Assert.Equal(("TMN 2", "4321"), (Cartao("961000002").Nome, Cartao("961000002").Pin));
            Assert.DoesNotContain(new DALCartao(null).GetAllObjects().Cast<ICartaoSIM>(), c => c.Numero == "961000001");
            // Reading a deleted card gives an object with PK_ID 0 rather than null.
            Assert.Equal(0, new DALCartao(null).GetCartaoByID(a.PK_ID).PK_ID);
        }

        [Fact]
        public void Cartao_errors()
        {
            ICartaoSIM c = AddCartao("962000001", "Duplo", null);

            // Only the number is set, and a repeated number alone gives the duplicate-key error
            // 2627.
            DBMessage duplicate = Assert.Throws<DBMessage>(() => new DALCartao(new CartaoSIM { Numero = "962000001" }).Insert());
            Assert.Equal(2627, duplicate.Number);
            new DALCartao(c).Delete();
            Assert.Throws<NotDeletedException>(() => new DALCartao(c).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALCartao(c).Update());

            // Text where SQL Server needs an integer stores nothing: the range's first number.
            Assert.Equal(8114, Assert.Throws<DBMessage>(() => new DALCartao(null).InserirGama("96300A100", 2, "SIM", 1, false, null, 1)).Number);
            // Both the deleted single card and every card of the failed range are absent.
            Assert.DoesNotContain(new DALCartao(null).GetAllObjects().Cast<ICartaoSIM>(), k => k.Numero.StartsWith("96200") || k.Numero.StartsWith("9630"));
        }

        [Fact]
        public void A_range_of_cards_is_inserted_skipping_numbers_already_there()
        {
            // Cards 913000001 to 913000003 are named SIM7 to SIM9, with PIN "1111" and status 2,
            // as the expected rows show.
            new DALCartao(null).InserirGama("913000001", 3, "SIM", 7, true, "1111", 2);
            // 913000003 is already there: only 913000004 is added, and the call does not fail.
            new DALCartao(null).InserirGama("913000003", 2, "Extra", 1, false, null, 2);

            var range = new DALCartao(null).GetAllObjects().Cast<ICartaoSIM>()
                .Where(c => c.Numero.StartsWith("91300")).OrderBy(c => c.Numero)
                .Select(c => (c.Numero, c.Nome, c.StatusID)).ToList();
            // The second call would have named 913000003 "Extra1". It is skipped, so 913000004
            // becomes "Extra2" with status 2, while the original 913000003 keeps "SIM9".
            Assert.Equal(new[]
            {
                ("913000001", "SIM7", 2), ("913000002", "SIM8", 2), ("913000003", "SIM9", 2), ("913000004", "Extra2", 2),
            }, range);
            Assert.Equal("1111", Cartao("913000002").Pin);
        }

        [Fact]
        public void Card_groups_are_kept()
        {
            int c1 = AddCartao("964000001", "G1", null).PK_ID;
            int c2 = AddCartao("964000002", "G2", null).PK_ID;
            int c3 = AddCartao("964000003", "G3", null).PK_ID;
            new DALCartaoGrupo(new CartaoGrupo(50, 1, c1, 10, 3)).Insert();
            new DALCartaoGrupo(new CartaoGrupo(50, 2, c2, 11, 3)).Insert();
            new DALCartaoGrupo(new CartaoGrupo(51, 1, c3, 12, 4)).Insert();

            // Device 50's group 2 moves to card c3 with new list and protocol. Delete needs only
            // the device and group, so the rest are zeros.
            new DALCartaoGrupo(new CartaoGrupo(50, 2, c3, 20, 5)).Update();
            new DALCartaoGrupo(new CartaoGrupo(50, 1, 0, 0, 0)).Delete();

            ICartaoGrupo g = new DALCartaoGrupo(null).GetCartaoGrupoByIDAndGrupo(50, 2);
            Assert.Equal((50, 2, c3, 20, 5), (g.DispositivoID, g.GrupoID, g.CartaoID, g.ListaID, g.ProtocoloID));
            Assert.Equal(new[] { 2 }, new DALCartaoGrupo(null).GetCartaoGrupoByID(50).Cast<ICartaoGrupo>().Select(x => x.GrupoID));
            // The filter below device 60 keeps Card_group_errors' device out.
            Assert.Equal(new[] { (50, 2), (51, 1) }, new DALCartaoGrupo(null).GetAllObjects().Cast<ICartaoGrupo>()
                .Select(x => (x.DispositivoID, x.GrupoID)).Where(x => x.DispositivoID < 60).OrderBy(x => x));
            Assert.Null(new DALCartaoGrupo(null).GetCartaoGrupoByIDAndGrupo(50, 1));
        }

        [Fact]
        public void Card_group_errors()
        {
            int c = AddCartao("965000001", "E1", null).PK_ID;
            new DALCartaoGrupo(new CartaoGrupo(60, 1, c, 1, 1)).Insert();

            // A second (60, 1) pair gives the duplicate-key error 2627.
            Assert.Equal(2627, Assert.Throws<DBMessage>(() => new DALCartaoGrupo(new CartaoGrupo(60, 1, c, 1, 1)).Insert()).Number);
            // A card that does not exist is refused.
            Assert.Throws<NotInsertedException>(() => new DALCartaoGrupo(new CartaoGrupo(60, 2, 99999, 1, 1)).Insert());
            // Group 2 of device 60 was never inserted, so Update and Delete find no row.
            Assert.Throws<NotUpdatedException>(() => new DALCartaoGrupo(new CartaoGrupo(60, 2, c, 1, 1)).Update());
            Assert.Throws<NotDeletedException>(() => new DALCartaoGrupo(new CartaoGrupo(60, 2, c, 1, 1)).Delete());
        }

        [Fact]
        public void Card_states_are_kept()
        {
            // The id is given as 0 and assigned on insert. Observations may be null.
            new DALEstadoCartao(new EstadoCartaoSIM(0, "Activo", "em uso")).Insert();
            new DALEstadoCartao(new EstadoCartaoSIM(0, "Perdido", null)).Insert();
            var all = new DALEstadoCartao(null).GetAllObjects().Cast<IEstadoCartaoSIM>().ToList();
            IEstadoCartaoSIM activo = all.Single(e => e.Status == "Activo");
            IEstadoCartaoSIM perdido = all.Single(e => e.Status == "Perdido");

            Assert.Equal("em uso", new DALEstadoCartao(null).GetEstadoCartaoByID(activo.PK_ID).Observacoes);
            perdido.Observacoes = "roubado";
            new DALEstadoCartao(perdido).Update();
            new DALEstadoCartao(activo).Delete();

            Assert.Equal("roubado", new DALEstadoCartao(null).GetEstadoCartaoByID(perdido.PK_ID).Observacoes);
            // A deleted state reads back with PK_ID 0, as cards do.
            Assert.Equal(0, new DALEstadoCartao(null).GetEstadoCartaoByID(activo.PK_ID).PK_ID);
            Assert.Throws<NotDeletedException>(() => new DALEstadoCartao(activo).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALEstadoCartao(activo).Update());
        }

        [Fact]
        public void Operator_groups_are_kept()
        {
            // The arguments are id, description, SMSC number and dialling-code id. The id 0 is
            // replaced by the database's.
            new DALGrupoOperador(new GrupoOperador(0, "Vodafone", "+351911616161", 351)).Insert();
            new DALGrupoOperador(new GrupoOperador(0, "Orange", "+33689004000", 33)).Insert();
            var all = new DALGrupoOperador(null).GetAllObjects().Cast<IGrupoOperador>().ToList();
            IGrupoOperador vodafone = all.Single(g => g.Description == "Vodafone");
            IGrupoOperador orange = all.Single(g => g.Description == "Orange");

            IGrupoOperador read = new DALGrupoOperador(null).GetGrupoOperadorByID(orange.PK_ID);
            Assert.Equal(("+33689004000", 33), (read.Smsc, read.IndicativoID));
            orange.Smsc = "+33689004099";
            new DALGrupoOperador(orange).Update();
            new DALGrupoOperador(vodafone).Delete();

            Assert.Equal("+33689004099", new DALGrupoOperador(null).GetGrupoOperadorByID(orange.PK_ID).Smsc);
            // Deleting the first group leaves a lookup of its id with PK_ID 0, and a second Delete
            // or an Update throws.
            Assert.Equal(0, new DALGrupoOperador(null).GetGrupoOperadorByID(vodafone.PK_ID).PK_ID);
            Assert.Throws<NotDeletedException>(() => new DALGrupoOperador(vodafone).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALGrupoOperador(vodafone).Update());
        }
    }
}
