/*
 * Calls the site's access and settings code directly in the test process, with no HTTP between,
 * against the sample database. The permission tests pass person and folder ids straight to App
 * methods. ClassStatusList and the settings page first need Site.RequestBy to make someone the
 * current request's user. Submit builds a UserSetting page by reflection, filling its private text
 * boxes and message labels, then invokes its click handler; Field reads those labels back
 * afterwards. The one test that saves new credentials restores the seller's row in a finally
 * block, so later logins still work.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using GARMENIX400nAdministrator.Database;
using Xunit;

namespace VeltaTo.Tests
{
    /// <summary>The jobs that the licence check stops on the site, from the code that runs after the check.</summary>
    public class BehindLicenceTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own IDDatabase
        /// over the sample database.
        /// </summary>
        private readonly IDDatabase _database = new IDDatabase(Foundation.Cfg.GARMENIXConnectionString, false);

        /// <summary>
        /// Each row gives the displayed person's id first and the logged-in person's id second. The
        /// trailing comments describe the logged-in person's role in the sample data.
        /// </summary>
        [Theory]
        [InlineData(6, 1, true)]   // administrator
        [InlineData(5, 2, true)]   // attendance administrator
        [InlineData(4, 3, true)]   // operator, person in a sub-folder of the granted folder
        [InlineData(5, 3, false)]  // operator, person in a sibling folder
        [InlineData(6, 4, false)]  // plain employee
        [InlineData(99, 1, false)] // unknown person
        public void AuthorizedToViewUserDataFollowsRolesAndGrants(int displayed, int logged, bool expected)
        {
            Assert.Equal(expected, App.AuthorizedToViewUserData(displayed, logged, _database));
        }

        /// <summary>
        /// Folder names are joined by commas in the order returned, so the expected strings fix the
        /// order too. Person 4 expects an empty list, which String.Join turns into an empty string.
        /// </summary>
        [Theory]
        [InlineData(1, "Administration,Assembly,Company,Production,Sales")]
        [InlineData(3, "Assembly,Production")]
        [InlineData(4, "")]
        public void ClassesListHoldsTheReachableFoldersByName(int logged, string expected)
        {
            Assert.Equal(expected, String.Join(",", App.GetClassesList(logged, _database).Select(f => f.Name)));
        }

        /// <summary>
        /// Here the logged-in person comes first and the folder second, the reverse order of the
        /// user-data test above.
        /// </summary>
        [Theory]
        [InlineData(2, 5, true)]
        [InlineData(3, 4, true)]
        [InlineData(3, 5, false)]
        [InlineData(4, 4, false)]
        public void AuthorizedToViewClassFollowsRolesAndGrants(int logged, int folder, bool expected)
        {
            Assert.Equal(expected, App.AuthorizedToViewClass(logged, folder, _database));
        }

        [Fact]
        public void ClassStatusListOrdersMembersAndKeepsOnlyShownStatuses()
        {
            // Sets the operator as the user of HttpContext.Current before the listing is built; a
            // bare Page is enough as the third argument.
            Site.RequestBy("operator");
            var production = App.ClassStatusList(3, _database, new Page());
            Assert.Equal("Adamec Olga,Bila Anna,Blaha Ivo", String.Join(",", production.Select(r => r.Person.ToString())));
            // Members are expected in name order. The first has no status, and the second carries
            // a Lunch status together with the time of its event.
            Assert.Null(production[0].Status);
            Assert.Equal("Lunch", production[1].Status.Name);
            Assert.Equal(new DateTime(2026, 12, 1, 11, 0, 0), production[1].Event.EventDateTime);

            // Folder 5 holds one member whose event is kept while its status is expected to be
            // null. This checks that a status that is not shown is dropped without losing the
            // event.
            var sales = App.ClassStatusList(5, _database, new Page());
            Assert.NotNull(sales.Single().Event);
            Assert.Null(sales.Single().Status);
        }

        [Fact]
        public void SettingSavesLoginNameAndPasswordForTheNextLogin()
        {
            // Changes login name and password in one submit, with both retype boxes matching the
            // new entries.
            UserSetting page = Submit("seller123", "seller2026", "seller2026", "newpass1", "newpass1");
            try
            {
                Assert.Equal("New login name saved", Field<MySmall>(page, "lblRetypeLoginNameError").Text);
                Assert.Equal("New password saved", Field<MySmall>(page, "lblRetypePasswordError").Text);
                // Logging in over HTTP with the new pair proves the change reached the database,
                // not just the labels.
                Site.LoggedIn("seller2026", "newpass1");
            }
            finally
            {
                // Puts the seller's original login name and password back even when an assertion
                // fails, since other tests log in with them.
                Site.Execute("update Osoby set LoginJmeno = @LoginJmeno, LoginHeslo = @LoginHeslo where IDOsoba = @IDOsoba", "@LoginJmeno", "seller", "@LoginHeslo", "seller123", "@IDOsoba", 5);
            }
        }

        /// <summary>
        /// Each row names the label expected to hold the message. The first row is refused on the
        /// current password, although its new login names match the ones the saving test accepts.
        /// </summary>
        [Theory]
        [InlineData("wrong", "seller2026", "seller2026", "", "", "lblCurrentPasswordError", "Entered password is not valid")]
        [InlineData("seller123", "seller2026", "seller2027", "", "", "lblRetypeLoginNameError", "Entered login names mismatch")]
        [InlineData("seller123", "sell", "sell", "", "", "lblRetypeLoginNameError", "Entered login name is too short")]
        [InlineData("seller123", "ADMIN", "ADMIN", "", "", "lblRetypeLoginNameError", "Entered login name is already used")]
        [InlineData("seller123", "", "", "newpass1", "newpass2", "lblRetypePasswordError", "Entered passwords mismatch")]
        [InlineData("seller123", "", "", "pass", "pass", "lblRetypePasswordError", "Entered password is too short")]
        public void SettingRefusesWrongEntries(string current, string login, string retypeLogin, string password, string retypePassword, string label, string message)
        {
            UserSetting page = Submit(current, login, retypeLogin, password, retypePassword);
            Assert.Equal(message, Field<MySmall>(page, label).Text);
            Assert.Equal("error", Field<MySmall>(page, label).CssClass);
            // A login with the new name and the old password must not redirect, which shows that a
            // refused entry left the seller's login name unchanged.
            Assert.Null(new Site().LogIn("seller2026", "seller123").Location);
        }

        /// <summary>Save clicked by the seller on a page whose text boxes hold the given entries.</summary>
        private static UserSetting Submit(string current, string login, string retypeLogin, string password, string retypePassword)
        {
            // Makes the seller the request's user, because the handler runs outside a real
            // request.
            Site.RequestBy("seller");
            UserSetting page = new UserSetting();
            string[] boxes = { "tbCurrentPassword", "tbLoginName", "tbRetypeLoginName", "tbPassword", "tbRetypePassword" };
            string[] texts = { current, login, retypeLogin, password, retypePassword };
            for (int i = 0; i < boxes.Length; i++)
            {
                // The boxes are private instance fields, so each is replaced by a fresh TextBox
                // holding its entry. A misspelt name would make GetField return null and SetValue
                // throw.
                typeof(UserSetting).GetField(boxes[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, new TextBox { Text = texts[i] });
            }
            foreach (string label in new[] { "lblCurrentPasswordError", "lblRetypeLoginNameError", "lblRetypePasswordError" })
            {
                // Fresh labels give the handler somewhere to write its messages; the tests read
                // their Text and CssClass back through Field.
                typeof(UserSetting).GetField(label, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, new MySmall());
            }
            // Invokes the private click handler with the page as sender, as a postback of the Save
            // button would.
            typeof(UserSetting).GetMethod("submitBtn_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { page, EventArgs.Empty });
            return page;
        }

        private static T Field<T>(UserSetting page, string name)
        {
            // Reads a private field by name and casts it; a wrong T throws InvalidCastException.
            return (T)typeof(UserSetting).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }
    }
}
