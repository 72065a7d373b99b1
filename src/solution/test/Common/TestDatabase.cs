/*
 * Test helper that runs SQL against a local SQL Server: Create loads a structure script and runs
 * it batch by batch without selecting a catalog, while the single-command overload runs inside the
 * eSojka catalog.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SqlClient;

namespace ZallaDor.eSojka.Common.Test
{
	internal class TestDatabase
	{
		/// <summary>
		/// It references dataSource, declared below; this works because a const is fixed at compile
		/// time.
		/// </summary>
		private static readonly string connectionString =
						string.Format("Persist Security Info=False;Integrated Security=SSPI;Data Source={0}"				
										,dataSource);

		private const string dataSource = "(local)";
		private const string databaseName = "eSojka";

		internal static void Create()
		{			
			string cmdText;
			// The path is relative to the working directory and read with code page 1250.
			using (StreamReader sr = new StreamReader("..\\..\\src\\db_structure.sql".Replace('\\', Path.DirectorySeparatorChar),Encoding.GetEncoding(1250)))
				cmdText=sr.ReadToEnd();			
			// GO is a batch separator for client tools, not T-SQL, so the script is cut there; it
			// therefore must not contain '~'.
			string[] cmdArray = cmdText.Replace("\r\nGO","~").Split('~');
			TestDatabase.ExecuteCommand(cmdArray,false);
		}

		internal static void ExecuteCommand(string dotaz)
		{
			TestDatabase.ExecuteCommand(new string[] { dotaz }, true);
		}

		internal static void ExecuteCommand(string[] cmdText, bool initialCatalog)
		{
			SqlConnection sc;
			if (initialCatalog)
				sc = new SqlConnection(string.Format("{0};initial catalog={1}", connectionString, databaseName));
			else
				sc = new SqlConnection(connectionString);

			try
			{
				sc.Open();

				SqlCommand cmd;
				foreach (string x in cmdText)
				{							
					cmd = new SqlCommand(x,sc);
					cmd.ExecuteNonQuery();
				}	
			}
			finally
			{
				// Runs even when a command throws, so the connection is always closed.
				sc.Close();
			}			
		}

	}
}
