using System;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// generátor licenčních klíčů
	/// </summary>
	// Licenční data uložená v licenčním klíči se ukládají vždy v tomto pořadí:
	// bajty 0 až 3 - licenční data
	// bajty 4 až 5 - počet licencí
	// bajt 6 - kontrolní bajt (xor předchozích bajtů)
	// dále ochranný kód a zbytek klíče je vyplněn náhodnými daty.
	//
	// Při generování je tento klíč poté zakryptován.
	//
	// Při ověřování je klíč nejprve dekryptován, potom je ověřen ochranný kód
	// a kontrolní bajt.
	public partial class LicenčníKlíč
	{
		// Minimální délka licenčního klíče.
		private static int _minDélkaKlíče = 8;

		// Maximální délka licenčního klíče.
		private static int _maxDélkaKlíče = 15;

		// Aktuální délka klíče pro vytváření licenčních klíčů
		private static int _délkaKlíče = 15;

		/// <summary>
		/// délka klíče, který bude vygenerován
		/// </summary>
		public static int délkaKlíče
		{
			get
			{
				return _délkaKlíče;
			}
			set
			{
				// Inclusive range, 8..15 here; an invalid value throws and leaves the length
				// unchanged. Being static, it applies to every later Vytvoř call, while decoding
				// never reads this setting.
				if (value >= minDélkaKlíče & value <= maxDélkaKlíče)
					_délkaKlíče = value;
				else
					throw new ArgumentException(
						value.ToString() +
						" není platná délka licenčního klíče. Délka licenčního klíče musí být v rozsahu " +
						minDélkaKlíče.ToString() + ".." + maxDélkaKlíče.ToString(), "délkaKlíče");
			}
		}

		/// <summary>
		/// Minimální délka klíče, která je podporována generátorem klíčů
		/// </summary>
		public static int minDélkaKlíče
		{
			get
			{
				return _minDélkaKlíče;
			}
		}

		/// <summary>
		/// Maximální délka klíče, která je podporována generátorem klíčů
		/// </summary>
		public static int maxDélkaKlíče
		{
			get
			{
				return _maxDélkaKlíče;
			}
		}

		/// <summary>
		/// Metoda pro vytvoření licenčního klíče
		/// </summary>
		/// <param name="licenčníData">
		/// Tato licenční data budou uchovávat data v závislosti na daném produktu.
		/// O typu licenčních dat a jejich formátu musí licenční server a klient familiární.
		/// Licenční data ukládaná v licenčním klíči jsou vždy ve formátu uint.
		/// </param>
		/// <param name="početLicencí">
		/// Počet licencí udává kolik uživatelů může produkt používat.
		/// </param>
		/// <param name="ochrannýKód">
		/// Ochranný kód, který se uloží do licenčního klíče a ověřuje se při dekryptování.
		/// </param>
		/// <param name="produktovýKlíč">Produktový klíč udává např verzi produktu.
		/// </param>
		/// <param name="hwKlíč">Hw klíč ... klíč, který je vázán na PC.</param>
		/// <returns>Vrací vygenerovaný licenční klíč</returns>
		[CLSCompliant(false)]
		public static byte[] Vytvoř(uint licenčníData, ushort početLicencí, string ochrannýKód,
			byte[] produktovýKlíč, byte[] hwKlíč)
		{
		// První věc je vytvoření licenčního klíče
		// s potřebnými informacemi ... licenční data,
		// počet licencí, klíč pro kontrolu, tak aby 
		// odpovídala délce licenčního klíče

			#region Testování předaných parametrů
			if (ochrannýKód == null)
				throw new ArgumentNullException("ochrannýKód", "Ochranný kód nesmí být null.");
			if (ochrannýKód.Length < 1)
				throw new ArgumentException("Ochranný kód nesmí být prázdný.", "ochrannýKód");
			// Seven fixed bytes (4 data, 2 count, 1 check) plus one byte per code character must
			// fit: a 15-byte key allows a code of up to 8 characters.
			if ( ochrannýKód.Length + 7 > délkaKlíče)
				throw new ArgumentException("Nemůžu vytvořit licenční klíč. " +
					"Licenčí data a ochranný kód jsou větší, než požadovaná délka licenčního klíče.");
			ProduktovýKlíč.OvěřProduktovýKlíč(produktovýKlíč);
			HWKlíč.OvěřHWKlíč(hwKlíč);
			#endregion

			byte[] mainKey = VytvořLicenčníKlíč(licenčníData, početLicencí, ochrannýKód);
			// Product key followed by HW key; decoding rebuilds it the same way, so both keys and
			// their order must match for the key to validate.
			byte[] krypKlíč = VytvořKryptovacíKlíč(produktovýKlíč, hwKlíč);
			mainKey = ZakryptujLicenčníKlíč(mainKey, krypKlíč);
			return mainKey;
		}

		/// <summary>
		/// Metoda pro vytvoření nezakryptovaného licenčniho klíče
		/// </summary>
		/// <param name="licenčníData"></param>
		/// <param name="početLicencí"></param>
		/// <param name="ochrannýKód"></param>
		/// <returns></returns>
		private static byte[] VytvořLicenčníKlíč(uint licenčníData, ushort početLicencí, string ochrannýKód)
		{
			byte[] klíč = new byte[délkaKlíče];
			byte controlByte=0;
			// Low byte first: data 0x12345678 is stored as 78 56 34 12, count 0x0102 as 02 01, and
			// the check byte is the XOR of these six, 0x0B.
			for (int i = 0; i < 4; i++)
			{
				klíč[i] = (byte)(licenčníData & 0x00FF);
				controlByte ^= klíč[i];
				licenčníData >>= 8;
			}
			for (int i = 0; i < 2; i++)
			{
				klíč[i+4] = (byte)(početLicencí & 0x00FF);
				controlByte ^= klíč[i+4];
				početLicencí >>= 8;
			}
			// Pokud je klíč delší než licenční data a ochranný kód,
			// zbytek se vyplní náhodnými daty, která na výpočet licenčních dat nemají dopad.
			Random random = new Random();
			klíč[6] = controlByte;
			// (byte) keeps only the low 8 bits of each character; the check in
			// DekryptujLicenčníKlíč truncates the same way, so both sides agree.
			for (int i = 0; i < ochrannýKód.Length; i ++)
				klíč[i+7] = (byte)ochrannýKód[i];
			// Filler is never read back; it only makes keys differ between calls with equal input.
			if (ochrannýKód.Length + 7 < klíč.Length)
				for (int i = ochrannýKód.Length + 7 ; i < klíč.Length; i ++)
					klíč[i] = (byte)random.Next(256);
			return klíč;
		}

		/// <summary>
		/// Metoda pro vytvoření kryptovacího klíče spojením produktového
		/// a hardwarového klíče.
		/// </summary>
		/// <param name="produktovýKlíč">Produktový klíč</param>
		/// <param name="hwKlíč">Hardwarový klíč</param>
		/// <returns>Kryptovací klíč</returns>
		private static byte[] VytvořKryptovacíKlíč(byte[] produktovýKlíč, byte[] hwKlíč)
		{
			byte[] kryptovacíKlíč = new byte[produktovýKlíč.Length + hwKlíč.Length];
			int offset;
			for (offset = 0; offset < produktovýKlíč.Length; offset ++)
				kryptovacíKlíč[offset] = produktovýKlíč[offset];
			int offsetHW = offset;
			for (int i = 0; i < hwKlíč.Length; i ++)
				kryptovacíKlíč[offsetHW + i] = hwKlíč[i];
			return kryptovacíKlíč;
		}

		/// <summary>
		/// Metoda pro dekódování a ověření licenčního klíče
		/// </summary>
		/// <param name="licenčníKlíč">licenční klíč</param>
		/// <param name="kryptovacíKlíč">kryptovací klíč</param>
		/// <param name="ochrannýKód">ochranný kód</param>
		/// <returns>Licenční klíč</returns>
		private static byte[] DekryptujLicenčníKlíč(byte[] licenčníKlíč,
			byte[] kryptovacíKlíč, string ochrannýKód)
		{
			// Decoding reuses the encrypting routine with the same crypt key, so that routine must
			// restore the bytes when applied twice.
			licenčníKlíč = ZakryptujLicenčníKlíč(licenčníKlíč, kryptovacíKlíč);
			int i;
			// Comparison stops at the end of the key or of the code, whichever comes first.
			for (i = 0;
				i + 7 < licenčníKlíč.Length &&
				i < ochrannýKód.Length &&
				i < ochrannýKód.Length;
				i++)
			{
				if (licenčníKlíč[i + 7] != (byte)ochrannýKód[i])
				{
					throw new ApplicationException("Neplatný licenční klíč.");
				}
			}

			// Recomputes the XOR of bytes 0..5; a mismatch throws the same error as a wrong code.
			byte controlKey = 0;
			for (i = 0; i < 6; i++)
			{
                controlKey ^= licenčníKlíč[i];
			}
			if (licenčníKlíč[6] != controlKey)
			{
				throw new ApplicationException("Neplatný licenční klíč.");
			}

			return licenčníKlíč;
		}

		/// <summary>
		/// Metoda pro načtení licenčních dat z pole byte []
		/// </summary>
		/// <param name="licenčníKlíč">Licenční data jako pole byte[]</param>
		/// <returns>Hodnota licenčních klíčů</returns>
		private static uint PřečtiLicenčníData(byte[] licenčníKlíč)
		{
			uint licenčníData = 0;
			// Byte 3 ends in the top 8 bits, mirroring the write: 78 56 34 12 reads back as
			// 0x12345678.
			for (int i = 3; i >= 0; i--)
			{
				licenčníData <<= 8;
				licenčníData = licenčníData + licenčníKlíč[i];
			}
			return licenčníData;
		}

		/// <summary>
		/// Metoda pro načtení počtu licencí z pole byte []
		/// </summary>
		/// <param name="licenčníKlíč">Počet licencí ke zpracování</param>
		/// <returns>Počet licencí</returns>
		private static ushort PřečtiPočetLicencí(byte[] licenčníKlíč)
		{
			ushort početLicencí = 0;
			// Byte 5 is the high byte; the sum peaks at 0xFF00 + 0xFF = 0xFFFF, so
			// Convert.ToUInt16 cannot overflow.
			for (int i = 5; i >= 4; i--)
			{
				početLicencí <<= 8;
				početLicencí = Convert.ToUInt16(početLicencí + licenčníKlíč[i]);
			}
			return početLicencí;
		}

		/// <summary>
		/// Metoda pro dekódování licenčních licenčních dat
		/// </summary>
		/// <param name="licenčníKlíč">Licenční klíč</param>
		/// <param name="produktovýKlíč">Produktový klíč</param>
		/// <param name="hwKlíč">Hw klíč</param>
		/// <param name="ochrannýKód">Ochranný kód</param>
		/// <returns>Davá rozkódovaná licenčních data</returns>
		[CLSCompliant(false)]
		public static uint DekryptujLicenčníData(byte[] licenčníKlíč, byte[] produktovýKlíč,
			byte[] hwKlíč, string ochrannýKód)
		{
			// Throws ApplicationException on a wrong code or check byte; the count bytes take part
			// in the check but are not returned by this overload.
			byte[] kryptovacíKlíč = VytvořKryptovacíKlíč(produktovýKlíč, hwKlíč);
			licenčníKlíč = DekryptujLicenčníKlíč(licenčníKlíč, kryptovacíKlíč, ochrannýKód);
			uint ld = PřečtiLicenčníData(licenčníKlíč);
			return ld;
		}

		/// <summary>
		/// Metoda pro dekódování licenčních licenčních dat
		/// </summary>
		/// <param name="licenčníKlíč">Licenční klíč</param>
		/// <param name="produktovýKlíč">Produktový klíč</param>
		/// <param name="hwKlíč">Hw klíč</param>
		/// <param name="ochrannýKód">Ochranný kód</param>
		/// <param name="početLicencí">Parametr do kterého je provedeno
		/// načtení počtu licencí</param>
		/// <returns>Davá rozkódovaná licenčních data</returns>
		[CLSCompliant(false)]
		public static uint DekryptujLicenčníData(byte[] licenčníKlíč,
			byte[] produktovýKlíč,
			byte[] hwKlíč, string ochrannýKód, out ushort početLicencí)
		{
			byte[] kryptovacíKlíč = VytvořKryptovacíKlíč(produktovýKlíč, hwKlíč);
			licenčníKlíč = DekryptujLicenčníKlíč(licenčníKlíč, kryptovacíKlíč, ochrannýKód);
			uint ld = PřečtiLicenčníData(licenčníKlíč);
			početLicencí = Convert.ToUInt16(PřečtiPočetLicencí(licenčníKlíč));
			return ld;
		}

	} // class LicenčníKlíč
}
