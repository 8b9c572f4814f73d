// Stand-in for the embedded database engine's data reader (VistaDB.Provider) over an SQLite reader.
// The engine gives Int32 for integer columns and integer results (COUNT, MAX, identity); SQLite
// gives Int64, so those come back as Int32 here, BigInt columns excepted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public class VistaDBDataReader : DbDataReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader inner;
        private readonly CommandBehavior behavior;
        private readonly VistaDBConnection connection;

        internal VistaDBDataReader(SqliteCommand command, SqliteDataReader inner, CommandBehavior behavior, VistaDBConnection connection)
        {
            this.command = command;
            this.inner = inner;
            this.behavior = behavior;
            this.connection = connection;
        }

        private bool AsInt32(int i)
        {
            return inner.GetFieldType(i) == typeof(long) && !string.Equals(inner.GetDataTypeName(i), "BIGINT", StringComparison.OrdinalIgnoreCase);
        }

        public override Type GetFieldType(int ordinal) { return AsInt32(ordinal) ? typeof(int) : inner.GetFieldType(ordinal); }

        public override object GetValue(int ordinal)
        {
            object v;
            try { v = inner.GetValue(ordinal); }
            catch (FormatException) when (inner.GetFieldType(ordinal) == typeof(DateTime))
            {
                // A date written as text in the local format rather than the ISO one.
                v = DateTime.Parse(inner.GetString(ordinal), CultureInfo.CurrentCulture);
            }
            return v is long && AsInt32(ordinal) ? (object)Convert.ToInt32(v) : v;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override DataTable GetSchemaTable()
        {
            DataTable t = inner.GetSchemaTable();
            if (t == null) return null;
            // A column of a table on the outer side of a LEFT JOIN is nullable in the result,
            // whatever its table says.
            var outer = new HashSet<string>(Regex.Matches(command.CommandText, @"\bLEFT\s+(?:OUTER\s+)?JOIN\s+""?(\w+)", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => m.Groups[1].Value), StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < t.Rows.Count && i < FieldCount; i++)
            {
                if (AsInt32(i)) t.Rows[i]["DataType"] = typeof(int);
                if (outer.Contains(Convert.ToString(t.Rows[i]["BaseTableName"]))) t.Rows[i]["AllowDBNull"] = true;
            }
            return t;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override bool Read() { return inner.Read(); }
        public override bool NextResult() { return inner.NextResult(); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, (behavior & CommandBehavior.CloseConnection) != 0); }

        public override void Close()
        {
            inner.Close();
            command.Dispose();
            if ((behavior & CommandBehavior.CloseConnection) != 0) connection.Close();
        }
    }
}
