using System.Web;
using GARMENIX400nDochazka.Core;
using GARMENIX400nAdministrator.Core;

namespace VeltaTo
{
    /// <summary>
    /// Class representing actual event, status, person for given class.
    /// </summary>
    public class ACSTAEventRecord
    {
        /// <summary>
        /// Create empty event record.
        /// </summary>
        public ACSTAEventRecord() { }
        /// <summary>
        /// Create event record with supplied values.
        /// </summary>
        /// <param name="myEvent"></param>
        /// <param name="status"></param>
        /// <param name="person"></param>
        public ACSTAEventRecord(IDEvent myEvent, IDStatus status, IDPerson person)
        {
            // The constructor stores the three references as given and checks none of them, so any
            // may be null.
            _event = myEvent;
            _status = status;
            _person = person;
        }

        #region Private fields

        /// <summary>
        /// Event for specified user
        /// </summary>
        private IDEvent _event;
        /// <summary>
        /// Status, which TA Server reported for given user on given event.
        /// </summary>
        private IDStatus _status;
        /// <summary>
        /// Person who is member of the user class.
        /// </summary>
        private IDPerson _person;
        #endregion //Private fields

        #region Public properties

        /// <summary>
        /// Event for specified user
        /// </summary>
        public IDEvent Event { get { return _event; } set { _event = value; } }
        /// <summary>
        /// Status, which TA Server reported for given user on given event.
        /// </summary>
        public IDStatus Status { get { return _status; } set { _status = value; } }
        /// <summary>
        /// Person who is member of the user class.
        /// </summary>
        public IDPerson Person { get { return _person; } set { _person = value; } }
        #endregion //Public properties

    }
}
