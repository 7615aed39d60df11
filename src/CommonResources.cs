using System.Data.SqlClient;
using GARMENIX.Translation.Core;
using Foundation;

namespace VeltaTo
{
    /// <summary>
    /// Static class for different methods which are common for all regins.
    /// </summary>
    public class CommonResources
    {
        /// <summary>
        /// Returns list of menu items with attributes which menu items should be displayed for this app
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<MenuItem> GetMenuItems()
        {
            // English defaults are used whenever the menu translations cannot be loaded.
            string rsUser = "User";
            string rsClasses = "Classes";
            string rsSetting = "Setting";
            string rsLogout = "Log out";
            try
            {
                // loading strings container
                StringsContainer menuContainer = new StringsContainer(CommonResources.WebTranslationAppName(), "Menu", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.GARMENIXConnectionString);
                menuContainer.Load();
                rsUser = menuContainer.GetValue("User");
                rsClasses = menuContainer.GetValue("Classes");
                rsSetting = menuContainer.GetValue("Setting");
                rsLogout = menuContainer.GetValue("Logout");
            }
            catch
            {
                // ignored
            }

            // Each item links to one page of this application; the final boolean differs only for
            // Log out.
            return new System.Collections.Generic.List<MenuItem>()
            {
                 new MenuItem (rsUser, rsUser, "Default.aspx", "fi-torso", true, true),
                 new MenuItem (rsClasses, rsClasses, "Classes.aspx", "fi-folder", true, true),
                 new MenuItem (rsSetting, rsSetting, "UserSetting.aspx", "fi-widget", true, true),
                 new MenuItem (rsLogout, rsLogout, "Logout.aspx", "", true, false)
            };
        }
        /// <summary>
        /// Returns the application name displayed to user
        /// </summary>
        /// <returns></returns>
        public static string ApplicationDisplayName()
        {
            return $"GARMENIX Administrator.ST";
        }
        /// <summary>
        /// Returns the name of the application for which are text translation strings stored in database
        /// </summary>
        /// <returns></returns>
        public static string WebTranslationAppName()
        {
            // This name keys the translation strings in the database and differs from the display
            // name, which contains a space.
            return $"GARMENIXAdministrator.ST";
        }
        /// <summary>
        /// Returns the name of the form which contains the strings for Options section
        /// </summary>
        /// <returns></returns>
        public static string WebTranslationOptionsFrmName()
        {
            return $"Options";
        }
    }
}
