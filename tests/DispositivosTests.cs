/*
 * Tests the device DAL classes (data loggers, modems, safety boxes), marcas and card groups
 * against the shared test database. The helpers insert through the DAL, then find the new row
 * again by its unique name or IMEI to learn its PK_ID. Cards builds card groups, and CardsOf reads
 * a device's groups as sorted (group, card) pairs. The tests cover read, update and delete round
 * trips, and the exceptions raised when the row is gone. They also show that an insert or update
 * with cards either completes or leaves nothing. The prova filters are checked against
 * ParticipacaoProva and ConfigModem rows written with raw SQL through db.Execute.
 */
using System.Collections.Generic;
using System.Linq;
using SRODL.ClassDefinition.Cartoes;
using SRODL.ClassDefinition.Dispositivos;
using SRODL.Exceptions.DAL;
using TELNELIO.Cartoes;
using TELNELIO.Dispositivos;
using Xunit;

namespace TELNELIO.Tests
{
    /// <summary>
    /// All tests share one database, so each test uses its own names, IMEIs, card numbers and prova
    /// numbers to keep its single-row lookups and id lists apart.
    /// </summary>
    public class DispositivosTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public DispositivosTests(DatabaseFixture db)
        {
            this.db = db;
            // Use repoints the static connection settings, which another test class may have
            // changed.
            db.Use();
        }

        /// <summary>
        /// The number is also used as the name, and the card is read back with Single, so each
        /// number may be inserted only once across the class.
        /// </summary>
        private static int AddCartao(string numero)
        {
            new DALCartao(new CartaoSIM { Numero = numero, Nome = numero }).Insert();
            return new DALCartao(null).GetAllObjects().Cast<ICartaoSIM>().Single(c => c.Numero == numero).PK_ID;
        }

        /// <summary>
        /// Each card group gets DispositivoID 0 and fixed remaining arguments; tests that update a
        /// device set DispositivoID afterwards.
        /// </summary>
        private static List<ICartaoGrupo> Cards(params (int grupo, int cartao)[] cards) =>
            cards.Select(c => (ICartaoGrupo)new CartaoGrupo(0, c.grupo, c.cartao, 7, 2)).ToList();

        /// <summary>
        /// Sorting by group, then card, makes the comparison independent of the order the rows are
        /// read in.
        /// </summary>
        private static (int grupo, int cartao)[] CardsOf(int dispositivoID) =>
            new DALCartaoGrupo(null).GetCartaoGrupoByID(dispositivoID).Cast<ICartaoGrupo>()
                .Select(g => (g.GrupoID, g.CartaoID)).OrderBy(g => g).ToArray();

        private static IDataLogger AddDataLogger(string nome)
        {
            new DALDataLogger(new DataLogger { Designacao = nome, MarcaID = 1, ProtocoloID = 3 }).Insert();
            return new DALDataLogger(null).GetAllObjects().Cast<IDataLogger>().Single(d => d.Designacao == nome);
        }

        /// <summary>
        /// SingleOrDefault gives null when no box has the name, which tests use to show that a
        /// refused insert left nothing.
        /// </summary>
        private static ISafetyBox Box(string nome) =>
            new DALSafetyBox(null).GetAllObjects().Cast<ISafetyBox>().SingleOrDefault(s => s.Designacao == nome);

        private static ISafetyBox NewBox(string nome) =>
            new SafetyBox { Designacao = nome, MarcaID = 1, ProtocoloID = 4, Password = "pw", UnirRota = true, UnitID = "U-" + nome, ApagarPosicoes = false, Baudrate = 9600 };

        private static ISafetyBox AddBox(string nome)
        {
            new DALSafetyBox(NewBox(nome)).Insert();
            return Box(nome);
        }

        private static IModem Modem(string imei) =>
            new DALModem(null).GetAllObjects().Cast<IModem>().SingleOrDefault(m => m.IMEI == imei);

        private static IModem NewModem(string imei, string baudrate) =>
            new Modem { Designacao = "Modem " + imei, MarcaID = 2, IMEI = imei, Baudrate = baudrate, Handler = 5 };

        private static IModem AddModem(string imei, string baudrate)
        {
            new DALModem(NewModem(imei, baudrate)).Insert();
            return Modem(imei);
        }

        /// <summary>
        /// Reduces any mix of devices to sorted PK_IDs; an object that is neither a modem nor a
        /// safety box is cast to IDataLogger, so any other type throws.
        /// </summary>
        private static int[] Ids(System.Collections.IEnumerable devices) =>
            devices.Cast<object>().Select(d => d is IModem m ? m.PK_ID : d is ISafetyBox s ? s.PK_ID : ((IDataLogger)d).PK_ID).OrderBy(i => i).ToArray();

