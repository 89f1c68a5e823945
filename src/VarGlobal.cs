using System.Collections.Generic;

namespace HRExtractorBases
{
    static class VarGlobal
    {
        public static string rutaInstalacion;
        public static List<Contribuyente> lstCon;
        // Set by Gen.SetConnString_SqlServer, read by SqlZ.
        public static string connStringSqlServer;
    }
}
