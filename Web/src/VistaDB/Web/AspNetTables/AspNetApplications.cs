using System;
using System.Linq;
using VistaDB.DDA;

namespace VistaDB.Web.AspNetTables
{
    /// <summary>
    /// Defines a aspnet_Applications table object.
    /// </summary>
    internal static class AspNetApplications
    {
        /// <summary>
        /// Row id returned by the GetId overloads when no application row exists, so callers test
        /// against 0 rather than null.
        /// </summary>
        public const int NO_ENTRY = 0;

        private const string TABLE_NAME   = "aspnet_Applications";
        private const string KEY          = "PK_aspnet_Applications";
        private const string UNIQUE_UID   = "UK_aspnet_Applications_ApplicationId";
        private const string UNIQUE_NAME  = "UK_aspnet_Applications_ApplicationName";
        private const string FIND_BY_LNAME= "IX_aspnet_Applications_LoweredApplicationName";
        private const string ID           = "ApplicationRowId";    // (0) BIGINT IDENTITY(#,#)
        private const string UID          = "ApplicationId";       // (1) UNIQUEIDENTIFIER
        private const string NAME         = "ApplicationName";     // (2) NVARCHAR (256)
        /// <summary>
        /// Lookups go through this lowered copy, so names that differ only by case under the
        /// database culture find the same application.
        /// </summary>
        private const string LNAME        = "LoweredApplicationName"; // (3) NVARCHAR (256)
        private const string DESCRIPTION  = "Description";         // (4) NVARCHAR (256)

        /// <summary>
        /// Gets the application table name.
        /// </summary>
        public static string TableName
        {
            get { return TABLE_NAME; }
        }

        /// <summary>
        /// Creates the applications table, or opens it when it exists.
        /// </summary>
        public static IVistaDBTable CreateTable(IVistaDBDatabase db)
        {
            if(!db.GetTableNames().Contains(TABLE_NAME)) {
                using(IVistaDBTableSchema schema = db.NewTable(TABLE_NAME)) {
                    schema.AddColumn(ID, VistaDBType.BigInt);                 schema.DefineIdentity(ID);
                    schema.AddColumn(UID, VistaDBType.UniqueIdentifier);      schema.DefineColumnAttributes(UID, false, false, false, false, null, "Application ID");
                    schema.AddColumn(NAME, VistaDBType.NVarChar);             schema.DefineColumnAttributes(NAME, false, false, false, false, null, "Application name");
                    schema.AddColumn(LNAME, VistaDBType.NVarChar);            schema.DefineColumnAttributes(LNAME, false, false, false, false, null, "Lowered application name");
                    schema.AddColumn(DESCRIPTION, VistaDBType.NVarChar);

                    schema.DefineIndex(KEY, ID, true, true);
                    schema.DefineIndex(UNIQUE_UID, UID, false, true);
                    schema.DefineIndex(FIND_BY_LNAME, LNAME, false, true);

                    return db.CreateTable(schema, false, false);
                }
            }

            return GetTable(false, db);
        }

        /// <summary>
        /// Opens the applications table.
        /// </summary>
        public static IVistaDBTable GetTable(bool readOnly, IVistaDBDatabase db)
        {
            return db.OpenTable(TABLE_NAME, false, readOnly);
        }

        /// <summary>
        /// Creates an application.
        /// </summary>
        public static long CreateEntry(string name, IVistaDBDatabase db)
        {
            // Lowers with the database culture so the stored lowered name matches what FetchByName
            // later searches for.
            string              lname = name.ToLower(db.Culture);

            using(IVistaDBTable table = GetTable(false, db)) {
                IVistaDBRow     app  = CreateEntry(name, lname, table);

                return GetId(app);
            }
        }

        /// <summary>
        /// Creates an application.
        /// </summary>
        public static IVistaDBRow CreateEntry(string name, IVistaDBTable table, IVistaDBDatabase db)
        {
            string              lname = name.ToLower(db.Culture);

            return CreateEntry(name, lname, table);
        }

        /// <summary>
        /// Creates an application.
        /// </summary>
        public static IVistaDBRow CreateEntry(string name, string loweredName, IVistaDBTable table)
        {
            // Description is left unset; only the guid and both name forms are written. The given
            // lowered name is stored as is, so it must be lowered the same way FetchByName
            // expects.
            table.Insert();

            Guid         uid = Guid.NewGuid();

            table.PutGuid(UID, uid);                   // guid identifier
            table.PutString(NAME, name);               // name of application
            table.PutString(LNAME, loweredName);       // lowered name of application

            table.Post();

            // After Post the table is positioned on the new row, which is returned.
            return table.CurrentRow;
        }