        [Fact]
        public void Marcas_are_kept()
        {
            new DALMarca(new Marca(0, "Siemens")).Insert();
            new DALMarca(new Marca(0, "Wavecom")).Insert();
            var all = new DALMarca(null).GetAllObjects().Cast<IMarca>().ToList();
            IMarca siemens = all.Single(m => m.MarcaValue == "Siemens");
            IMarca wavecom = all.Single(m => m.MarcaValue == "Wavecom");

            // Read by id before the change, so the rename below is the only thing that can move
            // the value.
            Assert.Equal("Wavecom", new DALMarca(null).GetMarcaByID(wavecom.PK_ID).MarcaValue);
            wavecom.MarcaValue = "Sierra Wireless";
            new DALMarca(wavecom).Update();
            new DALMarca(siemens).Delete();

            Assert.Equal("Sierra Wireless", new DALMarca(null).GetMarcaByID(wavecom.PK_ID).MarcaValue);
            // For a deleted marca, GetMarcaByID returns an object with PK_ID 0 rather than null,
            // unlike the data logger and safety box readers.
            Assert.Equal(0, new DALMarca(null).GetMarcaByID(siemens.PK_ID).PK_ID);
            // Deleting or updating a row that is already gone raises an exception instead of
            // silently affecting nothing.
            Assert.Throws<NotDeletedException>(() => new DALMarca(siemens).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALMarca(siemens).Update());
        }

        [Fact]
        public void Data_loggers_are_kept()
        {
            IDataLogger a = AddDataLogger("DL-A");
            IDataLogger b = AddDataLogger("DL-B");
            // The box's id is passed to the data logger reader to show that it does not return a
            // safety box as a data logger.
            int box = AddBox("SB-for-DL").PK_ID;

            IDataLogger read = new DALDataLogger(null).GetDataLoggerByID(b.PK_ID);
            // Activo reads back true although AddDataLogger never sets it.
            Assert.Equal(("DL-B", 1, true, 3), (read.Designacao, read.MarcaID, read.Activo, read.ProtocoloID));
            Assert.Null(new DALDataLogger(null).GetDataLoggerByID(box));

            b.Activo = false;
            b.ProtocoloID = 8;
            new DALDataLogger(b).Update();
            new DALDataLogger(a).Delete();

            read = new DALDataLogger(null).GetDataLoggerByID(b.PK_ID);
            Assert.Equal((false, 8), (read.Activo, read.ProtocoloID));
            Assert.Null(new DALDataLogger(null).GetDataLoggerByID(a.PK_ID));
            Assert.Throws<NotDeletedException>(() => new DALDataLogger(a).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALDataLogger(a).Update());
        }

        [Fact]
        public void A_data_logger_is_inserted_with_its_cards_or_not_at_all()
        {
            int c1 = AddCartao("971000001"), c2 = AddCartao("971000002");
            List<ICartaoGrupo> cards = Cards((1, c1), (2, c2));
            new DALDataLogger(new DataLogger { Designacao = "DL-cards", ProtocoloID = 3 }).InsertWithCards(cards);

            int id = new DALDataLogger(null).GetAllObjects().Cast<IDataLogger>().Single(d => d.Designacao == "DL-cards").PK_ID;
            Assert.Equal(new[] { (1, c1), (2, c2) }, CardsOf(id));

            // Card 99999 does not exist, so the card insert fails, and the check below shows that
            // the data logger row inserted with it was undone.
            Assert.Throws<NotInsertedException>(() =>
                new DALDataLogger(new DataLogger { Designacao = "DL-bad" }).InsertWithCards(Cards((1, c1), (2, 99999))));
            Assert.DoesNotContain(new DALDataLogger(null).GetAllObjects().Cast<IDataLogger>(), d => d.Designacao == "DL-bad");
        }

