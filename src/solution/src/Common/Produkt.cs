using System;

namespace ZallaDor.eSojka.Common
{
	/// <summary>
	/// Klasa uchovávající informace o licenčních produktech
	/// Class nesoucí informace o licenčním produktu
	/// </summary>
	[Serializable]
	public class Produkt
	{
		/// <summary>
		/// Odpovídá databázovému sloupci Id ... je autoinkrementační
		/// </summary>
		public int Id = -1;
		
		/// <summary>
		/// Název produktu
		/// </summary>
		private string _název;
		
		/// <summary>
		/// Příznak tohoto produktu
		/// </summary>
		public readonly bool Flags;

		/// <summary>
		/// Koeficient automatické aktivace produktu. Výchozí hodnota je -1.
		/// </summary>
		public int KoeficientAutomatickéAktivace = -1;

		/// <summary>
		/// Ochranný kód produktu.
		/// </summary>
		public string OchrannýKód;

		/// <summary>
		/// Property pro práci s názvem produktu
		/// </summary>
		public string Název
		{
			get
			{
				return _název;
			}
			set
			{
				if (value == null || value == string.Empty)
					throw new ArgumentException("Název nemůže být prázdný.", "value");
				_název = value;
			}
		}
		
		/// <summary>
		/// Zde se definuje poznámka k produktu, může to být název nebo popis produktu
		/// </summary>
		private string _poznámka = string.Empty;
		
		/// <summary>
		/// Property pro práci s popisem produktu.
		/// </summary>
		public string Poznámka
		{
			get
			{
				return _poznámka;
			}
			set
			{
				// Null becomes empty, so Poznámka never returns null.
				if (value != null)
					this._poznámka = value;
				else
					this._poznámka =  string.Empty;
			}
		}

		/// <summary>
		/// Konstruktor nové třídy pro načtení z databáze
		/// </summary>
		/// <param name="id"></param>
		/// <param name="název"></param>
		/// <param name="flags"></param>
		public Produkt(int id, string název, bool flags)
		{
			Id				= id;
			// Both constructors assign _název directly, bypassing the Název check, so a null or
			// empty name is stored as given.
			_název				= název;
			Flags			= flags;
		}
		
		/// <summary>
		/// Konstruktor novýho produktu pro vložení do databáze
		/// </summary>
		/// <param name="název"></param>
		/// <param name="flags"></param>
		public Produkt(string název, bool flags)
		{
			// Id stays -1 until the database assigns one.
			_název				= název;
			Flags			= flags;
		}

		#region Metody přepisující metody třídy Object

		public override bool  Equals(object obj)
		{
			#region Kontrola, že odkaz obj ukazuje na platnou instanci
			if (obj == null)
				return false;
			// Exact type match, so an instance of a derived class never equals a Produkt.
			if (this.GetType() != obj.GetType())
				return false;
			#endregion
			#region Kontrola hodnot atributů této třídy
			Produkt hodnota = (Produkt)obj;
			if (!this.Id.Equals(hodnota.Id))
				return false;
			if (!Object.Equals( this._název, hodnota._název))
				return false;
			if (!this.Flags.Equals(hodnota.Flags))
				return false;
			if (!this.KoeficientAutomatickéAktivace.Equals(hodnota.KoeficientAutomatickéAktivace))
				return false;
			if (!Object.Equals(this.OchrannýKód, hodnota.OchrannýKód))
				return false;
			if (!Object.Equals(this._poznámka, hodnota._poznámka))
				return false;
			#endregion
			return true;
		}

		public override int GetHashCode()
		{
			// Hashes only the name, which Equals also compares, so equal products share a hash; a
			// null name makes this throw.
			return _název.GetHashCode();
		}
		#endregion 
	}
}
