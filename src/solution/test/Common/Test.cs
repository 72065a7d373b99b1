/*
 * An end-to-end database test that recreates a test database, opens a Databáze on it and runs a
 * series of private checks in a fixed order: products, sales, activations, properties, sale
 * properties, then log writes. The checks share the db field and build on each other's rows. Sales
 * refer to product names inserted in the product step. The property-link step uses property ids
 * left by the property step. Reordering or running one check alone would break the assertions that
 * depend on this data.
 */
using System;
using System.IO;
using NUnit.Framework;
using ZallaDor.eSojka.Common;

namespace ZallaDor.eSojka.Common.Test
{
	[TestFixture]
	public class Test
	{
		/// <summary>
		/// Set only in ProveďKomplexníTest; the private checks are not tests themselves and need it
		/// set first.
		/// </summary>
		private Databáze db;

		private void OtestujPráciSProdukty()
		{
			Produkt[] produkty = db.NačtiProdukty();
			// Expects an empty product table, which holds only right after TestDatabase.Create.
			Assertion.AssertEquals(0, produkty.Length);

			Produkt produkt1 = new Produkt("ejWCd", false);
			db.VložProdukt(produkt1);

			Produkt produkt2 = new Produkt("garCamel", false);
			produkt2.KoeficientAutomatickéAktivace = 3;
			produkt2.OchrannýKód = "ABC";
			db.VložProdukt(produkt2);

			Produkt produkt3 = new Produkt("ESOjka", true);
			produkt3.KoeficientAutomatickéAktivace = 2;
			produkt3.Poznámka = "Je to fták";
			db.VložProdukt(produkt3);

			produkty = db.NačtiProdukty();
			Assertion.AssertEquals(3, produkty.Length);
			// Produkt.Equals compares Id, and new Produkt(name, flags) leaves Id at -1, so these
			// pass only if VložProdukt writes the generated Id back into the inserted object.
			Assertion.AssertEquals(produkt1, produkty[0]);
			Assertion.AssertEquals(produkt2, produkty[1]);
			Assertion.AssertEquals(produkt3, produkty[2]);

			// Equals also compares the activation coefficient, protection code and note, so the
			// reload below confirms that UpravProdukt stored all three changes.
			produkt2.KoeficientAutomatickéAktivace = 10;
			produkt2.OchrannýKód = "DEFG";
			produkt2.Poznámka = "Pozměněno";
			db.UpravProdukt(produkt2);

			produkty = db.NačtiProdukty();
			Assertion.AssertEquals(3, produkty.Length);
			Assertion.AssertEquals(produkt1, produkty[0]);
			Assertion.AssertEquals(produkt2, produkty[1]);
			Assertion.AssertEquals(produkt3, produkty[2]);

			db.VymažProdukt(produkt1);
			produkty = db.NačtiProdukty();
			Assertion.AssertEquals(2, produkty.Length);
			Assertion.AssertEquals(produkt2, produkty[0]);
			Assertion.AssertEquals(produkt3, produkty[1]);
		}

		private void OtestujPráciSProdeji()
		{
			Prodej[] prodeje = db.NačtiProdeje();
			Assertion.AssertEquals(0, prodeje.Length);

			Prodej prodej1 = new Prodej(new ProduktovýKlíč(new byte[] {1,1,1,1,1}),
				DateTime.Now, 2, 2);
			prodej1.ProduktNázev = "garCamel";

			Prodej prodej2 = new Prodej(new ProduktovýKlíč(new byte[] {2,2,2,2,2}),
				DateTime.Now, 2, 1);

			Prodej prodej3 = new Prodej(new ProduktovýKlíč(new byte[] {3,3,3,3,3}),
				DateTime.Now, 3, 2);
			prodej3.ProduktNázev = "ESOjka";

			db.VložProdej(prodej1);
			db.VložProdej(prodej2);
			db.VložProdej(prodej3);

			prodeje = db.NačtiProdeje();
			Assertion.AssertEquals(3, prodeje.Length);
			// prodej2 was inserted without ProduktNázev, so its loaded copy must differ until the
			// name is set on the next line. The loaded copy comes back as "garCamel" because
			// prodej1 and prodej2 share the product argument 2.
			Assertion.Assert(!prodeje[1].Equals(prodej2));
			prodej2.ProduktNázev = "garCamel";

			Assertion.AssertEquals(prodeje[0].ProduktNázev, "garCamel");
			Assertion.AssertEquals(prodeje[1].ProduktNázev, "garCamel");
			Assertion.AssertEquals(prodeje[2].ProduktNázev, "ESOjka");

			Assertion.AssertEquals(prodej1, prodeje[0]);
			Assertion.AssertEquals(prodej2, prodeje[1]);
			Assertion.AssertEquals(prodej3, prodeje[2]);

			// Both prodej1 and prodej2 were built with 2, hence two results.
			Prodej[] prodejePodleProduktu = db.NačtiProdeje(2);
			Assertion.AssertEquals(2, prodejePodleProduktu.Length);

			Prodej prodej = db.NačtiProdej(new ProduktovýKlíč(
				new byte[] {2,2,2,2,2}));
			Assertion.AssertNotNull(prodej);

			prodej2.PočetLicencí = 3;
			db.UpravProdej(prodej2);
			prodej = db.NačtiProdej(new ProduktovýKlíč(
				new byte[] {2,2,2,2,2}));
			Assertion.AssertEquals(prodej2, prodej);

			db.VymažProdej(new ProduktovýKlíč(
				new byte[] {1,1,1,1,1}));
			db.VymažProdej(prodej2);

			prodeje = db.NačtiProdeje();
			Assertion.AssertEquals(1, prodeje.Length);
			Assertion.AssertEquals(prodej3, prodeje[0]);

			// Puts key {1,1,1,1,1} back after the deletes above, because the activation and
			// sale-property steps use that key.
			db.VložProdej(prodej1);
		}

