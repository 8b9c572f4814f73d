using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VistaDB.DDA;

namespace VistaDB.Web.AspNetTables
{
  /// <summary>
  /// Static helpers over the roles table; a role is known by its row id, by its guid, and by its
  /// lowercased name within one application.
  /// </summary>
  static class AspNetRoles
  {
    #region constants
    /// <summary>
    /// Row id that stands for "no role"; the id lookups return 0 when nothing is found, and this
    /// constant matches that.
    /// </summary>
    public const int NO_ENTRY = 0;

    const string TABLE_NAME   = "aspnet_Roles";
    const string KEY          = "PK_aspnet_Roles";
    const string UNIQUE_UID   = "UK_aspnet_Roles_RoleId";
    const string UNIQUE_NAME  = "UK_aspnet_Roles_RoleName";
    const string FIND_BY_LNAME= "IX_aspnet_Roles_LoweredRoleName";
    const string FKEY_APPS    = "FK_Role_Application";

    const string ID           = "RoleRowId";
    const string UID          = "RoleId";
    const string APP_ID       = "ApplicationRowId";
    const string APP_UID      = "ApplicationId";
    const string NAME         = "RoleName";
    const string LNAME        = "LoweredRoleName";
    const string DESCRIPTION  = "Description";
    #endregion

