/*
 * Serves a page where the signed-in user confirms their current password and then changes their
 * login name, their password, or both. Page_Load loads translated texts into the rs fields, checks
 * the database version, server version and licence flags, resolves the logged-in person, then
 * builds the navigation, headings, labels and placeholders and attaches submitBtn_Click. An
 * exception while loading strings, reading the flags or resolving the user redirects to
 * Default.aspx with the message, and having no logged-in person redirects to Logout.aspx.
 * submitBtn_Click resolves the user again and tries the login name and password changes only after
 * the current password verifies, reporting each result in its own label.
 */
using GARMENIX400nAdministrator.Core;
using GARMENIX400nAdministrator.Database;
using GARMENIX.Translation.Core;
using Foundation;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace VeltaTo
{
    public partial class UserSetting : System.Web.UI.Page
    {
        //== GARMENIX Variables
        private StringsContainer container = new StringsContainer(
            "GARMENIXAdministrator.ST", 
            "UserSetting", 
            Foundation.Cfg.DefaultLanguage, 
            Foundation.Cfg.GARMENIXConnectionString);

        /// <summary>
        /// Holds the strings of the General section, which several pages share (sign-out text,
        /// title, version and licence messages), while container holds the texts of this page's own
        /// UserSetting section.
        /// </summary>
        private StringsContainer generalContainer = new StringsContainer(
            "GARMENIXAdministrator.ST",
            "General",
            Foundation.Cfg.DefaultLanguage,
            Foundation.Cfg.GARMENIXConnectionString);

        /// <summary>
        /// English defaults for every visible text; Page_Load overwrites each one from the string
        /// containers, and they stay in use only if Page_Load returns before that assignment.
        /// </summary>
        private string rsMinDatabaseVersionFailed    = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinGARMENIXServerVersionFailed   = "Current GARMENIX Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsLicFail                     = "Your system does not contain required licenses for this application.\r\n" +
                                                       "The application runs in demo mode. You can display only the first record of the logged user in selected month.";
        private string rsSignOut             = "sign out";
        private string rsAppTitle            = "GARMENIX Administrator.ST";
        private string rsGeneralError        = "General error";
        private string rsUserSetting         = "User setting";
        private string rsUserSettingUser     = "User setting of user";
        private string rsCurrentPasswordHeader         = "Identity verification";
        private string rsCurrentPassword               = "Current password";
        private string rsCurrentPasswordTextBoxTooltip = "enter current password";  
        private string rsCurrentPasswordTooltip        = "Enter current password";
        private string rsCurrentPasswordErrorMismatch  = "Entered password is not valid";
        private string rsLoginNameHeader              = "Change login name";
        private string rsNewLoginName                 = "New login name";
        private string rsRetypeLoginName              = "Retype login name";
        private string rsNewLoginNameTooltip          = "Enter new login name<br/>Format: min. 5 characters";
        private string rsRetypeLoginNameTooltip       = "Retype new login name";
        private string rsLoginNameTextBoxTooltip      = "enter new login name";
        private string rsRetypeLoginNameTextBoxTooltip = "retype new login name";
        private string rsLoginNameSaved           = "New login name saved";
        private string rsLoginNameErrorMismatch   = "Entered login names mismatch";
        private string rsLoginNameErrorTooShort   = "Entered login name is too short";
        private string rsLoginNameErrorAlreadyUsed = "Entered login name is already used";
        private string rsPasswordHeader           = "Change password";
        private string rsNewPassword              = "New password";
        private string rsRetypePassword           = "Retype password";
        private string rsNewPasswordTooltip       = "Enter new password<br/>Format: min. 5 characters";
        private string rsRetypePasswordTooltip    = "Retype new password";
        private string rsPasswordTextBoxTooltip   = "enter new password";
        private string rsRetypePasswordTextBoxTooltip = "retype new password";
        private string rsPasswordSaved            = "New password saved";
        private string rsPasswordErrorMismatch    = "Entered passwords mismatch";
        private string rsPasswordErrorTooShort    = "Entered password is too short";
        private string rsSave = "Save";

        /// <summary>
        /// Runs on every request, postbacks included, so the dynamic labels and the click handler
        /// are rebuilt each time; no step here is guarded by IsPostBack.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //== Initialize
            bool dbVersionSufficient     = false;
            bool garmenixServerVersionSufficient = false;
            bool licensesSufficient      = false;
            
            try
            {
                // Both containers must be loaded before any GetValue call; if a load or any lookup
                // throws, the catch below redirects and returns, so nothing further on the page is
                // built.
                container.Load();
                generalContainer.Load();
                // The first five texts come from the shared General section, the rest from this
                // page's section.
                rsMinDatabaseVersionFailed  = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinGARMENIXServerVersionFailed = generalContainer.GetValue("MinGARMENIXServerVersionFailed");
                rsLicFail                   = generalContainer.GetValue("LicFail");
                rsSignOut                   = generalContainer.GetValue("Logout");
                rsAppTitle                  = generalContainer.GetValue("AppTitle");
                rsGeneralError              = container.GetValue("GeneralError");
                rsUserSetting               = container.GetValue("UserSetting");
                rsUserSettingUser           = container.GetValue("UserSettingUser");
                rsCurrentPasswordHeader     = container.GetValue("CurrentPasswordHeader");
                rsCurrentPassword                  = container.GetValue("CurrentPassword");
                rsCurrentPasswordTextBoxTooltip    = container.GetValue("CurrentPasswordTextBoxTooltip");
                rsCurrentPasswordTooltip           = container.GetValue("CurrentPasswordTooltip");
                rsCurrentPasswordErrorMismatch     = container.GetValue("CurrentPasswordErrorMismatch");
                rsLoginNameHeader                  = container.GetValue("LoginNameHeader");
                rsNewLoginName                     = container.GetValue("NewLoginName");
                rsRetypeLoginName                  = container.GetValue("RetypeLoginName");
                rsNewLoginNameTooltip              = container.GetValue("NewLoginNameTooltip");
                rsRetypeLoginNameTooltip           = container.GetValue("RetypeLoginNameTooltip");
                rsLoginNameTextBoxTooltip          = container.GetValue("LoginNameTextBoxTooltip");
                rsRetypeLoginNameTextBoxTooltip    = container.GetValue("RetypeLoginNameTextBoxTooltip");
                rsLoginNameSaved                   = container.GetValue("LoginNameSaved");
                rsLoginNameErrorMismatch           = container.GetValue("LoginNameErrorMismatch");
                rsLoginNameErrorTooShort           = container.GetValue("LoginNameErrorTooShort");
                rsLoginNameErrorAlreadyUsed        = container.GetValue("LoginNameErrorAlreadyUsed");
                rsPasswordHeader              = container.GetValue("PasswordHeader");
                rsNewPassword                 = container.GetValue("NewPassword");
                rsRetypePassword              = container.GetValue("RetypePassword");
                rsNewPasswordTooltip          = container.GetValue("NewPasswordTooltip");
                rsRetypePasswordTooltip       = container.GetValue("RetypePasswordTooltip");
                rsPasswordTextBoxTooltip      = container.GetValue("PasswordTextBoxTooltip");
                rsRetypePasswordTextBoxTooltip = container.GetValue("RetypePasswordTextBoxTooltip");
                rsPasswordSaved               = container.GetValue("PasswordSaved");
                rsPasswordErrorMismatch       = container.GetValue("PasswordErrorMismatch");
                rsPasswordErrorTooShort       = container.GetValue("PasswordErrorTooShort");
                rsSave                        = container.GetValue("Save");
            }
            catch (Exception ex)
            {
                // The exception message itself becomes the text shown on Default.aspx, with the
                // configured error timeout.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            //== Verify database and server version and dongle
            try
            {
                // Each flag is read from its own GetLltResult call; a throw from any of them sends
                // the user to Default.aspx before the checks below run.
                dbVersionSufficient     = DatabaseCfg.GetLltResult().DBVersionSufficient;
                garmenixServerVersionSufficient = DatabaseCfg.GetLltResult().GARMENIXServerVersionSufficient;
                licensesSufficient      = DatabaseCfg.GetLltResult().LicensesSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }                                                
            // Checks run in a fixed order: database version, then server version, then licences;
            // both version failures are reported with the LowDBVersion info type.
            if (dbVersionSufficient == false)
            {
                // The {0} placeholder in the translated text receives DatabaseCfg.MinDBVersion, so
                // the message names the required version.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, DatabaseCfg.MinDBVersion), Info.InfoTypes.LowDBVersion);
            }

            if (garmenixServerVersionSufficient == false)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsMinGARMENIXServerVersionFailed, Info.InfoTypes.LowDBVersion);
            }

            // A missing licence gets a plain redirect to the login page without any message,
            // unlike the version checks above.
            if (licensesSufficient == false)
            {
                //== If the dongle is no longer present redirect to the login page
                Response.Redirect("Default.aspx");
            }

            //== Open database
            IDDatabase db = new IDDatabase(Foundation.Cfg.GARMENIXConnectionString, false);
            // The connection is opened before GetLoggedInUserData, which receives it to look up
            // the person behind the current request.
            db.Open();

            //== Get logged user data
            IDPerson loggedPerson = null;
            try
            {
                // A throw here redirects to Default.aspx with the exception message, while a null
                // result is handled below by sending the user to Logout.aspx.
                loggedPerson = Foundation.App.GetLoggedInUserData(this, db);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            //== Verify the result
            if (loggedPerson != null)
            {
                // The top bar shows loggedPerson.ToString() beside the translated sign-out text
                // and the application name.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(loggedPerson.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);
                // Both the mobile and side navigation bars are built from the same GetMenuItems
                // list.
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(CommonResources.GetMenuItems(), Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(CommonResources.GetMenuItems());

                // Two alternative heading rows: the hide-for-small row shows only the page title,
                // and the hide-for-medium-up row shows the longer title followed by the user's
                // name, for example "User setting of user" plus loggedPerson.ToString().
                MainHeading.Text = string.Format(@"
            <div class=""row hide-for-small"">
                <div class=""large-12 medium-12 small-12 columns"">
                    <h4>{0}</h4>
                </div>
            </div>
            <div class=""row hide-for-medium-up"">
                <div class=""large-12 medium-12 small-12 columns"">
                    <h4>{1} {2}</h4>
                </div>
            </div>
                                    ", rsUserSetting, rsUserSettingUser, loggedPerson.ToString());

                // Section heading above the current password box, which submitBtn_Click verifies
                // before any change is saved.
                SubHeadCurrentPassword.Text = Foundation.CommonResources.GetHeading(rsCurrentPasswordHeader, 5, false);              

                // The label with tooltip is a control created at run time, so it is added to its
                // placeholder again on every request.
                Label lblCurrentPassword  = Foundation.CommonResources.GetLabelWithTooltip(rsCurrentPassword, rsCurrentPasswordTooltip);
                phCurrentPasswordWithToolTip.Controls.Add(lblCurrentPassword);
                // The translated hint is set as the HTML placeholder attribute, so it shows inside
                // the empty text box.
                tbCurrentPassword.Attributes.Add("placeholder", rsCurrentPasswordTextBoxTooltip);

                SubHeadLoginName.Text = Foundation.CommonResources.GetHeading(rsLoginNameHeader, 5, false);

                Label lblUserName = Foundation.CommonResources.GetLabelWithTooltip(rsNewLoginName, rsNewLoginNameTooltip);
                phUserNameWithToolTip.Controls.Add(lblUserName);
                // The literal next to the placeholder receives the same text as the tooltip label.
                ltUserName.Text = rsNewLoginName;
                tbLoginName.Attributes.Add("placeholder", rsLoginNameTextBoxTooltip);

                Label lblRetypeLoginName = Foundation.CommonResources.GetLabelWithTooltip(rsRetypeLoginName, rsRetypeLoginNameTooltip);
                phRepeatUserNameWithToolTip.Controls.Add(lblRetypeLoginName);
                ltRepeatUserName.Text = rsRetypeLoginName;
                tbRetypeLoginName.Attributes.Add("placeholder", rsRetypeLoginNameTextBoxTooltip);

                SubHeadPassword.Text = Foundation.CommonResources.GetHeading(rsPasswordHeader, 5, false);

                Label lblPassword = Foundation.CommonResources.GetLabelWithTooltip(rsNewPassword, rsNewPasswordTooltip);
                phPasswordWithToolTip.Controls.Add(lblPassword);
                ltPassword.Text = rsNewPassword;
                tbPassword.Attributes.Add("placeholder", rsPasswordTextBoxTooltip);

                Label lblRetypePassword = Foundation.CommonResources.GetLabelWithTooltip(rsRetypePassword, rsRetypePasswordTooltip);
                phRetypePasswordWithToolTip.Controls.Add(lblRetypePassword);
                ltRetypePassword.Text = rsRetypePassword;
                tbRetypePassword.Attributes.Add("placeholder", rsRetypePasswordTextBoxTooltip);

                submitBtn.Text = rsSave;
                // The handler is attached only when a logged-in person was found, so a click from
                // a request without one never reaches the save logic; attaching it in Page_Load is
                // early enough because ASP.NET raises postback click events after Page_Load.
                submitBtn.Click += new EventHandler(submitBtn_Click);
            }
            else
            {
                // Reached when GetLoggedInUserData returns null instead of throwing.
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Saves the requested changes in a fixed order: current password check, then login name,
        /// then password; the last two are independent, so one click can update both and show one
        /// message for each.
        /// </summary>
        private void submitBtn_Click(object sender, EventArgs e)
        {
            //== Open database
            IDDatabase db = new IDDatabase(Foundation.Cfg.GARMENIXConnectionString, false);
            // This handler opens its own connection and resolves the user again rather than
            // reusing the Page_Load locals, which are out of scope here.
            db.Open();

            IDPerson loggedPerson = null;
            try
            {
                loggedPerson = Foundation.App.GetLoggedInUserData(this, db);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            //== Verify current password
            string errorMessage = string.Empty;
            // Returns 0 on success, 1 when the entered password does not match the user's, and 2
            // on a general error, with details in errorMessage.
            int resultVRFCurPass = Foundation.App.VerifyCurrentPassword(tbCurrentPassword.Text, loggedPerson, out errorMessage);
            // Codes 1 and 2 end the handler, so nothing is saved unless the current password
            // verified; any other code lets the save steps below run.
            switch (resultVRFCurPass)
            {
                case 0://== Success
                    lblCurrentPasswordError.CssClass = "hide";
                    break;
                case 1://== Current passwords mismatch
                    lblCurrentPasswordError.Text = rsCurrentPasswordErrorMismatch;
                    lblCurrentPasswordError.CssClass = "error";
                    // Hides the other two message labels so that only the current-password error
                    // is visible after this postback.
                    lblRetypePasswordError.CssClass = "hide";
                    lblRetypeLoginNameError.CssClass = "hide";
                    return;
                case 2://== General error
                    // Combines the translated prefix with the reported detail, e.g. "General
                    // error" and "timeout" give "General error: timeout.".
                    lblCurrentPasswordError.Text = string.Format("{0}: {1}.", rsGeneralError, errorMessage);
                    lblCurrentPasswordError.CssClass = "error";
                    lblRetypePasswordError.CssClass = "hide";
                    lblRetypeLoginNameError.CssClass = "hide";
                    return;
            }

            //== Save login name
            if ((tbLoginName.Text.Length > 0) || (tbRetypeLoginName.Text.Length > 0))
            {
                // This block runs when either login name box has text, so a value typed in only
                // one of them still reaches SaveNewLoginName, which then reports a mismatch.
                errorMessage = string.Empty;
                // Result codes: 0 saved, 1 the two entries differ, 2 too short, 3 name already
                // used, 4 general error with details in errorMessage.
                int result = Foundation.App.SaveNewLoginName(tbLoginName.Text, tbRetypeLoginName.Text, loggedPerson, this.Page, out errorMessage);
                switch (result)
                {
                    case 0://== Success
                        lblRetypeLoginNameError.Text = rsLoginNameSaved;
                        lblRetypeLoginNameError.CssClass = "confirmation";
                        // Issues a new non-persistent forms authentication cookie under the new
                        // login name; it must run before the box is cleared on the next line
                        // because it reads tbLoginName.Text.
                        FormsAuthentication.SetAuthCookie(tbLoginName.Text, false);
                        tbLoginName.Text = string.Empty;
                        tbRetypeLoginName.Text = string.Empty;
                        break;
                    case 1://== Mismatch of input
                        lblRetypeLoginNameError.Text = rsLoginNameErrorMismatch;
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                    case 2://== New login name too short
                        lblRetypeLoginNameError.Text = rsLoginNameErrorTooShort;
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                    case 3://== Login name already exist
                        lblRetypeLoginNameError.Text = rsLoginNameErrorAlreadyUsed;
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                    case 4://== General error
                        lblRetypeLoginNameError.Text = string.Format("{0}: {1}.", rsGeneralError, errorMessage);
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                }
            }
            else
            {
                // Both login name boxes were empty, so any login name message from an earlier
                // postback is hidden.
                lblRetypeLoginNameError.CssClass = "hide";
            }

            //== Save password
            if ((tbPassword.Text.Length > 0) || (tbRetypePassword.Text.Length > 0))
            {
                // Reset so that detail text left over from the login name step cannot appear in a
                // password error.
                errorMessage = string.Empty;
                // Result codes here differ from the login name codes: 0 saved, 1 mismatch, 2 too
                // short, 3 general error; there is no already-used case.
                int resultSaveNewPass = Foundation.App.SaveNewPassword(tbPassword.Text, tbRetypePassword.Text, loggedPerson, out errorMessage);
                switch (resultSaveNewPass)
                {
                    case 0://== Success
                        lblRetypePasswordError.Text = rsPasswordSaved;
                        lblRetypePasswordError.CssClass = "confirmation";
                        // The boxes are cleared only on success, so after an error the user can
                        // correct the entries and submit again.
                        tbPassword.Text = string.Empty;
                        tbRetypePassword.Text = string.Empty;
                        break;
                    case 1://== Mismatch
                        lblRetypePasswordError.Text = rsPasswordErrorMismatch;
                        lblRetypePasswordError.CssClass = "error";
                        break;
                    case 2://== New password too short
                        lblRetypePasswordError.Text = rsPasswordErrorTooShort;
                        lblRetypePasswordError.CssClass = "error";
                        break;
                    case 3://== General error
                        lblRetypePasswordError.Text = string.Format("{0}: {1}.", rsGeneralError, errorMessage);
                        lblRetypePasswordError.CssClass = "error";
                        break;
                }
            }
            else
            {
                // Both password boxes were empty, so any password message from an earlier postback
                // is hidden.
                lblRetypePasswordError.CssClass = "hide";
            }
        }
    }
}
