using System;
using System.Linq;
using SRODL.ClassDefinition.Recibos;
using SRODL.Exceptions.DAL;
using TELNELIO.Recibos;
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

        private static IBanco AddBanco(string nome)
        {
            new DALBanco(new Banco { Nome = nome }).Insert();
            return new DALBanco(null).GetAllObjects().Cast<IBanco>().Last(b => b.Nome == nome);
        }

        [Fact]
        public void Bancos_are_kept()
        {
            IBanco cgd = AddBanco("CGD");
            IBanco bpi = AddBanco("BPI");

            Assert.Equal("BPI", new DALBanco(null).GetBancoByID(bpi.BancoID).Nome);
            bpi.Nome = "BPI Norte";
            new DALBanco(bpi).Update();
            new DALBanco(cgd).Delete();

            var names = new DALBanco(null).GetAllObjects().Cast<IBanco>().Select(b => b.Nome).ToList();
            Assert.Contains("BPI Norte", names);
            Assert.DoesNotContain("CGD", names);
            Assert.Null(new DALBanco(null).GetBancoByID(cgd.BancoID));
            Assert.Throws<NotDeletedException>(() => new DALBanco(cgd).Delete());
        }
    }
}
