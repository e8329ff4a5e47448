/*
 * Exercises the data-access classes for categories, teams, vehicle makes, drivers and vehicles
 * against the database that a shared fixture provides. Each helper builds an entity with id 0,
 * inserts it, and reads it back from the full listing, so the test learns the key the store gave
 * it. Most tests follow one sequence: add two rows, read one by id, update it, delete the other,
 * then check the listing and a lookup of the deleted id. Other tests cover the drivers and
 * vehicles still free for a race, refused changes to absent rows, and a duplicate vehicle key.
 */
using System.Linq;
using SRODL.ClassDefinition.Pilotos;
using SRODL.Exceptions.DAL;
using TELNELIO.Pilotos;
using Xunit;

namespace TELNELIO.Tests
{
    public class PilotosTests : IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// Shared fixture. Besides setting up the database, it runs raw SQL for tables these tests
        /// fill without a DAL, such as ParticipacaoProva.
        /// </summary>
        private readonly DatabaseFixture db;

        public PilotosTests(DatabaseFixture db)
        {
            this.db = db;
            // xUnit builds a new instance for each test, so Use runs before every test's first DAL
            // call.
            db.Use();
        }

        /// <summary>
        /// Last with a predicate takes the final listed row with that name. If another test in the
        /// same database left a row with the same name, the helper still returns one row instead of
        /// throwing, as Single would.
        /// </summary>
        private static ICategoria AddCategoria(string nome)
        {
            new DALCategoria(new Categoria(0, nome)).Insert();
            return new DALCategoria(null).GetAllObjects().Cast<ICategoria>().Last(c => c.Descricao == nome);
        }

        private static IEquipa AddEquipa(string nome, string empresa)
        {
            new DALEquipa(new Equipa(0, nome, empresa)).Insert();
            return new DALEquipa(null).GetAllObjects().Cast<IEquipa>().Last(e => e.Nome == nome);
        }

        private static IMarcaVeiculo AddMarca(string nome)
        {
            new DALMarcaVeiculo(new MarcaVeiculo(0, nome)).Insert();
            return new DALMarcaVeiculo(null).GetAllObjects().Cast<IMarcaVeiculo>().Last(m => m.MarcaValue == nome);
        }

        private static IPiloto AddPiloto(string nome, string numero)
        {
            // Every other field is derived from nome and numero. For example, ("Rui", "12") gives
            // BI "BI-12", Contribuinte "C12", Morada "Rua Rui", Telefone "2112" and NumeroPiloto
            // "12". Pilotos_are_kept checks exactly these values.
            new DALPiloto(new Piloto { Nome = nome, BI = "BI-" + numero, Contribuinte = "C" + numero, Morada = "Rua " + nome, Telefone = "21" + numero, NumeroPiloto = numero }).Insert();
            return new DALPiloto(null).GetAllObjects().Cast<IPiloto>().Last(p => p.Nome == nome);
        }

        /// <summary>
        /// Unlike the other helpers, this one takes an explicit id, so the tests choose fixed
        /// vehicle ids (101, 301, 401) and can insert the same id twice on purpose.
        /// </summary>
        private static void AddVeiculo(int id, int marca, int categoria) =>
            new DALVeiculo(new Veiculo(id, marca, categoria)).Insert();

        [Fact]
        public void Categorias_are_kept()
        {
            ICategoria suv = AddCategoria("SUV");
            ICategoria moto = AddCategoria("Moto");

            Assert.Equal("Moto", new DALCategoria(null).GetCategoriaByID(moto.PK_ID).Descricao);
            // The update is keyed by the PK_ID carried in a newly built Categoria, not by the
            // object read back, so only the id has to match the stored row.
            new DALCategoria(new Categoria(moto.PK_ID, "Quad")).Update();
            new DALCategoria(suv).Delete();

            var names = new DALCategoria(null).GetAllObjects().Cast<ICategoria>().Select(c => c.Descricao).ToList();
            Assert.Contains("Quad", names);
            Assert.DoesNotContain("SUV", names);
            // A lookup of a deleted category returns null, and the test relies on that.
            Assert.Null(new DALCategoria(null).GetCategoriaByID(suv.PK_ID));
        }

