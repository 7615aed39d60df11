/*
 * Drives the running site over HTTP through Site, judging redirects by their Location header and
 * pages by their body text. Most tests start from a logged-in Site whose cookie container carries
 * the session across requests. Tests that change the sample database restore the changed row in a
 * finally block, so the data other tests rely on comes back even after a failed assertion. The
 * unreachable-server test instead runs Info.Redirect in a separate application domain with a
 * rewritten Web.config. Redirection is the object that crosses into that domain to do it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using Xunit;

namespace VeltaTo.Tests
{
    /// <summary>The jobs as a browser meets them, over HTTP on the running site.</summary>
    public class PageTests
    {
        [Fact]
        public void LogInSendsToDefaultAndAnonymousUsersToLogin()
        {
            // An anonymous request is redirected rather than served, so its Location names the
            // login page.
            Assert.Contains("Login.aspx", new Site().Get("Default.aspx").Location);
            Assert.Contains("CERNY Tomas", Site.LoggedIn("employee", "employee1").Get("Default.aspx").Body);
        }

        /// <summary>
        /// Covers a wrong password, two persons flagged in the sample data, and empty fields; each
        /// must stay on the login page.
        /// </summary>
        [Theory]
        [InlineData("employee", "wrong")]
        [InlineData("blocked", "blocked1")]
        [InlineData("deleted", "deleted1")]
        [InlineData("", "")]
        public void LogInRefusesWrongPasswordsAndFlaggedPersons(string login, string password)
        {
            Site site = new Site().LogIn(login, password);
            // A failed login gives no redirect, so Location is null and the returned page carries
            // the error.
            Assert.Null(site.Location);
            Assert.Contains("Invalid login name or password", site.Body);
        }

        [Fact]
        public void LogOutAsksForTheLoginAgain()
        {
            Site site = Site.LoggedIn("employee", "employee1").Get("Logout.aspx");
            // After logout, the same cookie container no longer opens Default.aspx.
            Assert.Contains("Login.aspx", site.Get("Default.aspx").Location);
        }

        [Fact]
        public void MonthShowsOnlyTheFirstShownRecordAndTheLicenceText()
        {
            // Month and Year in the query pick the month shown. One recorded time must appear and
            // two others must not, together with the demo notice.
            string body = Site.LoggedIn("employee", "employee1").Get("Default.aspx?Month=11&Year=2026").Body;
            Assert.Contains("CERNY Tomas (Assembly)", body);
            Assert.Contains("November 2026", body);
            Assert.Contains("taStyle1", body);
            Assert.Contains("07:58:12", body);
            Assert.DoesNotContain("06:45:00", body);
            Assert.DoesNotContain("11:30:00", body);
            Assert.Contains("The application runs in demo mode", body);
        }

        [Fact]
        public void MonthFallsBackToTodayAndSaysWhenEmpty()
        {
            Site site = Site.LoggedIn("employee", "employee1");
            DateTime now = DateTime.Now;
            // Month 13 is out of range, so the page is expected to fall back to the current month.
            // Its name is built with the en-US month names to match the page text.
            Assert.Contains(CultureInfo.GetCultureInfo("en-US").DateTimeFormat.GetMonthName(now.Month) + " " + now.Year, site.Get("Default.aspx?Month=13&Year=1999").Body);
            // A month with no records gives a notice instead of a table.
            Assert.Contains("No data to display for selected month", site.Get("Default.aspx?Month=1&Year=2026").Body);
        }

        [Fact]
        public void MonthOfALoginNameChangedElsewhereSendsToLogout()
        {
            Site site = Site.LoggedIn("employee", "employee1");
            // Renames the logged-in person's login name outside the session; the next page request
            // should send the browser to Logout.aspx instead of showing data.
            Site.Execute("update Osoby set LoginJmeno = @LoginJmeno where IDOsoba = @IDOsoba", "@LoginJmeno", "employee2", "@IDOsoba", 4);
            try
            {
                Assert.EndsWith("Logout.aspx", site.Get("Default.aspx").Location);
            }
            finally
            {
                // Restores the login name other tests use, even when the assertion fails.
                Site.Execute("update Osoby set LoginJmeno = @LoginJmeno where IDOsoba = @IDOsoba", "@LoginJmeno", "employee", "@IDOsoba", 4);
            }
        }

        [Fact]
        public void NextMovesFromDecemberToJanuaryOfTheNextYear()
        {
            Site site = Site.LoggedIn("employee", "employee1").Get("Default.aspx?Month=12&Year=2026");
            // Finds the control id of the link marked Action="next" in its rendered postback
            // script, so the test does not depend on generated ids. The quotes around the id
            // appear HTML-encoded as &#39;.
            string next = System.Text.RegularExpressions.Regex.Match(site.Body, "Action=\"next\" href=\"javascript:__doPostBack\\(&#39;(\\w+)&#39;").Groups[1].Value;
            // Posting back that link from December should redirect to January of the following
            // year for the same person.
            Assert.EndsWith("Default.aspx?UserId=4&Month=1&Year=2027", site.PostBack(next, new Dictionary<string, string>()).Location);
        }

        [Fact]
        public void AnotherUsersMonthIsRefusedWithoutLicences()
        {
            // Another person's month is refused even for the administrator login, as the site runs
            // without licences.
            Assert.Contains("You are not authorized to view selected user's data", Site.LoggedIn("admin", "admin123").Get("Default.aspx?UserId=4").Body);
        }

        [Theory]
        [InlineData("Classes.aspx")]
        [InlineData("Classes.aspx?ClassId=3")]
        [InlineData("UserSetting.aspx")]
        public void LicensedPagesSendBackToDefault(string page)
        {
            // Each licensed page sends the administrator back to Default.aspx instead of
            // rendering.
            Assert.EndsWith("Default.aspx", Site.LoggedIn("admin", "admin123").Get(page).Location);
        }

        [Fact]
        public void StatusColoursAreServedAsCss()
        {
            Site site = Site.LoggedIn("employee", "employee1").Get("TAStyle.aspx");
            // The page must be served as text/css so that browsers apply it as a stylesheet.
            Assert.Equal("text/css", site.Response.Content.Headers.ContentType.MediaType);
            // Each shown status gets a taStyle class with its own colours, and a taStyleUnknown
            // fallback is expected as well. Status 4 is expected to have no rule.
            Assert.Contains(".panel.taStyle1 { color:#FFFFFF; background:#43AC6A; }", site.Body);
            Assert.Contains(".panel.taStyleUnknown", site.Body);
            Assert.DoesNotContain("taStyle4", site.Body);
        }

        [Fact]
        public void InfoShowsTheMessageAndGoesToALocalTarget()
        {
            // Info.aspx takes its title, text, type, target and timeout from the query string and
            // needs no login.
            string body = new Site().Get("Info.aspx?Timeout=5&TargetUrl=Login.aspx&Title=Saved&Text=All%20done&Type=Information").Body;
            Assert.Contains("<h4>Saved</h4>", body);
            Assert.Contains("All done", body);
            // The timeout is given in seconds and written into the script in milliseconds: 5
            // becomes 5000.
            Assert.Contains("window.location.href = \"Login.aspx\"; }, 5000);", body);
        }

        /// <summary>
        /// An absolute URL, a protocol-relative one and an empty value are each expected to be
        /// replaced by Default.aspx.
        /// </summary>
        [Theory]
        [InlineData("http://example.com/")]
        [InlineData("//example.com/")]
        [InlineData("")]
        public void InfoSendsForeignOrMissingTargetsToDefault(string target)
        {
            // The target is URL-encoded so that its slashes and colon reach the page as one query
            // value.
            Assert.Contains("Default.aspx", new Site().Get("Info.aspx?Timeout=5&Title=T&Text=X&Type=Information&TargetUrl=" + HttpUtility.UrlEncode(target)).Location);
        }

        [Fact]
        public void LowDatabaseVersionLeadsToInfo()
        {
            // Stores a database version one below the required 73; even Login.aspx should then
            // redirect to Info.aspx.
            Site.Execute("update Verze set Hodnota = @Hodnota where Nazev = @Nazev", "@Hodnota", 72, "@Nazev", "Databaze");
            try
            {
                Site site = new Site().Get("Login.aspx");
                Assert.Contains("Type=LowDBVersion", site.Location);
                // The Location is absolute, so the part from Info.aspx on is cut out and requested
                // again relative to Site.Url.
                Assert.Contains("less than required (73)", site.Get(site.Location.Substring(site.Location.IndexOf("Info.aspx"))).Body);
            }
            finally
            {
                // Restores the required version so the site works again for later tests.
                Site.Execute("update Verze set Hodnota = @Hodnota where Nazev = @Nazev", "@Hodnota", 73, "@Nazev", "Databaze");
            }
        }

        [Fact]
        public void UnrecordedServerVersionLeadsToInfo()
        {
            Site site = Site.LoggedIn("employee", "employee1");
            // Clears the recorded server version after login; the next page should redirect with a
            // message about a lower server program version.
            Site.Execute("update Verze set Hodnota = null where Nazev = @Nazev", "@Nazev", "Server");
            try
            {
                // The message travels URL-encoded in the redirect's query, so it is decoded before
                // the search.
                Assert.Contains("Server program version is lower", WebUtility.UrlDecode(site.Get("Default.aspx").Location));
            }
            finally
            {
                // Restores a recorded server version so that later requests are not redirected.
                Site.Execute("update Verze set Hodnota = @Hodnota where Nazev = @Nazev", "@Hodnota", 20310, "@Nazev", "Server");
            }
        }

        [Fact]
        public void TextsAndMenuComeFromTheTranslationTable()
        {
            // Changes one translated menu text, so the page can be shown to take its texts from
            // the table rather than from fixed strings.
            Site.Execute("update Preklady set Text = @Text where Formular = @Formular and Klic = @Klic", "@Text", "Person", "@Formular", "Menu", "@Klic", "User");
            try
            {
                string body = Site.LoggedIn("employee", "employee1").Get("Default.aspx").Body;
                // The header shows the user's name as stored next to a sign-out link, and the
                // changed text appears as a title attribute.
                Assert.Contains("<span class=\"user\">Cerny Tomas</span> <a href=\"Logout.aspx\">sign out</a>", body);
                Assert.Contains("title=\"Person\"", body);
                // Links to Classes, the settings page and logout must all be rendered in the menu.
                foreach (string item in new[] { "Classes.aspx", "UserSetting.aspx", "Logout.aspx\" title=\"Log out\"" })
                {
                    Assert.Contains(item, body);
                }
            }
            finally
            {
                Site.Execute("update Preklady set Text = @Text where Formular = @Formular and Klic = @Klic", "@Text", "User", "@Formular", "Menu", "@Klic", "User");
            }
        }

        /// <summary>Runs Info.Redirect in an application domain whose connection string names a port nothing listens on.</summary>
        [Fact]
        public void UnreachableSqlServerLeadsToInfoWithoutTheDatabase()
        {
            // The rewritten Web.config goes into a temporary folder, which the new domain uses as
            // its application path.
            string folder = Path.Combine(Path.GetTempPath(), "veltato-unreachable");
            Directory.CreateDirectory(folder);
            // Only the port after the loopback address in the connection string is replaced, so
            // every other setting stays as in the test configuration.
            File.WriteAllText(Path.Combine(folder, "Web.config"), System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), @"127\.0\.0\.1,\d+", "127.0.0.1,9"));
            // The new domain loads the same test assemblies from the current base directory but
            // reads its settings from the rewritten file.
            AppDomain domain = AppDomain.CreateDomain("unreachable", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(folder, "Web.config") });
            // Set before anything runs in that domain, so Site's static constructor there finds a
            // value and keeps it instead of the base directory.
            domain.SetData(".appPath", folder + Path.DirectorySeparatorChar);
            try
            {
                // Redirection is created inside the new domain and called through a proxy, so the
                // connection failure happens there and only the redirect target string comes back.
                string location = ((Redirection)domain.CreateInstanceAndUnwrap(typeof(Redirection).Assembly.FullName, typeof(Redirection).FullName)).ErrorTarget();
                Assert.Contains("Type=SQLError", location);
                // The returned location is then requested on the running site, whose Info page is
                // expected to show the connection error for Type=SQLError.
                Assert.Contains("Cannot connect to specified SQL Server", new Site().Get(location).Body);
            }
            finally
            {
                // Unloading the domain releases what was loaded into it, even when an assertion
                // fails.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Deriving from MarshalByRefObject lets calls from the test domain reach the instance that
        /// lives in the other domain.
        /// </summary>
        public class Redirection : MarshalByRefObject
        {
            public string ErrorTarget()
            {
                Site.RequestBy("employee");
                try
                {
                    Info.Redirect(HttpContext.Current.Response, 10, "Default.aspx", "failed", Info.InfoTypes.Error);
                }
                catch (ThreadAbortException)
                {
                    // ASP.NET redirects can end the thread with ThreadAbortException; ResetAbort
                    // cancels that so the location set on the response can still be returned.
                    Thread.ResetAbort();
                }
                return HttpContext.Current.Response.RedirectLocation;
            }
        }
    }
}
