using Foundation;
using TF.Llt;

namespace VeltaTo
{
    /// <summary>
    /// Třída se nastavením pro komunikaci s databází.
    /// </summary>
    public class DatabaseCfg
    {
        /// <summary>
        /// Minimální aplikační verze SQL databáze.
        /// </summary>
        public const int MinDBVersion = 73;

        /// <summary>
        /// Bitová maska aplikace pro LLT.
        /// </summary>
        private const int AppMask = (0x01);

        /// <summary>
        /// Metoda načítá výsledek LLT metody GetLltResult pro aplikaci.
        /// </summary>
        public static LltResult GetLltResult()
        {
            // Passes this application's bit mask, the minimum database version and the connection
            // string; callers read the version and licence flags from the result.
            return Llt.GetLltResult(AppMask, DatabaseCfg.MinDBVersion, Cfg.GARMENIXConnectionString);
        }
    }
}