        [Fact]
        public void Equipas_are_kept()
        {
            IEquipa azul = AddEquipa("Azul", "Azul Lda");
            IEquipa verde = AddEquipa("Verde", "Verde SA");

            IEquipa read = new DALEquipa(null).GetEquipaByID(verde.PK_ID);
            // The tuple comparison checks both fields in one assertion.
            Assert.Equal(("Verde", "Verde SA"), (read.Nome, read.Empresa));
            new DALEquipa(new Equipa(verde.PK_ID, "Verde", "Verde Norte SA")).Update();
            new DALEquipa(azul).Delete();

            var all = new DALEquipa(null).GetAllObjects().Cast<IEquipa>().ToList();
            Assert.Contains(all, e => e.Nome == "Verde" && e.Empresa == "Verde Norte SA");
            Assert.DoesNotContain(all, e => e.Nome == "Azul");
            Assert.Null(new DALEquipa(null).GetEquipaByID(azul.PK_ID));
        }

        [Fact]
        public void Marcas_de_veiculo_are_kept()
        {
            IMarcaVeiculo fiat = AddMarca("Fiat");
            IMarcaVeiculo seat = AddMarca("Seat");

            Assert.Equal("Seat", new DALMarcaVeiculo(null).GetMarcaVeiculoByID(seat.PK_ID).MarcaValue);
            new DALMarcaVeiculo(new MarcaVeiculo(seat.PK_ID, "Cupra")).Update();
            new DALMarcaVeiculo(fiat).Delete();

            var names = new DALMarcaVeiculo(null).GetAllObjects().Cast<IMarcaVeiculo>().Select(m => m.MarcaValue).ToList();
            Assert.Contains("Cupra", names);
            Assert.DoesNotContain("Fiat", names);
            // On a miss this lookup hands back an empty make rather than null.
            Assert.Equal(0, new DALMarcaVeiculo(null).GetMarcaVeiculoByID(fiat.PK_ID).PK_ID);
        }

        [Fact]
        public void Pilotos_are_kept()
        {
            IPiloto ana = AddPiloto("Ana", "11");
            IPiloto rui = AddPiloto("Rui", "12");

            IPiloto read = new DALPiloto(null).GetPilotoByID(rui.PK_ID);
            Assert.Equal(("Rui", "BI-12", "C12", "Rua Rui", "2112", "12"), (read.Nome, read.BI, read.Contribuinte, read.Morada, read.Telefone, read.NumeroPiloto));
            // The object returned by GetPilotoByID is changed in place and passed to Update, so
            // the fields that were not edited are written back with their read values.
            read.Morada = "Rua Nova";
            read.NumeroPiloto = "99";
            new DALPiloto(read).Update();
            new DALPiloto(ana).Delete();

            var all = new DALPiloto(null).GetAllObjects().Cast<IPiloto>().ToList();
            Assert.Contains(all, p => p.Nome == "Rui" && p.Morada == "Rua Nova" && p.NumeroPiloto == "99");
            Assert.DoesNotContain(all, p => p.Nome == "Ana");
            Assert.Null(new DALPiloto(null).GetPilotoByID(ana.PK_ID));
        }

