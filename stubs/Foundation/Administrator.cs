// Stand-in for the maker's administration library: persons, the folder tree and its database.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Foundation;
using GARMENIX400nAdministrator.Core;
using GARMENIX400nDochazka.Core;

namespace GARMENIX400nAdministrator.Core
{
    /// <summary>A person (table Osoby); Prava holds the roles as bits.</summary>
    public class IDPerson
    {
        internal int Rights;

        public int Id { get; set; }
        public int IdFolder { get; set; }
        public string Family { get; set; }
        public string Name { get; set; }

        public bool IsAdministrator() { return (Rights & 0x01) != 0; }
        public bool IsAttendanceAdministrator() { return (Rights & 0x02) != 0; }
        public bool IsAttendanceOperator() { return (Rights & 0x04) != 0; }

        public override string ToString()
        {
            return String.Format("{0} {1}", Family, Name);
        }
    }

    /// <summary>A folder of the organisation tree (table Strom).</summary>
    public class IDFolder
    {
        internal int? IdParent;

        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class IDFolderCollection : List<IDFolder>
    {
    }
}

namespace GARMENIX400nAdministrator.Database
{
    public class IDDatabase
    {
        private const string PersonColumns = "select IDOsoba, IDStrom, Prijmeni, Jmeno, Prava from Osoby ";
        private const string FolderColumns = "select IDStrom, IDRodic, Nazev from Strom ";

        /// <summary>The second argument is taken as the callers pass it: every load opens a pooled connection of its own.</summary>
        public IDDatabase(string connectionString, bool keepConnection)
        {
            ConnectionString = connectionString;
        }

        internal string ConnectionString { get; private set; }

        public IDPerson LoggedInUser { get; set; }

        /// <summary>Checks that the server can be reached.</summary>
        public void Open()
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
            }
        }

        public IDFolderCollection LoadIDStromCollection()
        {
            IDFolderCollection folders = new IDFolderCollection();
            Sql.Query(ConnectionString, FolderColumns, r => folders.Add(ReadFolder(r)));
            return folders;
        }

        public IDFolder LoadIDStromItem(int id)
        {
            IDFolder folder = null;
            Sql.Query(ConnectionString, FolderColumns + "where IDStrom = @IDStrom", r => folder = ReadFolder(r), "@IDStrom", id);
            if (folder == null)
            {
                throw new ArgumentException(String.Format("Folder {0} does not exist.", id));
            }
            return folder;
        }

        /// <summary>A person that holds only the Id; LoadIDPerson fills the rest.</summary>
        public IDPerson LoadIDPersonShort(int id)
        {
            return new IDPerson { Id = id };
        }

        public void LoadIDPerson(IDPerson person)
        {
            bool found = false;
            Sql.Query(ConnectionString, PersonColumns + "where IDOsoba = @IDOsoba", r => found = Fill(person, r), "@IDOsoba", person.Id);
            if (!found)
            {
                throw new ArgumentException(String.Format("Person {0} does not exist.", person.Id));
            }
        }

        /// <summary>The persons whose folder is the given one.</summary>
        public List<IDPerson> LoadIDPersonCollection(IDFolder folder)
        {
            List<IDPerson> persons = new List<IDPerson>();
            Sql.Query(ConnectionString, PersonColumns + "where IDStrom = @IDStrom", r =>
            {
                IDPerson person = new IDPerson();
                Fill(person, r);
                persons.Add(person);
            }, "@IDStrom", folder.Id);
            return persons;
        }

        public int GetPersonsCount(IDFolder folder)
        {
            int count = 0;
            Sql.Query(ConnectionString, "select count(*) from Osoby where IDStrom = @IDStrom", r => count = r.GetInt32(0), "@IDStrom", folder.Id);
            return count;
        }

        /// <summary>Whether the folder, or a folder above it in the tree, is granted to the operator (table OperatoriStrom).</summary>
        public bool IsAuthorizedUser(int personId, int folderId, IDFolderCollection tree)
        {
            HashSet<int> granted = new HashSet<int>();
            Sql.Query(ConnectionString, "select IDStrom from OperatoriStrom where IDOsoba = @IDOsoba", r => granted.Add(r.GetInt32(0)), "@IDOsoba", personId);
            HashSet<int> seen = new HashSet<int>();
            int? id = folderId;
            while (id.HasValue && seen.Add(id.Value))
            {
                if (granted.Contains(id.Value))
                {
                    return true;
                }
                IDFolder folder = tree.Find(f => f.Id == id.Value);
                id = folder == null ? null : folder.IdParent;
            }
            return false;
        }

        public List<IDStatus> LoadIDStatusCollection()
        {
            List<IDStatus> statuses = new List<IDStatus>();
            Sql.Query(ConnectionString, "select IDStatus, Nazev, BarvaTextu, BarvaPozadi, ZobrazitST from Statusy", r => statuses.Add(
                new IDStatus(r.GetInt32(0), r.GetString(1), r.GetString(2), r.GetString(3))
                {
                    ShowInAPSAdministratorST = r.GetInt32(4) != 0
                }));
            return statuses;
        }

        private static IDFolder ReadFolder(SqlDataReader r)
        {
            return new IDFolder { Id = r.GetInt32(0), IdParent = r.IsDBNull(1) ? (int?)null : r.GetInt32(1), Name = r.GetString(2) };
        }

        private static bool Fill(IDPerson person, SqlDataReader r)
        {
            person.Id = r.GetInt32(0);
            person.IdFolder = r.GetInt32(1);
            person.Family = r.GetString(2);
            person.Name = r.GetString(3);
            person.Rights = r.GetInt32(4);
            return true;
        }
    }
}
