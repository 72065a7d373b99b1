using System;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Chyba při práci s databází licenčního serveru.
	/// </summary>
	public class DatabázeException : Exception
	{
		/// <summary>
		/// Keeps the underlying exception as InnerException for the caller.
		/// </summary>
		public DatabázeException(string zpráva, Exception příčina) : base(zpráva, příčina)
		{
		}
	}
}
