// Stand-in for NUnit's old Assertion class, which NUnit 2.6 no longer has: only the
// members that the library's tests call, each handing on to NUnit's Assert.
namespace NUnit.Framework
{
	public class Assertion
	{
		public static void AssertEquals(object expected, object actual)
		{
			global::NUnit.Framework.Assert.AreEqual(expected, actual);
		}

		public static void AssertEquals(string message, object expected, object actual)
		{
			global::NUnit.Framework.Assert.AreEqual(expected, actual, message);
		}

		public static void Assert(bool condition)
		{
			global::NUnit.Framework.Assert.IsTrue(condition);
		}

		public static void Assert(string message, bool condition)
		{
			global::NUnit.Framework.Assert.IsTrue(condition, message);
		}

		public static void AssertNotNull(object anObject)
		{
			global::NUnit.Framework.Assert.IsNotNull(anObject);
		}
	}
}
