/*
 * KolekceVlastností keeps one item per name and is indexed both by position and by name. A missing
 * name gives null.
 */
using NUnit.Framework;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Testy kolekce vlastností.
	/// </summary>
	[TestFixture]
	public class KolekceVlastností_Test
	{
		[Test]
		public void KolekceVlastností_TestPřidáníAOdebrání()
		{
			KolekceVlastností kolekce = new KolekceVlastností();
			Vlastnost basic = new Vlastnost(1, "Program BASIC", 1);
			Vlastnost max = new Vlastnost(1, "Program MAX", 2);
			Vlastnost modul = new Vlastnost(1, "Modul A", 4);

			kolekce.Add(basic);
			kolekce.Add(max);
			// A second item named "Program BASIC" is not added, so the count is 3 and the first
			// object stays. Order: basic, max, modul.
			kolekce.Add(new Vlastnost(1, "Program BASIC", 8));
			kolekce.Add(modul);
			Assert.AreEqual(3, kolekce.Count);
			Assert.AreSame(max, kolekce[1]);
			Assert.AreSame(basic, kolekce["Program BASIC"]);
			Assert.IsNull(kolekce["Modul B"]);

			kolekce.Remove(max);
			kolekce.Remove("Program BASIC");
			// Removing a name that is not present raises no error and changes nothing.
			kolekce.Remove("Modul B");
			Assert.AreEqual(1, kolekce.Count);
			Assert.AreSame(modul, kolekce[0]);
			Assert.IsNull(kolekce["Program MAX"]);
		}
	}
}
