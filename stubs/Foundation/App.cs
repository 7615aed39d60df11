// Stand-in for the maker's library Foundation: the logged-in user and the changes of his login name and password.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web.UI;
using GARMENIX400nAdministrator.Core;
using GARMENIX400nAdministrator.Database;

namespace Foundation
{
    public static class App
    {
        private const int MinLength = 5;

        /// <summary>Returns the person whose login name is the page's user name, or null.</summary>
        public static IDPerson GetLoggedInUserData(Page page, IDDatabase database)
        {
            string loginName = page.User == null ? null : page.User.Identity.Name;
            if (String.IsNullOrEmpty(loginName))
            {
                return null;
            }
            IDPerson person = null;
            Sql.Query(database.ConnectionString, "select IDOsoba from Osoby where LoginJmeno = @LoginJmeno",
                r => person = database.LoadIDPersonShort(r.GetInt32(0)), "@LoginJmeno", loginName);
            if (person != null)
            {
                database.LoadIDPerson(person);
            }
            return person;
        }

        /// <summary>0 the password is the person's, 1 it is not, 2 an error (in error).</summary>
        public static int VerifyCurrentPassword(string password, IDPerson person, out string error)
        {
            error = String.Empty;
            try
            {
                int found = 0;
                Sql.Query(Cfg.GARMENIXConnectionString, "select count(*) from Osoby where IDOsoba = @IDOsoba and LoginHeslo = @LoginHeslo",
                    r => found = r.GetInt32(0), "@IDOsoba", person.Id, "@LoginHeslo", Hash(password));
                return found > 0 ? 0 : 1;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 2;
            }
        }

        /// <summary>0 saved, 1 the two entries differ, 2 shorter than 5, 3 used by another person, 4 an error (in error).</summary>
        public static int SaveNewLoginName(string loginName, string retype, IDPerson person, Page page, out string error)
        {
            error = String.Empty;
            int check = CheckEntries(loginName, retype);
            if (check != 0)
            {
                return check;
            }
            try
            {
                int used = 0;
                Sql.Query(Cfg.GARMENIXConnectionString, "select count(*) from Osoby where LoginJmeno = @LoginJmeno and IDOsoba <> @IDOsoba",
                    r => used = r.GetInt32(0), "@LoginJmeno", loginName, "@IDOsoba", person.Id);
                if (used > 0)
                {
                    return 3;
                }
                Sql.Execute(Cfg.GARMENIXConnectionString, "update Osoby set LoginJmeno = @LoginJmeno where IDOsoba = @IDOsoba",
                    "@LoginJmeno", loginName, "@IDOsoba", person.Id);
                return 0;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 4;
            }
        }

        /// <summary>0 saved, 1 the two entries differ, 2 shorter than 5, 3 an error (in error).</summary>
        public static int SaveNewPassword(string password, string retype, IDPerson person, out string error)
        {
            error = String.Empty;
            int check = CheckEntries(password, retype);
            if (check != 0)
            {
                return check;
            }
            try
            {
                Sql.Execute(Cfg.GARMENIXConnectionString, "update Osoby set LoginHeslo = @LoginHeslo where IDOsoba = @IDOsoba",
                    "@LoginHeslo", Hash(password), "@IDOsoba", person.Id);
                return 0;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 3;
            }
        }

        /// <summary>0 the two entries agree and are long enough, 1 they differ, 2 shorter than 5.</summary>
        private static int CheckEntries(string value, string retype)
        {
            return value != retype ? 1 : value.Length < MinLength ? 2 : 0;
        }

        /// <summary>The password as LoginHeslo holds it: the SHA1 hash in Base64 when PasswordHashed is set.</summary>
        private static string Hash(string password)
        {
            if (!DatabaseCfg.PasswordHashed)
            {
                return password;
            }
            using (SHA1 hasher = new SHA1CryptoServiceProvider())
            {
                return Convert.ToBase64String(hasher.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }
    }
}
