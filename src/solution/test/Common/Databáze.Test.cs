/*
 * Tests for Databáze beyond the full scenario: counts, a sale's licence data, login with a name
 * and password, and error paths. Before each test the database is recreated and a fresh connection
 * is opened. VložProdejSVlastnostmi builds the product and sale that both these tests and the
 * activation-request tests start from.
 */
using System;
using NUnit.Framework;

namespace ZallaDor.eSojka.Common.Test
{
	/// <summary>
	/// Testy databáze nad rámec komplexního testu: počty, licenční data prodeje,
	/// přihlášení jménem a heslem a chybové cesty.
	/// </summary>
	[TestFixture]
	public class Databáze_Test
	{
		private Databáze db;

		[SetUp]
		public void Připrav()
		{
			// The database is recreated before connecting, so every test starts empty; the zero
			// counts asserted first in Test_PočtyAExistenceProduktovéhoKlíče depend on this.
			TestDatabase.Create();
			db = new Databáze("(local)", "eSojka");
		}

		/// <summary>
		/// Produkt s ochranným kódem a třemi vlastnostmi, prodej se dvěma z nich.
		/// </summary>
		internal static Prodej VložProdejSVlastnostmi(Databáze db)
		{
			Produkt produkt = new Produkt("eSojka", false);
			produkt.OchrannýKód = "SOJKA";
			db.VložProdukt(produkt);
			Vlastnost modulA = new Vlastnost(produkt.Id, "Modul A", 3);
			Vlastnost modulB = new Vlastnost(produkt.Id, "Modul B", 8);
			Vlastnost modulC = new Vlastnost(produkt.Id, "Modul C", 6);
			db.VložVlastnost(modulA);
			db.VložVlastnost(modulB);
			db.VložVlastnost(modulC);
			// The sale gets modules A and C, added through the two VložVlastnostProdeje overloads.
			// Module B stays unsold, so its value 8 must not show up in the licence data.
			Prodej prodej = new Prodej(new ProduktovýKlíč(new byte[] {5, 6, 7, 8, 12}), DateTime.Now, produkt.Id, 4);
			db.VložProdej(prodej);
			db.VložVlastnostProdeje(prodej, modulA);
			db.VložVlastnostProdeje(prodej.ProduktovýKlíč, modulC.Id);
			return prodej;
		}

		[Test]
		public void Test_PočtyAExistenceProduktovéhoKlíče()
		{
			Assert.AreEqual(0, db.VraťPočetProduktů());
			Assert.AreEqual(0, db.VraťPočetProdejů());
			long klíč = VložProdejSVlastnostmi(db).ProduktovýKlíč.ToLong();
			// This product has no sale, so the product count rises to 2 while the sale count stays
			// 1.
			db.VložProdukt(new Produkt("garCamel", true));
			Assert.AreEqual(2, db.VraťPočetProduktů());
			Assert.AreEqual(1, db.VraťPočetProdejů());
			Assert.IsTrue(db.ExistujeProduktovýKlíč(klíč));
			Assert.IsFalse(db.ExistujeProduktovýKlíč(new ProduktovýKlíč(new byte[] {1, 1, 1, 1, 1}).ToLong()));
		}

		[Test]
		public void Test_LicenčníDataProdeje()
		{
			long klíč = VložProdejSVlastnostmi(db).ProduktovýKlíč.ToLong();
			// Only A and C are combined: 3 | 6 = 7. B's bit 8 is left out, and the bit for 2 that
			// both values share counts only once.
			Assert.AreEqual(3u | 6u, db.VypočítejLicenčníData(klíč));
			Assert.AreEqual(4, db.ZjistiPočetLicencí(klíč));
			Assert.AreEqual("SOJKA", db.ZjistiOchrannýKód(klíč));
		}

		[Test]
		public void Test_PřihlášeníJménemAHeslem()
		{
			Databáze sHeslem = new Databáze("(local)", "eSojka", "sojka", "heslo");
			Produkt produkt = new Produkt("eSojka", false);
			produkt.Poznámka = "Strýček Skrblík";
			sHeslem.VložProdukt(produkt);
			// The product is inserted over the name-and-password connection and read back over the
			// other connection, so both must reach the same database.
			Assert.AreEqual(new Produkt[] {produkt}, db.NačtiProdukty());
		}

		[Test]
		public void Test_ChybyPřipojeníAServeru()
		{
			Assert.Throws<DatabázeException>(delegate { new Databáze("(local)", "Neexistuje"); });
			Assert.Throws<DatabázeException>(delegate {
				// The fresh database has no product with Id 99. The insert is expected to fail
				// with DatabázeException, and the sale count that follows shows the failure leaves
				// no row.
				db.VložProdej(new Prodej(new ProduktovýKlíč(new byte[] {1, 1, 1, 1, 1}), DateTime.Now, 99, 1)); });
			Assert.AreEqual(0, db.VraťPočetProdejů());
		}

		[Test]
		public void Test_NenastavenýIdentifikátor()
		{
			Produkt produkt = new Produkt("eSojka", false);
			Prodej prodej = new Prodej(new ProduktovýKlíč(new byte[] {1, 1, 1, 1, 1}), DateTime.Now, 1, 1);
			Vlastnost vlastnost = new Vlastnost(1, "Modul A", 1);
			// None of these objects was inserted, so their identifiers are unset. Assert.Throws
			// wants the exact type, which is ArgumentOutOfRangeException for VymažVlastnost and
			// ArgumentException for the rest.
			Assert.Throws<ArgumentException>(delegate { db.UpravProdukt(produkt); });
			Assert.Throws<ArgumentException>(delegate { db.VymažProdukt(produkt); });
			Assert.Throws<ArgumentOutOfRangeException>(delegate { db.VymažVlastnost(vlastnost); });
			Assert.Throws<ArgumentException>(delegate { db.VložVlastnostProdeje(prodej, vlastnost); });
			Assert.Throws<ArgumentException>(delegate { db.VymažVlastnostProdeje(prodej, vlastnost); });
		}
	}
}
