// Stand-in for the embedded database engine's command parameters (VistaDB.Provider).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace VistaDB.Provider
{
    public class VistaDBParameter : DbParameter
    {
        public VistaDBParameter() { }
        public VistaDBParameter(string name, object value) { ParameterName = name; Value = value; }

        public VistaDBType VistaDBType { get; set; }
        public override DbType DbType { get; set; } = DbType.Object;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override void ResetDbType() { DbType = DbType.Object; }
    }

    public class VistaDBParameterCollection : DbParameterCollection
    {
        private readonly List<VistaDBParameter> items = new List<VistaDBParameter>();

        public VistaDBParameter AddWithValue(string parameterName, object value)
        {
            var p = new VistaDBParameter(parameterName, value);
            items.Add(p);
            return p;
        }

        public VistaDBParameter Add(string parameterName, VistaDBType type, int size = 0)
        {
            var p = new VistaDBParameter { ParameterName = parameterName, VistaDBType = type, Size = size };
            items.Add(p);
            return p;
        }

        public new VistaDBParameter this[string parameterName]
        {
            get { return items[IndexOf(parameterName)]; }
            set { items[IndexOf(parameterName)] = value; }
        }

        public new VistaDBParameter this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        public override int Add(object value) { items.Add((VistaDBParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((VistaDBParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((VistaDBParameter)value); }
        public override int IndexOf(string parameterName)
        {
            return items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { items.Insert(index, (VistaDBParameter)value); }
        public override void Remove(object value) { items.Remove((VistaDBParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (VistaDBParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (VistaDBParameter)value; }
    }
}
