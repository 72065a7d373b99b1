// Part of the SQL Server stand-in (see TdsServer.cs): the eSojka database of
// src/solution/src/db_structure.sql, with its tables kept in memory and its stored procedures
// computed from them as the T-SQL of that file does, primary and foreign keys included.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	public class DatabaseError : Exception
	{
		public readonly int Number;

		public DatabaseError(int number, string message) : base(message)
		{
			Number = number;
		}
	}

	public class Column
	{
		public readonly string Name;
		public readonly byte Type;
		public readonly int MaxLength;

		public Column(string name, byte type, int maxLength)
		{
			Name = name;
			Type = type;
			MaxLength = maxLength;
		}

		public static Column Int(string name) { return new Column(name, 0x26, 4); }
		public static Column BigInt(string name) { return new Column(name, 0x26, 8); }
		public static Column Bit(string name) { return new Column(name, 0x68, 1); }
		public static Column DateTime(string name) { return new Column(name, 0x6F, 8); }
		/// <summary>
		/// A varchar column goes out here as NVARCHAR (0xE7) of 8000 bytes in UTF-16, whereas SQL
		/// Server describes a varchar column as BIGVARCHAR (0xA7) with its text in the collation's
		/// code page.
		/// </summary>
		public static Column VarChar(string name) { return new Column(name, 0xE7, 8000); }
	}

	public class ResultSet
	{
		public readonly Column[] Columns;
		public readonly List<object[]> Rows = new List<object[]>();

		public ResultSet(params Column[] columns)
		{
			Columns = columns;
		}
	}

	public class LicenceDatabase
	{
		class Produkt { public int Id; public string Nazev; public bool Flags; public int? KoeficientAutomatickeAktivace; public string OchrannyKod, Poznamka; }
		class Prodej { public long ProduktovyKlic; public DateTime DatumCas; public int ProduktId, PocetLicenci; public string Poznamka; }
		class Aktivace { public int Id; public DateTime DatumCas; public long ProdejProduktovyKlic; public string HWKlic; public bool AutomatickaAktivace, Uspech; public string Poznamka; }
		class Vlastnost { public int Id, ProduktId; public string Nazev; public int Hodnota; }
		class ProdejVlastnost { public long ProduktovyKlic; public int VlastnostId; }
		class Log { public int Id; public DateTime DatumCas; public string Popis; }

		List<Produkt> produkty;
		SortedDictionary<long, Prodej> prodeje;
		List<Aktivace> aktivace;
		List<Vlastnost> vlastnosti;
		List<ProdejVlastnost> prodejVlastnosti;
		List<Log> log;
		int produktId, aktivaceId, vlastnostId, logId;

		public LicenceDatabase()
		{
			Create();
		}

		// CREATE DATABASE: empty tables, identities from 1
		public void Create()
		{
			lock (this)
			{
				produkty = new List<Produkt>();
				prodeje = new SortedDictionary<long, Prodej>();
				aktivace = new List<Aktivace>();
				vlastnosti = new List<Vlastnost>();
				prodejVlastnosti = new List<ProdejVlastnost>();
				log = new List<Log>();
				produktId = aktivaceId = vlastnostId = logId = 0;
			}
		}

		static readonly Column[] produktColumns = { Column.Int("Id"), Column.VarChar("Nazev"), Column.Bit("Flags"),
			Column.Int("KoeficientAutomatickeAktivace"), Column.VarChar("OchrannyKod"), Column.VarChar("Poznamka") };
		static readonly Column[] prodejColumns = { Column.BigInt("ProduktovyKlic"), Column.DateTime("DatumCas"), Column.Int("ProduktId"),
			Column.Int("PocetLicenci"), Column.VarChar("Poznamka"), Column.VarChar("ProduktNazev") };
		static readonly Column[] aktivaceColumns = { Column.Int("Id"), Column.DateTime("DatumCas"), Column.BigInt("ProdejProduktovyKlic"),
			Column.VarChar("HWKlic"), Column.Bit("AutomatickaAktivace"), Column.Bit("Uspech"), Column.VarChar("Poznamka") };
		static readonly Column[] vlastnostColumns = { Column.Int("Id"), Column.Int("ProduktId"), Column.VarChar("Nazev"), Column.Int("Hodnota") };

		// Runs a stored procedure: p holds the parameters by name without '@' (null for NULL)
		// and takes the values of the output parameters.
		public List<ResultSet> Execute(string procedure, Dictionary<string, object> p)
		{
			lock (this)
			{
				List<ResultSet> results = new List<ResultSet>();
				object klíč = Get(p, "ProduktovyKlic");
				Prodej prodej = klíč == null ? null : NajdiProdej(Convert.ToInt64(klíč));
				switch (procedure)
				{
					case "insertProdukt":
						Produkt nový = new Produkt();
						nový.Id = ++produktId;
						Nastav(nový, p);
						produkty.Add(nový);
						p["Id"] = nový.Id;
						break;
					case "updateProdukt":
						foreach (Produkt produkt in produkty.Where(x => x.Id == Convert.ToInt32(p["Id"])))
							Nastav(produkt, p);
						break;
					case "deleteProdukt":
						int id = Convert.ToInt32(p["Id"]);
						Reference(prodeje.Values.Any(x => x.ProduktId == id), "FK_Prodej_Produkt");
						Reference(vlastnosti.Any(x => x.ProduktId == id), "FK_Vlastnost_Produkt");
						produkty.RemoveAll(x => x.Id == id);
						break;
					case "selectProdukt":
						results.Add(Tabulka(produktColumns, produkty.Select(x => new object[] {
							x.Id, x.Nazev, x.Flags, x.KoeficientAutomatickeAktivace, x.OchrannyKod, x.Poznamka })));
						break;
					case "insertProdej":
						if (prodej != null)
							throw new DatabaseError(2627, "Violation of PRIMARY KEY constraint 'PK_Prodej'. Cannot insert duplicate key in object 'dbo.Prodej'.");
						prodej = new Prodej();
						prodej.ProduktovyKlic = Convert.ToInt64(klíč);
						Nastav(prodej, p, "INSERT");
						prodeje.Add(prodej.ProduktovyKlic, prodej);
						break;
					case "updateProdej":
						if (prodej != null)
							Nastav(prodej, p, "UPDATE");
						break;
					case "deleteProdej":
						if (prodej == null)
							break;
						Reference(aktivace.Any(x => x.ProdejProduktovyKlic == prodej.ProduktovyKlic), "FK_Aktivace_Prodej");
						Reference(prodejVlastnosti.Any(x => x.ProduktovyKlic == prodej.ProduktovyKlic), "FK_ProdejVlastnost_Prodej");
						prodeje.Remove(prodej.ProduktovyKlic);
						break;
					case "selectProdej":
						object produktIdParametru = Get(p, "ProduktId");
						results.Add(Tabulka(prodejColumns, prodeje.Values
							.Where(x => (klíč == null || x == prodej) && (produktIdParametru == null || x.ProduktId == Convert.ToInt32(produktIdParametru)))
							.Join(produkty, x => x.ProduktId, y => y.Id, (x, y) => new object[] {
								x.ProduktovyKlic, x.DatumCas, x.ProduktId, x.PocetLicenci, x.Poznamka, y.Nazev })));
						break;
					case "insertAktivace":
						long klíčAktivace = Convert.ToInt64(p["ProdejProduktovyKlic"]);
						// The foreign key is checked before the identity is taken, so a rejected
						// insert leaves no gap in Id. SQL Server's IDENTITY uses up a value on a
						// failed insert as well.
						ForeignKey(NajdiProdej(klíčAktivace) != null, "INSERT", "FK_Aktivace_Prodej");
						Aktivace a = new Aktivace();
						a.Id = ++aktivaceId;
						a.DatumCas = DateTime.Now;
						a.ProdejProduktovyKlic = klíčAktivace;
						a.HWKlic = (string)p["HWKlic"];
						a.AutomatickaAktivace = Convert.ToBoolean(p["AutomatickaAktivace"]);
						a.Uspech = Convert.ToBoolean(p["Uspech"]);
						a.Poznamka = (string)p["Poznamka"];
						aktivace.Add(a);
						p["Id"] = a.Id;
						break;
					case "selectAktivace":
						object klíčProdeje = Get(p, "ProdejProduktovyKlic");
						results.Add(Tabulka(aktivaceColumns, aktivace
							.Where(x => klíčProdeje == null || x.ProdejProduktovyKlic == Convert.ToInt64(klíčProdeje))
							.Select(x => new object[] { x.Id, x.DatumCas, x.ProdejProduktovyKlic, x.HWKlic, x.AutomatickaAktivace, x.Uspech, x.Poznamka })));
						break;
					case "insertVlastnost":
						Vlastnost v = new Vlastnost();
						v.ProduktId = Convert.ToInt32(p["ProduktId"]);
						ForeignKey(produkty.Any(x => x.Id == v.ProduktId), "INSERT", "FK_Vlastnost_Produkt");
						v.Id = ++vlastnostId;
						v.Nazev = (string)p["Nazev"];
						v.Hodnota = Convert.ToInt32(p["Hodnota"]);
						vlastnosti.Add(v);
						p["Id"] = v.Id;
						break;
					case "deleteVlastnost":
						int vlastnost = Convert.ToInt32(p["Id"]);
						Reference(prodejVlastnosti.Any(x => x.VlastnostId == vlastnost), "FK_ProdejVlastnost_Vlastnost");
						vlastnosti.RemoveAll(x => x.Id == vlastnost);
						break;
					case "selectVlastnost":
						results.Add(Vlastnosti(vlastnosti.Where(x => x.ProduktId == Convert.ToInt32(p["ProduktId"]))));
						break;
					case "selectProdejVlastnost":
						results.Add(Vlastnosti(VlastnostiProdeje(Convert.ToInt64(klíč))));
						break;
					case "insertProdejVlastnost":
						int vlastnostProdeje = Convert.ToInt32(p["VlastnostId"]);
						ForeignKey(prodej != null, "INSERT", "FK_ProdejVlastnost_Prodej");
						ForeignKey(vlastnosti.Any(x => x.Id == vlastnostProdeje), "INSERT", "FK_ProdejVlastnost_Vlastnost");
						if (prodejVlastnosti.Any(x => x.ProduktovyKlic == prodej.ProduktovyKlic && x.VlastnostId == vlastnostProdeje))
							throw new DatabaseError(2627, "Violation of PRIMARY KEY constraint 'PK_ProdejVlastnost'. Cannot insert duplicate key in object 'dbo.ProdejVlastnost'.");
						prodejVlastnosti.Add(new ProdejVlastnost { ProduktovyKlic = prodej.ProduktovyKlic, VlastnostId = vlastnostProdeje });
						break;
					case "deleteProdejVlastnost":
						prodejVlastnosti.RemoveAll(x => x.ProduktovyKlic == Convert.ToInt64(klíč) && x.VlastnostId == Convert.ToInt32(p["VlastnostId"]));
						break;
					case "insertLog":
						log.Add(new Log { Id = ++logId, DatumCas = DateTime.Now, Popis = (string)p["Popis"] });
						break;
					case "getPocetProduktu":
						p["Pocet"] = produkty.Count;
						break;
					case "getPocetProdeju":
						p["Pocet"] = prodeje.Count;
						break;
					case "getLicencniData":
						p["LicencniData"] = VlastnostiProdeje(Convert.ToInt64(klíč)).Aggregate(0, (data, x) => data | x.Hodnota);
						break;
					case "getPocetLicenci":
						p["PocetLicenci"] = prodej == null ? null : (object)prodej.PocetLicenci;
						break;
					case "getOchrannyKod":
						p["OchrannyKod"] = prodej == null ? null : produkty.Where(x => x.Id == prodej.ProduktId).Select(x => x.OchrannyKod).FirstOrDefault();
						break;
					case "existujeProduktovyKlic":
						p["Existuje"] = prodej != null;
						break;
					default:
						throw new DatabaseError(2812, "Could not find stored procedure '" + procedure + "'.");
				}
				return results;
			}
		}

		static object Get(Dictionary<string, object> p, string name)
		{
			object value;
			return p.TryGetValue(name, out value) ? value : null;
		}

		Prodej NajdiProdej(long klíč)
		{
			Prodej prodej;
			return prodeje.TryGetValue(klíč, out prodej) ? prodej : null;
		}

		IEnumerable<Vlastnost> VlastnostiProdeje(long klíč)
		{
			return vlastnosti.Where(x => prodejVlastnosti.Any(y => y.ProduktovyKlic == klíč && y.VlastnostId == x.Id));
		}

		static void Nastav(Produkt produkt, Dictionary<string, object> p)
		{
			produkt.Nazev = (string)p["Nazev"];
			produkt.Flags = Convert.ToBoolean(p["Flags"]);
			produkt.KoeficientAutomatickeAktivace = (int?)Get(p, "KoeficientAutomatickeAktivace");
			produkt.OchrannyKod = (string)Get(p, "OchrannyKod");
			produkt.Poznamka = (string)p["Poznamka"];
		}

		void Nastav(Prodej prodej, Dictionary<string, object> p, string příkaz)
		{
			int produktId = Convert.ToInt32(p["ProduktId"]);
			ForeignKey(produkty.Any(x => x.Id == produktId), příkaz, "FK_Prodej_Produkt");
			prodej.DatumCas = (DateTime)p["DatumCas"];
			prodej.ProduktId = produktId;
			prodej.PocetLicenci = Convert.ToInt32(p["PocetLicenci"]);
			prodej.Poznamka = (string)p["Poznamka"];
		}

		static ResultSet Tabulka(Column[] columns, IEnumerable<object[]> rows)
		{
			ResultSet result = new ResultSet(columns);
			result.Rows.AddRange(rows);
			return result;
		}

		static ResultSet Vlastnosti(IEnumerable<Vlastnost> vlastnosti)
		{
			return Tabulka(vlastnostColumns, vlastnosti.Select(x => new object[] { x.Id, x.ProduktId, x.Nazev, x.Hodnota }));
		}

		static void ForeignKey(bool found, string statement, string constraint)
		{
			if (!found)
				throw new DatabaseError(547, "The " + statement + " statement conflicted with the FOREIGN KEY constraint \"" + constraint + "\".");
		}

		static void Reference(bool referenced, string constraint)
		{
			if (referenced)
				throw new DatabaseError(547, "The DELETE statement conflicted with the REFERENCE constraint \"" + constraint + "\".");
		}
	}
}
