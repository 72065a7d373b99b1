/*
 * Wraps a SQL Server database behind one class: each public method builds a named stored-procedure
 * call on the shared connection, binds its parameters from an entity or a key, runs it, and reads
 * back output values or fills a DataTable. Reading follows a two-step path: a NačtiTabulku… method
 * fills a DataTable, and the matching …ZTabulky method turns its rows into a typed array, so
 * callers can use either form. Inserts that create rows copy the returned identity back onto the
 * passed object. The constructors check the connection once by opening and closing it, so a bad
 * server or catalog fails at construction rather than on first use.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text;
 
namespace ZallaDor.eSojka.Common
{
public class Databáze {
	
	/// <summary>
	/// Built once in the constructor and shared by every procedure call in the class.
	/// </summary>
	private SqlConnection připojení;

	// Produkt ///////////////////////////////////////////////////////////////

	public void VložProdukt(Produkt produkt)
	{
		// @Id is added without a value and read back after Proveď, so the procedure is expected to
		// return the new identity through it.
		SqlProcedura insertProdukt=new SqlProcedura("insertProdukt",připojení);
		insertProdukt.PřidejParametr("@Id",SqlDbType.Int);
		insertProdukt.PřidejParametr("@Nazev",SqlDbType.VarChar,produkt.Název);	
		insertProdukt.PřidejParametr("@Flags",SqlDbType.Bit,produkt.Flags);	

		// -1 means no coefficient and is stored as NULL; reading a NULL back leaves the property
		// at whatever Produkt's constructor set.
		insertProdukt.PřidejParametr("@KoeficientAutomatickeAktivace",SqlDbType.Int,
			produkt.KoeficientAutomatickéAktivace!=-1? (object)produkt.KoeficientAutomatickéAktivace
													: System.DBNull.Value);

		// A null code is sent as DBNull explicitly instead of passing null through.
		insertProdukt.PřidejParametr("@OchrannyKod",SqlDbType.VarChar,
								  produkt.OchrannýKód != null ?  (object)produkt.OchrannýKód
															 : System.DBNull.Value);

		insertProdukt.PřidejParametr("@Poznamka",SqlDbType.VarChar,produkt.Poznámka);
		insertProdukt.Proveď();

		// Writes the generated id onto the caller's object, so it can later be passed to
		// UpravProdukt or VymažProdukt.
		produkt.Id = (int)insertProdukt.NačtiParametr("@Id");
	}

	public void UpravProdukt(Produkt produkt)
	{
		// -1 marks a product that was never stored; only the Produkt overload of VymažProdukt
		// checks this, the int overload sends any id unchanged.
		if( produkt.Id == -1 )
			throw new System.ArgumentException("Identifikátor produktu musí být nastaven, aby bylo možno produkt upravit (tzn. nesmí být -1).","produkt.Id");

		SqlProcedura updateProdukt=new SqlProcedura("updateProdukt",připojení);
		updateProdukt.PřidejParametr("@Id",SqlDbType.Int,produkt.Id);
		updateProdukt.PřidejParametr("@Nazev",SqlDbType.VarChar,produkt.Název);	
		updateProdukt.PřidejParametr("@Flags",SqlDbType.Bit,produkt.Flags);	
		updateProdukt.PřidejParametr("@KoeficientAutomatickeAktivace",SqlDbType.Int,
									  produkt.KoeficientAutomatickéAktivace != -1 ?  (object)produkt.KoeficientAutomatickéAktivace
																		 : System.DBNull.Value);

		updateProdukt.PřidejParametr("@OchrannyKod",SqlDbType.VarChar,
			produkt.OchrannýKód != null ?  
			(object)produkt.OchrannýKód
			: System.DBNull.Value
			);

		updateProdukt.PřidejParametr("@Poznamka",SqlDbType.VarChar,produkt.Poznámka);	
	
		updateProdukt.Proveď();
	}

	public void VymažProdukt(Produkt produkt)
	{
		if (produkt.Id == -1) throw new System.ArgumentException("Nelze smazat produkt, jehož databázový identifikátor nebyl nastaven (je -1).","id");
		VymažProdukt(produkt.Id);
	}

	public void VymažProdukt(int id)
	{
		SqlProcedura deleteProdukt=new SqlProcedura("deleteProdukt",připojení);
		deleteProdukt.PřidejParametr("@Id",SqlDbType.Int,id);
		deleteProdukt.Proveď();
	}


	public Produkt[] NačtiProdukty()
	{
		return NačtiProduktyZTabulky(NačtiTabulkuProduktů());
	}

	public Produkt[] NačtiProduktyZTabulky(DataTable dt)
	{
		ArrayList produkty=new ArrayList();
		foreach(DataRow dr in dt.Rows)
		{
			// The row must carry Id, Nazev, Flags, KoeficientAutomatickeAktivace, OchrannyKod and
			// Poznamka; the two nullable columns are checked, but Poznamka is cast directly and so
			// must not be NULL.
			Produkt produkt=new Produkt((int)dr["Id"],(string)dr["Nazev"],(bool)dr["Flags"]);
			if(dr["KoeficientAutomatickeAktivace"] != System.DBNull.Value)
				produkt.KoeficientAutomatickéAktivace = (int)dr["KoeficientAutomatickeAktivace"];
			if(dr["OchrannyKod"] != System.DBNull.Value)
				produkt.OchrannýKód = (string)dr["OchrannyKod"];

			produkt.Poznámka = (string)dr["Poznamka"];
			produkty.Add(produkt);
		}

		// Copies the ArrayList into a typed array; an empty table yields an empty array, never
		// null.
		Produkt[] ps = new Produkt[produkty.Count];
		for (int i = 0; i < produkty.Count; ++i)
			ps[i] = (Produkt)produkty[i];

		return ps;
	}

	public DataTable NačtiTabulkuProduktů()
	{
		DataTable produkty=new DataTable();
		SqlProcedura selectProdukt=new SqlProcedura("selectProdukt",připojení);
		selectProdukt.Proveď(produkty);
		return produkty;
	}

	// Prodej ////////////////////////////////////////////////////////////////

	public void VložProdej(Prodej prodej)
	{
		SqlProcedura insertProdej=new SqlProcedura("insertProdej",připojení);
		// The product key is stored as a BIGINT via ToLong and also acts as the sale's identifier
		// in update, delete and lookup.
		insertProdej.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,prodej.ProduktovýKlíč.ToLong());

		insertProdej.PřidejParametr("@DatumCas",SqlDbType.DateTime,prodej.DatumČas);
		
		insertProdej.PřidejParametr("@ProduktId",SqlDbType.Int,prodej.ProduktId);
		insertProdej.PřidejParametr("@PocetLicenci",SqlDbType.Int,prodej.PočetLicencí);
		insertProdej.PřidejParametr("@Poznamka",SqlDbType.VarChar,prodej.Poznámka);
		insertProdej.Proveď();
	}

	public void UpravProdej(Prodej prodej)
	{
		SqlProcedura updateProdej=new SqlProcedura("updateProdej",připojení);
		updateProdej.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,prodej.ProduktovýKlíč.ToLong());
		updateProdej.PřidejParametr("@DatumCas",SqlDbType.DateTime,prodej.DatumČas);
		updateProdej.PřidejParametr("@ProduktId",SqlDbType.Int,prodej.ProduktId);
		updateProdej.PřidejParametr("@PocetLicenci",SqlDbType.Int,prodej.PočetLicencí);
		updateProdej.PřidejParametr("@Poznamka",SqlDbType.VarChar,prodej.Poznámka);	
	
		updateProdej.Proveď();
	}

	public void VymažProdej(Prodej prodej)
	{
		VymažProdej(prodej.ProduktovýKlíč);
	}

	public void VymažProdej(ProduktovýKlíč produktovýKlíč)
	{
		SqlProcedura deleteProdej=new SqlProcedura("deleteProdej",připojení);
		deleteProdej.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,produktovýKlíč.ToLong());
		deleteProdej.Proveď();
	}


	public Prodej[] NačtiProdejeZTabulky(DataTable dt)
	{
		ArrayList prodeje=new ArrayList();
		foreach(DataRow dr in dt.Rows)
		{
			// ProduktNazev and Poznamka are cast directly, so the procedure's result must supply
			// both as non-NULL text.
			Prodej prodej=new Prodej(new ProduktovýKlíč((long)dr["ProduktovyKlic"]),(DateTime)dr["DatumCas"],(int)dr["ProduktId"],(int)dr["PocetLicenci"]);
			prodej.ProduktNázev = (string)dr["ProduktNazev"];
			prodej.Poznámka = (string)dr["Poznamka"];
			prodeje.Add(prodej);
		}

		Prodej[] ps = new Prodej[prodeje.Count];
		for (int i = 0; i < prodeje.Count; ++i)
			ps[i] = (Prodej)prodeje[i];

		return ps;
	}


	public Vlastnost[] NačtiVlastnostiZTabulky(DataTable dt)
	{
		ArrayList vlastnosti=new ArrayList();
		foreach(DataRow dr in dt.Rows)
		{
			Vlastnost vlastnost=new Vlastnost((int)dr["Id"],(int)dr["ProduktId"],(string)dr["Nazev"],(int)dr["Hodnota"]);
			vlastnosti.Add(vlastnost);
		}

		Vlastnost[] ps = new Vlastnost[vlastnosti.Count];
		for (int i = 0; i < vlastnosti.Count; ++i)
			ps[i] = (Vlastnost)vlastnosti[i];

		return ps;
	}



	public DataTable NačtiTabulkuProdejů()
	{
		DataTable prodeje=new DataTable();
		SqlProcedura selectProdej=new SqlProcedura("selectProdej",připojení);
		selectProdej.Proveď(prodeje);
		return prodeje;
	}

	public Prodej[] NačtiProdeje()
	{
		return NačtiProdejeZTabulky(NačtiTabulkuProdejů());
	}

	/// <summary>
	/// Reuses selectProdej filtered by key; returns the first matching sale, or null when no row
	/// comes back.
	/// </summary>
	public Prodej NačtiProdej(ProduktovýKlíč produktovýKlíč)
	{
		DataTable prodeje=new DataTable();
		SqlProcedura selectProdej=new SqlProcedura("selectProdej",připojení);
		selectProdej.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,produktovýKlíč.ToLong());
		selectProdej.Proveď(prodeje);
		Prodej[] pr=NačtiProdejeZTabulky(prodeje);
		if (pr.Length>0) return pr[0];
		else return null;
	}

	public DataTable NačtiTabulkuProdejů(int produktId)
	{
		DataTable prodej=new DataTable();
		SqlProcedura produktSelectProdej=new SqlProcedura("selectProdej",připojení);
		produktSelectProdej.PřidejParametr("@ProduktId",SqlDbType.Int,produktId);
		produktSelectProdej.Proveď(prodej);
		return prodej;
	}

	public Prodej[] NačtiProdeje(int produktId)
	{
		return NačtiProdejeZTabulky(NačtiTabulkuProdejů(produktId));
	}


	// Aktivace //////////////////////////////////////////////////////////////

	public void VložAktivaci(Aktivace aktivace)
	{
		SqlProcedura insertAktivace=new SqlProcedura("insertAktivace",připojení);
		insertAktivace.PřidejParametr("@Id",SqlDbType.Int);
		// The activation is linked to a sale through that sale's product key.
		insertAktivace.PřidejParametr("@ProdejProduktovyKlic",SqlDbType.BigInt,aktivace.ProduktovýKlíč.ToLong());
		insertAktivace.PřidejParametr("@HWKlic",SqlDbType.VarChar,aktivace.HWKlíč);
		insertAktivace.PřidejParametr("@AutomatickaAktivace",SqlDbType.Bit,aktivace.AutomatickáAktivace);
		insertAktivace.PřidejParametr("@Uspech",SqlDbType.Bit,aktivace.Úspěch);
		insertAktivace.PřidejParametr("@Poznamka",SqlDbType.VarChar,aktivace.Poznámka);
		insertAktivace.Proveď();

		aktivace.Id=(int)insertAktivace.NačtiParametr("@Id");
	}


	public Aktivace[] NačtiAktivaceZTabulky(DataTable dt)
	{
		ArrayList aktivace=new ArrayList();
		foreach(DataRow dr in dt.Rows)
		{
			// Aktivace here gets no Poznámka, even though VložAktivaci stores one.
			Aktivace a=new Aktivace((int)dr["Id"],(DateTime)dr["DatumCas"],new ProduktovýKlíč((long)dr["ProdejProduktovyKlic"]),(string)dr["HWKlic"],(bool)dr["AutomatickaAktivace"],(bool)dr["Uspech"]);
			aktivace.Add(a);
		}

		Aktivace[] ps = new Aktivace[aktivace.Count];
		for (int i = 0; i < aktivace.Count; ++i)
			ps[i] = (Aktivace)aktivace[i];

		return ps;
	}

	public DataTable NačtiTabulkuAktivací(ProduktovýKlíč produktovýKlíč)
	{
		DataTable aktivace=new DataTable();
		SqlProcedura selectAktivace=new SqlProcedura("selectAktivace",připojení);
		// A null key is sent as DBNull instead of calling ToLong on it.
		selectAktivace.PřidejParametr("@ProdejProduktovyKlic",SqlDbType.BigInt,produktovýKlíč!=null?(object)produktovýKlíč.ToLong():System.DBNull.Value );		
		selectAktivace.Proveď(aktivace);
		return aktivace;
	}

	public Aktivace[] NačtiAktivace(ProduktovýKlíč produktovýKlíč)
	{
		return NačtiAktivaceZTabulky(NačtiTabulkuAktivací(produktovýKlíč));
	}

	// Vlastnost /////////////////////////////////////////////////////////////
	public void VložVlastnost(Vlastnost vlastnost)
	{
		SqlProcedura insertVlastnost=new SqlProcedura("insertVlastnost",připojení);
		insertVlastnost.PřidejParametr("@Id",SqlDbType.Int);
		insertVlastnost.PřidejParametr("@ProduktId",SqlDbType.Int,vlastnost.ProduktId);
		insertVlastnost.PřidejParametr("@Nazev",SqlDbType.VarChar,vlastnost.Název);
		insertVlastnost.PřidejParametr("@Hodnota",SqlDbType.Int,vlastnost.Hodnota);
		insertVlastnost.Proveď();

		// As with products, the new id comes back through the @Id output parameter.
		vlastnost.Id=(int)insertVlastnost.NačtiParametr("@Id");
	}

	public void VymažVlastnost(Vlastnost vlastnost)
	{
		VymažVlastnost(vlastnost.Id);
	}

	/// <summary>
	/// The -1 guard sits here, so both VymažVlastnost overloads pass through it.
	/// </summary>
	public void VymažVlastnost(int id)
	{
		if (id==-1) 
			throw new System.ArgumentOutOfRangeException("id","Nelze vymazat vlastnost, jejíž identifikátor nebyl nastaven (je -1)");
		SqlProcedura deleteVlastnost=new SqlProcedura("deleteVlastnost",připojení);
		deleteVlastnost.PřidejParametr("@Id",SqlDbType.Int,id);
		deleteVlastnost.Proveď();
	}

	public DataTable NačtiTabulkuVlastností(int produktId)
	{
		DataTable vlastnosti=new DataTable();
		SqlProcedura selectVlastnost=new SqlProcedura("selectVlastnost",připojení);
		selectVlastnost.PřidejParametr("@ProduktId",SqlDbType.Int,produktId);
		selectVlastnost.Proveď(vlastnosti);
		return vlastnosti;
	}

	public Vlastnost[] NačtiVlastnosti(int produktId)
	{
		return NačtiVlastnostiZTabulky(NačtiTabulkuVlastností(produktId));
	}

	/// <summary>
	/// Returns the properties assigned to one sale through the link rows, not all properties of a
	/// product.
	/// </summary>
	public DataTable NačtiTabulkuVlastností(ProduktovýKlíč produktovýKlíč)
	{
		DataTable vlastnosti=new DataTable();
		SqlProcedura selectProdejVlastnost=new SqlProcedura("selectProdejVlastnost",připojení);
		selectProdejVlastnost.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,produktovýKlíč.ToLong());
		selectProdejVlastnost.Proveď(vlastnosti);
		return vlastnosti;
	}

	public Vlastnost[] NačtiVlastnosti(ProduktovýKlíč produktovýKlíč)
	{
		return NačtiVlastnostiZTabulky(NačtiTabulkuVlastností(produktovýKlíč));
	}


	/// <summary>
	/// The property must already be stored, since only its id is written to the link.
	/// </summary>
	public void VložVlastnostProdeje(Prodej prodej, Vlastnost vlastnost)
	{
		if (vlastnost.Id==-1)
			throw new System.ArgumentException("Nelze přiřadit k prodeji vlastnost, jejíž identifikátor nebyl nastaven (je -1)","vlastnost.Id");			
		VložVlastnostProdeje(prodej.ProduktovýKlíč,vlastnost.Id);
	}

	public void VložVlastnostProdeje(ProduktovýKlíč klíč, int vlastnostId)
	{
		SqlProcedura insertProdejVlastnost=new SqlProcedura("insertProdejVlastnost",připojení);
		insertProdejVlastnost.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,klíč.ToLong());
		insertProdejVlastnost.PřidejParametr("@VlastnostId",SqlDbType.Int,vlastnostId);
		insertProdejVlastnost.Proveď();
	}

	public void VymažVlastnostProdeje(Prodej prodej, Vlastnost vlastnost)
	{
		if (vlastnost.Id==-1)
			throw new System.ArgumentException("Nelze smazat vlastnost prodeje, jejíž identifikátor nebyl nastaven (je -1)","vlastnost.id");			
		VymažVlastnostProdeje(prodej.ProduktovýKlíč,vlastnost.Id);
	}

	public void VymažVlastnostProdeje(ProduktovýKlíč klíč, int vlastnostId)
	{
		SqlProcedura deleteProdejVlastnost=new SqlProcedura("deleteProdejVlastnost",připojení);
		deleteProdejVlastnost.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,klíč.ToLong());
		deleteProdejVlastnost.PřidejParametr("@VlastnostId",SqlDbType.Int,vlastnostId);
		deleteProdejVlastnost.Proveď();
	}


	// Log ///////////////////////////////////////////////////////////////////

	public void ZapišDoLogu(string text)
	{
		// A null text is silently ignored, so nothing is logged and no procedure runs.
		if (text==null) return;
		SqlProcedura insertLog=new SqlProcedura("insertLog",připojení);
		insertLog.PřidejParametr("@Popis",SqlDbType.VarChar,text);
		insertLog.Proveď();
	}


	public int VraťPočetProduktů()
	{
		// The count comes back through the @Pocet output parameter, not as a result set.
		SqlProcedura getPocetProduktu=new SqlProcedura("getPocetProduktu",připojení);
		getPocetProduktu.PřidejParametr("@Pocet",SqlDbType.Int);
		getPocetProduktu.Proveď();
		return (int)getPocetProduktu.NačtiParametr("@Pocet");
	}

	public int VraťPočetProdejů()
	{
		SqlProcedura getPocetProdeju=new SqlProcedura("getPocetProdeju",připojení);
		getPocetProdeju.PřidejParametr("@Pocet",SqlDbType.Int);
		getPocetProdeju.Proveď();
		return (int)getPocetProdeju.NačtiParametr("@Pocet");
	}

	/// <summary>
	/// CLSCompliant(false) is required because uint is not a CLS-compliant return type.
	/// </summary>
	[CLSCompliant(false)]
	public uint VypočítejLicenčníData(long produktovýKlíč)
	{
		SqlProcedura getLicencniData=new SqlProcedura("getLicencniData",připojení);
		getLicencniData.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,produktovýKlíč);
		getLicencniData.PřidejParametr("@LicencniData",SqlDbType.Int);
		getLicencniData.Proveď();
		// Convert.ToUInt32 throws OverflowException if the procedure returns a negative INT.
		return Convert.ToUInt32(getLicencniData.NačtiParametr("@LicencniData"));
	}

	/// <summary>
	/// CLSCompliant(false) again, because ushort is not CLS-compliant.
	/// </summary>
	[CLSCompliant(false)]
	public ushort ZjistiPočetLicencí(long produktovýKlíč)
	{
		SqlProcedura getPocetLicenci=new SqlProcedura("getPocetLicenci",připojení);
		getPocetLicenci.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,produktovýKlíč);
		getPocetLicenci.PřidejParametr("@PocetLicenci",SqlDbType.Int);
		getPocetLicenci.Proveď();
		// The INT output must fit 0–65535, otherwise Convert.ToUInt16 throws OverflowException.
		return Convert.ToUInt16(getPocetLicenci.NačtiParametr("@PocetLicenci"));
	}

	public string ZjistiOchrannýKód(long produktovýKlíč)
	{
		SqlProcedura getOchrannyKod=new SqlProcedura("getOchrannyKod",připojení);
		getOchrannyKod.PřidejParametr("@ProduktovyKlic",SqlDbType.BigInt,produktovýKlíč);
		// This overload takes the size before the type; a VARCHAR output parameter needs a size,
		// here 50 characters.
		getOchrannyKod.PřidejParametr("@OchrannyKod",50,SqlDbType.VarChar);
		getOchrannyKod.Proveď();
		return (string)getOchrannyKod.NačtiParametr("@OchrannyKod");
	}

	public bool ExistujeProduktovýKlíč(long produktovýKlíč)
	{
		SqlProcedura existujeProduktovyKlic = new SqlProcedura("existujeProduktovyKlic", připojení);
		existujeProduktovyKlic.PřidejParametr("@ProduktovyKlic", SqlDbType.BigInt, produktovýKlíč);
		existujeProduktovyKlic.PřidejParametr("@Existuje", SqlDbType.Bit);
		existujeProduktovyKlic.Proveď();
		// The BIT output is cast straight to bool.
		return (bool)existujeProduktovyKlic.NačtiParametr("@Existuje");
	}

	/// <summary>
	/// Uses integrated Windows authentication because Login and Heslo are passed as null.
	/// </summary>
	public Databáze(string DatovýZdroj,string Databáze)
	{
		this.připojení=new SqlConnection(SestavConnectionString(DatovýZdroj,Databáze,null,null));
		try
		{
			// Opening and closing at once only checks that the server and catalog are reachable;
			// any failure is rethrown as DatabázeException with the original as its inner
			// exception.
			připojení.Open();
			připojení.Close();
		}
		catch (Exception e)
		{
			throw new DatabázeException("Nepodařilo se připojit k databázi.",e);
		}
	}
			
	/// <summary>
	/// A non-empty Login switches to SQL authentication; an empty or null Login falls back to
	/// integrated security.
	/// </summary>
	public Databáze(string DatovýZdroj, string Databáze, string Login, string Heslo)
	{
		this.připojení=new SqlConnection(SestavConnectionString(DatovýZdroj,Databáze,Login,Heslo));
		try
		{
			připojení.Open();
			připojení.Close();
		}
		catch (Exception e)
		{
			throw new DatabázeException("Nepodařilo se připojit k databázi.",e);
		}
	}

	/// <summary>
	/// Example: ("srv","db","u","p") gives "Persist Security Info=False;Data Source=srv;initial
	/// catalog=db;Integrated Security=false;User ID=u;Password=p"; with null login and password it
	/// ends with ";Integrated Security=SSPI" instead.
	/// </summary>
	private string SestavConnectionString(string DatovýZdroj,string Databáze, string Login, string Heslo)
	{
		StringBuilder sb=new StringBuilder();	  
		sb.AppendFormat("Persist Security Info=False;Data Source={0};initial catalog={1}"
			,DatovýZdroj
			,Databáze);
		if (Login!=null && Login!="")
		{
			sb.AppendFormat(";Integrated Security=false;User ID={0}"
				,Login);
		}
		else
		{
			sb.Append(";Integrated Security=SSPI");
		}
		// The password is appended on its own condition, independent of whether a login was given.
		if (Heslo!=null && Heslo!="")
		{
			sb.AppendFormat(";Password={0}"
				,Heslo);
		}

		return sb.ToString();
	}
}
}
