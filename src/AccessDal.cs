/*
 * Reads each taxpayer's Rut and Nombre over ODBC from BD_HR_ADMIN.mdb in the installation folder's
 * PAR subfolder, returning them in a new list.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;

namespace HRExtractorBases
{
    static class AccessDal
    {
        public static List<Contribuyente> GetListContrib()
        {
            List<Contribuyente> lst = new List<Contribuyente>();
            // VarGlobal.rutaInstalacion must be set first, as Gen.ValidarRutaInstalacion does; if
            // it is null, Path.Combine throws ArgumentNullException.
            string pthMdb = Path.Combine(VarGlobal.rutaInstalacion, "PAR", "BD_HR_ADMIN.mdb");
            // The doubled braces in the interpolated string give literal braces around the driver
            // name.
            using (OdbcConnection con = new OdbcConnection($"Driver={{Microsoft Access Driver (*.mdb)}};DBQ={pthMdb}"))
            using (OdbcCommand cmd = new OdbcCommand("SELECT Rut, Nombre FROM Contribuyentes", con))
            {
                con.Open();
                // Columns are read by position: the mdbtools driver gives no column names.
                using (OdbcDataReader dr = cmd.ExecuteReader())
                    while (dr.Read()) lst.Add(new Contribuyente { Rut = dr.GetString(0), Nombre = dr.GetString(1) });
            }
            // An empty table gives an empty list, not null.
            return lst;
        }
    }
}