        [Fact]
        public void Data_loggers_not_in_a_prova()
        {
            int a = AddDataLogger("DL-P1").PK_ID, b = AddDataLogger("DL-P2").PK_ID;
            AddBox("SB-not-a-logger");
            // Vehicle 1 takes part in prova 70 with logger a; vehicle 2 takes part with no logger,
            // so a NULL DataLoggerID must not remove anything from the list.
            db.Execute("INSERT INTO ParticipacaoProva (VeiculoID, ProvaID, DataLoggerID) VALUES (1, 70, " + a + "), (2, 70, NULL)");

            int[] loggers = Ids(new DALDataLogger(null).GetAllObjects());
            // Only a is in prova 70, so it is the one logger missing; b and the entry with id 0
            // stay.
            Assert.Equal(loggers.Where(i => i != a), Ids(new DALDataLogger(null).GetDataLoggerNotInProva(70)));
            // Passing a as the second argument keeps that logger in the list even though it is in
            // the prova.
            Assert.Equal(loggers, Ids(new DALDataLogger(null).GetDataLoggerNotInProva(70, a)));
            Assert.Contains(0, loggers);
            Assert.Contains(b, loggers);
        }

        [Fact]
        public void Modems_are_kept()
        {
            IModem a = AddModem("350000000000001", "9600");
            IModem b = AddModem("350000000000002", "9600");
            AddModem("350000000000003", "115200");

            IModem read = new DALModem(null).GetModemByIMEI("350000000000002");
            // Activo reads back true although NewModem never sets it.
            Assert.Equal((b.PK_ID, "Modem 350000000000002", 2, true, "9600", 5), (read.PK_ID, read.Designacao, read.MarcaID, read.Activo, read.Baudrate, read.Handler));
            Assert.Equal("350000000000001", new DALModem(null).GetModemByID(a.PK_ID).IMEI);

            b.Activo = false;
            b.PortaCOM = "COM3";
            new DALModem(b).Update();
            new DALModem(a).Delete();

            Assert.Equal("COM3", new DALModem(null).GetModemByID(b.PK_ID).PortaCOM);
            // GetActiveModems is keyed by IMEI; a was deleted and b was made inactive, so of the
            // three modems here only the third remains.
            Assert.Equal(new[] { "350000000000003" }, new DALModem(null).GetActiveModems().Keys.Where(k => k.StartsWith("35000000000000")));
            Dictionary<int, int> baudrates = new DALModem(null).GetArrayDistinctBaudrates();
            Assert.Equal((1, 1), (baudrates[9600], baudrates[115200]));

            Assert.Null(new DALModem(null).GetModemByID(a.PK_ID));
            // By IMEI, a deleted modem comes back as an object with PK_ID 0, while the id lookup
            // just above returns null.
            Assert.Equal(0, new DALModem(null).GetModemByIMEI("350000000000001").PK_ID);
            Assert.Throws<NotDeletedException>(() => new DALModem(a).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALModem(a).Update());
            // An IMEI already in use is refused.
            Assert.Throws<NotInsertedException>(() => new DALModem(NewModem("350000000000002", "9600")).Insert());
        }

        [Fact]
        public void Modems_of_a_prova()
        {
            int a = AddModem("351000000000001", "9600").PK_ID;
            int b = AddModem("351000000000002", "9600").PK_ID;
            // Modem a is configured for prova 80 in mode 2 and b for prova 81 in mode 3.
            db.Execute("INSERT INTO ConfigModem (dispositivoID, provaID, modoId) VALUES (" + a + ", 80, 2), (" + b + ", 81, 3)");

            var prova = new DALModem(null).GetProvaModems(80);
            // GetProvaModems is keyed by device id and holds only the modems configured for the
            // given prova.
            Assert.Equal(new[] { a }, prova.Keys);
            Assert.Equal((80, 2), (prova[a].ProvaID, prova[a].ModoID));

            int[] modems = Ids(new DALModem(null).GetAllObjects());
            // Both filters drop only a; b stays because its configuration belongs to a different
            // prova.
            Assert.Equal(modems.Where(i => i != a), Ids(new DALModem(null).GetFreeModems(80)));
            Assert.Equal(modems.Where(i => i != a), Ids(new DALModem(null).GetModemsNotInProva(80)));
            Assert.Equal(modems, Ids(new DALModem(null).GetModemsNotInProva(80, a)));
        }

        [Fact]
        public void A_modem_is_inserted_with_its_cards_or_not_at_all()
        {
            int c1 = AddCartao("972000001"), c2 = AddCartao("972000002");
            new DALModem(NewModem("352000000000001", "9600")).InsertWithCards(Cards((1, c1), (2, c2)));

            Assert.Equal(new[] { (1, c1), (2, c2) }, CardsOf(Modem("352000000000001").PK_ID));
            Assert.Throws<NotInsertedException>(() =>
                new DALModem(NewModem("352000000000002", "9600")).InsertWithCards(Cards((1, c1), (2, 99999))));
            // The refused insert with a missing card left no modem with that IMEI.
            Assert.Null(Modem("352000000000002"));
        }

