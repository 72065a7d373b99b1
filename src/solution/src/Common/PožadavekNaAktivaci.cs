using System;
using System.Collections.Specialized;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Reprezentuje jeden požadavek na aktivaci
	/// </summary>
	public class PožadavekNaAktivaci
	{
		private string výsledekOvěřeníMožnostiAutomatickéAktivace = "";

		/// <summary>
		/// Informace proč nelze vydat licenční klíč v automatickém módu.
		/// </summary>
		public string VýsledekOvěřeníMožnostiAutomatickéAktivace
		{
			get
			{
				return výsledekOvěřeníMožnostiAutomatickéAktivace;
			}
		}

		private byte[] produktovýKlíč;
		private long produktovýKlíčLong;
		private byte[] hwKlíč;
		private string hwKlíčBase32;

		private Databáze databáze = null;
		private Prodej prodej = null;
		private Produkt produkt = null;
		private Produkt[] seznamProduktů;
		private Aktivace[] seznamAktivací;

		/// <summary>
		/// Prodej ze kterého se provádí aktivace služby.
		/// </summary>
		public Prodej Prodej
		{
			get
			{
				return prodej;
			}
		}

		/// <summary>
		/// Produkt, ke kterému byl zakoupen prodej. Vlastnost je null pokud 
		/// nebyl nalezen v databázi k datumu prodeje.
		/// </summary>
		public Produkt Produkt
		{
			get
			{
				return produkt;
			}
		}

		/// <summary>
		/// Načtené produkty pro určení délky služby dle stavu k datumu prodeje.
		/// </summary>
		public Produkt[] SeznamProduktů
		{
			get
			{
				return seznamProduktů;
			}
		}

		/// <summary>
		/// Načtené aktivace k prodeji
		/// </summary>
		public Aktivace[] SeznamAktivací
		{
			get
			{
				return seznamAktivací;
			}
		}

		/// <summary>
		/// Počet dostupných a zahrnutých aktivací.
		/// </summary>
		public int PočetAktivací
		{
			get
			{
				if (seznamAktivací == null)
				{
					return 0;
				}
				return seznamAktivací.Length;
			}
		}

		/// <summary>
		/// Dekódovaný HWKlíč
		/// </summary>
		public byte[] HWKlíčByteArray
		{
			get
			{
				return hwKlíč;
			}
		}

		/// <summary>
		/// HWKlíč kódovaný v Base32
		/// </summary>
		public string HWKlíčBase32
		{
			get
			{
				return hwKlíčBase32;
			}
		}
	
		/// <summary>
		/// Dekódovaný produktový klíč.
		/// </summary>
		public byte[] ProduktovýKlíčByteArray
		{
			get
			{
				return produktovýKlíč;
			}
		}

		/// <summary>
		/// Produktový klíč ku kterému se má dělat aktivace
		/// </summary>
		public string ProduktovýKlíčBase32
		{
			get
			{
				return Base32Transform.ToBase32(produktovýKlíč);
			}
		}

		/// <summary>
		/// Vytváří nový požadavek
		/// </summary>
		/// <param name="aktivačníKlíč">Aktivační klíč požadaku v Base32.</param>
		/// <param name="databáze">Objekt se kterým se má pracovat</param>
		public PožadavekNaAktivaci(string aktivačníKlíč, Databáze databáze)
		{
			this.databáze = databáze;
			// Products are loaded before the key is processed, because ZpracujAktivačníKlíč looks
			// up the sale's product in this list.
			this.seznamProduktů = databáze.NačtiProdukty();
			ZpracujAktivačníKlíč(aktivačníKlíč);
		}
		/// <summary>
		/// Zpracuje aktivační klíč.
		/// </summary>
		/// <param name="aktivačníKlíč">Aktivační klíč</param>
		private void ZpracujAktivačníKlíč(string aktivačníKlíč)
		{
			// nejdřív z něj vyhodím všechno co není v base32 
			// poté zpanikařím pokud mi něco nesedí
			for (int i = 0; i < aktivačníKlíč.Length;)
			{
				// Characters absent from TransformačníŘetězec, such as dashes or spaces, are
				// dropped before decoding. IndexOf(char) is ordinal, so letter case matters. The
				// index only advances when a character is kept, because Remove shifts the next
				// character into position i.
				if (Base32Transform.TransformačníŘetězec.IndexOf(aktivačníKlíč[i]) < 0)
					aktivačníKlíč = aktivačníKlíč.Remove(i,1);
				else
					++i;
			}
			// rozfrkám základní paramery požadavku
			AktivačníKlíč.Dekóduj(aktivačníKlíč, out produktovýKlíč, out hwKlíč);
			// The numeric form is kept for the database calls in VydejLicenčníKlíč.
			produktovýKlíčLong= ProduktovýKlíč.ToLong(produktovýKlíč);
			hwKlíčBase32 = Base32Transform.ToBase32(hwKlíč);
			// podíváme se na prodej vydaný k produktovému klíči
			prodej = databáze.NačtiProdej(new ProduktovýKlíč(produktovýKlíč));
			// Each failed lookup throws, so a constructed request always has a non-null prodej,
			// produkt and seznamAktivací. OvěřMožnostAutomatickéAktivace relies on this.
			if (prodej == null)
			{
				throw new ArgumentException("Prodej s produktovým číslem \"" + Base32Transform.ToBase32(produktovýKlíč)
					+ "\" obsaženým v aktivačním klíči nebyl v databázi nalezen."); 
			}
			// podíváme se na produkt ke kterému je vydaný prodej
			produkt = NajdiProdukt(prodej.ProduktId, this.seznamProduktů);
			if (produkt == null)
			{
				throw new ArgumentException("Prodkut \"" + prodej.ProduktNázev
					+ "\" obsaženým v aktivačním klíči nebyl v databázi nalezen."); 
			}
			// podíváme se které aktivace byly vydané k produktovému klíči
			seznamAktivací = databáze.NačtiAktivace(new ProduktovýKlíč(produktovýKlíč));
			if (seznamAktivací == null)
			{
				throw new ArgumentException("Aktivace k prodeji s produktovým číslem \"" + Base32Transform.ToBase32(produktovýKlíč)
					+ "\" obsaženým v aktivačním klíči se nepodařilo načíst."); 
			}
		}


		/// <summary>
		/// Hledá produkt v poli produktů.
		/// </summary>
		/// <param name="produktId">ID hledaného produktu.</param>
		/// <param name="produkty">Pole produktů v kterých se má produkt hledat.</param>
		/// <returns>Objekt nalezeného produktu</returns>
		private Produkt NajdiProdukt(int produktId, Produkt[] produkty)
		{
			if (produkty != null)
			{
				for (int i=0; i<produkty.Length; i++)
				{
					if (produkty[i].Id == produktId)
					{
						return produkty[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Ověří, jestli je možné aktivaci provést v automatickém modu. 
		/// </summary>
		public bool OvěřMožnostAutomatickéAktivace()
		{

			// první ověření je, jestli nebyla aktivace generovaná (určená počtem kódů)
			// jako automatická
			int počet_kódů = prodej.PočetLicencí;
			// The message is set before each return, so it always describes the outcome of the
			// most recent check.
			výsledekOvěřeníMožnostiAutomatickéAktivace =
				"Licenční klíč může být vydaný automaticky.";
			// A negative licence count allows automatic activation without further checks. Zero
			// always refuses.
			if (počet_kódů < 0)
			{
				return true;
			}
			
			// Pokud mi počet kódů nestačí pak zkončím a nemusím nic spočítat.
			výsledekOvěřeníMožnostiAutomatickéAktivace =
				"Licenční klíč nemůže být vydaný automaticky." + Environment.NewLine
				+ "Počet zakoupených licencí je 0.";
			if (počet_kódů == 0)
				return false;

			// Spočítám jestli se nehledá licenční klíč pro dosavad neudělený HW
			// klíč. To znamená, aby řádky, kde není ani jedna aktivace aktivace.
			// Pokud nebyl žádný kód udělen, pak je to OK se může udělat licenční klíč.
			int počet_aktivací = SpočítejAktivace(true);
			// This counts only successful activations, across all HW keys. When there are none,
			// the first activation is allowed.
			if (počet_aktivací == 0)
			{
				return true;
			}
			// Spočítám dosavad provedené aktivace i pro stejný HW klíč.
			// Pokud byl jasně, že se jedná o instalaci na stejné 
			// lze licenci udělit.
			int Aktivace_hw = SpočítejAktivace(hwKlíčBase32, true);
			// A successful earlier activation on this same HW key permits a reissue for that
			// hardware.
			if (Aktivace_hw > 0)
			{
				return true;
			}
			// Pokud se nejedná o stejný HW klíč, pak vyvolám metodu, která
			// spočítá všechny rozdílné HW klíče a zjistím jejich počet.
			int RůznéHardwareovéKlíče = SpočítejAktivaceProRůznéHWKlíče();
			int koeficient = produkt.KoeficientAutomatickéAktivace;
			// Jestliže rozdílné HW klíče nepřekročily povolený počet
			// stanovený v databázi (počet_kódů + koeficient_akrivace)
			bool dostačuje = (počet_kódů + koeficient) > RůznéHardwareovéKlíče;
			if (dostačuje)
			{
				return true;
			}
			výsledekOvěřeníMožnostiAutomatickéAktivace =
				"Licenční klíč nemůže být vydaný automaticky." + Environment.NewLine
				+ "Došlo k překročení povoleného počtu aktivací na různý hardware.";
			return false;
		}

		/// <summary>
		/// Vydá licenční klíč pro aktivaci služby.
		/// </summary>
		/// <returns>Vrací vydaný licenční klíč převedený do Base32.</returns>
		public string VydejLicenčníKlíč()
		{
			// All three values are looked up by the numeric product key computed in the
			// constructor.
			uint typLC = databáze.VypočítejLicenčníData(produktovýKlíčLong);
			string licensekey = databáze.ZjistiOchrannýKód(produktovýKlíčLong);
			ushort počet_licencí = databáze.ZjistiPočetLicencí(produktovýKlíčLong);
			byte[] bytLicenčníKlíč = LicenčníKlíč.Vytvoř(
				typLC,
				počet_licencí,
				licensekey,
				produktovýKlíč,
				hwKlíč);
			// Issuing a key clears the message left by the last check.
			výsledekOvěřeníMožnostiAutomatickéAktivace = string.Empty;
			return Base32Transform.ToBase32(bytLicenčníKlíč);
		}

		/// <summary>
		/// Spočítá aktivace pro různé HW klíče prodeje.
		/// Metoda slouží pro ověření jestli nebyl překročen
		/// povolený počet aktivací na různý HW u prodeje.
		/// </summary>
		/// <returns>Počet aktivací na různý HW.</returns>
		public int SpočítejAktivaceProRůznéHWKlíče()
		{
			if (PočetAktivací == 0)
			{
				return 0;
			}
			// Each HW key is counted once, whether its activations succeeded or failed. The lookup
			// is a linear scan per activation.
			StringCollection hwKlíče = new StringCollection();
			for (int i=0; i<PočetAktivací; i++)
			{
				if (hwKlíče.IndexOf(seznamAktivací[i].HWKlíč) < 0)
				{
					hwKlíče.Add(seznamAktivací[i].HWKlíč);
				}
			}
			return hwKlíče.Count;
		}

		/// <summary>
		/// Spočítá aktivace požadaku v zadaném HW klíči.
		/// </summary>
		/// <param name="hwKlíčBase32">HW klíč ve kterém se mají provedené aktivace spočítat.</param>
		/// <returns>Vrací počet provedených aktivací v zadaném HW klíči.</returns>
		public int SpočítejAktivace(string hwKlíčBase32)
		{
			if (PočetAktivací == 0)
			{
				return 0;
			}
			int result = 0;
			for (int i=0; i<PočetAktivací; i++)
			{
				// String == is ordinal and case-sensitive, so keys differing only in case are
				// counted separately.
				if (seznamAktivací[i].HWKlíč == hwKlíčBase32)
				{
					result++;
				}
			}
			return result;
		}

		/// <summary>
		/// Spočítá aktivace požadaku v zadaném HW klíči.
		/// </summary>
		/// <param name="hwKlíčBase32">HW klíč ve kterém se mají aktivace spočítat.</param>
		/// <param name="jenÚspěšné">Jestli to počítej pouze úspěšné nebo všechny aktivace.</param>
		/// <returns>Vrací počet provedených aktivací v zadaném HW klíči.</returns>
		public int SpočítejAktivace(string hwKlíčBase32, bool jenÚspěšné)
		{
			if (PočetAktivací == 0)
			{
				return 0;
			}
			int result = 0;
			for (int i=0; i<PočetAktivací; i++)
			{
				if (seznamAktivací[i].HWKlíč == hwKlíčBase32)
				{
					// With jenÚspěšné false, this behaves exactly like the single-argument
					// overload.
					if (jenÚspěšné)
					{
						if (seznamAktivací[i].Úspěch)
						{
							result++;
						}
					}
					else
					{
						result++;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Spočítá všechny aktivace požadaku.
		/// </summary>
		/// <returns>Vrací počet všech provedených aktivací</returns>
		public int SpočítejAktivace()
		{
			return PočetAktivací;
		}

		/// <summary>
		/// Spočítá úspěšné nebo neúspěšné aktivace požadaku.
		/// </summary>
		/// <param name="úspěšné">Příznak jestli se počítají úpěšné nebo neúspěšné aktivace.</param>
		/// <returns>Vrací počet úspěšných nebo neúspěšných aktivací.</returns>
		public int SpočítejAktivace(bool úspěšné)
		{
			if (PočetAktivací == 0)
			{
				return 0;
			}
			int countSuccess = 0;
			int countFailed = 0;
			// Both tallies are always built, and the flag only picks which one is returned.
			for (int i=0; i<PočetAktivací; i++)
			{
				if (seznamAktivací[i].Úspěch)
				{
					countSuccess ++;
				}
				else
				{
					countFailed++;
				}
			}
			if (úspěšné)
			{
				return countSuccess;
			}
			return countFailed;
		}
	}
}
