using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	///		Třída slouží ke generování klíče náležejícího danému počítači. Za tím
	///		účelem se používají informace o hardware. Pokud nebudeme garantovaně znát 
	///		typ sítové karty(PCI, onboard, modem ... atd) je lepší nepoužívat MACAdresu.
	///		Pokud není z čeho vycházet, tak se použije pevně daný text.
	/// 
	///		Způsob jakým funguje generátor HW klíčů můžeme snadno měnit. HW klíč
	///		je uložen v jedné instanci. Tento způsob bude svádět ke sdíleném v rámci jedné
	///		aplikace, ale pokud to uděláme s rozumem tak nebude mít jedna aplikace dva různé 
	///		HW klíče. To vytvoří inicializační kód v aplikaci. (v našem případě licenčním klientovi)
	///	</summary>
	public class HWKlíč
	{
		[Flags]
		public enum TypInformaceOHardware
		{
			/// <summary>
			/// Bit flags, so several sources can be combined in informaceOHardware.
			/// </summary>
			SériovéČísloDisku =	0x01,
			MACAdresa =			0x02
		}

		// Minimální délka HW klíče.
		private static int _minDélkaKlíče = 4;

		// Maximální délka HW klíče.
		private static int _maxDélkaKlíče = 15;

		// Délka hardwarového klíče
		private static int _délkaKlíče = 5;

		// pole určující, které informace o hardware se budou používat k vytvoření HW klíče
		private static TypInformaceOHardware _informaceOHardware =
			TypInformaceOHardware.SériovéČísloDisku;

		// Funkce, která vrací informace o serialovém čísle disku
		[DllImport("kernel32.dll")]
		private static extern long GetVolumeInformation(
			string PathName,
			StringBuilder VolumeNameBuffer,
			UInt32 VolumeNameSize,
			ref UInt32 VolumeSerialNumber,
			ref UInt32 MaximumComponentLength,
			ref UInt32 FileSystemFlags,
			StringBuilder FileSystemNameBuffer,
			UInt32 FileSystemNameSize);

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
				// Kept in 4..15 to match what AktivačníKlíč.Vytvoř and OvěřHWKlíč accept. A
				// different length yields a different key from the same disk, and the value is
				// static for the whole process.
				if (value >= minDélkaKlíče && value <= maxDélkaKlíče)
					_délkaKlíče = value;
				else
					throw new ArgumentException(
						value.ToString() +
						" není platná délka HW klíče. Délka HW klíče musí být v rozsahu " +
						minDélkaKlíče.ToString() +".."+maxDélkaKlíče.ToString(), "délkaKlíče");
			}
		}

		/// <summary>
		/// Minimální délka klíče, která je podporována HW generátorem klíčů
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
		/// Nastavení generátoru na informace o HW, které se mají využít
		/// </summary>
		public static TypInformaceOHardware informaceOHardware
		{
			get
			{
				return _informaceOHardware;
			}
			set
			{
				_informaceOHardware = value;
			}
		}

		/// <summary>
		///		Funkce používá Windows API. Metoda tedy pro fungování nepotřebuje žádné
		///		jiné zdroje.
		/// </summary>
		/// <returns>
		///		Vrací pole bytů, které obsahují serialové číslo systémového disku.
		///		Pokud se serialové číslo nezjistí vrací NULL.
		/// </returns>
		private static byte [] ZjistiSériovéČísloSystémovéhoDisku()
		{
			StringBuilder VolumeNameBuffer = new StringBuilder (256);
			StringBuilder FileSystemNameBuffer = new StringBuilder(256);
			UInt32 MaxLengthInComponentsOfFilename = 0;
			UInt32 SerialNumberOfHardDiskVolume = 0;
			UInt32 FileSystemProperties = 0;
			UInt32 n;
			
			// Root of the volume holding the system directory, e.g. C:\.
			string MyDiskC = Path.GetPathRoot(System.Environment.SystemDirectory + Path.DirectorySeparatorChar);
			long Result = GetVolumeInformation(
				MyDiskC,
				VolumeNameBuffer,
				(UInt32) VolumeNameBuffer.Capacity, 
				ref SerialNumberOfHardDiskVolume, 
				ref MaxLengthInComponentsOfFilename, 
				ref FileSystemProperties,
				FileSystemNameBuffer,
				(UInt32) FileSystemNameBuffer.Capacity);

			// Zero means the call failed; null sends Generuj to the fixed-text fallback.
			if (Result == 0)
				return null;

			byte[] informace = new byte[4];
			// Least significant byte first: serial 0x1A2B3C4D gives {0x4D, 0x3C, 0x2B, 0x1A}.
			for (int i = 0; i < 4; i++)
			{
				n = SerialNumberOfHardDiskVolume;
				n &= 0x000000FF;
				informace[i] = (byte)n;
				SerialNumberOfHardDiskVolume >>= 8;
			}
			return informace;
		}

		/// <summary>
		/// Metoda pro vytvoření klíče z pole
		/// </summary>
		/// <param name="poziceVKlíči">Pozice v klíči, kde se začne používat unikátní identifikátor.</param>
		/// <param name="dílčíKód">
		/// Pole dat, které se vloží do klíče. Z principu se může vkládat libovolné množství dat.
		/// Metoda se postará o to aby celý klíč měl přesně požadovanou délku.
		/// </param>
		/// <param name="hwKlíč">Pole, do kterého se ukládá hw klíč</param>
		private static void NačtiKódDoKlíče(ref int poziceVKlíči, ref byte[] dílčíKód, ref byte[] hwKlíč)
		{
			// Copies until either the source or the key runs out; data beyond the key length is
			// dropped and poziceVKlíči ends at the next free slot.
			for (int i = 0; i < dílčíKód.Length && poziceVKlíči < hwKlíč.Length; i++)
			{
				hwKlíč[poziceVKlíči] = dílčíKód[i];
				poziceVKlíči++;
			}
		}

		/// <summary>
		/// Metoda pro doplnění HW klíče opakováním jeho začátku
		/// </summary>
		/// <param name="poziceVKlíči">Pozice v klíči, ve které skončil zadaný identifikátor</param>
		/// <param name="hwKlíč">Pole s HW klíčem, které chceme doplnit</param>
		private static void DoplňHWKlíčNaPožadovanouDélku(int poziceVKlíči, ref byte[] hwKlíč)
		{
			int i = 0;
			// Repeats the key from its start: a 4-byte serial in a 5-byte key gives {s0, s1, s2,
			// s3, s0}. It relies on at least one filled byte, which the fallback in Generuj
			// ensures.
			while (poziceVKlíči < hwKlíč.Length)
			{
				hwKlíč[poziceVKlíči] = hwKlíč[i];
				poziceVKlíči ++;
				i ++;
			}
		}

		/// <summary>
		/// Metoda pro vytvoření HW klíče
		/// </summary>
		/// <returns>HW klíč, který je vytvořen z unikátních číselných hodnot identifikující
		/// hardware daného HW</returns>
		public static byte [] Generuj()
		{
			// vytvoření klíče specifikované délky
			byte[] HWklíč = new byte[délkaKlíče];
			int poziceVKlíči = 0;

			// The disk serial is the one source read here.
			if ((informaceOHardware & HWKlíč.TypInformaceOHardware.SériovéČísloDisku) > 0)
			{
				byte[] sériovéČísloDisku = ZjistiSériovéČísloSystémovéhoDisku();
				if (sériovéČísloDisku != null)
					NačtiKódDoKlíče(ref poziceVKlíči, ref sériovéČísloDisku, ref HWklíč);
			}

			// Pokud není z čeho vycházet, tak se do klíče vloží pevně daný text

			if (poziceVKlíči == 0)
			{
				// Used when no hardware data was read, so every such computer gets the same HW
				// key; with the default length only its first 5 bytes are used.
				byte[] informacePoužitéNaTvorbuKlíče = {(byte)'N',(byte)'Z',(byte)'S',(byte)'e',
														(byte)'r',(byte)'v',(byte)'i',(byte)'s'};
				NačtiKódDoKlíče(ref poziceVKlíči, ref informacePoužitéNaTvorbuKlíče, ref HWklíč);
			}
			DoplňHWKlíčNaPožadovanouDélku(poziceVKlíči, ref HWklíč);
			return HWklíč;
		}

		/// <summary>
		/// Metoda pro ověření HW klíče.
		///	Pokud se nejedná o validní HW klíč, metoda vyhodí výjímku.
		/// </summary>
		/// <param name="hwKlíč">Pole s validním HW klíčem</param>
		public static void OvěřHWKlíč(byte[] hwKlíč)
		{
			if (hwKlíč == null)
				throw new ArgumentNullException("hwKlíč", "HW klíč nesmí být null.");

			// Same bounds as the délkaKlíče setter.
			if (hwKlíč.Length < minDélkaKlíče || hwKlíč.Length > maxDélkaKlíče)
				throw new ArgumentException(
					hwKlíč.Length.ToString() +
					" není platná délka HW klíče. Délka HW klíče musí být v rozsahu " +
					minDélkaKlíče.ToString() +".."+maxDélkaKlíče.ToString(), "délkaKlíče");
		}
	}
}