        [Fact]
        public void Safety_boxes_are_kept()
        {
            ISafetyBox a = AddBox("SB-A");
            ISafetyBox b = AddBox("SB-B");

            ISafetyBox read = new DALSafetyBox(null).GetSafetyBoxByID(b.PK_ID);
            // Every field set by NewBox reads back unchanged, and Activo reads back true although
            // it was never set.
            Assert.Equal(("SB-B", 1, true, "pw", true, 4, "U-SB-B", false, 9600),
                (read.Designacao, read.MarcaID, read.Activo, read.Password, read.UnirRota, read.ProtocoloID, read.UnitID, read.ApagarPosicoes, read.Baudrate));

            b.Activo = false;
            b.Baudrate = 19200;
            b.ApagarPosicoes = true;
            new DALSafetyBox(b).Update();
            new DALSafetyBox(a).Delete();

            read = new DALSafetyBox(null).GetSafetyBoxByID(b.PK_ID);
            Assert.Equal((false, 19200, true), (read.Activo, read.Baudrate, read.ApagarPosicoes));
            Assert.Null(new DALSafetyBox(null).GetSafetyBoxByID(a.PK_ID));
            Assert.Throws<NotDeletedException>(() => new DALSafetyBox(a).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALSafetyBox(a).Update());
        }

        [Fact]
        public void A_safety_box_is_inserted_and_updated_with_its_cards_or_not_at_all()
        {
            int c1 = AddCartao("973000001"), c2 = AddCartao("973000002"), c3 = AddCartao("973000003");
            new DALSafetyBox(NewBox("SB-cards")).InsertWithCards(Cards((1, c1), (2, c2)));
            ISafetyBox box = Box("SB-cards");
            Assert.Equal(new[] { (1, c1), (2, c2) }, CardsOf(box.PK_ID));

            box.Password = "novo";
            List<ICartaoGrupo> replace = Cards((2, c3));
            // The card group must name the box it belongs to, since Cards builds every group with
            // DispositivoID 0.
            replace[0].DispositivoID = box.PK_ID;
            new DALSafetyBox(box).UpdateWithCards(replace);
            // Only the group in the list is replaced: group 2 moves to c3 and group 1 keeps c1.
            Assert.Equal(new[] { (1, c1), (2, c3) }, CardsOf(box.PK_ID));
            Assert.Equal("novo", Box("SB-cards").Password);

            // A failing card group undoes the whole call: an unknown card, or a group the box has no
            // card in yet (its card group cannot be deleted first).
            Assert.Throws<NotInsertedException>(() => new DALSafetyBox(NewBox("SB-bad")).InsertWithCards(Cards((1, 99999))));
            Assert.Null(Box("SB-bad"));
            box.Password = "falhou";
            List<ICartaoGrupo> unknownCard = Cards((1, 99999));
            unknownCard[0].DispositivoID = box.PK_ID;
            // The box's new password "falhou" goes with this failing update.
            Assert.Throws<NotInsertedException>(() => new DALSafetyBox(box).UpdateWithCards(unknownCard));
            List<ICartaoGrupo> newGroup = Cards((3, c2));
            newGroup[0].DispositivoID = box.PK_ID;
            Assert.Throws<NotDeletedException>(() => new DALSafetyBox(box).UpdateWithCards(newGroup));
            // Cards and password are as they were before the two failed updates, so the device row
            // change was undone along with the card groups.
            Assert.Equal(new[] { (1, c1), (2, c3) }, CardsOf(box.PK_ID));
            Assert.Equal("novo", Box("SB-cards").Password);
        }

        [Fact]
        public void Safety_boxes_not_in_a_prova()
        {
            int a = AddBox("SB-P1").PK_ID;
            AddBox("SB-P2");
            AddDataLogger("DL-not-a-box");
            db.Execute("INSERT INTO ParticipacaoProva (VeiculoID, ProvaID, SafetyBoxID) VALUES (1, 90, " + a + "), (2, 90, NULL)");

            int[] boxes = Ids(new DALSafetyBox(null).GetAllObjects());
            // The box list includes an entry with id 0, and the filtered list is expected to keep
            // it.
            Assert.Contains(0, boxes);
            Assert.Equal(boxes.Where(i => i != a), Ids(new DALSafetyBox(null).GetSafetyBoxNotInProva(90)));
            Assert.Equal(boxes, Ids(new DALSafetyBox(null).GetSafetyBoxNotInProva(90, a)));
        }
    }
}
