// Stand-in for the embedded database engine's ADO.NET connection (VistaDB.Provider): opens the
// database file named by "Data Source" as an SQLite file through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public class VistaDBConnection : DbConnection
    {
        private string connectionString = "";
        internal SqliteConnection Inner;

        public VistaDBConnection() { }
        public VistaDBConnection(string connectionString) { ConnectionString = connectionString; }

        /// <summary>Read back in its plain form, values unquoted ("Data Source=C:\x.vdb5"), which
        /// the callers compare with their own strings stripped of quotes.</summary>
        public override string ConnectionString
        {
            get
            {
                var b = new DbConnectionStringBuilder();
                b.ConnectionString = connectionString;
                var parts = new List<string>();
                foreach (string key in b.Keys) parts.Add(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(key) + "=" + b[key]);
                return string.Join(";", parts);
            }
            set { connectionString = value ?? ""; }
        }

        public override string DataSource
        {
            get
            {
                var b = new DbConnectionStringBuilder();
                b.ConnectionString = connectionString;
                object v;
                return b.TryGetValue("Data Source", out v) ? Convert.ToString(v) : "";
            }
        }

        public override string Database { get { return DataSource; } }
        public override string ServerVersion { get { return "5.0"; } }

        public override ConnectionState State
        {
            get { return Inner != null && Inner.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed; }
        }

        /// <summary>The database file on this machine: backslashes become slashes and each part of
        /// the path is matched without regard to case, as on the engine's home system.</summary>
        internal static string MapPath(string dataSource)
        {
            string p = dataSource.Replace('\\', '/');
            if (p.StartsWith("//")) p = p.Substring(1);
            if (File.Exists(p) || !p.Contains("/")) return p;
            string dir = p.StartsWith("/") ? "/" : ".";
            foreach (string part in p.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(dir, part);
                if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(dir))
                    foreach (string e in Directory.GetFileSystemEntries(dir))
                        if (string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) { next = e; break; }
                dir = next;
            }
            return dir;
        }

        public override void Open()
        {
            if (State == ConnectionState.Open) return;
            string file = MapPath(DataSource);
            if (!File.Exists(file)) throw new FileNotFoundException("Database file not found: " + DataSource, file);
            var b = new DbConnectionStringBuilder();
            b.ConnectionString = connectionString;
            object mode;
            bool readOnly = b.TryGetValue("Open Mode", out mode) && Convert.ToString(mode).IndexOf("ReadOnly", StringComparison.OrdinalIgnoreCase) >= 0;
            Inner = new SqliteConnection("Data Source=" + file + ";Version=3;FailIfMissing=True" + (readOnly ? ";Read Only=True" : ""));
            Inner.Open();
        }

        public override void Close()
        {
            if (Inner != null) { Inner.Dispose(); Inner = null; }
        }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            return Inner.BeginTransaction();
        }

        protected override DbCommand CreateDbCommand() { return new VistaDBCommand("", this); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
