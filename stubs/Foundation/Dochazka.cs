// Stand-in for the maker's attendance library: statuses and events.
using System;

namespace GARMENIX400nDochazka.Core
{
    /// <summary>An attendance status (table Statusy); colours are hexadecimal RGB without '#'.</summary>
    public class IDStatus
    {
        public IDStatus(int id, string name, string textColor, string backgroundColor)
        {
            Id = id;
            Name = name;
            TextColor = textColor;
            BackgroundColor = backgroundColor;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string TextColor { get; private set; }
        public string BackgroundColor { get; private set; }
        /// <summary>Whether the status is configured to be shown by the web application.</summary>
        public bool ShowInAPSAdministratorST { get; set; }
    }

    /// <summary>An attendance event (table Udalosti).</summary>
    public class IDEvent
    {
        public IDEvent(DateTime eventDateTime, int id, int personId, int statusId, int readerId, int type, string note, DateTime saved)
        {
            EventDateTime = eventDateTime;
        }

        public DateTime EventDateTime { get; private set; }
    }
}
