using System;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Class nesoucí informace o vlastnosti. Slouží k rozšíření informací o aktuálních produktech
	/// a prodejích, které jsou uloženy v databázi licenčního serveru.
	/// </summary>
	[Serializable]
	public class Vlastnost
	{
		/// <summary>
		/// Id vlastnosti
		/// </summary>
		public int Id;
		/// <summary>
		/// Id produktu, pro který se daná vlastnost vztahuje. Jsou to vlastnosti produktu, které
		/// se nemění. Např. zda je produkt vývojářská verze, nebo zda je produkt modulární ...
		/// </summary>
		public int ProduktId;
		/// <summary>
		/// Název vlastnosti. Odpovídá názvu, který používá aplikace umístěná na zákaznické části licence.
		/// </summary>
		public string Název;
		/// <summary>
		/// Hodnota vlastnosti. Bity, které odpovídají vlastnostem, které má mít aplikace povoleny, budou
		/// nastaveny v celé hodnotě vlastnosti.
		/// </summary>
		public int Hodnota;

		/// <summary>
		/// Konstruktor pro vytvoření nové vlastnosti
		/// </summary>
		/// <param name="produktId"></param>
		/// <param name="název"></param>
		/// <param name="hodnota"></param>
		public Vlastnost(int produktId, string název, int hodnota)
		{
			// -1 marks a property not yet stored in the database.
			Id = -1;
			ProduktId = produktId;
			Název = název;
			Hodnota = hodnota;
		}

		/// <summary>
		/// Konstruktor pro načtení vlastnosti z databáze
		/// </summary>
		/// <param name="id"></param>
		/// <param name="produktId"></param>
		/// <param name="název"></param>
		/// <param name="hodnota"></param>
		public Vlastnost(int id, int produktId, string název, int hodnota)
		{
			Id = id;
			ProduktId = produktId;
			Název = název;
			Hodnota = hodnota;
		}

		#region Metody přepisující metody třídy Object

		public override bool Equals(object obj)
		{
			#region Kontrola, že odkaz obj ukazuje na platnou instanci

			if (obj == null)
				return false;

			if (this.GetType() != obj.GetType())
				return false;
			#endregion
			#region Kontrola hodnot atributů této třídy
			Vlastnost hodnota = (Vlastnost)obj;

			if (!this.Id.Equals(hodnota.Id))
				return false;

			if (!this.ProduktId.Equals(hodnota.ProduktId))
				return false;
			if (!Object.Equals(this.Název, hodnota.Název))
				return false;
			if (!this.Hodnota.Equals(hodnota.Hodnota))
				return false;
			#endregion
			return true;
		}

		public override int GetHashCode()
		{
			// Uses only Id, which Equals also compares, so equal properties share a hash.
			return Id.GetHashCode();
		}

		#endregion
	}

	/// <summary>
	/// Kolekce vlastností. Tuto kolekci používají ostatní třídy, které potřebují mít informace o vlastnostech.
	/// </summary>
	public class KolekceVlastností : System.Collections.CollectionBase
	{
		/// <summary>
		/// Metoda pro vlození vlastnosti do kolekce
		/// </summary>
		/// <param name="vlastnost">Vlastnost, kterou chceme vložit do kolekce</param>
		public virtual void Add(Vlastnost vlastnost)
		{
			// Přidám do kolekce pouze, pokud tam daná vlastnost ještě není
			if (this[vlastnost.Název]==null)
				this.List.Add(vlastnost);
		}

		/// <summary>
		/// Metoda pro smazání vlastnosti z kolekce vlastností
		/// </summary>
		/// <param name="vlastnost">Vlastnost, která bude odstraněna z kolekce</param>
		public virtual void Remove(Vlastnost vlastnost)
		{
			// Matching goes through the overridden Equals, so a copy with the same field values
			// removes the stored item; no match leaves the list unchanged.
			this.List.Remove(vlastnost);
		}

		/// <summary>
		/// Metoda pro smazání vlastnosti z kolekce vlastností dle jejího názvu
		/// </summary>
		/// <param name="název"> Název vlastnosti, která bude odstraněna z kolekce</param>
		public virtual void Remove(string název)
		{
			// Names are unique because Add skips duplicates, so the first match is the only one.
			foreach (Vlastnost vlastnost in this.List)
				if (vlastnost.Název == název)
				{
					// The break must follow at once: continuing the foreach after modifying the
					// list makes the enumerator throw InvalidOperationException.
					this.List.Remove(vlastnost);
					break;
				}
		}

		/// <summary>
		/// Indexer, který načítá vlastnosti podle přidělených indexů
		/// </summary>
		public virtual Vlastnost this[int index]
		{
			get
			{
				return (Vlastnost) this.List[index];
			}
		}
		/// <summary>
		/// Indexer, který načítá vlastnosti podle jejich názvu
		/// </summary>
		public virtual Vlastnost this[string název]
		{
			get
			{
				// Linear, case-sensitive ordinal lookup returning null for an unknown name, which
				// Add relies on to reject a second property with the same name.
				foreach (Vlastnost vlastnost in this.List)
				{
					if (vlastnost.Název == název)
						return vlastnost;
				}
				return null;
			}
		}

	}
}
