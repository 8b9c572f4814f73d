// Stand-in for the embedded database engine's table API (VistaDB.DDA): the interfaces and enum that the ASP.NET
// providers call. The work is done over SQLite by VistaDBDatabase, VistaDBTable and VistaDBTableSchema.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VistaDB.DDA
{
    /// <summary>What a foreign key does to the referencing rows when the referenced row changes.</summary>
    public enum VistaDBReferentialIntegrity
    {
        None,
        Cascade
    }

    /// <summary>One column value of a row.</summary>
    public interface IVistaDBValue
    {
        object Value { get; set; }
        bool IsNull { get; }
    }

    /// <summary>A row buffer: a table row, or a key holding the columns of an index.</summary>
    public interface IVistaDBRow
    {
        IVistaDBValue this[string columnName] { get; }
        /// <summary>Sets every column to null, the lowest key value.</summary>
        void InitTop();
        /// <summary>Compares column by column, nulls first; 0 when equal.</summary>
        int Compare(IVistaDBRow row);
    }

    public interface IVistaDBColumnAttributes
    {
        string Name { get; }
    }

    public interface IVistaDBIndexInformation
    {
        string Name { get; }
    }

    public interface IVistaDBConstraintInformation
    {
        string Name { get; }
    }

    public interface IVistaDBTableSchema : IDisposable
    {
        /// <summary>The column of that name, or null.</summary>
        IVistaDBColumnAttributes this[string columnName] { get; }
        IDictionary<string, IVistaDBIndexInformation> Indexes { get; }
        IDictionary<string, IVistaDBConstraintInformation> Constraints { get; }
        void AddColumn(string name, VistaDBType type);
        void DefineColumnAttributes(string name, bool allowNull, bool readOnly, bool encrypted, bool packed, string defaultValue, string description);
        /// <summary>Makes the column the table's row id, numbered 1, 2, 3... by the database.</summary>
        void DefineIdentity(string name);
        void DefineIndex(string name, string keyExpression, bool primary, bool unique);
        void DropIndex(string name);
        void DropConstraint(string name);
    }

    public interface IVistaDBTable : IDisposable
    {
        /// <summary>The index that orders the walk; null walks in insertion order.</summary>
        string ActiveIndex { get; set; }
        /// <summary>A row holding the active index's columns of the current row.</summary>
        IVistaDBRow CurrentKey { get; }
        /// <summary>The current row; setting it makes that row the one that Post or Delete acts on.</summary>
        IVistaDBRow CurrentRow { get; set; }
        bool EndOfTable { get; }
        long RowCount { get; }
        void First();
        void Next();
        void MoveBy(int rows);
        /// <summary>Positions on the first row whose key is at or after the given key; true when its key matches.</summary>
        bool Find(IVistaDBRow key, string indexName, bool partialMatching, bool softPosition);
        /// <summary>Restricts the walk to the rows whose active index key lies between the two keys, both included.</summary>
        void SetScope(IVistaDBRow lowValue, IVistaDBRow highValue);
        void Insert();
        void Post();
        void Delete();
        void PutString(string columnName, string value);
        void PutInt32(string columnName, int value);
        void PutInt64(string columnName, long value);
        void PutGuid(string columnName, Guid value);
        void PutBoolean(string columnName, bool value);
        void PutDateTime(string columnName, DateTime value);
        void PutBinary(string columnName, byte[] value);
        void CreateForeignKey(string constraintName, string foreignKey, string primaryTable, VistaDBReferentialIntegrity updateIntegrity, VistaDBReferentialIntegrity deleteIntegrity, string description);
    }

    public interface IVistaDBDatabase : IDisposable
    {
        CultureInfo Culture { get; }
        ICollection<string> GetTableNames();
        IVistaDBTable OpenTable(string name, bool exclusive, bool readOnly);
        IVistaDBTableSchema NewTable(string name);
        IVistaDBTable CreateTable(IVistaDBTableSchema schema, bool exclusive, bool readOnly);
        IVistaDBTableSchema TableSchema(string name);
        void AlterTable(string name, IVistaDBTableSchema schema);
        void BeginTransaction();
        void CommitTransaction();
    }
}
