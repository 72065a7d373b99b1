using System;
using ZallaDor.eSojka.Common;

namespace ZallaDor.eSojka.Příklad
{
	/// <summary>
	/// Příklad: jedna aktivace tak, jak ji dělá licenční server s klientem, nad databází
	/// eSojka na (local).
	/// </summary>
	public class Příklad
	{
		public static void Main()
		{
			Databáze databáze = new Databáze("(local)", "eSojka");

			// licenční server: produkt s ochranným kódem a dvěma vlastnostmi, prodej nového produktového klíče
			Produkt produkt = new Produkt("eSojka", false);
			// The same protection code is passed to DekryptujLicenčníData on the client; a
			// different value there will not recover the licence data.
			produkt.OchrannýKód = "SOJKA";
			databáze.VložProdukt(produkt);
			// The properties and the sale refer to the product through produkt.Id, so they are
			// created after VložProdukt.
			Vlastnost základ = new Vlastnost(produkt.Id, "Základ", 1);
			Vlastnost tisk = new Vlastnost(produkt.Id, "Tisk", 4);
			databáze.VložVlastnost(základ);
			databáze.VložVlastnost(tisk);
			byte[] produktovýKlíč = ProduktovýKlíč.Generuj();
			Prodej prodej = new Prodej(new ProduktovýKlíč(produktovýKlíč), DateTime.Now, produkt.Id, 2);
			databáze.VložProdej(prodej);
			databáze.VložVlastnostProdeje(prodej, základ);
			databáze.VložVlastnostProdeje(prodej, tisk);
			Console.WriteLine("Produktový klíč: " + Base32Transform.ToBase32(produktovýKlíč));

			// klient: aktivační klíč z produktového klíče a HW klíče tohoto počítače
			byte[] hwKlíč = HWKlíč.Generuj();
			// The activation key carries the product key and this computer's HW key; the server
			// reads both back from it.
			string aktivačníKlíč = AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč);
			Console.WriteLine("Aktivační klíč: " + aktivačníKlíč);

			// licenční server: zpracuje požadavek na aktivaci a zaznamená ji
			PožadavekNaAktivaci požadavek = new PožadavekNaAktivaci(aktivačníKlíč, databáze);
			bool automaticky = požadavek.OvěřMožnostAutomatickéAktivace();
			string licenčníKlíč = automaticky ? požadavek.VydejLicenčníKlíč() : null;
			// The activation is recorded even when automatic activation is refused, with the check
			// result stored as its note.
			Aktivace aktivace = new Aktivace(DateTime.Now, prodej.ProduktovýKlíč, požadavek.HWKlíčBase32, true, automaticky);
			aktivace.Poznámka = požadavek.VýsledekOvěřeníMožnostiAutomatickéAktivace;
			databáze.VložAktivaci(aktivace);
			if (!automaticky)
			{
				Console.WriteLine(požadavek.VýsledekOvěřeníMožnostiAutomatickéAktivace);
				return;
			}
			Console.WriteLine("Licenční klíč: " + licenčníKlíč);

			// klient: dekryptuje licenční klíč
			ushort početLicencí;
			uint licenčníData = LicenčníKlíč.DekryptujLicenčníData(Base32Transform.FromBase32(licenčníKlíč),
				produktovýKlíč, hwKlíč, produkt.OchrannýKód, out početLicencí);
			Console.WriteLine("Licenční data: " + licenčníData + ", počet licencí: " + početLicencí);
		}
	}
}
