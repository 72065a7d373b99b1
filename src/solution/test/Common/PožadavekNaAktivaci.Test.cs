/*
 * Tests the path from a client's activation key to a licence key. The key is built from a product
 * key and a HW key, parsed by PožadavekNaAktivaci against the database, checked for automatic
 * activation, then issued and decrypted again. Setup recreates the database and inserts one
 * product with coefficient 1. The helpers insert sales and recorded activations for that product,
 * so each case controls how many successful activations exist.
 */
using System;
using NUnit.Framework;

namespace ZallaDor.eSojka.Common.Test
{
	/// <summary>
	/// Testy požadavku na aktivaci: od aktivačního klíče klienta po licenční klíč.
	/// </summary>
	[TestFixture]
	public class PožadavekNaAktivaci_Test
	{
		private Databáze db;
		private Produkt produkt;

		[SetUp]
		public void Připrav()
		{
			TestDatabase.Create();
			db = new Databáze("(local)", "eSojka");
			produkt = new Produkt("eSojka", false);
			produkt.OchrannýKód = "SOJKA";
			produkt.KoeficientAutomatickéAktivace = 1;
			db.VložProdukt(produkt);
			// Both key lengths are static fields, so this setting stays in force for every later
			// call in the same process.
			AktivačníKlíč.délkaKlíče = 15;
			LicenčníKlíč.délkaKlíče = 15;
		}

		private byte[] VložProdej(byte první, int početLicencí)
		{
			// The last byte depends on the first, so each first byte gives its own sale key; for
			// example 3 gives {3, 2, 3, 4, 6}.
			byte[] produktovýKlíč = {první, 2, 3, 4, (byte)(první ^ 5)};
			db.VložProdej(new Prodej(new ProduktovýKlíč(produktovýKlíč), DateTime.Now, produkt.Id, početLicencí));
			return produktovýKlíč;
		}

		private void VložAktivaci(byte[] produktovýKlíč, byte[] hwKlíč, bool úspěch)
		{
			db.VložAktivaci(new Aktivace(DateTime.Now, new ProduktovýKlíč(produktovýKlíč),
				Base32Transform.ToBase32(hwKlíč), true, úspěch));
		}

		private PožadavekNaAktivaci Požadavek(byte[] produktovýKlíč, byte[] hwKlíč)
		{
			return new PožadavekNaAktivaci(AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč), db);
		}

		[Test]
		public void Test_VydáníLicenčníhoKlíče()
		{
			byte[] produktovýKlíč = Databáze_Test.VložProdejSVlastnostmi(db).ProduktovýKlíč.ToByteArray();

			byte[] hwKlíč = HWKlíč.Generuj();
			string aktivačníKlíč = AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč);
			// A hyphen and a space are put inside the activation key to check that the request
			// still parses a key typed with separators.
			PožadavekNaAktivaci požadavek = new PožadavekNaAktivaci(
				aktivačníKlíč.Substring(0, 5) + "-" + aktivačníKlíč.Substring(5, 5) + " " + aktivačníKlíč.Substring(10), db);
			Assert.IsTrue(požadavek.OvěřMožnostAutomatickéAktivace());
			string licenčníKlíč = požadavek.VydejLicenčníKlíč();

			ushort početLicencí;
			uint licenčníData = LicenčníKlíč.DekryptujLicenčníData(Base32Transform.FromBase32(licenčníKlíč),
				produktovýKlíč, hwKlíč, "SOJKA", out početLicencí);
			// Decrypting with the same product key, HW key and protection code returns the
			// fixture's values: 3 | 6 = 7 and 4 licences.
			Assert.AreEqual(3u | 6u, licenčníData);
			Assert.AreEqual(4, početLicencí);
		}

		[Test]
		public void Test_OvěřeníMožnostiAutomatickéAktivace()
		{
			byte[] hw1 = {1, 1, 1, 1, 1}, hw2 = {2, 2, 2, 2, 2}, hw3 = {3, 3, 3, 3, 3};

			// počet licencí pod nulou a nula
			Assert.IsTrue(Požadavek(VložProdej(1, -1), hw1).OvěřMožnostAutomatickéAktivace());
			PožadavekNaAktivaci požadavek = Požadavek(VložProdej(2, 0), hw1);
			Assert.IsFalse(požadavek.OvěřMožnostAutomatickéAktivace());
			StringAssert.EndsWith("Počet zakoupených licencí je 0.", požadavek.VýsledekOvěřeníMožnostiAutomatickéAktivace);

			// zatím žádná úspěšná aktivace
			byte[] produktovýKlíč = VložProdej(3, 1);
			// A failed activation on hw1 is recorded, yet hw2 is still allowed, so only successful
			// activations count.
			VložAktivaci(produktovýKlíč, hw1, false);
			Assert.IsTrue(Požadavek(produktovýKlíč, hw2).OvěřMožnostAutomatickéAktivace());

			// stejný HW klíč a jiné HW klíče v rámci počtu licencí a koeficientu (1 + 1)
			VložAktivaci(produktovýKlíč, hw2, true);
			// A repeat activation on hw2, which already succeeded, is allowed. For the next sale,
			// hw1 and hw2 fit the limit of 2, but hw3 would be the third different HW key and is
			// refused.
			Assert.IsTrue(Požadavek(produktovýKlíč, hw2).OvěřMožnostAutomatickéAktivace());
			produktovýKlíč = VložProdej(4, 1);
			VložAktivaci(produktovýKlíč, hw1, true);
			Assert.IsTrue(Požadavek(produktovýKlíč, hw2).OvěřMožnostAutomatickéAktivace());
			VložAktivaci(produktovýKlíč, hw2, true);
			požadavek = Požadavek(produktovýKlíč, hw3);
			Assert.IsFalse(požadavek.OvěřMožnostAutomatickéAktivace());
			StringAssert.EndsWith("Došlo k překročení povoleného počtu aktivací na různý hardware.",
				požadavek.VýsledekOvěřeníMožnostiAutomatickéAktivace);
		}

		[Test]
		[ExpectedException(typeof(ArgumentException))]
		public void Test_ProduktovýKlíčBezProdeje()
		{
			// No sale was inserted with first byte 9, so building the request alone is expected to
			// throw.
			Požadavek(new byte[] {9, 2, 3, 4, 9 ^ 5}, new byte[] {1, 1, 1, 1, 1});
		}
	}
}
