// Stand-in for the embedded database engine's table schema (VistaDB.DDA): columns and indexes of a table to create or
// alter through VistaDBDatabase.
using System;
using System.Collections.Generic;

namespace VistaDB.DDA
{
    internal sealed class IndexInfo : IVistaDBIndexInformation
    {
        public IndexInfo(string name, string keyExpression, bool primary, bool unique)
        {
            Name = name;
            KeyExpression = keyExpression;
            Primary = primary;
            Unique = unique;
        }

        public string Name { get; private set; }
        public string KeyExpression { get; private set; }
        public bool Primary { get; private set; }
        public bool Unique { get; private set; }
    }

    internal sealed class VistaDBTableSchema : IVistaDBTableSchema
    {
        private readonly Dictionary<string, IVistaDBIndexInformation> indexes = new Dictionary<string, IVistaDBIndexInformation>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IVistaDBConstraintInformation> constraints = new Dictionary<string, IVistaDBConstraintInformation>(StringComparer.OrdinalIgnoreCase);

        public VistaDBTableSchema(string name)
        {
            Name = name;
            ColumnList = new List<ColumnInfo>();
            Dropped = new List<string>();
        }

        public string Name { get; private set; }
        public List<ColumnInfo> ColumnList { get; private set; }
        public List<string> Dropped { get; private set; }

        public IDictionary<string, IVistaDBIndexInformation> Indexes
        {
            get { return indexes; }
        }

        /// <summary>Check constraints; nothing here defines one, so it stays empty.</summary>
        public IDictionary<string, IVistaDBConstraintInformation> Constraints
        {
            get { return constraints; }
        }

        public IVistaDBColumnAttributes this[string columnName]
        {
            get { return ColumnList.Find(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase)); }
        }

        private ColumnInfo Column(string name)
        {
            ColumnInfo column = (ColumnInfo)this[name];
            if (column == null)
                throw new ArgumentException("Column not found: " + name, "name");
            return column;
        }

        public void AddColumn(string name, VistaDBType type)
        {
            ColumnList.Add(new ColumnInfo(name, type, true));
        }

        /// <summary>Only allowNull has an effect here.</summary>
        public void DefineColumnAttributes(string name, bool allowNull, bool readOnly, bool encrypted, bool packed, string defaultValue, string description)
        {
            Column(name).AllowNull = allowNull;
        }

        public void DefineIdentity(string name)
        {
            Column(name).Identity = true;
        }

        public void DefineIndex(string name, string keyExpression, bool primary, bool unique)
        {
            indexes[name] = new IndexInfo(name, keyExpression, primary, unique || primary);
        }

        public void DropIndex(string name)
        {
            indexes.Remove(name);
            Dropped.Add(name);
        }

        public void DropConstraint(string name)
        {
            constraints.Remove(name);
        }

        public void Dispose()
        {
        }
    }
}
