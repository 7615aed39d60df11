/*
 * Web page that lists the classes the logged user may see or, when the query string carries
 * ClassId, the latest attendance status of each person in that class. Page_Load first loads
 * translated strings, then checks the version and licence flags, opens an IDDatabase and
 * identifies the logged user, and finally builds the markup by adding Literal and LinkButton
 * controls to MainContent. Each button stores its id in an attribute, and the click handlers read
 * it back and redirect to Classes.aspx?ClassId= or Default.aspx?UserId=. The buttons are created
 * in Page_Load on every request, including postbacks, which ASP.NET needs in order to raise their
 * Click events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GARMENIX.Translation.Core;
using GARMENIX400nDochazka.Core;
using GARMENIX400nAdministrator.Core;
using GARMENIX400nAdministrator.Database;
using Foundation;

namespace VeltaTo
{
    public partial class Classes : System.Web.UI.Page
    {
        /// <summary>
        /// Id of selected class for displaying
        /// </summary>
        private int _classId = -1;
        /// <summary>
        /// Strings container for display strings
        /// </summary>
        private StringsContainer container = new StringsContainer(CommonResources.WebTranslationAppName(), "Classes", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.GARMENIXConnectionString);
        /// <summary>
        /// Common strings container
        /// </summary>
        private StringsContainer generalContainer = new StringsContainer(CommonResources.WebTranslationAppName(), "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.GARMENIXConnectionString);
        /// <summary>
        /// String containing error when minimal database version in not fulfilled
        /// </summary>
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        /// <summary>
        /// String containing error when minimal APS Server version in not fulfilled
        /// </summary>
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        /// <summary>
        /// String containing error when some of license requirements in not fulfilled
        /// </summary>
        private string rsLicFail = "Your system does not contain required licenses for this application.\r\nThe application runs in demo mode. You can display only the first record of the logged user in selected month.";
        /// <summary>
        /// String containing error for user when user has not sufficient ARights to navigate to the region
        /// </summary>
        private string rsInsufficientAccessRights = "Insufficient access rights.";
        /// <summary>
        /// String containing the Button text to click for logout
        /// </summary>
        private string rsSignOut = "sign out";
        /// <summary>
        /// String containing the displayed hyperlink for selfservice application name.
        /// </summary>
        private string rsAppTitle = CommonResources.ApplicationDisplayName();
        /// <summary>
        /// String containing format of displayed date and time.
        /// </summary>
        private string rsDateTimeFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// String containing the message about no statues to show.
        /// </summary>
        private string rsNoSTTAConfiguration = "The configuration does not contain any statuses which should be displayed in the application";
        /// <summary>
        /// String containing message about class overview.
        /// </summary>
        private string rsClassesOverview = "Classes";
        /// <summary>
        /// String containing message about no classes to be displayed, because of no ARigts to show any class.
        /// </summary>
        private string rsUnauthorizedNoClasses = "You are not authorized to view any classes";
        /// <summary>
        /// String containing message about not being authorized to see selected class.
        /// </summary>
        private string rsUnauthorizedClass = "You are not authorized to view selected class";
        /// <summary>
        /// String containing message about unknown TA Status.
        /// </summary>
        private string rsUnknownTAStatus = "???";
        /// <summary>
        /// Method loads the page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // All three flags start false, so only a completed check can let the page continue.
            bool DBVersionSufficient = false;
            bool APSServerVersionSufficient = false;
            bool LicensesSufficient = false;
            // loading strings container
            try
            {
                // Both containers must load before any GetValue; a failure in loading or lookup
                // redirects to Default.aspx with the message and stops the page, and on success
                // every rs default is replaced by its translated value.
                container.Load();
                generalContainer.Load();

                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinGARMENIXServerVersionFailed");
                rsLicFail = generalContainer.GetValue("LicFail");
                rsInsufficientAccessRights = generalContainer.GetValue("InsufficientAccessRights");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsNoSTTAConfiguration = generalContainer.GetValue("NoSTTAConfiguration");
                rsDateTimeFormat = generalContainer.GetValue("DateTimeFormat");
                rsClassesOverview = container.GetValue("ClassesOverview");
                rsUnauthorizedNoClasses = container.GetValue("UnauthorizedNoClasses");
                rsUnauthorizedClass = container.GetValue("UnauthorizedClass");
                rsUnknownTAStatus = container.GetValue("UnknownTAStatus");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            // check for minimal database version, APS Server version and license requirements
            try
            {
                // The three flags come from DatabaseCfg.GetLltResult(), and an exception there
                // redirects with its message.
                DBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                APSServerVersionSufficient = DatabaseCfg.GetLltResult().GARMENIXServerVersionSufficient;
                LicensesSufficient = DatabaseCfg.GetLltResult().LicensesSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            if (!DBVersionSufficient)
            {
                // rsMinDatabaseVersionFailed holds a {0} placeholder, which is filled with
                // DatabaseCfg.MinDBVersion.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", String.Format(rsMinDatabaseVersionFailed, DatabaseCfg.MinDBVersion), Info.InfoTypes.LowDBVersion);
            }
            if (!APSServerVersionSufficient)
            {
                // The server-version failure reuses the LowDBVersion info type.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsMinAPSServerVersionFailed, Info.InfoTypes.LowDBVersion);
            }
            if (!LicensesSufficient)
            {
                // A licence failure redirects without a message. Response.Redirect with one
                // argument ends the response, so the rest of Page_Load does not run.
                Response.Redirect("Default.aspx");
            }
            // open database
            IDDatabase database = new IDDatabase(Foundation.Cfg.GARMENIXConnectionString, false);
            // The database is opened before the logged user is loaded, since GetLoggedInUserData
            // receives it.
            database.Open();

            // load logged user
            IDPerson LoggedUser = null;
            try
            {
                // A failure to identify the user redirects with the exception message.
                LoggedUser = Foundation.App.GetLoggedInUserData(this, database);
            } catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            // The loaded user is assigned to database.LoggedInUser before any of the App helpers
            // below run.
            database.LoggedInUser = LoggedUser;

            if (Request.Params["ClassId"] != null)
            {
                try
                {
                    // A value that does not parse, such as ClassId=abc, is ignored, so _classId
                    // stays -1 and the overview is shown.
                    _classId = int.Parse(Request.Params["ClassId"]);
                }
                catch
                {
                }
            }
            // Start to display actual information
            List<IDStatus> Statuses = App.GetIDStatusList(database);
            // Without a logged user none of the markup is built and the request goes to
            // Logout.aspx.
            if (LoggedUser != null)
            {
                // The allowed classes are loaded before the status check, so the database call
                // runs even when no status is configured.
                List<IDFolder> Classes = App.GetClassesList(LoggedUser.Id, database);
                // ****** Displaying common forms for high view ports **********
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(LoggedUser.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);
                // ----- Navbar menu for small view ports -------
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(CommonResources.GetMenuItems(), Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                // ------- Side MenuBar for medium and higher view ports --------
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(CommonResources.GetMenuItems());

                // ------- Control whether this app contains some statuses to show
                if (Statuses.Count == 0)
                {
                    // With no shown statuses the page shows only a level-4 heading and builds no
                    // content.
                    MainHeading.Text = Foundation.CommonResources.GetHeading(this.rsNoSTTAConfiguration, 4, false);
                    return;
                }
                // ------- Control whether the logged user has at least on class to see
                if (Classes.Count == 0)
                {
                    // An empty class list, whether from role or from folder rights, stops the page
                    // with this heading.
                    MainHeading.Text = Foundation.CommonResources.GetHeading(this.rsUnauthorizedNoClasses, 4, false);
                    return;
                }
                // Any id of 0 or more selects the class view; -1, from a missing or unparsable
                // parameter, selects the overview.
                if (_classId > -1)
                {
                    // display given class
                    if (!App.AuthorizedToViewClass(LoggedUser.Id, _classId, database))
                    {
                        // The class view is still refused when AuthorizedToViewClass returns
                        // false, even for an id typed into the URL.
                        MainHeading.Text = Foundation.CommonResources.GetHeading(this.rsUnauthorizedClass, 4, false);
                        return;
                    }
                    // The records come ordered by family name and then name, one per person in the
                    // class.
                    List<ACSTAEventRecord> eventList = App.ClassStatusList(_classId, database, this);
                    // The heading takes the class name from the list already filtered for this
                    // user and HTML-encodes it.
                    MainHeading.Text = Foundation.CommonResources.GetHeading(HttpUtility.HtmlEncode(Classes.Find(x => x.Id == _classId).Name), 4, false);
                    Literal hl = new Literal();
                    // Each record produces one row of three columns: the person button, the status
                    // panel, and the time panels. The row opened here is closed by the last
                    // literal of the loop.
                    foreach (ACSTAEventRecord record in eventList)
                    {
                        hl = new Literal();
                        hl.Text = @"
                                <div class=""row"">
                                    <div class=""large-4 medium-4 small-12 columns"">
                                ";
                        MainContent.Controls.Add(hl);

                        LinkButton Link = new LinkButton();
                        Link.Click += new EventHandler(personButton_Click);
                        // The family name is upper-cased and both name parts are HTML-encoded
                        // before they become button text.
                        Link.Text = $"{HttpUtility.HtmlEncode(record.Person.Family.ToUpper())} {HttpUtility.HtmlEncode(record.Person.Name)}";
                        Link.CssClass = "button radius expand";
                        // The person id is kept on the button so that personButton_Click can tell
                        // which person was chosen.
                        Link.Attributes.Add("UserId", record.Person.Id.ToString());
                        MainContent.Controls.Add(Link);

                        hl = new Literal();
                        hl.Text = @"
                                </div>
                                <div class=""large-4 medium-4 small-12 columns"">
                            ";
                        MainContent.Controls.Add(hl);

                        hl = new Literal();
                        // The status panel appears only for a known status with Id above -1; its
                        // CSS class is built from the id, so status 3 gets taStyle3.
                        if ((record.Status != null) && (record.Status.Id > -1)) {
                            hl.Text = $@"
                                    <div class=""panel radius TAStatus taStyle{record.Status.Id}"">
                                        {HttpUtility.HtmlEncode(record.Status.Name)}
                                    </div>
                                    ";
                            MainContent.Controls.Add(hl);
                        }

                        hl = new Literal();
                        hl.Text = @"
                                </div>
                            ";
                        MainContent.Controls.Add(hl);

                        hl = new Literal();
                        // On medium and large screens the time is shown in its own column; on
                        // small screens it is shown in a panel with the status style, followed by
                        // a spacer. Both show "---" when Status is null, and the final </div>
                        // closes the row.
                        hl.Text = $@"
                            <div class=""large-4 medium-4 hide-for-small-down columns"">
                                <div class=""panel TADateTime text-center"">
                                    {((record.Status == null) ? "---" : record.Event.EventDateTime.ToString(rsDateTimeFormat))}
                                </div>
                            </div>
                            <div class=""hide-for-medium-up small-12 columns"">
                                <div class=""panel radius TAStatus taStyle{((record.Status == null) ? string.Empty : record.Status.Id.ToString())}"">
                                    {((record.Status == null) ? "---" : record.Event.EventDateTime.ToString(rsDateTimeFormat))}
                                </div>
                            </div>
                            <div class=""hide-for-medium-up small-12 columns"">
                                <div>
                                    &nbsp;
                                </div>
                            </div>
                        </div>
                           ";
                        MainContent.Controls.Add(hl);
                    }
                }
                else
                {
                    MainHeading.Text = Foundation.CommonResources.GetHeading(rsClassesOverview, 4, false);
                    Literal hl = new Literal();
                    // Classes are laid out two per row: an even index opens a row and an odd index
                    // closes it. With three classes, index 0 opens, index 1 closes, and index 2
                    // opens a row that the check after the loop closes.
                    for (int ix = 0; ix < Classes.Count; ix++)
                    {
                        if (ix % 2 == 0)
                        {
                            hl = new Literal();
                            hl.Text = @"
                            <div class=""row"">
                            ";
                            MainContent.Controls.Add(hl);
                        }
                        // first column
                        hl = new Literal();
                        hl.Text = @"
                                <div class=""large-6 medium-6 small-12 columns"">
                            ";
                        MainContent.Controls.Add(hl);

                        LinkButton Link = new LinkButton();
                        Link.Click += new EventHandler(classButton_Click);
                        // The button text is the encoded class name followed by the count from
                        // GetPersonsCount, which costs one database call per class.
                        Link.Text = $"{HttpUtility.HtmlEncode(Classes[ix].Name)} ({database.GetPersonsCount(Classes[ix])})";
                        Link.CssClass = "button radius expand";
                        // The class id is stored as a ClassId attribute, which classButton_Click
                        // reads back.
                        Link.Attributes.Add("ClassId", Classes[ix].Id.ToString());
                        MainContent.Controls.Add(Link);

                        hl = new Literal();
                        hl.Text = @"
                            </div>
                        ";
                        MainContent.Controls.Add(hl);
                        if ((ix % 2) == 1)
                        {
                            hl = new Literal();
                            hl.Text = @"
                            </div>
                            ";
                            MainContent.Controls.Add(hl);
                        }
                    }
                    // An odd number of classes leaves the last row open, so it is closed here.
                    if (Classes.Count % 2 == 1)
                    {
                        hl = new Literal();
                        hl.Text = @"
                        </div>
                        ";
                        MainContent.Controls.Add(hl);
                    }
                }
            }
            else
            {
                // if not logged - redirect to the Logout.aspx site
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Event handler for selection of class by user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void classButton_Click(object sender, EventArgs e)
        {
            int ClassId = -1;
            try
            {
                // A sender that is not a LinkButton or a missing attribute makes this throw, and
                // the page then redirects to Default.aspx with the message.
                ClassId = int.Parse((sender as LinkButton).Attributes["ClassId"]);
            } catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            if (ClassId > -1)
            {
                // The redirect carries the id in the query string, so the next Page_Load parses it
                // and renders the class view.
                Response.Redirect($"Classes.aspx?ClassId={ClassId}");
            }
        }
        /// <summary>
        /// Event handler for selection of person by user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void personButton_Click(object sender, EventArgs e)
        {
            int UserId = -1;
            try
            {
                // Same parsing as classButton_Click, using the UserId attribute set on each person
                // button.
                UserId = int.Parse((sender as LinkButton).Attributes["UserId"]);
            } catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            if (UserId > -1)
            {
                // The chosen person is opened on Default.aspx through the UserId query parameter.
                Response.Redirect($"Default.aspx?UserId={UserId}");
            }
        }
    }
}