		private void OtestujPráciSAktivacemi()
		{
			ProduktovýKlíč produktovýKlíč1 = new ProduktovýKlíč(new byte[] {1,1,1,1,1});
			ProduktovýKlíč produktovýKlíč2 = new ProduktovýKlíč(new byte[] {3,3,3,3,3});

			// With unchanged settings, HWKlíč.Generuj returns the same bytes on every call, so all
			// three activations carry the same HW string. They differ only in product key and the
			// two flags.
			Aktivace aktivace1 = new Aktivace(DateTime.Now, produktovýKlíč1, 
				Base32Transform.ToBase32(HWKlíč.Generuj()), true, true);

			Aktivace aktivace2 = new Aktivace(DateTime.Now, produktovýKlíč1,
				Base32Transform.ToBase32(HWKlíč.Generuj()), false, true);

			Aktivace aktivace3 = new Aktivace(DateTime.Now, produktovýKlíč2, 
				Base32Transform.ToBase32(HWKlíč.Generuj()), true, false);
			aktivace3.Poznámka = "Povoleno operátorem. Strýček Skrblík";

			Aktivace[] aktivace = db.NačtiAktivace(produktovýKlíč1);
			Assertion.AssertEquals(0, aktivace.Length);

			db.VložAktivaci(aktivace1);
			db.VložAktivaci(aktivace2);
			db.VložAktivaci(aktivace3);

			// Only the two activations for key 1 come back, in insertion order. aktivace3 belongs
			// to key 2.
			aktivace = db.NačtiAktivace(produktovýKlíč1);
			Assertion.AssertEquals(2, aktivace.Length);
			Assertion.AssertEquals(aktivace1, aktivace[0]);
			Assertion.AssertEquals(aktivace2, aktivace[1]);

			Aktivace[] aktivace2akl = db.NačtiAktivace(produktovýKlíč2);
			Assertion.AssertEquals(1, aktivace2akl.Length);
			Assertion.AssertEquals(aktivace3, aktivace2akl[0]);
		}

		private void OtestujPráciSVlastnostmi()
		{
			// These start with Id -1, and Vlastnost.Equals compares Id, so the equality checks
			// below need VložVlastnost to set the stored Id on each object.
			Vlastnost	vlastnost1 = new Vlastnost(2, "Program BASIC", 1);
			Vlastnost	vlastnost2 = new Vlastnost(2, "Program ADVANCED", 2);
			Vlastnost	vlastnost3 = new Vlastnost(2, "Program MAX", 3);
			Vlastnost	vlastnost4 = new Vlastnost(3, "Modul A", 1);
			Vlastnost	vlastnost5 = new Vlastnost(3, "Modul B", 2);
			Vlastnost	vlastnost6 = new Vlastnost(3, "Modul C", 4);

			Vlastnost[] vlastnosti = db.NačtiVlastnosti(3);
			Assertion.AssertEquals(0, vlastnosti.Length);

			db.VložVlastnost(vlastnost1);
			db.VložVlastnost(vlastnost2);
			db.VložVlastnost(vlastnost3);
			db.VložVlastnost(vlastnost4);
			db.VložVlastnost(vlastnost5);
			db.VložVlastnost(vlastnost6);

			vlastnosti = db.NačtiVlastnosti(2);
			Assertion.AssertEquals(3, vlastnosti.Length);
			Assertion.AssertEquals(vlastnost1, vlastnosti[0]);
			Assertion.AssertEquals(vlastnost2, vlastnosti[1]);
			Assertion.AssertEquals(vlastnost3, vlastnosti[2]);

			vlastnosti = db.NačtiVlastnosti(3);
			Assertion.AssertEquals(3, vlastnosti.Length);
			Assertion.AssertEquals(vlastnost4, vlastnosti[0]);
			Assertion.AssertEquals(vlastnost5, vlastnosti[1]);
			Assertion.AssertEquals(vlastnost6, vlastnosti[2]);

			db.VymažVlastnost(vlastnost2);
			// One property is deleted by object and one by its Id. Deleting by Id works only
			// because the insert filled vlastnost6.Id.
			db.VymažVlastnost(vlastnost6.Id);

			vlastnosti = db.NačtiVlastnosti(2);
			Assertion.AssertEquals(2, vlastnosti.Length);
			Assertion.AssertEquals(vlastnost1, vlastnosti[0]);
			Assertion.AssertEquals(vlastnost3, vlastnosti[1]);

			vlastnosti = db.NačtiVlastnosti(3);
			Assertion.AssertEquals(2, vlastnosti.Length);
			Assertion.AssertEquals(vlastnost4, vlastnosti[0]);
			Assertion.AssertEquals(vlastnost5, vlastnosti[1]);
		}

