// Stand-in for the embedded database engine's command (VistaDB.Provider): translates the engine's
// SQL (see SqlDialect) into SQLite statements and runs them on the connection's SQLite database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public class VistaDBCommand : DbCommand
    {
        private readonly VistaDBParameterCollection parameters = new VistaDBParameterCollection();

        public VistaDBCommand() { }
        public VistaDBCommand(string commandText) { CommandText = commandText; }
        public VistaDBCommand(string commandText, VistaDBConnection connection) { CommandText = commandText; Connection = connection; }

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.None;
        public new VistaDBConnection Connection { get; set; }
        public new VistaDBParameterCollection Parameters { get { return parameters; } }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (VistaDBConnection)value; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new VistaDBParameter(); }

        /// <summary>The SQLite commands for this command's text, parameters bound; all but the
        /// last one are run here.</summary>
        private SqliteCommand RunAllButLast(out int changes)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            List<string> statements = SqlDialect.Translate(CommandText, Connection.Inner);
            changes = 0;
            for (int i = 0; ; i++)
            {
                var cmd = new SqliteCommand(statements[i], Connection.Inner);
                cmd.CommandTimeout = CommandTimeout;
                foreach (VistaDBParameter p in parameters)
                {
                    string name = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                    if (statements[i].IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                        cmd.Parameters.Add(new SqliteParameter(name, p.Value ?? DBNull.Value));
                }
                if (i == statements.Count - 1) return cmd;
                using (cmd) changes += Math.Max(0, cmd.ExecuteNonQuery());
            }
        }

        public override int ExecuteNonQuery()
        {
            int changes;
            using (SqliteCommand last = RunAllButLast(out changes))
                return changes + Math.Max(0, last.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
        }

        public new VistaDBDataReader ExecuteReader() { return (VistaDBDataReader)ExecuteDbDataReader(CommandBehavior.Default); }
        public new VistaDBDataReader ExecuteReader(CommandBehavior behavior) { return (VistaDBDataReader)ExecuteDbDataReader(behavior); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            int changes;
            SqliteCommand last = RunAllButLast(out changes);
            return new VistaDBDataReader(last, last.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), behavior, Connection);
        }
    }
}
