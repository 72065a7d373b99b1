/*
 * Packs a product key and a hardware key into one Base32 activation key and unpacks it again; the
 * encoded bytes read: product-key length, product-key bytes, hardware-key length, hardware-key
 * bytes, one XOR checksum byte, then random filler up to délkaKlíče. Vytvoř writes this layout and
 * Dekóduj reads it back, checking the stored lengths and the checksum and ignoring the filler. The
 * shared static length délkaKlíče governs only Vytvoř, and the NUnit fixture below covers argument
 * checks, the length bounds and a round trip.
 */
using System;
using NUnit.Framework;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Trida reprezentuje aktivacni klic
	/// Vyuziti zejmena ke generovani licencnich klicu
	/// </summary>
	public class AktivačníKlíč
	{
		/// <summary>
		/// Static, so every caller shares it, and a value set by one call (tests included) stays
		/// for all later Vytvoř calls; Dekóduj never reads it and takes its lengths from the
		/// decoded bytes instead.
		/// </summary>
		private static int _délkaKlíče = 15;

		/// <summary>
		/// Délka aktivačního klíče.
		/// </summary>
		public static int délkaKlíče
		{
			get
			{
				return _délkaKlíče;
			}
			// Accepts 4..255 inclusive; any other value throws ArgumentException and keeps the
			// previous length.
			set
			{
				if (value > 3 & value < 256)
					_délkaKlíče = value;
				else
				{
					throw new ArgumentException(value +
						" není platná délka aktivačního klíče. Délka aktivačního klíče musí být v rozsahu 4..255", "délkaKlíče");
				}
			}
		}

		/// <summary>
		/// Vytvoří nový aktivační klíč zakódovaný v Base32
		/// </summary>
		/// <param name="produktovýKlíč">produktový klíč do aktivačního klíče.</param>
		/// <param name="hwKlíč">Hardwarový klíč do aktivačního klíče.</param>
		public static string Vytvoř(byte[] produktovýKlíč, byte[] hwKlíč)
		{
			// Základní kontroly našich parametrů
			if (hwKlíč == null) throw new ArgumentNullException("hwKlíč", "Hardwareový klíč nesmí být null");
			// The hardware key is checked first, so with both arguments null the exception names
			// hwKlíč.
			if (produktovýKlíč == null) throw new ArgumentNullException("produktovýKlíč", "Produktový klíč nesmí být null");
			if (hwKlíč.Length < 4 || hwKlíč.Length > 15) throw new ArgumentException("Délka hardwareového klíče musí být v rozmezí 4..15.", "hwKlíč");
			if (produktovýKlíč.Length < 4 || produktovýKlíč.Length > 15) throw new ArgumentException("Délka produktového klíče musí být v rozmezí 4..15.", "produktovýKlíč");
			// Three bytes of overhead are reserved: the two length bytes and the checksum. With
			// the default 15, keys of 5 and 7 bytes fit (12), while 6 and 7 (13) are rejected; at
			// a length of 4 every pair passing the checks above (at least 8 bytes) is rejected.
			if (hwKlíč.Length + produktovýKlíč.Length > délkaKlíče - 3) throw new ArgumentException("Délka vstupních parametrů přesáhla výstupní délku aktivačního klíče");

			byte[] aktivačníKlíč = new byte[délkaKlíče];
			
			// i is the write cursor shared by all sections below and ends just past the checksum.
			int i = 0;
			// Running XOR of every byte written before the checksum slot, length bytes included.
			byte chechsum = 0;
			
			// délka produktového klíče
			aktivačníKlíč[i] = (byte)produktovýKlíč.Length; 
			chechsum ^= aktivačníKlíč[i]; // tady výpočet kontrolního součtu
			i++;
			
			// produktový klíč
			for (int j=0; j<produktovýKlíč.Length; j++, i++)
			{
				aktivačníKlíč[i] = produktovýKlíč[j];
				chechsum ^= aktivačníKlíč[i]; // tady výpočet kontrolního součtu
			}
			
			// délka hardwareového klíče
			aktivačníKlíč[i] = (byte)hwKlíč.Length; 
			chechsum ^= aktivačníKlíč[i]; // tady výpočet kontrolního součtu
			i++;
			
			// hardwareový klíč
			for (int j=0; j<hwKlíč.Length; j++, i++)
			{
				aktivačníKlíč[i] = hwKlíč[j];
				chechsum ^= aktivačníKlíč[i]; // tady výpočet kontrolního součtu
			}

			// kontrolní součet
			aktivačníKlíč[i] = chechsum; 
			// Everything from here to the end is filler, absent when délkaKlíče equals exactly the
			// two key lengths plus 3.
			i++;
			
			// Na zbývající pole dáme náhodné hodnoty
			Random r = new Random();
			for ( ; i < délkaKlíče; i++)
			{
				// Next(255) yields 0..254, so filler bytes are 1..255 and never zero.
				aktivačníKlíč[i] = (byte)(r.Next(255) + 1);
			}

			// Base32Transform turns 15 bytes (120 bits) into exactly 24 characters.
			return Base32Transform.ToBase32(aktivačníKlíč);
		}

		/// <summary>
		/// Dekóduje aktivační klíč a vrátí jeho jednotlivé komponenty.
		/// </summary>
		/// <param name="aktivačníKlíč">Aktivační klíč ve formátu Base32</param>
		/// <param name="produktovýKlíč">produktový klíč</param>
		/// <param name="hwKlíč">Hardwarový klíč</param>
		public static void Dekóduj(string aktivačníKlíč, out byte[] produktovýKlíč, out byte[] hwKlíč)
		{
			// Outside the try block, so a null key surfaces as ArgumentNullException and a key
			// under two characters as ArgumentException straight from Base32Transform.
			byte[] decodedData = Base32Transform.FromBase32(aktivačníKlíč);

			int i = 0;
			try
			{
				// Ověřím si jestli je první byte menší než velikost pole
				if (decodedData[i] >= decodedData.Length)
					throw new ArgumentException("Uvedená hodnota není ve správném formátu aktivačního klíče.", "aktivačníKlíč");

				// kontrolní součet
				byte chechsum = 0;
				// Count of bytes covered by the checksum, which is also the index of the checksum
				// byte: 1 + P + 1 + H. For P = 5 and H = 5 this is 12, so bytes 0..11 are XORed
				// and compared with byte 12.
				int cheksumLength = decodedData[0] + decodedData[decodedData[0]+1] + 2;
				
				// Pokud je kontrolní součet větší než samotný klíč
				if (cheksumLength >= decodedData.Length)
					throw new ArgumentException("Uvedená hodnota není ve správném formátu aktivačního klíče.", "aktivačníKlíč");

				for (int j=0; j<cheksumLength; j++) 
				{
					// spočítám kontrolní součet
					chechsum ^= decodedData[j];
				}
				
				// Ověřím kontrolní součet
				if (chechsum != decodedData[cheksumLength])
					throw new ArgumentException("Uvedená hodnota není ve správném formátu aktivačního klíče.", "aktivačníKlíč");

				// přidělám pole pro produktový klíč
				produktovýKlíč = new byte[decodedData[i]];
				// The cursor now sits on the first product-key byte; the hardware length read next
				// is the same byte already used in the checksum length.
				i++;
				
				// Načtu produktový klíč
				for (int j=0; j<produktovýKlíč.Length; j++, i++)
				{
					produktovýKlíč[j] = decodedData[i];
				}

				// přidělám pole pro  hardwareový klíč
				hwKlíč = new byte[decodedData[i]];
				i++;
				
				// Načtu hardwareový klíč
				for (int j=0; j<hwKlíč.Length; j++, i++)
				{
					hwKlíč[j] = decodedData[i];
				}
			}
			catch(IndexOutOfRangeException)
			{
				// Index errors from any malformed layout become the same ArgumentException used
				// for a bad checksum or length, so callers see one exception type.
				throw new ArgumentException("Uvedená hodnota není ve správném formátu aktivačního klíče.", "aktivačníKlíč");
			}
		}
	}
	#region testy 

	/// <summary>
	/// Testovací třída pro třídu AktivačníKlíč
	/// </summary>
	[TestFixture]
	public class AktivačníKlíč_Test
	{
		[Test]
		[ExpectedException(typeof (ArgumentNullException))]
		public void AktivačníKlíč_TestProduktovýKlíčNull()
		{
			byte[] hwKlíč = new byte[] {180, 16, 250, 135, 201};

			// A non-null hardware key lets the product-key null check run.
			AktivačníKlíč.Vytvoř(null, hwKlíč);
		}

		[Test]
		[ExpectedException(typeof (ArgumentNullException))]
		public void AktivačníKlíč_TestHWKlíčNull()
		{
			byte[] produktovýKlíč = new byte[] {10, 255, 15, 170, 255};
			AktivačníKlíč.Vytvoř(produktovýKlíč, null);
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void AktivačníKlíč_TestProduktovýKlíčPrázdný()
		{
			// An empty array fails the 4..15 length check, not a null check.
			byte[] produktovýKlíč = new byte[] {};
			byte[] hwKlíč = new byte[] {180, 16, 250, 135, 201};

			AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč);
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void AktivačníKlíč_TestHWKlíčPrázdný()
		{
			byte[] produktovýKlíč = new byte[] {10, 255, 15, 170, 255};
			byte[] hwKlíč = new byte[] {};

			AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč);
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void AktivačníKlíč_TestProduktovýKlíčDlouhý()
		{
			// Far longer than 15 bytes, so the product-key range check throws before the combined
			// length is considered.
			byte[] produktovýKlíč = new byte[] {
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
												   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255
											   };
			byte[] hwKlíč = new byte[] {180, 16, 250, 135, 201};

			AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč);
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void AktivačníKlíč_TestHWKlíčDlouhý()
		{
			byte[] produktovýKlíč = new byte[] {10, 255, 15, 170, 255};
			// Far longer than 15 bytes, so the hardware-key range check throws.
			byte[] hwKlíč = new byte[] {
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 
										   10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255, 10, 255, 15, 170, 255
									   };

			AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč);
		}

		[Test]
		[ExpectedException(typeof (ArgumentNullException))]
		public void AktivačníKlíč_TestDekódujNull()
		{
			byte[] produktovýKlíč;
			byte[] hwKlíč;
			// Relies on Base32Transform rejecting null before Dekóduj's own try block.
			AktivačníKlíč.Dekóduj(null, out produktovýKlíč, out hwKlíč);
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void AktivačníKlíč_TestMaláDélkaKlíče()
		{
			// The setter throws, so the shared length keeps its previous value.
			AktivačníKlíč.délkaKlíče = -5;
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void AktivačníKlíč_TestVelkáDélkaKlíče()
		{
			AktivačníKlíč.délkaKlíče = 300;
		}

		[Test]
		public void AktivačníKlíč_TestMaxDélkaKlíče()
		{
			// The upper bound 255 is inclusive and must not throw.
			AktivačníKlíč.délkaKlíče = 255;
		}

		[Test]
		public void AktivačníKlíč_TestMinDélkaKlíče()
		{
			AktivačníKlíč.délkaKlíče = 4;
		}

		[Test]
		public void AktivačníKlíč_TestUloženéHodnoty()
		{
			// Leaves the shared length at 4, and it stays there for later tests until one sets it
			// again.
			AktivačníKlíč.délkaKlíče = 4;
			Assert.AreEqual(AktivačníKlíč.délkaKlíče, 4);
		}

		[Test]
		public void AktivačníKlíč_TestTamAZpátky()
		{
			byte[] produktovýKlíč = ProduktovýKlíč.Generuj();
			byte[] hwKlíč = HWKlíč.Generuj();
			byte[] dekódovanýProduktovýKlíč;
			byte[] dekódovanýHWKlíč;

			// Sizes the key exactly, leaving no random filler; Vytvoř still requires each
			// generated key to be 4..15 bytes.
			AktivačníKlíč.délkaKlíče = produktovýKlíč.Length + hwKlíč.Length + 3;
			string aktivačníKlíč = AktivačníKlíč.Vytvoř(produktovýKlíč, hwKlíč);
			AktivačníKlíč.Dekóduj(aktivačníKlíč, out dekódovanýProduktovýKlíč, out dekódovanýHWKlíč);

			// NUnit compares arrays element by element, so this checks the decoded bytes, not the
			// array reference.
			Assert.AreEqual(produktovýKlíč, dekódovanýProduktovýKlíč);
			Assert.AreEqual(hwKlíč, dekódovanýHWKlíč);
		}
	}
	#endregion //Testy
}
