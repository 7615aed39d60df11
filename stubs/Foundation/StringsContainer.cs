// Stand-in for the maker's translation library: the texts of one form of an application in one language.
using System;
using System.Collections.Generic;
using Foundation;

namespace GARMENIX.Translation.Core
{
    public class StringsContainer
    {
        private readonly string _application;
        private readonly string _form;
        private readonly string _language;
        private readonly string _connectionString;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public StringsContainer(string application, string form, string language, string connectionString)
        {
            _application = application;
            _form = form;
            _language = language;
            _connectionString = connectionString;
        }

        /// <summary>Reads the form's texts from the table Preklady.</summary>
        public void Load()
        {
            _values.Clear();
            Sql.Query(_connectionString, "select Klic, Text from Preklady where Aplikace = @Aplikace and Formular = @Formular and Jazyk = @Jazyk",
                r => _values[r.GetString(0)] = r.GetString(1),
                "@Aplikace", _application, "@Formular", _form, "@Jazyk", _language);
        }

        /// <summary>The text of the key; a key that is not loaded throws.</summary>
        public string GetValue(string key)
        {
            string value;
            if (!_values.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException(String.Format("Text {0} of form {1} ({2}, {3}) is not defined.", key, _form, _application, _language));
            }
            return value;
        }
    }
}
