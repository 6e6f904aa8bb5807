// Stand-in for the OLE DB wrapper's command and parameters, handing the work on to Mono.Data.Sqlite.
// Where SQLite would read the given SQL otherwise than Jet, the command text keeps Jet's meaning.
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Autodesk.Aec.OleDb64
{
    public sealed class OleDbCommand
    {
        internal readonly SqliteCommand command;
        private readonly OleDbParameterCollection parameters;

        /// <summary>
        /// A null connection is accepted, as in OLE DB; executing the command then fails.
        /// </summary>
        public OleDbCommand(string commandText, OleDbConnection connection)
            : this(new SqliteCommand(ToSqlite(commandText), connection == null ? null : connection.connection))
        {
        }

        internal OleDbCommand(SqliteCommand _command)
        {
            command = _command;
            parameters = new OleDbParameterCollection(command.Parameters);
        }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        public OleDbTransaction Transaction
        {
            set { command.Transaction = value == null ? null : value.transaction; }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(command.ExecuteReader());
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(command.ExecuteReader(behavior));
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return OleDbDataReader.ToJetValue(command.ExecuteScalar());
        }

        /// <summary>
        /// Jet index names belong to their table, SQLite's to the database, so an index gets its
        /// table's name in front. Jet's MEMO is text; SQLite would give it numeric affinity, so it
        /// becomes LONGTEXT, Jet's other name for it.
        /// </summary>
        private static string ToSqlite(string commandText)
        {
            if (commandText == null)
            {
                return null;
            }
            string text = Regex.Replace(commandText,
                @"^(\s*CREATE\s+(UNIQUE\s+)?INDEX\s+)\[([^\]]*)\](\s+ON\s+)\[([^\]]*)\]",
                "$1[$5.$3]$4[$5]", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(text, @"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                text = Regex.Replace(text, @"(?<=\]\s*)MEMO\b", "LONGTEXT", RegexOptions.IgnoreCase);
            }
            return text;
        }
    }

    public sealed class OleDbParameter
    {
        internal readonly SqliteParameter parameter;

        /// <summary>
        /// A parameter named value binds to @value in the command text; null binds NULL.
        /// </summary>
        public OleDbParameter(string name, object value)
        {
            parameter = new SqliteParameter(name, value);
        }
    }

    public sealed class OleDbParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal OleDbParameterCollection(SqliteParameterCollection _parameters)
        {
            parameters = _parameters;
        }

        public void Add(OleDbParameter parameter)
        {
            parameters.Add(parameter.parameter);
        }

        public void AddWithValue(string name, object value)
        {
            Add(new OleDbParameter(name, value));
        }

        public void Clear()
        {
            parameters.Clear();
        }
    }
}