    #region utility
    public static string TableName
    {
      get { return TABLE_NAME; }
    }
    #endregion
    #region table operations
    /// <summary>
    /// Create the roles table, or open it when it exists. The applications table must exist.
    /// </summary>
    public static IVistaDBTable CreateTable(IVistaDBDatabase db)
    {
      if (!db.GetTableNames().Contains(TABLE_NAME))
      {
        using (IVistaDBTableSchema schema = db.NewTable(TABLE_NAME))
        {
          const bool NOT_NULL = false;

          schema.AddColumn(ID, VistaDBType.BigInt); schema.DefineIdentity(ID);
          schema.AddColumn(UID, VistaDBType.UniqueIdentifier); schema.DefineColumnAttributes(UID, NOT_NULL, false, false, false, null, "Role ID");
          schema.AddColumn(APP_ID, VistaDBType.BigInt); schema.DefineColumnAttributes(APP_ID, NOT_NULL, false, false, false, null, "Application ID (row binding)");
          schema.AddColumn(APP_UID, VistaDBType.UniqueIdentifier); schema.DefineColumnAttributes(APP_UID, NOT_NULL, false, false, false, null, "Application ID");
          schema.AddColumn(NAME, VistaDBType.NVarChar); schema.DefineColumnAttributes(NAME, NOT_NULL, false, false, false, null, "Role name");
          schema.AddColumn(LNAME, VistaDBType.NVarChar); schema.DefineColumnAttributes(LNAME, NOT_NULL, false, false, false, null, "Lowered role name");
          schema.AddColumn(DESCRIPTION, VistaDBType.NVarChar);

          schema.DefineIndex(KEY, ID, true, true);
          schema.DefineIndex(UNIQUE_UID, UID, false, true);
          schema.DefineIndex(FIND_BY_LNAME, LNAME + ';' + APP_ID, false, true);

          IVistaDBTable table = db.CreateTable(schema, false, false);
          table.CreateForeignKey(FKEY_APPS, APP_ID, AspNetApplications.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
          return table;
        }
      }
      return GetTable(false, db);
    }

    /// <summary>
    /// Open a table.
    /// </summary>
    /// <param name="readOnly">True if read-only, otherwise false.</param>
    /// <param name="db">The database to open the table from.</param>
    /// <returns>Returns an open table.</returns>
    public static IVistaDBTable GetTable(bool readOnly, IVistaDBDatabase db)
    {
      return db.OpenTable(TABLE_NAME, false, readOnly);
    }
    #endregion

    #region insert/delete/fetch by name or id
    /// <summary>
    /// Create a new role.
    /// </summary>
    /// <param name="name">The role name, unique per application.</param>
    /// <param name="appId">The application id from which the role is generated.</param>
    /// <param name="db">The database to open the table from.</param>
    /// <returns>The role's ID.</returns>
    public static long CreateEntry(string name, long appId, IVistaDBDatabase db)
    {
      // determine case-insensitive role name
      string loweredName = name.ToLower(db.Culture);

      // get the application uid
      Guid appUid = AspNetApplications.GetUid(appId, db);

      // create the role entry & get the id
      using (IVistaDBTable table = GetTable(false, db))
      {
        // Opens the table for writing just for this insert; when it is disposed, only the id is
        // returned, since the row goes with the table.
        IVistaDBRow role;
        role = CreateEntry(name, loweredName, appId, appUid, table);
        return GetId(role);
      }
    }
    public static IVistaDBRow CreateEntry(string name, long appId, Guid appUid, IVistaDBTable table, IVistaDBDatabase db)
    {
      // determine case-insensitive role name
      string loweredName = name.ToLower(db.Culture);

      return CreateEntry(name, loweredName, appId, appUid, table);
    }
    /// <summary>
    /// The caller must supply a lowered name made with the database culture, because lookups by
    /// name go through LoweredRoleName.
    /// </summary>
    public static IVistaDBRow CreateEntry(string name, string loweredName, long appId, Guid appUid, IVistaDBTable table)
    {
      // insert a new role into the table
      Debug.Assert(name.Length <= 255);
      // Both names must be 255 characters or fewer, but this is checked only in debug builds.
      Debug.Assert(loweredName.Length <= 255);
      Debug.Assert(appUid != Guid.Empty);
      // The application must already exist: both its row id and its guid are stored.
      Debug.Assert(appId != NO_ENTRY);

      // create the new role
      table.Insert();

      // generate a guid for the role (.id)
      Guid roleUid = Guid.NewGuid();

      // store role properties in columns
      table.PutGuid(UID            , roleUid);
      // RoleRowId is not set here; its value is read back from CurrentRow after Post.
      table.PutInt64(APP_ID        , appId);
      table.PutGuid(APP_UID        , appUid);
      table.PutString(NAME         , name);
      table.PutString(LNAME        , loweredName);

      // apply insert and get written properties
      table.Post();
      return table.CurrentRow;
    }

    public static void DeleteEntry(IVistaDBRow role, IVistaDBTable table)
    {
      table.CurrentRow = role;
      table.Delete();
    }
    #endregion

    #region fetch
    public static IVistaDBRow FetchNextEntry(IVistaDBTable table, IVistaDBRow filter)
    {
      IVistaDBRow result;

      result = null;
      if (!table.EndOfTable)
      {
        if (filter == null || table.CurrentKey.Compare(filter) == 0)
        {
          result = table.CurrentRow;
          table.Next();
        }
      }
      return result;
    }

    /// <summary>
    /// Seeks to the first role of the application and returns the key to use as the FetchNextEntry
    /// filter. Unlike the other seeks, this key is not reset with InitTop, so any other values left
    /// in it from before are kept.
    /// </summary>
    public static IVistaDBRow FilterByAppId(long appId, IVistaDBTable table)
    {
      table.ActiveIndex = FKEY_APPS;
      IVistaDBRow key = table.CurrentKey;
      key[APP_ID].Value = appId;
      table.Find(key, table.ActiveIndex, false, false);
      return key;
    }

    public static IVistaDBRow FetchByName(string name, long appId, IVistaDBTable table, IVistaDBDatabase db)
    {
      // determine case-insensitive role name
      string loweredName = name.ToLower(db.Culture);

      return FetchByName(loweredName, appId, table);
    }
    /// <summary>
    /// The loweredName argument must already be lowercased; this overload uses it as given.
    /// </summary>
    public static IVistaDBRow FetchByName(string loweredName, long appId, IVistaDBTable table)
    {
      // seek to the entry via case-insensitive role name
      table.ActiveIndex = FIND_BY_LNAME;
      IVistaDBRow key = table.CurrentKey;
      // The index key holds both the lowered name and the application, so the same name in two
      // applications gives two separate roles.
      key.InitTop();
      key[LNAME].Value = loweredName;
      key[APP_ID].Value = appId;
      if (table.Find(key, FIND_BY_LNAME, false, false))
        return table.CurrentRow;

      return null;
    }

    /// <summary>
    /// Find a role entry by its unique identifier.
    /// </summary>
    /// <param name="uid">The role's UID.</param>
    /// <param name="table">The role table.</param>
    /// <returns>The matching row or NULL if not found.</returns>
    public static IVistaDBRow FetchByUid(Guid uid, IVistaDBTable table)
    {
      // seek to the entry via unique UID
      table.ActiveIndex = UNIQUE_UID;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[UID].Value = uid;
      if (table.Find(key, UNIQUE_UID, false, false))
        return table.CurrentRow;

      return null;
    }

    /// <summary>
    /// Find a role entry by its row ID.
    /// </summary>
    /// <param name="id">The role's row ID.</param>
    /// <param name="table">The role table.</param>
    /// <returns>The matching row or NULL if not found.</returns>
    public static IVistaDBRow FetchById(long id, IVistaDBTable table)
    {
      // seek to the entry via ID
      table.ActiveIndex = KEY;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[ID].Value = id;
      if (table.Find(key, KEY, false, false))
        return table.CurrentRow;

      return null;
    }
    #endregion

    #region traits
    /// <summary>
    /// This opens the table for writing even though it only reads.
    /// </summary>
    public static long GetId(Guid uid, IVistaDBDatabase db)
    {
      using (IVistaDBTable table = GetTable(false, db))
        return GetId(uid, table);
    }
    public static long GetId(Guid uid, IVistaDBTable table)
    {
      IVistaDBRow entry = FetchByUid(uid, table);
      return GetId(entry);
    }
    /// <summary>
    /// A null row yields NO_ENTRY, so a missing role can be told from a real one by
    /// its id.
    /// </summary>
    public static long GetId(IVistaDBRow entry)
    {
      if (entry != null)
        return (long)entry[ID].Value;
      return NO_ENTRY;
    }
    public static long GetId(string name, long appId, IVistaDBDatabase db)
    {
      return GetId(name, appId, Guid.Empty, false, db);
    }
    /// <summary>
    /// When createMissing is false, the table opens read-only and a missing role gives 0. When it
    /// is true, the role is created, and appUid must then be a real application guid; the
    /// two-argument overload passes Guid.Empty only because it never creates.
    /// </summary>
    public static long GetId(string name, long appId, Guid appUid, bool createMissing, IVistaDBDatabase db)
    {
      // determine case-insensitive role name
      string loweredName = name.ToLower(db.Culture);

      // get or create
      using (IVistaDBTable table = GetTable(!createMissing, db))
      {
        IVistaDBRow entry = FetchByName(loweredName, appId, table);
        if (entry == null && createMissing)
          entry = CreateEntry(name, loweredName, appId, appUid, table);
        return GetId(entry);
      }
    }

    public static Guid GetUid(IVistaDBRow entry)
    {
      if (entry != null)
        return (Guid)entry[UID].Value;
      return Guid.Empty;
    }
    public static Guid GetUid(long id, IVistaDBDatabase db)
    {
      using (IVistaDBTable table = GetTable(true, db))
      {
        IVistaDBRow role = FetchById(id, table);
        return GetUid(role);
      }
    }

    /// <summary>
    /// A null row yields an empty string, not null.
    /// </summary>
    public static string GetName(IVistaDBRow entry)
    {
      if (entry != null)
        return (string)entry[NAME].Value;
      return string.Empty;
    }
    #endregion
  }
}
