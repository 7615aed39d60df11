/*
 * Shows a message page that other pages reach through the static Redirect overloads, which put the
 * timeout, target URL, title, text and type into the query string. On first load Page_Load reads
 * these values, accepting only a local target URL, and registers a script that moves the browser
 * to the target after the timeout. Information, Warning and Error pages load strings and the
 * logged-in user for full navigation. SQLError and LowDBVersion pages render a minimal layout
 * without touching the database.
 */
using GARMENIX.Translation.Core;
using GARMENIX400nAdministrator.Database;
using GARMENIX400nAdministrator.Core;
using Foundation;
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace VeltaTo
{
    public partial class Info : System.Web.UI.Page
    {
        /// <summary>
        /// Fixed English texts used when the string container cannot be loaded or the database
        /// version is reported too low.
        /// </summary>
        private static string _noSqlConnection = "Cannot connect to specified SQL Server, contact your system administrator to check the Web.config file setting.";
        private static string _minDBVersionError = "Current database version is less than required ({0}). Contact your system administrator please.";
        private static string _minDBVersionErrorTitle = "Low DB version";

        private StringsContainer defaultContainer = new StringsContainer("GARMENIXAdministrator.ST", "Default", Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);
        private StringsContainer generalContainer = new StringsContainer("GARMENIXAdministrator.ST", "General", Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);

        /// <summary>
        /// The type travels in the query string as its name from ToString, and Page_Load compares
        /// it lowercased. Information, and any name not listed in the switch, is handled like
        /// Error.
        /// </summary>
        public enum InfoTypes
        {
            Information = 0,
            Warning = 1,
            Error = 2,
            SQLError = 3,
            LowDBVersion = 4
        }

        /// <summary>
        /// Defaults used when a parameter is absent: no target URL and a 10-second timeout.
        /// </summary>
        private String _targetUrl = String.Empty;
        private Int32 _timeout = 10;
        private String _title = String.Empty;
        private String _msg = String.Empty;

        private static string _signOut = "Sign out";

        /// <summary>
        /// Title and text are URL-encoded, while targetUrl is inserted unchanged.
        /// </summary>
        public static void Redirect(HttpResponse response, Int32 timeout, String targetUrl, String title, String text, InfoTypes type)
        {
            response.Redirect(String.Format("Info.aspx?Timeout={0}&TargetUrl={1}&Title={2}&Text={3}&Type={4}"
                                    , timeout.ToString(), targetUrl, HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(text), type.ToString()));
        }

        /// <summary>
        /// The title is looked up in the General container using the type's name as key, for
        /// example "Error". If loading or lookup throws, the target switches to an SQLError page
        /// with a 60-second timeout and the fixed connection message. The finally block issues
        /// whichever URL was built.
        /// </summary>
        public static void Redirect(HttpResponse response, Int32 timeout, String targetUrl, String text, InfoTypes type)
        {
            String strRedirectTo = String.Empty;
            try
            {
                StringsContainer generalContainer = new StringsContainer("GARMENIXAdministrator.ST", "General", Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);
                generalContainer.Load();

                strRedirectTo = String.Format("Info.aspx?Timeout={0}&TargetUrl={1}&Title={2}&Text={3}&Type={4}"
                                    , timeout.ToString(), targetUrl, HttpUtility.UrlEncode(generalContainer.GetValue(type.ToString())), HttpUtility.UrlEncode(text), type.ToString());
            }
            catch
            {
                strRedirectTo = String.Format("Info.aspx?Timeout={0}&TargetUrl={1}&Title={2}&Text={3}&Type={4}"
                                        , "60", targetUrl, "Error", _noSqlConnection, InfoTypes.SQLError.ToString());
            }
            finally
            {
                response.Redirect(strRedirectTo);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Boolean bDBVersionError = false;
            Boolean bDBVersionSufficient = true;

            if (!IsPostBack)
            {
                if (Request.Params["Timeout"] != null)
                {
                    // TryParse sets _timeout to 0 when parsing fails, so Timeout=abc redirects
                    // almost immediately.
                    Int32.TryParse(Request.Params["Timeout"], out _timeout);
                }

                // A target that IsLocalUrl rejects is dropped, leaving _targetUrl empty.
                if (Request.Params["TargetUrl"] != null && IsLocalUrl(Request.Params["TargetUrl"]))
                {
                    _targetUrl = Request.Params["TargetUrl"];
                }

                if (Request.Params["Title"] != null)
                {
                    _title = Request.Params["Title"];
                }

                if (Request.Params["Text"] != null)
                {
                    _msg = Request.Params["Text"];
                }

                if (Request.Params["Type"] != null)
                {
                    switch (Request.Params["Type"].ToLower())
                    {
                        case "error":
                        case "warning":
                            break;
                        case "sqlerror":
                            bDBVersionError = true;
                            break;
                        case "lowdbversion":
                            bDBVersionError = true;
                            bDBVersionSufficient = false;
                            break;
                    }
                }
            }

            // With no accepted target, the browser goes straight to Default.aspx instead of seeing
            // the message.
            if (_targetUrl == String.Empty)
            {
                Response.Redirect("Default.aspx");
            }
            else if (!ClientScript.IsStartupScriptRegistered("RedirectTimer"))
            {
                StringBuilder sb = new StringBuilder();

                // JavaScriptStringEncode with true returns the URL as a quoted JavaScript string.
                // The timeout is converted from seconds to milliseconds, so 10 becomes 10000.
                sb.Append(String.Format("<script type=text/javascript>setTimeout(function() {{ window.location.href = {0}; }}, {1});</script>", HttpUtility.JavaScriptStringEncode(_targetUrl, true), (_timeout * 1000).ToString()));
                ClientScript.RegisterStartupScript(this.GetType(), "RedirectTimer", sb.ToString(), false);
            }

            if (!bDBVersionError)
            {
                // Přihlášený
                IDDatabase database = new IDDatabase(Cfg.GARMENIXConnectionString, false);
                database.Open();

                IDPerson user = null;
                try
                {
                    // String loading and user lookup share one try. A failure in either redirects
                    // to an Error page, which runs this same path again.
                    generalContainer.Load();
                    defaultContainer.Load();

                    _signOut = generalContainer.GetValue("Logout");

                    user = Foundation.App.GetLoggedInUserData(this, database);
                }
                catch (Exception ex)
                {
                    Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, InfoTypes.Error);
                    return;
                }

                if (user != null)
                {
                    TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(user.ToString(), _signOut, CommonResources.ApplicationDisplayName());
                }
                else
                {
                    TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(String.Empty, _signOut, CommonResources.ApplicationDisplayName());
                }

                HeadContent.Text = Foundation.CommonResources.GetHeadContent(CommonResources.ApplicationDisplayName());
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(CommonResources.GetMenuItems(), Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(CommonResources.GetMenuItems());
                // Title and message come from the query string, so they are HTML-encoded before
                // going into the heading markup.
                MainHeading.Text = Foundation.CommonResources.GetHeading(HttpUtility.HtmlEncode(_title), 4, false);

                Literal lit = new Literal();
                lit.Text = Foundation.CommonResources.GetHeading(HttpUtility.HtmlEncode(_msg), 6, false);
                MainContent.Controls.Add(lit);
            }
            else
            {
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(String.Empty, String.Empty, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(CommonResources.ApplicationDisplayName());
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(new System.Collections.Generic.List<Foundation.MenuItem>(), String.Empty);
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(new System.Collections.Generic.List<Foundation.MenuItem>());

                if (!bDBVersionSufficient)
                {
                    // The literal "Not Defined" in text or title is replaced by the built-in
                    // low-version texts, with MinDBVersion filled in.
                    if (_msg == "Not Defined")
                    {
                        _msg = String.Format(_minDBVersionError, DatabaseCfg.MinDBVersion);
                    }

                    if (_title == "Not Defined")
                    {
                        _title = _minDBVersionErrorTitle;
                    }
                }

                MainHeading.Text = Foundation.CommonResources.GetHeading(HttpUtility.HtmlEncode(_title), 6, false);

                Literal lit = new Literal();
                lit.Text = Foundation.CommonResources.GetHeading(HttpUtility.HtmlEncode(_msg), 6, false);
                MainContent.Controls.Add(lit);
            }
        }

        /// <summary>
        /// Accepts only well-formed relative URLs. The rejected prefixes "//", "/\" and "\" can be
        /// read by browsers as pointing to another host.
        /// </summary>
        private static bool IsLocalUrl(String url)
        {
            return !String.IsNullOrEmpty(url)
                && Uri.IsWellFormedUriString(url, UriKind.Relative)
                && !url.StartsWith("//")
                && !url.StartsWith("/\\")
                && !url.StartsWith("\\");
        }
    }
}
