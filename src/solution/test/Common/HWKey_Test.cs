using ZallaDor.eSojka.Common;

using NUnit.Framework;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Výčet testovacích metod nad třídou HWKlíč.
	/// </summary>
	[TestFixture]
	public class HWKey_Test
	{
		/// <summary>
		/// Metoda ověřuje, že generuje stejný HW klíč.
		/// </summary>
		[Test]
		public void Zjisti_KontrolaGenerováníStejnéhoKlíče()
		{
			HWKlíč.délkaKlíče = 5;
			byte[] klíč1 = HWKlíč.Generuj();
			// Generation must be repeatable on one machine. 1999 further keys must match the first
			// byte for byte.
			for (int i = 1; i< 2000; i++)
			{
				byte[] klíč2 = HWKlíč.Generuj();
				for (int j = 0; j < klíč1.Length; j++)
					Assertion.AssertEquals((int)klíč1[j], (int)klíč2[j]);
			}
		}
	}
}
