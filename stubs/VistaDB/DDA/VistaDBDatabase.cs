// Stand-in for the embedded database engine's database object (VistaDB.DDA): a database file kept by SQLite
// (Mono.Data.Sqlite), whose tables, typed columns, named indexes and foreign keys the table API reads and writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace VistaDB.DDA
{
    public sealed class VistaDBDatabase : IVistaDBDatabase
    {
        private readonly SqliteConnection connection;
        private SqliteTransaction transaction;

        private VistaDBDatabase(string fileName)
        {
            connection = new SqliteConnection("Data Source=" + fileName + ";Version=3;");
            connection.Open();
        }

        /// <summary>Opens the database file, creating an empty one when it does not exist.</summary>
        public static IVistaDBDatabase Open(string fileName)
        {
            return new VistaDBDatabase(fileName);
        }

        public CultureInfo Culture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        internal SqliteCommand Command(string sql, params object[] args)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("@p" + i, ColumnInfo.ToStorage(args[i]));
            return command;
        }

        internal void Execute(string sql, params object[] args)
        {
            using (SqliteCommand command = Command(sql, args))
                command.ExecuteNonQuery();
        }

        internal List<object[]> Query(string sql, params object[] args)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand command = Command(sql, args))
            using (SqliteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            return rows;
        }

        internal long LastInsertRowId()
        {
            return Convert.ToInt64(Query("SELECT last_insert_rowid()")[0][0]);
        }

        internal static string Quote(string name)
        {
            return "[" + name + "]";
        }

        private static readonly string[] TypeNames = { "BIGINT", "BIT", "NVARCHAR", "UNIQUEIDENTIFIER", "INT", "DATETIME", "VARBINARY" };
        private static readonly VistaDBType[] Types = { VistaDBType.BigInt, VistaDBType.Bit, VistaDBType.NVarChar, VistaDBType.UniqueIdentifier, VistaDBType.Int, VistaDBType.DateTime, VistaDBType.VarBinary };

        private static string TypeName(VistaDBType type)
        {
            return TypeNames[Array.IndexOf(Types, type)];
        }

        internal ColumnInfo[] Columns(string table)
        {
            // table_info: cid, name, type, notnull, dflt_value, pk
            List<ColumnInfo> columns = new List<ColumnInfo>();
            foreach (object[] row in Query("PRAGMA table_info(" + Quote(table) + ")"))
            {
                string type = ((string)row[2]).ToUpperInvariant();
                bool identity = type == "INTEGER";
                VistaDBType vdbType = identity ? VistaDBType.BigInt : Types[Array.IndexOf(TypeNames, type)];
                columns.Add(new ColumnInfo((string)row[1], vdbType, Convert.ToInt64(row[3]) == 0) { Identity = identity });
            }
            if (columns.Count == 0)
                throw new ArgumentException("Table not found: " + table);
            return columns.ToArray();
        }

        internal string[] IndexColumns(string index)
        {
            // index_info: seqno, cid, name
            string[] columns = Query("PRAGMA index_info(" + Quote(index) + ")").OrderBy(r => Convert.ToInt64(r[0])).Select(r => (string)r[2]).ToArray();
            if (columns.Length == 0)
                throw new ArgumentException("Index not found: " + index);
            return columns;
        }

        internal IEnumerable<IndexInfo> Indexes(string table)
        {
            // index_list: seq, name, unique, origin, partial
            foreach (object[] row in Query("PRAGMA index_list(" + Quote(table) + ")"))
            {
                string name = (string)row[1];
                if (!name.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase))
                    yield return new IndexInfo(name, string.Join(";", IndexColumns(name)), name.StartsWith("PK_", StringComparison.OrdinalIgnoreCase), Convert.ToInt64(row[2]) != 0);
            }
        }

        private void CreateIndex(string table, IndexInfo index)
        {
            string columns = string.Join(", ", index.KeyExpression.Split(';').Select(c => Quote(c.Trim())));
            Execute("CREATE " + (index.Unique ? "UNIQUE " : "") + "INDEX " + Quote(index.Name) + " ON " + Quote(table) + " (" + columns + ")");
        }

        public ICollection<string> GetTableNames()
        {
            return Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'").Select(r => (string)r[0]).ToList();
        }

        public IVistaDBTable OpenTable(string name, bool exclusive, bool readOnly)
        {
            return new VistaDBTable(this, name, readOnly);
        }

        public IVistaDBTableSchema NewTable(string name)
        {
            return new VistaDBTableSchema(name);
        }

        public IVistaDBTable CreateTable(IVistaDBTableSchema schema, bool exclusive, bool readOnly)
        {
            VistaDBTableSchema definition = (VistaDBTableSchema)schema;
            StringBuilder sql = new StringBuilder("CREATE TABLE " + Quote(definition.Name) + " (");
            foreach (ColumnInfo column in definition.ColumnList)
            {
                if (column != definition.ColumnList[0])
                    sql.Append(", ");
                sql.Append(Quote(column.Name));
                sql.Append(column.Identity ? " INTEGER PRIMARY KEY AUTOINCREMENT" : " " + TypeName(column.Type) + (column.AllowNull ? "" : " NOT NULL"));
            }
            Execute(sql.Append(")").ToString());
            foreach (IndexInfo index in definition.Indexes.Values)
                CreateIndex(definition.Name, index);
            return OpenTable(definition.Name, exclusive, readOnly);
        }

        public IVistaDBTableSchema TableSchema(string name)
        {
            VistaDBTableSchema schema = new VistaDBTableSchema(name);
            schema.ColumnList.AddRange(Columns(name));
            foreach (IndexInfo index in Indexes(name))
                schema.Indexes.Add(index.Name, index);
            return schema;
        }

        /// <summary>Drops the indexes dropped from the schema, adds its new columns (nullable, as SQLite adds them) and
        /// creates its new indexes.</summary>
        public void AlterTable(string name, IVistaDBTableSchema schema)
        {
            VistaDBTableSchema definition = (VistaDBTableSchema)schema;
            foreach (string index in definition.Dropped)
                Execute("DROP INDEX IF EXISTS " + Quote(index));
            definition.Dropped.Clear();
            ColumnInfo[] existing = Columns(name);
            foreach (ColumnInfo column in definition.ColumnList)
                if (!existing.Any(c => string.Equals(c.Name, column.Name, StringComparison.OrdinalIgnoreCase)))
                    Execute("ALTER TABLE " + Quote(name) + " ADD COLUMN " + Quote(column.Name) + " " + TypeName(column.Type));
            HashSet<string> indexes = new HashSet<string>(Indexes(name).Select(i => i.Name), StringComparer.OrdinalIgnoreCase);
            foreach (IndexInfo index in definition.Indexes.Values)
                if (!indexes.Contains(index.Name))
                    CreateIndex(name, index);
        }

        public void BeginTransaction()
        {
            transaction = connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            transaction.Commit();
            transaction = null;
        }

        private void RollbackTransaction()
        {
            transaction.Rollback();
            transaction = null;
        }

        /// <summary>A transaction still open is rolled back.</summary>
        public void Dispose()
        {
            if (transaction != null)
                RollbackTransaction();
            connection.Dispose();
        }
    }
}
