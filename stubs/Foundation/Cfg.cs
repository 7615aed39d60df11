// Stand-in for the maker's library Foundation: the settings it reads from the site's configuration.
using System.Configuration;

namespace Foundation
{
    /// <summary>Settings of the application, read from Web.config.</summary>
    public static class Cfg
    {
        public static string GARMENIXConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["GARMENIX"].ConnectionString; }
        }

        public static string DefaultLanguage
        {
            get { return ConfigurationManager.AppSettings["DefaultLanguage"]; }
        }

        /// <summary>Seconds the Info page waits before it goes on to its target.</summary>
        public static int DefaultErrorTimeout
        {
            get { return int.Parse(ConfigurationManager.AppSettings["DefaultErrorTimeout"]); }
        }
    }

    /// <summary>Settings of the database, read from Web.config.</summary>
    public static class DatabaseCfg
    {
        /// <summary>Whether LoginHeslo holds the SHA1 hash (Base64) of the password instead of the password.</summary>
        public static bool PasswordHashed
        {
            get { return bool.Parse(ConfigurationManager.AppSettings["PasswordHashed"]); }
        }
    }
}
