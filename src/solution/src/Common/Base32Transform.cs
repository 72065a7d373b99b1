using System;
using NUnit.Framework;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Převod do soustavy o základu 32.
	/// </summary>
	public class Base32Transform
	{
		// transformační řetěžec
		private static string transformačníŘetězec = "123456789ABCDEFGIJKLMNPQRSTUVXYZ";

		/// <summary>
		/// Transformační řetězec.
		/// </summary>
		public static string TransformačníŘetězec
		{
			get
			{
				// A character's index in this string is its 5-bit value; changing the order or the
				// characters makes existing keys decode differently.
				return transformačníŘetězec;
			}
		}

		/// <summary>
		/// Funkce pro převod byte[] do Base32.
		/// </summary>
		/// <param name="byteData">Pole s daty pro transformaci. Pole nemůže být prázdné ani null</param>
		/// <returns>Transformacovaný výsledek je ve formě objektu string.
		/// </returns>
		public static string ToBase32(byte[] byteData)
		{
			// Bits are taken least significant first from each byte, 5 per character.
			if (byteData == null) throw new ArgumentNullException("byteData", "Parametr nesmí být null");
			if (byteData.Length == 0) throw new ArgumentException("Vstupní data nesmí být prázdná.", "byteData");
			// aktuální hodnota pro převod
			int actual = 0; 
			int b = 0;
			// formátovaný řetězec se zbytkem
			string formattedString = ""; 
			// ukazatel na aktuální pozici v bitovém poli
			byte position = 0;

			for(int i = 0; i < byteData.Length; i++)
			{
				b = byteData[i];
				b <<= position; // Přesunu b na pozici v actual
				actual += b; // Přiřadím b do actual
				position += 0x08; // Použil jsem další byte
				// Leaves at most 4 unconsumed bits in actual, so shifting the next byte by
				// position stays within 12 bits.
				while(position > 0x04)
				{		//dáme za stávající hodnotu position
					//další hodnotu z transformačního řetězce
					b = actual;
					b &= 0x01F; // oříznuti 
					actual >>= 0x05; // Celý byte využit
					position -= 0x05;
					formattedString += transformačníŘetězec[b];
				}
			}

			// Flushes the last 1..4 bits as one character. n bytes always give ceil(8n/5)
			// characters, e.g. 1 byte gives 2 and 15 bytes give 24.
			if(position > 0)
				formattedString += transformačníŘetězec[actual];

			return formattedString;
		}

		/// <summary>
		/// Funkce pro převod řetězce kódovaného v soustavě Base32 do pole bytů.
		/// </summary>
		/// <param name="base32Data">Řetězec kódovaný v soustavě Base 32.</param>
		/// <returns>Pole bytů s dekódovanými daty. Není null.</returns>
		public static byte[] FromBase32(string base32Data)
		{
			if (base32Data == null) throw new ArgumentNullException("base32Data", "Parametr nesmí být null");
			// A single byte already needs two characters, so shorter input cannot hold a whole
			// byte.
			if (base32Data.Length < 2) throw new ArgumentException("Vstupní data musí obsahovat minimálně dva znaky.", "base32Data");
			// aktuální hodnota pro převod
			int actual = 0; 
			int b;
			// finální pole hodnot
			byte[] outputData = new byte[(base32Data.Length * 5) / 8]; 
			int curByte = 0;
			// ukazatel na aktuální pozici v bitovém poli 
			byte position = 0;

			for (int i = 0; i < base32Data.Length; i++)
			{
				b = transformačníŘetězec.IndexOf(base32Data[i]);
				if (b == -1)
					throw new ArgumentException("Vstupní data nejsou v platném formátu Base32");
				b <<= position; // Přesunu b na pozici v actual
				actual += b; // Přiřadím b do actual
				position += 0x05; // Použil jsem další byte
				// A byte is emitted as soon as 8 bits are buffered, so position stays in 0..7.
				if(position > 0x07)
				{							// přidání dalšího bytu do pole
					b = actual;
					b &= 0x0FF;	 // Ouřznum actual na jeden byte
					actual >>= 0x08; // Iterace dalším bytem
					position -= 0x08;
					outputData[curByte++] = (byte)b;
				}
			}
			return outputData;
		}

		/// <summary>
		/// Vypočítá velikost bytového pole, které by vzniklo při konverzi 
		/// daného řetězce z Bas32 do pole bytů.
		/// </summary>
		/// <param name="base32Data">Nekódovaný Base32 řetězec pro který chceme spočítat velikost pole.</param> 
		/// <returns>Velikost bytového pole v bytech.</returns>
		public static int VypočítejVelikostBytovéhoPole(string base32Data)
		{
			if (base32Data == null) throw new ArgumentNullException("base32Data", "Parametr nesmí být null");
			if (base32Data.Length < 2) throw new ArgumentException("Vstupní data musí obsahovat minimálně dva znaky.", "base32Data");

			// Same formula as the FromBase32 output array.
			return (base32Data.Length * 5) / 8;
		}
	}

	/// <summary>
	/// Testovací třída pro třídu Base32Transform
	/// </summary>
	[TestFixture]
	public class Base32Transform_Test
	{
		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void ToBase32_KontrolaPrázdnéhoVstupu()
		{
			byte[] data = new byte[]{};
			Base32Transform.ToBase32(data);
		}

		[Test]
		[ExpectedException(typeof (ArgumentNullException))]
		public void ToBase32_KontrolaVstupuNaNull()
		{
			Base32Transform.ToBase32(null);
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void FromBase32_KontrolaPrázdnéhoVstupu()
		{
			Base32Transform.FromBase32("");
		}

		[Test]
		[ExpectedException(typeof (ArgumentException))]
		public void FromBase32_KontrolaKrátkéhoVstupu()
		{
			Base32Transform.FromBase32("A");
		}


		[Test]
		[ExpectedException(typeof (ArgumentNullException))]
		public void FromBase32_KontrolaVstupuNaNull()
		{
			Base32Transform.FromBase32(null);
		}

		[Test]
		public void TestKonverzeDoBase32AZpetNaPoleBajtů()
		{
			byte[] dataIn;
			byte[] dataOut;
			Random r = new Random();
			// Vyzkouším konverzi tam a zpátky
			for (int j=0; j<1; j++)
			{
				// Vytvořím si náhodná pole, která budu postupně zkoušet.
				// Při tom pokaždé nastavím na první pozici hodnotu 0
				// což u prací s poly bytů aby nemělo udělat
				// takže se to hodí
				dataIn = new byte[r.Next(255) + 1];
				r.NextBytes(dataIn);
				dataIn[0] = 0;
				// Povedu převod
				string base32 = Base32Transform.ToBase32(dataIn);
				dataOut = Base32Transform.FromBase32(base32);
				// a zkontroluji výsledky
				Assert.AreEqual(dataIn.Length, dataOut.Length);
				for (int i = 0; i < dataIn.Length; i++)
				{
					Assert.AreEqual(dataIn[i], dataOut[i]);
				}
			}
		}
	}
}
