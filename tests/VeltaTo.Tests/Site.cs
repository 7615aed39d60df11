/*
 * Gives the tests two ways into the site: Site instances act as a browser over HTTP, and the
 * static members work on the sample database and on an in-process HttpContext. Get and PostBack
 * both go through Send, which stores the last response and body. PostBack reads view state, event
 * validation and the form action out of that last body, so a page must be fetched before posting
 * to it. Each instance keeps one HttpClient whose cookie container holds the login cookie across
 * its calls. The assembly attribute turns off parallel runs, since tests change shared database
 * rows and HttpContext.Current.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeltaTo.Tests
{
    /// <summary>A browser of the running site (host/start), and the sample database behind it.</summary>
    public class Site
    {
        /// <summary>
        /// SITE_URL overrides the address; it must end with a slash, because page paths are
        /// appended to it directly.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/";

        /// <summary>
        /// System.Web, once used, reads the settings from Web.config of the application folder, as under Mono's
        /// ASP.NET host: the test folder holds a copy of the site's Web.config.
        /// </summary>
        static Site()
        {
            // A domain created by PageTests sets its own application path first, so the path is
            // only defaulted here when absent.
            if (AppDomain.CurrentDomain.GetData(".appPath") == null)
            {
                AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            }
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }
        /// <summary>
        /// Redirects are not followed, so tests can read each Location header; the cookie container
        /// keeps the authentication cookie between requests.
        /// </summary>
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

        public HttpResponseMessage Response { get; private set; }
        public string Body { get; private set; }
        /// <summary>
        /// Null when the last response had no Location header, which tests read as no redirect.
        /// </summary>
        public string Location { get { return Response.Headers.Location == null ? null : Response.Headers.Location.ToString(); } }

        public static Site LoggedIn(string login, string password)
        {
            Site site = new Site();
            site.LogIn(login, password);
            // Fails the test at once when the login does not redirect to Default.aspx.
            Assert.EndsWith("Default.aspx", site.Location);
            return site;
        }

        public Site LogIn(string login, string password)
        {
            // Fetching the login page first gives PostBack the hidden fields and form action it
            // needs.
            Get("Login.aspx");
            return PostBack("loginBtn", new Dictionary<string, string> { { "tbLoginName", login }, { "tbPassword", password } });
        }

        public Site Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, Url + path));
        }

        /// <summary>Posts the page shown last back, as its LinkButton target would.</summary>
        public Site PostBack(string target, Dictionary<string, string> fields)
        {
            // The event target names the clicked control as the __doPostBack script would; the
            // argument is sent empty.
            Dictionary<string, string> form = new Dictionary<string, string>(fields) { { "__EVENTTARGET", target }, { "__EVENTARGUMENT", "" } };
            // The pattern expects name, id and value in that order, so a page rendering these
            // hidden fields otherwise would be posted without them.
            foreach (Match hidden in Regex.Matches(Body, "name=\"(__VIEWSTATE|__EVENTVALIDATION)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
            }
            // The action is HTML-decoded and resolved against the last request's URL, so relative
            // actions with query strings work.
            string action = HttpUtility.HtmlDecode(Regex.Match(Body, "<form method=\"post\" action=\"([^\"]*)\"").Groups[1].Value);
            return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(Response.RequestMessage.RequestUri, action)) { Content = new FormUrlEncodedContent(form) });
        }

        private Site Send(HttpRequestMessage request)
        {
            // Waits synchronously for the response and its body, then returns this instance so
            // calls can be chained.
            Response = _client.SendAsync(request).Result;
            Body = Response.Content.ReadAsStringAsync().Result;
            return this;
        }

        /// <summary>Runs a statement on the sample database (name, value pairs as parameters).</summary>
        public static void Execute(string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(Foundation.Cfg.GARMENIXConnectionString))
            using (SqlCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                // Parameters arrive as name, value pairs, and a null value is sent as
                // DBNull.Value, as SQL parameters need.
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Makes the login name the user of the current request, as forms authentication does.</summary>
        public static void RequestBy(string login)
        {
            // Builds a fresh context for a Default.aspx request whose output goes to an in-memory
            // writer, replacing any earlier context.
            HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", Url + "Default.aspx", ""), new HttpResponse(new StringWriter()));
            // A principal with no roles, carrying only the login name as the identity name.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(login), new string[0]);
        }
    }
}