		private void OtestujPráciSVlastnostmiProdeje()
		{
			Prodej	prodej1 = new Prodej(new ProduktovýKlíč(new byte[] {1,1,1,1,1}),
				DateTime.Now, 2, 2);
			Prodej	prodej2 = new Prodej(new ProduktovýKlíč(new byte[] {3,3,3,3,3}),
				DateTime.Now, 3, 2);

			// The explicit ids must match surviving rows. If the six inserts above got ids 1 to 6,
			// deleting 2 and 6 leaves 1, 3, 4 and 5, which are the ids used here.
			Vlastnost	vlastnost1 = new Vlastnost(1, 2, "Program BASIC", 1);
			Vlastnost	vlastnost2 = new Vlastnost(3, 2, "Program MAX", 3);
			Vlastnost	vlastnost3 = new Vlastnost(4, 3, "Modul A", 1);
			Vlastnost	vlastnost4 = new Vlastnost(5, 3, "Modul B", 2);

			// Both overloads are exercised: sale plus property object, and product key plus
			// property id.
			db.VložVlastnostProdeje(prodej1, vlastnost1);
			db.VložVlastnostProdeje(prodej1.ProduktovýKlíč, vlastnost2.Id);
			db.VložVlastnostProdeje(prodej2.ProduktovýKlíč, vlastnost3.Id);
			db.VložVlastnostProdeje(prodej2, vlastnost4);

			Vlastnost[] vlastnosti = db.NačtiVlastnosti(prodej1.ProduktovýKlíč);
			Assertion.AssertEquals(2, vlastnosti.Length);
			Assertion.AssertEquals(vlastnost1, vlastnosti[0]);
			Assertion.AssertEquals(vlastnost2, vlastnosti[1]);

			vlastnosti = db.NačtiVlastnosti(prodej2.ProduktovýKlíč);
			Assertion.AssertEquals(2, vlastnosti.Length);
			Assertion.AssertEquals(vlastnost3, vlastnosti[0]);
			Assertion.AssertEquals(vlastnost4, vlastnosti[1]);

			// Three of the four links are removed, leaving only vlastnost3 on prodej2, as checked
			// at the end.
			db.VymažVlastnostProdeje(prodej1, vlastnost1);
			db.VymažVlastnostProdeje(prodej1, vlastnost2);
			db.VymažVlastnostProdeje(prodej2, vlastnost4);

			vlastnosti = db.NačtiVlastnosti(prodej1.ProduktovýKlíč);
			Assertion.AssertEquals(0, vlastnosti.Length);

			vlastnosti = db.NačtiVlastnosti(prodej2.ProduktovýKlíč);
			Assertion.AssertEquals(1, vlastnosti.Length);
			Assertion.AssertEquals(vlastnost3, vlastnosti[0]);
		}

		private void OtestujZapsáníDoLogu()
		{
			db.ZapišDoLogu("Test1");
			db.ZapišDoLogu("Test2");
			// Has no assertion; the step passes as long as writing null, like the text entries,
			// throws no exception.
			db.ZapišDoLogu(null);
			db.ZapišDoLogu("Test3");
		}

		[Test]
		public void ProveďKomplexníTest()
		{
			// Must run before the Databáze is opened and before the checks, which all expect the
			// empty tables it leaves.
			TestDatabase.Create();
			db = new Databáze("(local)", "eSojka");
			OtestujPráciSProdukty();
			OtestujPráciSProdeji();
			OtestujPráciSAktivacemi();
			OtestujPráciSVlastnostmi();
			OtestujPráciSVlastnostmiProdeje();
			OtestujZapsáníDoLogu();
		}
	}
}
