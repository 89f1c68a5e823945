/*
 * Fills shared state in VarGlobal: the installation folder from the RutaInstalacion app setting,
 * and the SQL Server connection string that SqlZ later uses.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.IO;

namespace HRExtractorBases
{
    static class Gen
    {
        public static bool ValidarRutaInstalacion()
        {
            VarGlobal.rutaInstalacion = ConfigurationManager.AppSettings["RutaInstalacion"];
            // A missing setting leaves the path null, and Directory.Exists then returns false.
            return Directory.Exists(VarGlobal.rutaInstalacion);
        }

        public static void SetConnString_SqlServer(string dataSource, string userId, string password)
        {
            // The builder quotes values containing separators such as semicolons.
            VarGlobal.connStringSqlServer = new SqlConnectionStringBuilder { DataSource = dataSource, UserID = userId, Password = password }.ConnectionString;
        }
    }
}
