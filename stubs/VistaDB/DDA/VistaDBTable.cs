// Stand-in for the embedded database engine's table cursor (VistaDB.DDA): walks a SQLite table in the order of one of
// its named indexes, one row at a time, and inserts, updates and deletes rows by their SQLite row id.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VistaDB.DDA
{
    internal sealed class VistaDBTable : IVistaDBTable
    {
        private readonly VistaDBDatabase db;
        private readonly bool readOnly;
        private readonly ColumnInfo[] columns;
        private readonly string selectList;
        private string activeIndex;
        private ColumnInfo[] keyColumns = new ColumnInfo[0];
        private object[] scopeLow, scopeHigh;
        // The row under the cursor (null past the end) and the row that Post or Delete acts on when it is not that one.
        private VistaDBRow current, target;
        private bool inserting;

        public VistaDBTable(VistaDBDatabase db, string name, bool readOnly)
        {
            this.db = db;
            this.readOnly = readOnly;
            Name = name;
            columns = db.Columns(name);
            selectList = "_rowid_, " + string.Join(", ", columns.Select(c => "+" + VistaDBDatabase.Quote(c.Name)));
            IndexInfo primary = db.Indexes(name).FirstOrDefault(i => i.Primary);
            ActiveIndex = primary == null ? null : primary.Name;
            First();
        }

        public string Name { get; private set; }

        public string ActiveIndex
        {
            get { return activeIndex; }
            set
            {
                keyColumns = value == null ? new ColumnInfo[0] : db.IndexColumns(value).Select(Column).ToArray();
                activeIndex = value;
                scopeLow = scopeHigh = null;
            }
        }

        private ColumnInfo Column(string name)
        {
            ColumnInfo column = columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (column == null)
                throw new ArgumentException("Column not found: " + name, "name");
            return column;
        }

        public IVistaDBRow CurrentKey
        {
            get
            {
                VistaDBRow key = new VistaDBRow(keyColumns);
                if (current != null)
                    KeyValues(current).CopyTo(key.Values, 0);
                return key;
            }
        }

        public IVistaDBRow CurrentRow
        {
            get { return current; }
            set
            {
                target = (VistaDBRow)value;
                inserting = false;
            }
        }

        public bool EndOfTable
        {
            get { return current == null; }
        }

        public long RowCount
        {
            get { return Convert.ToInt64(db.Query("SELECT COUNT(*) FROM " + VistaDBDatabase.Quote(Name))[0][0]); }
        }

        private object[] KeyValues(VistaDBRow row)
        {
            return keyColumns.Select(c => row.Values[row.IndexOf(c.Name)]).ToArray();
        }

        /// <summary>The leading key columns that the key row gives a value for, and those values.</summary>
        private object[] Prefix(IVistaDBRow key)
        {
            VistaDBRow row = (VistaDBRow)key;
            List<object> values = new List<object>();
            foreach (ColumnInfo column in keyColumns)
            {
                int i = row.IndexOf(column.Name);
                object value = i < 0 ? null : column.Normalize(row.Values[i]);
                if (value == null)
                    break;
                values.Add(value);
            }
            return values.ToArray();
        }

        /// <summary>"([a], [b]) op (@p1, @p2)" over the first values.Length columns, adding the values to args.</summary>
        private static string Compare(IEnumerable<string> names, object[] values, string op, List<object> args)
        {
            string[] parameters = values.Select(v => { args.Add(v); return "@p" + (args.Count - 1); }).ToArray();
            return "(" + string.Join(", ", names.Take(values.Length)) + ") " + op + " (" + string.Join(", ", parameters) + ")";
        }

        private IEnumerable<string> KeyNames
        {
            get { return keyColumns.Select(c => VistaDBDatabase.Quote(c.Name)); }
        }

        private VistaDBRow Load(object[] values)
        {
            VistaDBRow row = new VistaDBRow(columns);
            row.RowId = Convert.ToInt64(values[0]);
            for (int i = 0; i < columns.Length; i++)
                row.Values[i] = columns[i].FromStorage(values[i + 1]);
            return row;
        }

        /// <summary>Moves the cursor to the first row, in index order within the scope, that meets the condition.</summary>
        private void Seek(string condition, List<object> args)
        {
            List<string> where = new List<string>();
            if (scopeLow != null && scopeLow.Length > 0)
                where.Add(Compare(KeyNames, scopeLow, ">=", args));
            if (scopeHigh != null && scopeHigh.Length > 0)
                where.Add(Compare(KeyNames, scopeHigh, "<=", args));
            if (condition != null)
                where.Add(condition);
            string sql = "SELECT " + selectList + " FROM " + VistaDBDatabase.Quote(Name)
                + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "")
                + " ORDER BY " + string.Join(", ", KeyNames.Concat(new[] { "_rowid_" })) + " LIMIT 1";
            List<object[]> rows = db.Query(sql, args.ToArray());
            current = rows.Count > 0 ? Load(rows[0]) : null;
        }

        public void First()
        {
            Seek(null, new List<object>());
        }

        /// <summary>Moves to the row after the given one in index order, whether or not that row still exists.</summary>
        private void MoveAfter(VistaDBRow row)
        {
            List<object> args = new List<object>();
            object[] position = KeyValues(row).Concat(new object[] { row.RowId }).ToArray();
            Seek(Compare(KeyNames.Concat(new[] { "_rowid_" }), position, ">", args), args);
        }

        public void Next()
        {
            if (current != null)
                MoveAfter(current);
        }

        /// <summary>Moves forward by the given number of rows.</summary>
        public void MoveBy(int rows)
        {
            if (rows < 0)
                throw new NotSupportedException("MoveBy moves forward only.");
            for (int i = 0; i < rows && current != null; i++)
                Next();
        }

        public bool Find(IVistaDBRow key, string indexName, bool partialMatching, bool softPosition)
        {
            if (!string.Equals(indexName, activeIndex, StringComparison.OrdinalIgnoreCase))
                ActiveIndex = indexName;
            object[] prefix = Prefix(key);
            List<object> args = new List<object>();
            Seek(prefix.Length > 0 ? Compare(KeyNames, prefix, ">=", args) : null, args);
            if (current == null)
                return false;
            object[] found = KeyValues(current);
            for (int i = 0; i < prefix.Length; i++)
                if (ColumnInfo.CompareValues(found[i], prefix[i]) != 0)
                    return false;
            return true;
        }

        public void SetScope(IVistaDBRow lowValue, IVistaDBRow highValue)
        {
            scopeLow = Prefix(lowValue);
            scopeHigh = Prefix(highValue);
            First();
        }

        private void CheckWritable()
        {
            if (readOnly)
                throw new InvalidOperationException("Table " + Name + " is open read-only.");
        }

        public void Insert()
        {
            CheckWritable();
            target = new VistaDBRow(columns);
            inserting = true;
        }

        private VistaDBRow Target()
        {
            VistaDBRow row = target ?? current;
            if (row == null)
                throw new InvalidOperationException("No current row in table " + Name + ".");
            return row;
        }

        private void Put(string columnName, object value)
        {
            Target()[columnName].Value = value;
        }

        public void PutString(string columnName, string value) { Put(columnName, value); }
        public void PutInt32(string columnName, int value) { Put(columnName, value); }
        public void PutInt64(string columnName, long value) { Put(columnName, value); }
        public void PutGuid(string columnName, Guid value) { Put(columnName, value); }
        public void PutBoolean(string columnName, bool value) { Put(columnName, value); }
        public void PutDateTime(string columnName, DateTime value) { Put(columnName, value); }
        public void PutBinary(string columnName, byte[] value) { Put(columnName, value); }

        /// <summary>Writes the new or changed row. A new row becomes the current one; an update leaves the cursor where
        /// it is.</summary>
        public void Post()
        {
            CheckWritable();
            VistaDBRow row = Target();
            string table = VistaDBDatabase.Quote(Name);
            List<int> written = Enumerable.Range(0, columns.Length).Where(i => !(columns[i].Identity && (inserting || row.Values[i] == null))).ToList();
            object[] values = written.Select(i => row.Values[i]).ToArray();
            if (inserting)
            {
                db.Execute("INSERT INTO " + table + " (" + string.Join(", ", written.Select(i => VistaDBDatabase.Quote(columns[i].Name)))
                    + ") VALUES (" + string.Join(", ", written.Select((c, n) => "@p" + n)) + ")", values);
                row.RowId = db.LastInsertRowId();
            }
            else
                db.Execute("UPDATE " + table + " SET " + string.Join(", ", written.Select((c, n) => VistaDBDatabase.Quote(columns[c].Name) + " = @p" + n))
                    + " WHERE _rowid_ = @p" + values.Length, values.Concat(new object[] { row.RowId }).ToArray());
            target = null;
            if (inserting || current != null && current.RowId == row.RowId)
            {
                inserting = false;
                List<object[]> rows = db.Query("SELECT " + selectList + " FROM " + table + " WHERE _rowid_ = @p0", row.RowId);
                current = Load(rows[0]);
            }
        }

        /// <summary>Deletes the row; when it is the current one, the cursor moves on to the next row.</summary>
        public void Delete()
        {
            CheckWritable();
            VistaDBRow row = Target();
            db.Execute("DELETE FROM " + VistaDBDatabase.Quote(Name) + " WHERE _rowid_ = @p0", row.RowId);
            target = null;
            if (current != null && current.RowId == row.RowId)
                MoveAfter(current);
        }

        /// <summary>Indexes the referencing column under the constraint's name; a cascade is kept by triggers on the
        /// referenced table, whose key is its identity column.</summary>
        public void CreateForeignKey(string constraintName, string foreignKey, string primaryTable, VistaDBReferentialIntegrity updateIntegrity, VistaDBReferentialIntegrity deleteIntegrity, string description)
        {
            string name = VistaDBDatabase.Quote(constraintName), table = VistaDBDatabase.Quote(Name), column = VistaDBDatabase.Quote(foreignKey);
            string parent = VistaDBDatabase.Quote(primaryTable), key = VistaDBDatabase.Quote(db.Columns(primaryTable).First(c => c.Identity).Name);
            db.Execute("CREATE INDEX " + name + " ON " + table + " (" + column + ")");
            if (deleteIntegrity == VistaDBReferentialIntegrity.Cascade)
                db.Execute("CREATE TRIGGER " + VistaDBDatabase.Quote(constraintName + "_Delete") + " AFTER DELETE ON " + parent
                    + " BEGIN DELETE FROM " + table + " WHERE " + column + " = OLD." + key + "; END");
            if (updateIntegrity == VistaDBReferentialIntegrity.Cascade)
                db.Execute("CREATE TRIGGER " + VistaDBDatabase.Quote(constraintName + "_Update") + " AFTER UPDATE OF " + key + " ON " + parent
                    + " BEGIN UPDATE " + table + " SET " + column + " = NEW." + key + " WHERE " + column + " = OLD." + key + "; END");
        }

        public void Dispose()
        {
        }
    }
}
