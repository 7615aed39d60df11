/*
 * Static helpers that decide what a logged-in person may see and load attendance statuses for the
 * pages. The role rule is the same in each authorization method: an administrator or attendance
 * administrator sees everything, an attendance operator sees only folders for which
 * database.IsAuthorizedUser returns true against the Strom collection, and anyone else sees
 * nothing. GetIDStatusList keeps only the statuses flagged ShowInAPSAdministratorST, and both
 * event loaders use that list. They call stored procedures over
 * Foundation.Cfg.GARMENIXConnectionString with the page's login name, then turn each row into an
 * ACSTAEventRecord by reading column 1 as the event time and column 2 as the status id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GARMENIX400nAdministrator.Database;
using GARMENIX400nAdministrator.Core;
using GARMENIX400nDochazka.Core;
using System.Data.SqlClient;

namespace VeltaTo
{
    /// <summary>
    /// Class containing functionalities of this application
    /// </summary>
    public class App
    {
        /// <summary>
        /// Method returns whether user can view data of displayed user
        /// </summary>
        /// <param name="DisplayedUserId">Id of displayed user</param>
        /// <param name="LoggedUserId">Id of logged user</param>
        /// <param name="database">APS Administrator database - must not be null</param>
        /// <returns></returns>
        public static bool AuthorizedToViewUserData(int DisplayedUserId, int LoggedUserId, IDDatabase database)
        {
            // Any exception while loading or checking, such as an unknown id, ends in false, so a
            // failure denies access instead of reaching the caller.
            try
            {
                IDFolderCollection Strom = database.LoadIDStromCollection();
                IDPerson LoggedPerson = database.LoadIDPersonShort(LoggedUserId);
                // Each person taken from LoadIDPersonShort is passed to LoadIDPerson before any
                // role test, and the role checks below read that same object.
                database.LoadIDPerson(LoggedPerson);
                IDPerson DisplayedPerson = database.LoadIDPersonShort(DisplayedUserId);
                database.LoadIDPerson(DisplayedPerson);
                // For the two administrator roles the displayed person is loaded but never
                // consulted.
                if (LoggedPerson.IsAdministrator() || LoggedPerson.IsAttendanceAdministrator())
                {
                    return true;
                } else
                {
                    if (LoggedPerson.IsAttendanceOperator())
                    {
                        // An operator is judged by the folder of the displayed person
                        // (DisplayedPerson.IdFolder), not by the person id.
                        return database.IsAuthorizedUser(LoggedPerson.Id, DisplayedPerson.IdFolder, Strom);
                    } else
                    {
                        return false;
                    }
                }
            } catch
            {
                return false;
            }
        }

        /// <summary>
        /// Method returns list of classes which thelogged user can see
        /// </summary>
        /// <param name="LoggedUserId">Identification of loged user</param>
        /// <param name="database">APS Administrator database</param>
        /// <returns>List of classes which can be viewed by user</returns>
        public static List<IDFolder> GetClassesList(int LoggedUserId, IDDatabase database)
        {
            // Unlike the authorization methods, exceptions here reach the caller instead of
            // becoming an empty result.
            try
            {
                List<IDFolder> Classes = new List<IDFolder>();
                IDPerson LoggedPerson = database.LoadIDPersonShort(LoggedUserId);
                database.LoadIDPerson(LoggedPerson);
                // A person with none of the three roles gets an empty list, which the Classes page
                // reports as no classes to view.
                if (LoggedPerson.IsAdministrator() || LoggedPerson.IsAttendanceAdministrator() || LoggedPerson.IsAttendanceOperator())
                {
                    IDFolderCollection Strom = database.LoadIDStromCollection();
                    foreach (IDFolder f in Strom)
                    {
                        Classes.Add(f);
                    }
                    // Only an operator without either administrator role is filtered.
                    if (!LoggedPerson.IsAdministrator() && !LoggedPerson.IsAttendanceAdministrator())
                    {
                        // Walking backward lets RemoveAt(i) run without skipping entries: with
                        // three classes, removing index 2 and then 1 leaves index 0 in place and
                        // still visited.
                        for (int i = Classes.Count - 1; i >=0; i--)
                        {
                            if (!database.IsAuthorizedUser(LoggedPerson.Id, Classes[i].Id, Strom))
                            {
                                Classes.RemoveAt(i);
                            }
                        }
                    }
                }
                // The result is ordered by Name whatever the role, so the page lists classes
                // alphabetically.
                Classes = Classes.OrderBy(x => x.Name).ToList();
                return Classes;
            } catch
            {
                throw;
            }
        }

        /// <summary>
        /// Method returns the list of IDStatuses configured to be shown.
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public static List<IDStatus> GetIDStatusList(IDDatabase database)
        {
            List<IDStatus> list = new List<IDStatus>();
            try
            {
                // Cast<IDStatus> keeps the collection's order, and the filter below keeps that
                // order too.
                List<IDStatus> allStatuses = database.LoadIDStatusCollection().Cast<IDStatus>().ToList();
                foreach (IDStatus status in allStatuses)
                {
                    // A status without this flag never enters the list, so any row carrying its id
                    // ends up with a null Status in the loaders below.
                    if (status.ShowInAPSAdministratorST)
                    {
                        list.Add(status);
                    }
                }
            } catch
            {
                throw;
            }
            return list;
        }
        /// <summary>
        /// Method returns whether logged user is able to view selected class
        /// </summary>
        /// <param name="LoggedUserId"></param>
        /// <param name="ClassId"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        public static bool AuthorizedToViewClass(int LoggedUserId, int ClassId, IDDatabase database)
        {
            try
            {
                IDPerson LoggedPerson = database.LoadIDPersonShort(LoggedUserId);
                database.LoadIDPerson(LoggedPerson);
                // Same role rule as AuthorizedToViewUserData, but the class id is checked directly
                // instead of a person's folder.
                if (LoggedPerson.IsAdministrator() || LoggedPerson.IsAttendanceAdministrator())
                {
                    return true;
                } else
                {
                    // Strom is loaded only when the person is not an administrator.
                    IDFolderCollection Strom = database.LoadIDStromCollection();
                    if (LoggedPerson.IsAttendanceOperator())
                    {
                        return database.IsAuthorizedUser(LoggedPerson.Id, ClassId, Strom);
                    } else
                    {
                        return false;
                    }
                }
            } catch
            {
                return false;
            }
        }
        /// <summary>
        /// Method returns list of last TA statuses of users in selected class separated into groups according to selected statuses.
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="database"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static List<ACSTAEventRecord> ClassStatusList(int classId, IDDatabase database, System.Web.UI.Page page)
        {
            List<ACSTAEventRecord> list = new List<ACSTAEventRecord>();
            // The statuses, class and persons are loaded outside the try block, so their failures
            // also reach the caller.
            List<IDStatus> statuses = GetIDStatusList(database);
            IDFolder folder = database.LoadIDStromItem(classId);
            List<IDPerson> persons = database.LoadIDPersonCollection(folder).Cast<IDPerson>().ToList();
            // Persons are sorted by Family and then Name, and the returned records keep this
            // order.
            persons = persons.OrderBy(p => p.Family).ThenBy(p => p.Name).ToList();
            try
            {
                // One connection and one command serve the whole class, with one stored-procedure
                // call per person.
                using (SqlConnection connection = new SqlConnection(Foundation.Cfg.GARMENIXConnectionString))
                {
                    connection.Open();
                    SqlCommand cmd = connection.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "GetLastSTStatus";
                    // @IDOsoba is added once and its value is replaced in the loop, and
                    // @LoginJmeno carries the authenticated login name of the requesting page.
                    cmd.Parameters.AddWithValue("@IDOsoba", null);
                    cmd.Parameters.AddWithValue("@LoginJmeno", page.User.Identity.Name);
                    foreach (IDPerson person in persons)
                    {
                        cmd.Parameters["@IDOsoba"].Value = person.Id;
                        SqlDataReader reader = cmd.ExecuteReader();
                        ACSTAEventRecord record = new ACSTAEventRecord();
                        record.Person = person;
                        // Only the first row is read. With no row the record keeps its Person, but
                        // Event and Status stay null, and the page shows "---".
                        if (reader.Read())
                        {
                            // Only the time from column 1 is taken, and the other constructor
                            // arguments are zeros, an empty string and DateTime.MinValue; the page
                            // reads only EventDateTime.
                            record.Event = new IDEvent(reader.GetDateTime(1), 0, 0, 0, 0, 0, String.Empty, DateTime.MinValue);
                            // A status id from column 2 that is not among the shown statuses
                            // leaves Status null, so the page renders that person as if no event
                            // existed.
                            if (statuses.Find(s => s.Id == reader.GetInt32(2)) != null)
                            {
                                record.Status = statuses.Find(s => s.Id == reader.GetInt32(2));
                            }
                        }
                        // Closing the reader before the next ExecuteReader is needed because a
                        // SqlConnection allows only one open reader at a time by default.
                        reader.Close();
                        // Every person gets a record, so the list length equals the number of
                        // persons in the folder.
                        list.Add(record);
                    }
                    cmd.Parameters.Clear();
                    connection.Close();
                }
            }
            catch
            {
                throw;
            }
            return list;
        }
        /// <summary>
        /// Method returns list of TA statuses for selected user and month with assigned attributes - event, status, person
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="month"></param>
        /// <param name="year"></param>
        /// <param name="database"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static List<ACSTAEventRecord> GetMonthTAEvents(int userId, int month, int year, IDDatabase database, System.Web.UI.Page page)
        {
            List<ACSTAEventRecord> list = new List<ACSTAEventRecord>();
            try
            {
                List<IDStatus> statuses = GetIDStatusList(database);
                // Only the short form of the person is loaded here, and it is attached to every
                // record.
                IDPerson person = database.LoadIDPersonShort(userId);
                using (SqlConnection connection = new SqlConnection(Foundation.Cfg.GARMENIXConnectionString))
                {
                    connection.Open();
                    SqlCommand cmd = connection.CreateCommand();
                    cmd.CommandText = "GetMonthSTStatuses";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The range starts on day 1 of the month and ends on day 1 of the next; for
                    // month 12 of year Y, AddMonths gives 1 January of Y+1. An invalid month makes
                    // the DateTime constructor throw.
                    DateTime from = new DateTime(year, month, 1);
                    DateTime to = from.AddMonths(1);
                    cmd.Parameters.AddWithValue("@IDOsoba", person.Id);
                    cmd.Parameters.AddWithValue("@LoginJmeno", page.User.Identity.Name);
                    cmd.Parameters.AddWithValue("@From", from);
                    cmd.Parameters.AddWithValue("@To", to);
                    SqlDataReader reader = cmd.ExecuteReader();
                    // Every returned row becomes one record, in the order the procedure yields
                    // them, with Status null when the id is not shown.
                    while (reader.Read())
                    {
                        ACSTAEventRecord record = new ACSTAEventRecord();
                        record.Person = person;
                        record.Event = new IDEvent(reader.GetDateTime(1), 0, 0, 0, 0, 0, String.Empty, DateTime.MinValue);
                        if (statuses.Find(s => s.Id == reader.GetInt32(2)) != null)
                        {
                            record.Status = statuses.Find(s => s.Id == reader.GetInt32(2));
                        }
                        list.Add(record);
                    }
                    reader.Close();
                    cmd.Parameters.Clear();
                    connection.Close();
                }
            }
            catch
            {
                throw;
            }
            return list;
        }
    }
}
