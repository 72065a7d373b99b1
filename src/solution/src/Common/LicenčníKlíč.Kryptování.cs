using System;

namespace ZallaDor.eSojka.Common
{
	// Kryptování licenčního klíče: druhá část třídy LicenčníKlíč.
	public partial class LicenčníKlíč
	{
		/// <summary>
		/// Zakryptuje licenční klíč kryptovacím klíčem (produktový klíč a za ním HW klíč)
		/// bajtovým xorem. Operace je sama sobě inverzní, proto slouží i k dekryptování.
		/// Každý bajt kryptovacího klíče se promítne do výsledku.
		/// </summary>
		/// <param name="licenčníKlíč">licenční klíč, zůstane beze změny</param>
		/// <param name="kryptovacíKlíč">kryptovací klíč</param>
		/// <returns>Nové pole se zakryptovaným licenčním klíčem</returns>
		private static byte[] ZakryptujLicenčníKlíč(byte[] licenčníKlíč, byte[] kryptovacíKlíč)
		{
			byte[] výsledek = (byte[])licenčníKlíč.Clone();
			int délka = Math.Max(licenčníKlíč.Length, kryptovacíKlíč.Length);
			for (int i = 0; i < délka; i++)
				výsledek[i % výsledek.Length] ^= kryptovacíKlíč[i % kryptovacíKlíč.Length];
			return výsledek;
		}
	}
}
