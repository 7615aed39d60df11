/*
 * Builds a month's list of entry and exit events for one person as HTML. Page_Load first loads the
 * localized strings, then checks the version and licence results from DatabaseCfg, then resolves
 * the logged-in user. Next it reads the requested person, month and year from the request and
 * checks whether the user may see that data. It then emits a heading with previous and next
 * LinkButtons, followed by one row per event. Without licences the page runs in demo mode and
 * shows only the first record. monthButton_Click reads the _year and _monthId that Page_Load set,
 * and redirects back here with the month shifted by one.
 */
using GARMENIX.Translation.Core;
using GARMENIX400nAdministrator.Core;
using GARMENIX400nAdministrator.Database;
using GARMENIX400nDochazka.Core;
using Foundation;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using TF.Llt;

namespace VeltaTo
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Starts as the current month and is replaced by a Month parameter in the range 1 to 12.
        /// monthButton_Click reads it to work out the adjacent month.
        /// </summary>
        private int _monthId = DateTime.Now.Month;
        /// <summary>
        /// Starts as the current year and is replaced by a Year parameter in the range 2000 to 2100
        /// inclusive.
        /// </summary>
        private int _year = DateTime.Now.Year;

        /// <summary>
        /// Holds the strings of the "Default" section, while generalContainer holds the shared
        /// "General" section. Load must run before GetValue.
        /// </summary>
        private StringsContainer container = new StringsContainer("GARMENIXAdministrator.ST", "Default", Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);
        private StringsContainer generalContainer = new StringsContainer("GARMENIXAdministrator.ST", "General", Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);

        /// <summary>
        /// The rs* fields hold English defaults that Page_Load overwrites with localized values. In
        /// this field, {0} receives DatabaseCfg.MinDBVersion.
        /// </summary>
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinGARMENIXServerVersionFailed = "Current GARMENIX Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsLicFail = "Your system does not contain required licenses for this application.\r\nThe application runs in demo mode. You can display only the first record of the logged user in selected month.";
        private string rsInsufficientAccessRights = "Insufficient access rights.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "GARMENIX Administrator.ST";
        /// <summary>
        /// .NET DateTime format string applied to each event time in the rows.
        /// </summary>
        private string rsTimeFormat = "HH:mm:ss";
        private string rsNoSTTAConfiguration = "The configuration does not contain any statuses which should be displayed in the application";

        private string rsJanuary = "January";
        private string rsFebruary = "February";
        private string rsMarch = "March";
        private string rsApril = "April";
        private string rsMay = "May";
        private string rsJune = "June";
        private string rsJuly = "July";
        private string rsAugust = "August";
        private string rsSeptember = "September";
        private string rsOctober = "October";
        private string rsNovember = "November";
        private string rsDecember = "December";

        private string rsMonday = "Monday";
        private string rsTuesday = "Tuesday";
        private string rsWednesday = "Wednesday";
        private string rsThursday = "Thursday";
        private string rsFriday = "Friday";
        private string rsSaturday = "Saturday";
        private string rsSunday = "Sunday";

        private string rsComingOverview = "{0} {1} ({2}) - entry and exit overview ({3} {4})";
        private string rsUnauthorized = "You are not authorized to view selected user's data";
        private string rsNoData = "No data to display for selected month";
        private string rsPrevious = "previous";
        private string rsNext = "next";

        /// <summary>
        /// monthStrings is indexed by month minus one, so January is at 0. dayStrings runs Monday =
        /// 0 to Sunday = 6, matching the day conversion in the event loop.
        /// </summary>
        private string[] monthStrings;
        private string[] dayStrings;

        /// <summary>
        /// The person whose events are shown, loaded from requestedUserId, which may differ from
        /// the logged-in user.
        /// </summary>
        private IDPerson _user;

        /// <summary>
        /// Steps run in a fixed order: strings, then LLT checks, then the user, then request
        /// parameters, then output. Any exception in the string, LLT or user steps sends the
        /// browser to Info.aspx with the exception message.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Stay false unless the LLT call succeeds and reports each check as sufficient.
            Boolean bDBVersionSufficient = false;
            Boolean bGARMENIXServerVersionSufficient = false;
            Boolean bLicensesSufficient = false;

            try
            {
                // Both containers are loaded before any GetValue call. A load or lookup that
                // throws ends the page with an error redirect.
                container.Load();
                generalContainer.Load();

                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinGARMENIXServerVersionFailed = generalContainer.GetValue("MinGARMENIXServerVersionFailed");
                rsLicFail = generalContainer.GetValue("LicFail");
                rsInsufficientAccessRights = generalContainer.GetValue("InsufficientAccessRights");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsNoSTTAConfiguration = generalContainer.GetValue("NoSTTAConfiguration");

                rsJanuary = generalContainer.GetValue("January");
                rsFebruary = generalContainer.GetValue("February");
                rsMarch = generalContainer.GetValue("March");
                rsApril = generalContainer.GetValue("April");
                rsMay = generalContainer.GetValue("May");
                rsJune = generalContainer.GetValue("June");
                rsJuly = generalContainer.GetValue("July");
                rsAugust = generalContainer.GetValue("August");
                rsSeptember = generalContainer.GetValue("September");
                rsOctober = generalContainer.GetValue("October");
                rsNovember = generalContainer.GetValue("November");
                rsDecember = generalContainer.GetValue("December");

                rsMonday = generalContainer.GetValue("Monday");
                rsTuesday = generalContainer.GetValue("Tuesday");
                rsWednesday = generalContainer.GetValue("Wednesday");
                rsThursday = generalContainer.GetValue("Thursday");
                rsFriday = generalContainer.GetValue("Friday");
                rsSaturday = generalContainer.GetValue("Saturday");
                rsSunday = generalContainer.GetValue("Sunday");

                // Built only after the month and day strings are loaded, so the arrays hold the
                // translated names.
                monthStrings = new string[12] { rsJanuary, rsFebruary, rsMarch, rsApril, rsMay, rsJune, rsJuly, rsAugust, rsSeptember, rsOctober, rsNovember, rsDecember };
                dayStrings = new string[7] { rsMonday, rsTuesday, rsWednesday, rsThursday, rsFriday, rsSaturday, rsSunday };

                rsTimeFormat = generalContainer.GetValue("TimeFormat");
                rsComingOverview = container.GetValue("ComingOverview");
                rsUnauthorized = container.GetValue("Unauthorized");
                rsNoData = container.GetValue("NoData");
                rsPrevious = container.GetValue("Previous");
                rsNext = container.GetValue("Next");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Each of the three properties comes from its own DatabaseCfg.GetLltResult call,
                // which passes the app mask, MinDBVersion and connection string to
                // Llt.GetLltResult.
                bDBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                bGARMENIXServerVersionSufficient = DatabaseCfg.GetLltResult().GARMENIXServerVersionSufficient;
                bLicensesSufficient = DatabaseCfg.GetLltResult().LicensesSufficient;

            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // LowDBVersion makes Info.aspx render a minimal page without opening the database.
            if (!bDBVersionSufficient)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", String.Format(rsMinDatabaseVersionFailed, DatabaseCfg.MinDBVersion), Info.InfoTypes.LowDBVersion);
            }

            if (!bGARMENIXServerVersionSufficient)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsMinGARMENIXServerVersionFailed, Info.InfoTypes.LowDBVersion);
            }

            // Přihlášený
            IDDatabase database = new IDDatabase(Cfg.GARMENIXConnectionString, false);
            // The same open IDDatabase serves user lookup, authorization, status list and event
            // loading below.
            database.Open();
            IDPerson user = null;
            try
            {
                // A null result is allowed here and leads to the Logout.aspx redirect further
                // down.
                user = Foundation.App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            // Stored on the database object so later calls made through it have the logged-in user
            // available.
            database.LoggedInUser = user;

            // Output requested user
            Int32 requestedUserId = (user != null) ? user.Id : -1;
            // requestedUserId defaults to the logged-in user's own id, or -1 when nobody is logged
            // in. A UserId value that int.Parse rejects is ignored and the default is kept.
            if (Request.Params["UserId"] != null)
            {
                try
                {
                    requestedUserId = int.Parse(Request.Params["UserId"]);
                }
                catch { }
            }

            // Stays true when viewing one's own data. For another person, demo mode always denies
            // access; with licences, App.AuthorizedToViewUserData decides from both ids.
            Boolean authorized = true;
            if (user != null && requestedUserId != user.Id)
            {
                // kontrola oprávnění
                if (!bLicensesSufficient)
                {
                    authorized = false;
                }
                else
                {                  
                    authorized = App.AuthorizedToViewUserData(requestedUserId, user.Id, database);
                }
            }

            // Nastavení měsíce
            if(Request.Params["Month"] != null)
            {
                // Month=13 or Month=0 falls back to the current month. Month=abc makes int.Parse
                // throw, so _monthId keeps its initializer value, which is also the current month.
                try 
                {
                    _monthId = int.Parse(Request.Params["Month"]);
                    if (_monthId > 12 || _monthId < 1)
                    {
                        _monthId = DateTime.Now.Month;
                    }
                }
                catch { }
            }
            if (Request.Params["Year"] != null)
            {
                try
                {
                    // Year=1999 or Year=2101 falls back to the current year, and a non-numeric
                    // value leaves the initializer's current year.
                    _year = int.Parse(Request.Params["Year"]);
                    if (_year > 2100 || _year < 2000)
                    {
                        _year = DateTime.Now.Year;
                    }
                }
                catch { }
            }
            // end of Nastavení měsíce

            List<IDStatus> statusList = App.GetIDStatusList(database);

            // Only a logged-in user gets content; without one the browser goes to Logout.aspx.
            if (user != null)
            {
                // Navigation and head markup are filled for every logged-in user, whether or not
                // they are authorized.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(user.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(CommonResources.GetMenuItems(), Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(CommonResources.GetMenuItems());

                // When access is denied, the heading carries the message and no events are loaded.
                if (!authorized)
                {
                    MainHeading.Text = Foundation.CommonResources.GetHeading(rsUnauthorized, 4, false);
                }
                else 
                {
                    // An empty status list means no configured statuses to show, so the
                    // configuration message replaces the event list.
                    if (statusList.Count == 0)
                    {
                        MainHeading.Text = Foundation.CommonResources.GetHeading(rsNoSTTAConfiguration, 4, false);
                    }
                    else
                    {
                        // LoadIDPersonShort creates the person object and LoadIDPerson then fills
                        // in its details. The department is loaded from the person's IdFolder for
                        // the heading.
                        _user = database.LoadIDPersonShort(requestedUserId);
                        database.LoadIDPerson(_user);
                        IDFolder department = database.LoadIDStromItem(_user.IdFolder);
                        Literal lt = new Literal();

                        // This fragment leaves its div, ul and li elements open. The previous
                        // button, the month literal, the next button and the closing literal are
                        // added in markup order to complete it, so reordering the Controls.Add
                        // calls breaks the HTML.
                        lt.Text = String.Format(@"
                               <div class=""row"">
                                    <div class=""large-6 medium-6 small-12 columns"">
                                        <h4>
                                            {0} {1} ({2})
                                        </h4>
                                    </div>
                                    <div class=""large-6 medium-6 small-12 columns monthPagination"">
                                        <div class=""row"">
                                            <div class=""large-3 medium-3 small-3 columns"">
                                                 <ul class=""button-group radius round text-center"">
                                                    <li>
                    ", _user.Family.ToUpper(), _user.Name, department.Name);
                        HeadingPlaceHolder.Controls.Add(lt);

                        // The UserId and Action attributes are rendered on the link and read back
                        // by monthButton_Click. The handler is attached on every load, because
                        // dynamically created controls must exist again on postback for Click to
                        // fire.
                        LinkButton lbPrevious = new LinkButton();
                        lbPrevious.Click += new System.EventHandler(this.monthButton_Click);
                        lbPrevious.Text = rsPrevious;
                        lbPrevious.CssClass = "button secondary tiny";
                        lbPrevious.Attributes.Add("UserId", requestedUserId.ToString());
                        lbPrevious.Attributes.Add("Action", "previous");
                        HeadingPlaceHolder.Controls.Add(lbPrevious);

                        lt = new Literal();
                        // The month name comes from monthStrings[_monthId - 1]. For example,
                        // _monthId 3 gives index 2, which is the March string.
                        lt.Text = String.Format(@"
                                                    </li>
                                                </ul>             
                                            </div>
                                            <div class=""large-6 medium-6 small-6 columns"">
                                                <h5 class=""text-center"">
                                                {0} {1}
                                                </h5>
                                            </div>
                                            <div class=""large-3 medium-3 small-3 columns"">
                                                <ul class=""button-group radius round text-center"">
                                                    <li>
                    ", monthStrings[_monthId - 1], _year);
                        HeadingPlaceHolder.Controls.Add(lt);

                        LinkButton lbNext = new LinkButton();
                        lbNext.Click += new System.EventHandler(this.monthButton_Click);
                        lbNext.Text = rsNext;
                        lbNext.CssClass = "button secondary tiny";
                        lbNext.Attributes.Add("UserId", requestedUserId.ToString());
                        lbNext.Attributes.Add("Action", "next");
                        HeadingPlaceHolder.Controls.Add(lbNext);

                        // Closes every element opened by the first literal and kept open around
                        // the two buttons.
                        lt = new Literal();
                        lt.Text = String.Format(@"
                                            </li>
                                                </ul>             
                                            </div>
                                        </div>
                                    </div>
                                </div>
                    ");
                        HeadingPlaceHolder.Controls.Add(lt);

                        Literal ltDetail = new Literal();

                        // Fetches the month's events for requestedUserId. The list is then
                        // filtered and possibly truncated before rendering.
                        List<ACSTAEventRecord> data = App.GetMonthTAEvents(requestedUserId, _monthId, _year, database, this);

                        // remove nonacitve statuses
                        if (data.Count > 0)
                        {
                            // Records whose Status is null are removed. Walking from the end means
                            // RemoveAt never shifts an index that is still to be visited.
                            for (int i = data.Count - 1; i >= 0; i--)
                            {
                                if (data[i].Status == null)
                                {
                                    data.RemoveAt(i);
                                }
                            }
                        }

                        // truncate if demo mode
                        if (!bLicensesSufficient && data.Count > 0)
                        {
                            // Demo mode keeps only the first record. For example, 5 records gives
                            // RemoveRange(1, 4), leaving index 0. The Count > 0 guard avoids a
                            // count of -1 on an empty list.
                            data.RemoveRange(1, data.Count - 1);
                        }

                        if (data.Count > 0)
                        {
                            foreach (ACSTAEventRecord time in data)
                            {
                                // DayOfWeek numbers Sunday 0 through Saturday 6. Subtracting one
                                // gives Monday 0, and Sunday's -1 becomes 6. Wednesday, for
                                // example, is 3, which gives 2, the Wednesday string.
                                int day = (int)time.Event.EventDateTime.DayOfWeek - 1;
                                if (day == -1)
                                {
                                    day = 6;
                                }

                                ltDetail = new Literal();
                                // {0} is the day of the month and {1} the day name, each shown in
                                // both a large and a small layout. {2} is the status id forming
                                // CSS class taStyle{id}, which TAStyle.aspx defines. {3} is the
                                // status name and {4} is the time formatted with rsTimeFormat.
                                ltDetail.Text = String.Format(@"
                    <div class=""row"">
                        <div class=""large-2 medium-3 small-12 columns"">
                            <div class=""row hide-for-small-down"">
                                <div class=""large-3 medium-3 columns"">
                                    {0}
                                </div>    
                                <div class=""large-9 medium-9 columns"">
                                    {1}
                                </div>    
                            </div>
                            <div class=""row hide-for-medium-up"">
                                <div class=""small-12 columns text-center"">
                                    {0} {1}
                                </div>    
                            </div>
                        </div>
                        <div class=""large-3 medium-4 small-12 columns"">
                            <div class=""panel radius TASmallStatus taStyle{2}"">
                                {3}
                            </div>
                        </div>
                        <div class=""large-7 medium-5 hide-for-small-down columns"">
                            {4}
                        </div>
                        <div class=""small-12 hide-for-medium-up columns text-center"">
                            {4}
                        </div>
                        <div class=""small-12 hide-for-medium-up columns text-center"">
                            &nbsp;
                        </div>
                    </div>
                           ", time.Event.EventDateTime.Day, dayStrings[day], time.Status.Id, time.Status.Name, time.Event.EventDateTime.ToString(rsTimeFormat));
                                MainContent.Controls.Add(ltDetail);
                            }
                        }
                        else
                        {
                            // No data
                            ltDetail = new Literal();
                            // Shown when nothing remains after filtering, including when the month
                            // had no events at all.
                            ltDetail.Text = String.Format(@"
                        <div class=""row"">
                            <div class=""large-12 medium-12 small-12 columns"">
                                {0}
                            </div>    
                        </div>
                        ", rsNoData);
                            MainContent.Controls.Add(ltDetail);
                        }
                    }
                }

                // The demo-mode notice is appended after every branch above, including the
                // unauthorized and no-configuration cases.
                if (!bLicensesSufficient)
                {
                    Literal ltLic = new Literal();
                    ltLic.Text = String.Format(@"
                        <div class=""row"">
                            <div class=""large-12 medium-12 small-12 columns"">
                                {0}
                            </div>    
                        </div>
                        ", rsLicFail);
                    MainContent.Controls.Add(ltLic);
                }
            }
            else
            {
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Turns a previous or next click into a redirect carrying UserId, Month and Year.
        /// Page_Load runs before this handler, so _monthId and _year already hold the month
        /// currently displayed.
        /// </summary>
        private void monthButton_Click(object sender, EventArgs e)
        {
            Int32 idPerson = -1;
            Int32 change = 0;

            try
            {
                // An Action other than "previous" or "next" leaves change at 0 and redirects to
                // the same month. A sender that is not a LinkButton throws, which leads to an
                // error redirect.
                switch ((sender as LinkButton).Attributes["Action"])
                {
                    case "previous":
                        change = -1;
                        break;
                    case "next":
                        change = 1;
                        break;
                }
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                idPerson = int.Parse((sender as LinkButton).Attributes["UserId"]);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Using day 1 means AddMonths never has to clamp the day. For example, month 12 plus
            // one becomes month 1 with the year increased.
            DateTime changeMonth = new DateTime(_year, _monthId, 1);
            changeMonth = changeMonth.AddMonths(change);

            Response.Redirect(String.Format("Default.aspx?UserId={0}&Month={1}&Year={2}", idPerson, changeMonth.Month, changeMonth.Year));
        }
    }
}
