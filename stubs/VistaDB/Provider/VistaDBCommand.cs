// Stand-in for the embedded database engine's command (VistaDB.Provider): translates the engine's
// SQL (see SqlDialect) into SQLite statements and runs them on the connection's SQLite database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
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

        /// <summary>Runs every SQLite statement of this command's text but the last, each
        /// statement of the engine's SQL translated just before it runs, and gives the last one
        /// with its parameters bound.</summary>
        private SqliteCommand RunAllButLast(out int changes)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            changes = 0;
            List<string> batch = SqlDialect.Split(CommandText);
            if (batch.Count == 0) batch.Add("SELECT 0 WHERE 0");
            for (int b = 0; ; b++)
            {
                List<string> statements = SqlDialect.Translate(batch[b], Connection.Inner);
                bool group = statements.Count > 1;
                if (group) statements.Insert(0, "SAVEPOINT vistadb");
                try
                {
                    for (int i = 0; i < statements.Count; i++)
                    {
                        SqliteCommand cmd = Bind(statements[i]);
                        if (!group && b == batch.Count - 1) return cmd;
                        using (cmd)
                        {
                            int n = cmd.ExecuteNonQuery();
                            if (!group && IsDml(statements[i])) changes += Math.Max(0, n);
                        }
                    }
                    if (group) Run("RELEASE vistadb");
                }
                catch
                {
                    if (group)
                        try { Run("ROLLBACK TO vistadb; RELEASE vistadb"); }
                        catch (SqliteException) { }
                    throw;
                }
                if (b == batch.Count - 1) return Bind("SELECT 0 WHERE 0");
            }
        }

        /// <summary>Whether a statement changes rows (SQLite keeps the last count across others).</summary>
        private static bool IsDml(string statement)
        {
            return Regex.IsMatch(statement, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
        }

        private void Run(string statement)
        {
            using (SqliteCommand cmd = Bind(statement)) cmd.ExecuteNonQuery();
        }

        /// <summary>An SQLite command for one statement, with the parameters that it names.</summary>
        private SqliteCommand Bind(string statement)
        {
            var cmd = new SqliteCommand(statement, Connection.Inner);
            cmd.CommandTimeout = CommandTimeout;
            foreach (VistaDBParameter p in parameters)
            {
                string name = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                if (Regex.IsMatch(statement, Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase))
                    cmd.Parameters.Add(new SqliteParameter(name, p.Value ?? DBNull.Value));
            }
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            int changes;
            using (SqliteCommand last = RunAllButLast(out changes))
            {
                int n = last.ExecuteNonQuery();
                return changes + (IsDml(last.CommandText) ? Math.Max(0, n) : 0);
            }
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
