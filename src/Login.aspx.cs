/*
 * Runs the forms login page. Page_Load checks the database version through the LLT result, loads
 * the localized labels and placeholders, and attaches the button handler. loginBtn_Click
 * optionally hashes the entered password, then looks for a matching row in [Osoby] whose two
 * lowest Priznaky bits are clear. A match issues a forms authentication ticket for the login name;
 * otherwise the error text is shown.
 */
using GARMENIX.Translation.Core;
using Foundation;
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using TF.Llt;

namespace VeltaTo
{
    public partial class Login : System.Web.UI.Page
    {
        /// <summary>
        /// container reads the "Login" section and generalContainer the shared "General" section;
        /// both are loaded before any GetValue.
        /// </summary>
        private StringsContainer container = new StringsContainer("GARMENIXAdministrator.ST", "Login", Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);
        private StringsContainer generalContainer = new StringsContainer("GARMENIXAdministrator.ST", "General", Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);

        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";

        private string rsAppTitle = "GARMENIX Web Panel";
        private string rsLoginHeader = "Log in";
        private string rsLoginName = "Login name";
        private string rsLoginNameHelp = "enter login name";
        private string rsPassword = "Password";
        private string rsPasswordHelp = "enter password";
        private string rsLoginButton = "Log in";
        private string rsErrorMessage = "Invalid login name or password";

        protected void Page_Load(object sender, EventArgs e)
        {
            Boolean bDBVersionSufficient = false;

            try
            {
                // The version check runs before any strings are loaded. An exception from the LLT
                // call redirects to an error page.
                bDBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                container.Load();
                generalContainer.Load();

                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsLoginHeader = container.GetValue("LoginHeader");
                rsLoginName = container.GetValue("LoginName");
                rsLoginNameHelp = container.GetValue("LoginNameHelp");
                rsPassword = container.GetValue("Password");
                rsPasswordHelp = container.GetValue("PasswordHelp");
                rsLoginButton = container.GetValue("LoginButton");
                rsErrorMessage = container.GetValue("ErrorMessage");

                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            if (!bDBVersionSufficient)
            {
                // {0} receives DatabaseCfg.MinDBVersion, and the LowDBVersion type makes Info.aspx
                // skip database access.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", String.Format(rsMinDatabaseVersionFailed, DatabaseCfg.MinDBVersion), Info.InfoTypes.LowDBVersion);
            }

            HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);
            MainHeading.Text = Foundation.CommonResources.GetHeading(rsAppTitle, 4, true);
            LoginHeading.Text = Foundation.CommonResources.GetHeading(rsLoginHeader, 5, true);
            ltLoginName.Text = Foundation.CommonResources.GetLeftHeading(rsLoginName);
            tbLoginName.Attributes.Add("placeholder", rsLoginNameHelp);
            ltPassword.Text = Foundation.CommonResources.GetLeftHeading(rsPassword);
            tbPassword.Attributes.Add("placeholder", rsPasswordHelp);
            // Password mode keeps the entered value masked and not written back into the rendered
            // page.
            tbPassword.TextMode = TextBoxMode.Password;
            loginBtn.Text = rsLoginButton;
            // Attached on every load, because the Click event on postback fires only if the
            // handler is wired before event processing.
            loginBtn.Click += new System.EventHandler(loginBtn_Click);
        }

        /// <summary>
        /// User click on login button.
        /// </summary>
        /// <param name="sender">Button object.</param>
        /// <param name="e">Event arguments.</param>
        protected void loginBtn_Click(object sender, EventArgs e)
        {
            // When configured, the password is hashed and only the hash is compared against the database.
            String hashedPassword = tbPassword.Text;
            // The stored LoginHeslo must be Base64 of the SHA-1 digest of the UTF-8 password. The
            // 20-byte digest becomes a 28-character string.
            if (Foundation.DatabaseCfg.PasswordHashed)
            {
                SHA1 hasher = new SHA1CryptoServiceProvider();
                hashedPassword = Convert.ToBase64String(hasher.ComputeHash(Encoding.UTF8.GetBytes(hashedPassword)));
            }

            SqlConnection conn = new SqlConnection(Cfg.GARMENIXConnectionString);
            SqlCommand command = conn.CreateCommand();

            // Name and password are bound as parameters. A row matches only when bits 0x01 and
            // 0x02 of Priznaky are both zero.
            command.CommandText = "select IDOsoba from [Osoby] where LoginJmeno = @LoginJmeno and LoginHeslo = @LoginHeslo and (Priznaky & 0x01) = 0x00 and (Priznaky & 0x02) = 0x00";
            command.Parameters.AddWithValue("@LoginJmeno", tbLoginName.Text);
            command.Parameters.AddWithValue("@LoginHeslo", hashedPassword);

            // The connection opens before the try, and the finally block closes it whether or not
            // ExecuteScalar throws.
            conn.Open();
            Object result = null;
            try
            {
                result = command.ExecuteScalar();
            }
            finally
            {
                conn.Close();
            }

            // ExecuteScalar returns the first column of the first row, or null when no row
            // matches, so only a found IDOsoba boxed as int counts as success.
            if (result is int)
            {
                // Issues a non-persistent authentication cookie for the login name and redirects
                // to the return URL or the default page.
                FormsAuthentication.RedirectFromLoginPage(tbLoginName.Text, false);
            }
            else
            {
                loginFailed.CssClass = "error";
                loginFailed.Text = rsErrorMessage;
            }
        }  
    }
}
