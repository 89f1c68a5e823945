/*
 * Runs one SQL statement that returns no rows against VarGlobal.connStringSqlServer, opening and
 * disposing a connection on each call.
 */
using System.Data.SqlClient;

namespace HRExtractorBases
{
    static class SqlZ
    {
        public static void ExcQry(string qry, bool sinTimeout)
        {
            using (SqlConnection con = new SqlConnection(VarGlobal.connStringSqlServer))
            using (SqlCommand cmd = new SqlCommand(qry, con))
            {
                // A backup can outlast the default timeout; 0 waits without limit.
                if (sinTimeout) cmd.CommandTimeout = 0;
                con.Open();
                // Server errors surface as a SqlException.
                cmd.ExecuteNonQuery();
            }
        }
    }
}
