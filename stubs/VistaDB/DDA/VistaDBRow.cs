// Stand-in for the embedded database engine's row buffer (VistaDB.DDA): column values held in memory, typed by the
// table's columns, with the SQLite row id they came from.
using System;
using System.Collections.Generic;

namespace VistaDB.DDA
{
    internal sealed class ColumnInfo : IVistaDBColumnAttributes
    {
        public ColumnInfo(string name, VistaDBType type, bool allowNull)
        {
            Name = name;
            Type = type;
            AllowNull = allowNull;
        }

        public string Name { get; private set; }
        public VistaDBType Type { get; private set; }
        public bool AllowNull { get; set; }
        public bool Identity { get; set; }

        /// <summary>Brings a value to the column's CLR type; null and DBNull become null.</summary>
        public object Normalize(object value)
        {
            if (value == null || value is DBNull)
                return null;
            switch (Type)
            {
                case VistaDBType.BigInt: return Convert.ToInt64(value);
                case VistaDBType.Int: return Convert.ToInt32(value);
                case VistaDBType.Bit: return Convert.ToBoolean(value);
                case VistaDBType.NVarChar: return Convert.ToString(value);
                case VistaDBType.UniqueIdentifier: return value is Guid ? value : new Guid(Convert.ToString(value));
                case VistaDBType.DateTime:
                    DateTime date = Convert.ToDateTime(value);
                    return DateTime.SpecifyKind(date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date, DateTimeKind.Utc);
                default: return value;
            }
        }

        /// <summary>The value as SQLite stores it: integers, text and blobs; dates as UTC ticks, guids as text.</summary>
        public static object ToStorage(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is Guid)
                return ((Guid)value).ToString("D");
            if (value is DateTime)
                return ((DateTime)value).Ticks;
            if (value is int)
                return (long)(int)value;
            return value;
        }

        /// <summary>The stored value back in the column's CLR type.</summary>
        public object FromStorage(object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (Type == VistaDBType.DateTime)
                return new DateTime(Convert.ToInt64(value), DateTimeKind.Utc);
            if (Type == VistaDBType.Bit)
                return Convert.ToInt64(value) != 0;
            return Normalize(value);
        }

        /// <summary>Orders two values of one column the way SQLite orders their stored forms, nulls first.</summary>
        public static int CompareValues(object a, object b)
        {
            object x = ToStorage(a), y = ToStorage(b);
            if (x is DBNull || y is DBNull)
                return (x is DBNull ? 0 : 1) - (y is DBNull ? 0 : 1);
            if (x is string && y is string)
                return Math.Sign(string.CompareOrdinal((string)x, (string)y));
            if (x is byte[] && y is byte[])
            {
                byte[] p = (byte[])x, q = (byte[])y;
                for (int i = 0; i < p.Length && i < q.Length; i++)
                    if (p[i] != q[i])
                        return p[i] < q[i] ? -1 : 1;
                return p.Length.CompareTo(q.Length);
            }
            return Comparer<object>.Default.Compare(x, y);
        }
    }

    internal sealed class VistaDBRow : IVistaDBRow
    {
        private sealed class RowValue : IVistaDBValue
        {
            private readonly VistaDBRow row;
            private readonly int index;

            public RowValue(VistaDBRow row, int index)
            {
                this.row = row;
                this.index = index;
            }

            public object Value
            {
                get { return row.Values[index]; }
                set { row.Values[index] = row.Columns[index].Normalize(value); }
            }

            public bool IsNull
            {
                get { return row.Values[index] == null; }
            }
        }

        public VistaDBRow(ColumnInfo[] columns)
        {
            Columns = columns;
            Values = new object[columns.Length];
        }

        public ColumnInfo[] Columns { get; private set; }
        public object[] Values { get; private set; }
        /// <summary>The SQLite row id of the row these values came from; 0 for a key or a new row.</summary>
        public long RowId { get; set; }

        public int IndexOf(string columnName)
        {
            for (int i = 0; i < Columns.Length; i++)
                if (string.Equals(Columns[i].Name, columnName, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        public IVistaDBValue this[string columnName]
        {
            get
            {
                int i = IndexOf(columnName);
                if (i < 0)
                    throw new ArgumentException("Column not found: " + columnName, "columnName");
                return new RowValue(this, i);
            }
        }

        public void InitTop()
        {
            for (int i = 0; i < Values.Length; i++)
                Values[i] = null;
        }

        public int Compare(IVistaDBRow row)
        {
            VistaDBRow other = (VistaDBRow)row;
            for (int i = 0; i < Columns.Length; i++)
            {
                int j = other.IndexOf(Columns[i].Name);
                int result = ColumnInfo.CompareValues(Values[i], j < 0 ? null : other.Values[j]);
                if (result != 0)
                    return result;
            }
            return 0;
        }
    }
}
