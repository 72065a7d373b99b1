using System;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Datový objekt obsahující informace o jedné provedené aktivaci.
	/// </summary>
	public class Aktivace
	{
		/// <summary>
		/// Numerické ID aktivace.
		/// </summary>
		public int Id;
		/// <summary>
		/// Datum a čas provedení aktivace.
		/// </summary>
		public readonly DateTime DatumČas;
		/// <summary>
		/// Produktový klíč u jehož prodeje aktivace proběhla.
		/// </summary>
		public readonly ProduktovýKlíč ProduktovýKlíč;
		/// <summary>
		/// Hardware klíč kódovaný Base32.
		/// </summary>
		public readonly string HWKlíč;
		/// <summary>
		/// Příznak jestli se jednalo o automatickou aktivaci.
		/// </summary>
		public readonly bool AutomatickáAktivace;
		/// <summary>
		/// Příznak úspěšnosti aktivace.
		/// </summary>
		public readonly bool Úspěch;
		/// <summary>
		/// Backing field starts empty, and the setter below keeps it from ever becoming null.
		/// </summary>
		private string _poznámka = string.Empty;
		/// <summary>
		/// Poznámka textově popisující důvody aktivace.
		/// </summary>
		public string Poznámka
		{
			get { return _poznámka; }
			set
			{
				// A null value is stored as an empty string, so readers of Poznámka never receive
				// null.
				if (value != null)
					_poznámka = value;
				else
					_poznámka = string.Empty;
			}
		}
		#region Konstruktory
		/// <summary>
		/// Vytvoří nový objekt s datumem a časem aktivace.
		/// </summary>
		/// <param name="datumČas">Datum a čas aktivace.</param>
		/// <param name="produktovýKlíč">Produktový klíč k prodeji před jehož LC se má aktivace provést.</param>
		/// <param name="hWKlíč">HW klíč, na který se má generovat LC.</param>
		/// <param name="automatickáAktivace">Bylo provedeno v automatickém modu.</param>
		/// <param name="úspěch">Příznak úspěchu aktivace.</param>
		public Aktivace(DateTime datumČas,
			ProduktovýKlíč produktovýKlíč,
			string hWKlíč,
			bool automatickáAktivace,
			bool úspěch) 
			: 
			this(-1, datumČas, produktovýKlíč, hWKlíč, automatickáAktivace, úspěch)
		{
		}
		
		/// <summary>
		/// Vytvoří nový objekt s datem a časem aktivace a jednoznačňujícím numerickým indetifikátorem (Id).
		/// </summary>
		/// <param name="id">Jednoznačňující numerický identifikátor.</param>
		/// <param name="datumČas">Datum a čas aktivace.</param>
		/// <param name="produktovýKlíč">Produktový klíč prodeje.</param>
		/// <param name="hWKlíč">Hardware klíč kódovaný Base32.</param>
		/// <param name="automatickáAktivace">Informace o typu aktivace.</param>
		/// <param name="úspěch">Informace o úspěchu aktivace.</param>
		public Aktivace(int id,
			DateTime datumČas,
			ProduktovýKlíč produktovýKlíč,
			string hWKlíč,
			bool automatickáAktivace,
			bool úspěch)
		{
			// The HW key is the only argument rejected when null.
			if (hWKlíč == null) throw new ArgumentNullException("hWKlíč", "Parametr nesmí být null");
			Id = id;
			DatumČas = datumČas;
			ProduktovýKlíč = produktovýKlíč;
			HWKlíč = hWKlíč;
			AutomatickáAktivace = automatickáAktivace;
			Úspěch = úspěch;
		}
		#endregion
		#region Metody
		/// <summary>
		/// Porovnání s jiným objektem.
		/// </summary>
		/// <param name="obj">Objekt s kterým se má porovnání provést.</param>
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			if (GetType() != obj.GetType()) return false;
			Aktivace activationInfo = (Aktivace) obj;
			if (!Id.Equals(activationInfo.Id)) return false;
			// Times count as equal within one second either way. For example, 10:00:00.2 and
			// 10:00:01.1 differ by 0.9 s and match, while a difference of 1.5 s does not.
			double nRozdílČasů = DatumČas.Subtract(activationInfo.DatumČas).TotalSeconds;
			if (nRozdílČasů > 1 || nRozdílČasů < -1)
				return false;
			// Product keys are compared by their numeric ToLong value, not by reference.
			if (!ProduktovýKlíč.ToLong().Equals(activationInfo.ProduktovýKlíč.ToLong()))
				return false;
			if (!object.Equals(HWKlíč, activationInfo.HWKlíč)) return false;
			if (!AutomatickáAktivace.Equals(activationInfo.AutomatickáAktivace)) return false;
			if (!Úspěch.Equals(activationInfo.Úspěch)) return false;
			return true;
		}

		/// <summary>
		/// Only Id feeds the hash. This stays consistent with Equals, which requires equal Ids.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
		#endregion
	}
}
