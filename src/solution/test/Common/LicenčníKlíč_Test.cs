using System;
using NUnit.Framework;
using ZallaDor.eSojka.Common;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Výčet testovacích metod nad třídou Licenční klíč.
	/// </summary>
	[TestFixture]
	public class LicenčníKlíč_Test
	{
		/// <summary>
		/// Neplatná délka licenčního klíče menší než minimální umožněná.
		/// </summary>
		[Test]
		[ExpectedException(typeof(System.ArgumentException))]
		public void LicenčníKlíč_TestMaláDélkaKlíče()
		{
			// The setter must reject a length below the minimum. The expected exception is the
			// only check in this test.
			LicenčníKlíč.délkaKlíče = -5;
		}

		/// <summary>
		/// Neplatná délka licenčního klíče je větší než maximální umožněná.
		/// </summary>
		[Test]
		[ExpectedException(typeof(System.ArgumentException))]
		public void LicenčníKlíč_TestVelkáDélkaKlíče()
		{
			// 300 is above the maximum, so the setter must throw.
			LicenčníKlíč.délkaKlíče = 300;
		}

		/// <summary>
		/// Nastavení délky klíče na největší možnou hodnotu délky licenčního klíče.
		/// </summary>
		[Test]
		public void LicenčníKlíč_TestMaxDélkaKlíče()
		{
			// Both bounds are inclusive, so setting exactly the maximum or the minimum must not
			// throw.
			LicenčníKlíč.délkaKlíče = LicenčníKlíč.maxDélkaKlíče;
		}

		/// <summary>
		/// Nastavení délky klíče na nejmenší možnou hodnotu délky licenčního klíče.
		/// </summary>
		[Test]
		public void LicenčníKlíč_TestMinDélkaKlíče()
		{
			LicenčníKlíč.délkaKlíče = LicenčníKlíč.minDélkaKlíče;
		}

		/// <summary>
		/// Ověření, že hodnota délky licenčního klíče je uložena.
		/// </summary>
		[Test]
		public void LicenčníKlíč_TestUloženéHodnoty()
		{
			LicenčníKlíč.délkaKlíče = 10;
			// délkaKlíče is static, so a value set here persists into any test that runs later.
			Assertion.AssertEquals(LicenčníKlíč.délkaKlíče, 10);
		}

		/// <summary>
		/// Chybějící produktový klíč.
		/// </summary>
		[Test]
		[ExpectedException(typeof(System.ArgumentNullException))]
		public void Test_VytvořProduktovýKlíčNull()
		{
			byte[] hwKlíč = HWKlíč.Generuj();
			byte[] produktovýKlíč = null;

			// Other tests change the static length, so it is set before every Vytvoř.
			LicenčníKlíč.délkaKlíče = LicenčníKlíč.maxDélkaKlíče;
			// A null product key must give ArgumentNullException, not a key.
			LicenčníKlíč.Vytvoř(10, 1, "eSojka", produktovýKlíč, hwKlíč);
		}

		/// <summary>
		/// Chybějící HW klíč.
		/// </summary>
		[Test]
		[ExpectedException(typeof(System.ArgumentNullException))]
		public void Test_VytvořHWKlíčNull()
		{
			byte[] hwKlíč = null;
			byte[] produktovýKlíč = ProduktovýKlíč.Generuj();

			LicenčníKlíč.délkaKlíče = LicenčníKlíč.maxDélkaKlíče;
			// A null HW key must give ArgumentNullException.
			LicenčníKlíč.Vytvoř(10, 1, "eSojka", produktovýKlíč, hwKlíč);
		}

		/// <summary>
		/// Testuj zakryptování a odkryptování licenčních dat.
		/// </summary>
		[Test]
		public void Test_VytvořADekryptuj()
		{
			byte[] licenčníKlíč;
			string ochrannýKód = "eSojka";
			uint licenčníData = 872384682;
			byte[] hwKlíč = HWKlíč.Generuj();
			byte[] produktovýKlíč = ProduktovýKlíč.Generuj();

			LicenčníKlíč.délkaKlíče = LicenčníKlíč.maxDélkaKlíče;
			// A licence count of 1 is encrypted together with the data and is checked after the
			// second round trip.
			licenčníKlíč = LicenčníKlíč.Vytvoř(licenčníData, 1, ochrannýKód, produktovýKlíč, hwKlíč);
			uint dkLicenčníData =
				LicenčníKlíč.DekryptujLicenčníData(licenčníKlíč,
				produktovýKlíč, hwKlíč, ochrannýKód);

			Assertion.AssertEquals(
				"Dekryptovaná licenční data neodpovídájí datům, která byla zakryptovaná.",
				licenčníData, dkLicenčníData);

			licenčníKlíč = LicenčníKlíč.Vytvoř(licenčníData, 1, ochrannýKód, produktovýKlíč, hwKlíč);
			ushort početLicencí;
			// This overload also returns the licence count through the out parameter.
			dkLicenčníData =
				LicenčníKlíč.DekryptujLicenčníData(licenčníKlíč,
				produktovýKlíč, hwKlíč, ochrannýKód, out početLicencí);

			Assertion.AssertEquals(
				"Dekryptovaná licenční data neodpovídájí datům, která byla zakryptovaná.",
				licenčníData, dkLicenčníData);
			Assertion.AssertEquals(
				"Dekryptovaný počet licencí neodpovídá datům, která byla zakryptovaná.",
				(int)početLicencí, 1);

		}

		/// <summary>
		/// Dekryptování s jiným ochranným kódem a s jiným HW klíčem licenční klíč odmítne.
		/// </summary>
		[Test]
		public void Test_DekryptujSJinýmKódemAHWKlíčem()
		{
			byte[] hwKlíč = HWKlíč.Generuj();
			byte[] jinýHWKlíč = new byte[hwKlíč.Length];
			for (int i = 0; i < hwKlíč.Length; i++)
				jinýHWKlíč[i] = (byte)~hwKlíč[i];
			byte[] produktovýKlíč = ProduktovýKlíč.Generuj();

			LicenčníKlíč.délkaKlíče = LicenčníKlíč.maxDélkaKlíče;
			byte[] licenčníKlíč = LicenčníKlíč.Vytvoř(872384682, 1, "eSojka", produktovýKlíč, hwKlíč);
			try
			{
				// The protection code differs only in letter case and must still be rejected, so
				// the comparison is case-sensitive.
				LicenčníKlíč.DekryptujLicenčníData(licenčníKlíč, produktovýKlíč, hwKlíč, "eSojkA");
				Assert.Fail("Licenční klíč s jiným ochranným kódem byl přijat.");
			}
			catch (ApplicationException)
			{
			}
			try
			{
				// A different HW key must also make the decryption throw ApplicationException.
				LicenčníKlíč.DekryptujLicenčníData(licenčníKlíč, produktovýKlíč, jinýHWKlíč, "eSojka");
				Assert.Fail("Licenční klíč s jiným HW klíčem byl přijat.");
			}
			catch (ApplicationException)
			{
			}
		}
	}
}