        /// <summary>
        /// Gets an application row.
        /// </summary>
        public static IVistaDBRow FetchByName(string name, IVistaDBTable table, IVistaDBDatabase db)
        {
            string              lname = name.ToLower(db.Culture);
            return FetchByName(lname, table);
        }

        /// <summary>
        /// Gets an application row.
        /// </summary>
        public static IVistaDBRow FetchByName(string loweredName, IVistaDBTable table)
        {
            // Expects the name already lowered; a mixed-case name finds nothing.
            table.ActiveIndex         = FIND_BY_LNAME;

            IVistaDBRow cKey          = table.CurrentKey;

            cKey.InitTop();                            // short index so init required

            cKey[LNAME].Value         = loweredName;

            bool                bHave = table.Find(cKey, FIND_BY_LNAME, false, false);

            if (bHave) return table.CurrentRow;

            return null;
        }

        /// <summary>
        /// Gets an application row.
        /// </summary>
        public static IVistaDBRow FetchByUid(Guid uid, IVistaDBTable table)
        {
            table.ActiveIndex         = UNIQUE_UID;

            IVistaDBRow cKey          = table.CurrentKey;

            // Clears the key's fields before the one searched field is set, as in the other
            // lookups.
            cKey.InitTop();

            cKey[UID].Value           = uid;

            bool                bHave = table.Find(cKey, UNIQUE_UID, false, false);

            if (bHave) return table.CurrentRow;

            return null;
        }

        /// <summary>
        /// Gets an application row by its row id.
        /// </summary>
        public static IVistaDBRow FetchById(long id, IVistaDBTable table)
        {
            table.ActiveIndex         = KEY;

            IVistaDBRow cKey          = table.CurrentKey;

            cKey.InitTop();

            cKey[ID].Value            = id;

            bool                bHave = table.Find(cKey, KEY, false, false);

            if (bHave) return table.CurrentRow;

            return null;
        }

        /// <summary>
        /// Gets the app id for the specified entry.
        /// </summary>
        public static long GetId(Guid uid, IVistaDBDatabase db)
        {
            using(IVistaDBTable table = GetTable(true, db)) {
                IVistaDBRow app        = FetchByUid(uid, table);
                return GetId(app);
            }
        }

        /// <summary>
        /// Gets the app id for the specified entry.
        /// </summary>
        public static long GetId(IVistaDBRow entry)
        {
            // A null row gives NO_ENTRY instead of throwing.
            if(entry != null)
                return (long)entry[ID].Value;

            return NO_ENTRY;
        }

        /// <summary>
        /// Gets the app id for the specified entry.
        /// </summary>
        public static long GetId(string name, IVistaDBDatabase db)
        {
            return GetId(name, false, db);
        }

        /// <summary>
        /// Gets the app id for the specified entry.
        /// </summary>
        public static long GetId(string name, bool createMissing, IVistaDBDatabase db)
        {
            string              lname = name.ToLower(db.Culture);

            // The table is opened writable only when a missing application may be created; a plain
            // lookup stays read-only.
            using(IVistaDBTable  table = GetTable(!createMissing, db)) {
                IVistaDBRow       app  = FetchByName(lname, table);

                // Creates only when the lookup fails, so repeated calls with the same name return
                // the same id.
                if(app == null && createMissing)
                    app   = CreateEntry(name, lname, table);

                return GetId(app);
            }
        }

        /// <summary>
        /// Gets the id of the specified row.
        /// </summary>
        public static Guid GetUid(IVistaDBRow entry)
        {
            // A null row gives Guid.Empty.
            if(entry != null)
                return (Guid)entry[UID].Value;

            return Guid.Empty;
        }

        /// <summary>
        /// Gets the id of the specified row.
        /// </summary>
        public static Guid GetUid(long id, IVistaDBDatabase db)
        {
            // An unknown row id yields Guid.Empty.
            using(IVistaDBTable     table = GetTable(true, db)) {
                IVistaDBRow           app = FetchById(id, table);

                return GetUid(app);
            }
        }
    }
}
