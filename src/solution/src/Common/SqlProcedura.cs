/*
 * Wraps one SqlCommand that calls a stored procedure on a given connection. Callers add
 * parameters, run the procedure with Proveď, either with no results or filling a DataTable, and
 * then read output parameters with NačtiParametr. Each run opens the connection, closes it again
 * in finally and wraps any failure in DatabázeException.
 */
using System.Data;
using System.Data.SqlClient;

namespace ZallaDor.eSojka.Common
{
    public class SqlProcedura
    {
        /// <summary>
        /// Created once in the constructor and reused, so parameters added earlier stay on the
        /// command for later runs.
        /// </summary>
        SqlCommand cmd;

        /// <summary>
        /// Konstruktor funkce 
        /// </summary>
        /// <param name="připojení">připojení nad kterým funkce poběží</param>
        public SqlProcedura(string název, SqlConnection připojení)
        {            
            cmd = new SqlCommand(název, připojení);
            cmd.CommandType = CommandType.StoredProcedure;                                    
        }

        /// <summary>
        /// This overload and the one with a size both create output parameters. The size sets the
        /// buffer for variable-length output types such as strings.
        /// </summary>
        public void PřidejParametr(string název, SqlDbType typ)
        {
            SqlParameter p = new SqlParameter(název, typ);
            p.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(p);
        }

        public void PřidejParametr(string název, int velikost, SqlDbType typ)
        {
            SqlParameter p = new SqlParameter(název, typ);
            p.Direction = ParameterDirection.Output;
            p.Size = velikost;
            cmd.Parameters.Add(p);
        }

        public void PřidejParametr(string název, SqlDbType typ, object hodnota)
        {
            SqlParameter p = new SqlParameter(název, typ);
            p.Value = hodnota;
            cmd.Parameters.Add(p);
        }

        public void Proveď()
        {
            try
            {
                // Open throws if the connection is already open. That error is wrapped like any
                // other, and finally still closes the connection.
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                throw new DatabázeException("Chyba při provádění procedury", e);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public void Proveď(DataTable dt)
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                cmd.Connection.Open();
                // Fill runs the procedure and loads every returned row into the caller's table;
                // output parameters are readable after it returns.
                da.Fill(dt);
            }
            catch (System.Exception e)
            {
                throw new DatabázeException("Chyba při provádění procedury", e);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Output values are filled only after Proveď has run; a database NULL comes back as
        /// DBNull.Value.
        /// </summary>
        public object NačtiParametr(string název)
        {
            return cmd.Parameters[název].Value; 
        }
        
        
    }
}
