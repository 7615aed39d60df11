// Stand-in for the maker's licence library: reads the database and server versions; the licence check always refuses.
using Foundation;

namespace TF.Llt
{
    public class LltResult
    {
        public LltResult(bool dbVersionSufficient, bool serverVersionSufficient, bool licensesSufficient)
        {
            DBVersionSufficient = dbVersionSufficient;
            GARMENIXServerVersionSufficient = serverVersionSufficient;
            LicensesSufficient = licensesSufficient;
        }

        public bool DBVersionSufficient { get; private set; }
        public bool GARMENIXServerVersionSufficient { get; private set; }
        public bool LicensesSufficient { get; private set; }
    }

    public static class Llt
    {
        /// <summary>
        /// Compares the database version with minDBVersion and checks that the server recorded its version.
        /// The licences of appMask live on a dongle that this stand-in has not, so they are never sufficient.
        /// </summary>
        public static LltResult GetLltResult(int appMask, int minDBVersion, string connectionString)
        {
            int dbVersion = 0;
            bool serverRecorded = false;
            Sql.Query(connectionString, "select Nazev, Hodnota from Verze where Hodnota is not null", r =>
            {
                if (r.GetString(0) == "Databaze")
                {
                    dbVersion = r.GetInt32(1);
                }
                else if (r.GetString(0) == "Server")
                {
                    serverRecorded = true;
                }
            });
            return new LltResult(dbVersion >= minDBVersion, serverRecorded, false);
        }
    }
}