        [Fact]
        public void Pilotos_not_in_prova_are_the_free_ones()
        {
            // Three drivers: one with no participation, one in race 20 and one only in race 21.
            // Only the race 20 entry should hide a driver from GetPilotosNotInProva(20).
            IPiloto livre = AddPiloto("Livre", "21");
            IPiloto inscrito = AddPiloto("Inscrito", "22");
            IPiloto outraProva = AddPiloto("OutraProva", "23");
            // A participation without a driver must not empty the list.
            db.Execute($@"INSERT INTO ParticipacaoProva (PilotoID, VeiculoID, ProvaID) VALUES
                ({inscrito.PK_ID}, 201, 20), (NULL, 202, 20), ({outraProva.PK_ID}, 203, 21)");

            // Drivers in other races count as free; only a participation in the race asked for
            // excludes a driver.
            var free = new DALPiloto(null).GetPilotosNotInProva(20).Cast<IPiloto>().Select(p => p.PK_ID).ToList();
            Assert.Contains(livre.PK_ID, free);
            Assert.Contains(outraProva.PK_ID, free);
            Assert.DoesNotContain(inscrito.PK_ID, free);

            // The second argument names a driver to list even if it is registered in the race.
            // Registering inscrito makes the list exactly one longer than the free list.
            var withChosen = new DALPiloto(null).GetPilotosNotInProva(20, inscrito.PK_ID).Cast<IPiloto>().Select(p => p.PK_ID).ToList();
            Assert.Equal(free.Count + 1, withChosen.Count);
            Assert.Contains(inscrito.PK_ID, withChosen);
            // When the chosen driver is already free, it must appear once, not twice.
            Assert.Single(new DALPiloto(null).GetPilotosNotInProva(20, livre.PK_ID).Cast<IPiloto>(), p => p.PK_ID == livre.PK_ID);
        }

        [Fact]
        public void Veiculos_are_kept()
        {
            // The marca and categoria numbers name no rows that this test adds; they are stored
            // and compared as plain integers.
            AddVeiculo(101, 1, 2);
            AddVeiculo(102, 3, 4);

            IVeiculo read = new DALVeiculo(null).GetVeiculoByID(102);
            Assert.Equal((102, 3, 4), (read.PK_ID, read.Marca, read.Categoria));
            new DALVeiculo(new Veiculo(102, 5, 6)).Update();
            // Delete is given a Veiculo with marca and categoria 0, so only the id decides which
            // row goes.
            new DALVeiculo(new Veiculo(101, 0, 0)).Delete();

            var all = new DALVeiculo(null).GetAllObjects().Cast<IVeiculo>().ToList();
            Assert.Contains(all, v => v.PK_ID == 102 && v.Marca == 5 && v.Categoria == 6);
            Assert.DoesNotContain(all, v => v.PK_ID == 101);
            Assert.Null(new DALVeiculo(null).GetVeiculoByID(101));
        }

        [Fact]
        public void Veiculos_not_in_prova_are_the_free_ones_and_vehicle_zero()
        {
            AddVeiculo(301, 1, 1);
            AddVeiculo(302, 1, 1);
            // Vehicle 302 and vehicle 0 take part in race 30, and 301 only in race 31. The
            // assertions below expect 301 to be free, 302 to be excluded, and vehicle 0 to be
            // listed exactly once despite its race 30 entry.
            db.Execute("INSERT INTO ParticipacaoProva (VeiculoID, ProvaID) VALUES (302, 30), (0, 30), (301, 31)");

            var free = new DALVeiculo(null).GetVeiculosNotInProva(30).Cast<IVeiculo>().Select(v => v.PK_ID).ToList();
            Assert.Contains(301, free);
            Assert.DoesNotContain(302, free);
            Assert.Single(free, id => id == 0);

            // As with drivers, naming vehicle 302 adds exactly that one vehicle to the free list.
            var withChosen = new DALVeiculo(null).GetVeiculosNotInProva(30, 302).Cast<IVeiculo>().Select(v => v.PK_ID).ToList();
            Assert.Equal(free.Count + 1, withChosen.Count);
            Assert.Contains(302, withChosen);
        }

        [Fact]
        public void Changes_to_missing_rows_are_refused()
        {
            // Id 9999 is expected to match no row. For each of the five DALs, Update raises
            // NotUpdatedException and Delete raises NotDeletedException, rather than silently
            // affecting zero rows.
            Assert.Throws<NotUpdatedException>(() => new DALCategoria(new Categoria(9999, "x")).Update());
            Assert.Throws<NotDeletedException>(() => new DALCategoria(new Categoria(9999, "x")).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALEquipa(new Equipa(9999, "x", "y")).Update());
            Assert.Throws<NotDeletedException>(() => new DALEquipa(new Equipa(9999, "x", "y")).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALMarcaVeiculo(new MarcaVeiculo(9999, "x")).Update());
            Assert.Throws<NotDeletedException>(() => new DALMarcaVeiculo(new MarcaVeiculo(9999, "x")).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALPiloto(new Piloto { PK_ID = 9999, Nome = "x" }).Update());
            Assert.Throws<NotDeletedException>(() => new DALPiloto(new Piloto { PK_ID = 9999, Nome = "x" }).Delete());
            Assert.Throws<NotUpdatedException>(() => new DALVeiculo(new Veiculo(9999, 1, 1)).Update());
            Assert.Throws<NotDeletedException>(() => new DALVeiculo(new Veiculo(9999, 1, 1)).Delete());
        }

        [Fact]
        public void A_second_vehicle_with_the_same_id_is_a_duplicate_key()
        {
            AddVeiculo(401, 1, 1);

            // 2627 is SQL Server's error number for a primary or unique key violation, carried in
            // DBMessage.Number.
            DBMessage e = Assert.Throws<DBMessage>(() => AddVeiculo(401, 2, 2));
            Assert.Equal(2627, e.Number);
            // The failed second insert leaves the first row as it was: Marca is still 1, not 2.
            Assert.Equal(1, new DALVeiculo(null).GetVeiculoByID(401).Marca);
        }
    }
}
