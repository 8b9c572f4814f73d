using System;
using System.Linq;
using VistaDB.DDA;

namespace VistaDB.Web.AspNetTables
{
  /// <summary>
  /// Static helpers over the users table; a user is known by its row id, by its guid, and by its
  /// lowercased name within one application.
  /// </summary>
  static class AspNetUsers
  {
    #region constants
    /// <summary>
    /// Row id that stands for "no user"; the id lookups return it when nothing is found.
    /// </summary>
    public const int NO_ENTRY = 0;

    const string TABLE_NAME        = "aspnet_Users";
    const string KEY               = "PK_aspnet_Users";
    const string UNIQUE_UID        = "UK_aspnet_Users_UserId";
    const string FIND_BY_LNAME     = "IX_aspnet_Users_LoweredUserName";
    const string ORDER_BY_ACTIVITY = "IX_aspnet_Users_ApplicationRowId_LastActivityDate";
    const string FKEY_APPS         = "FK_User_Application";

    const string ID                = "UserRowId";        // BIGINT IDENTITY
    const string UID               = "UserId";           // UNIQUEIDENTIFIER
    const string APP_ID            = "ApplicationRowId"; // BIGINT
    const string APP_UID           = "ApplicationId";    // UNIQUEIDENTIFIER
    const string NAME              = "UserName";         // NVARCHAR (256)
    const string LNAME             = "LoweredUserName";  // NVARCHAR (256)
    const string ANONYMOUS         = "IsAnonymous";      // BIT
    const string LAST_ACTIVITY     = "LastActivityDate"; // DATETIME (UTC)
    #endregion

    #region utility
    public static string TableName
    {
      get { return TABLE_NAME; }
    }
    #endregion
    #region table operations
    /// <summary>
    /// Create the users table, or open it when it exists. The applications table must exist.
    /// </summary>
    public static IVistaDBTable CreateTable(IVistaDBDatabase db)
    {
      if (!db.GetTableNames().Contains(TABLE_NAME))
      {
        using (IVistaDBTableSchema schema = db.NewTable(TABLE_NAME))
        {
          const bool NOT_NULL = false;

          schema.AddColumn(ID, VistaDBType.BigInt); schema.DefineIdentity(ID);
          schema.AddColumn(UID, VistaDBType.UniqueIdentifier); schema.DefineColumnAttributes(UID, NOT_NULL, false, false, false, null, "User ID");
          schema.AddColumn(APP_ID, VistaDBType.BigInt); schema.DefineColumnAttributes(APP_ID, NOT_NULL, false, false, false, null, "Application ID (row binding)");
          schema.AddColumn(APP_UID, VistaDBType.UniqueIdentifier); schema.DefineColumnAttributes(APP_UID, NOT_NULL, false, false, false, null, "Application ID");
          schema.AddColumn(NAME, VistaDBType.NVarChar); schema.DefineColumnAttributes(NAME, NOT_NULL, false, false, false, null, "User name");
          schema.AddColumn(LNAME, VistaDBType.NVarChar); schema.DefineColumnAttributes(LNAME, NOT_NULL, false, false, false, null, "Lowered user name");
          schema.AddColumn(ANONYMOUS, VistaDBType.Bit); schema.DefineColumnAttributes(ANONYMOUS, NOT_NULL, false, false, false, null, "Anonymous user");
          schema.AddColumn(LAST_ACTIVITY, VistaDBType.DateTime); schema.DefineColumnAttributes(LAST_ACTIVITY, NOT_NULL, false, false, false, null, "Last activity (UTC)");

          schema.DefineIndex(KEY, ID, true, true);
          schema.DefineIndex(UNIQUE_UID, UID, false, true);
          schema.DefineIndex(FIND_BY_LNAME, LNAME + ';' + APP_ID, false, true);
          schema.DefineIndex(ORDER_BY_ACTIVITY, APP_ID + ';' + LAST_ACTIVITY, false, false);

          // Removing an application removes its users.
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

    #region insert/delete
    public static IVistaDBRow CreateEntry(string name, bool isAnonymous, IVistaDBRow app, IVistaDBTable table, IVistaDBDatabase db)
    {
      return CreateEntry(name, isAnonymous, Guid.NewGuid(), app, table, db);
    }
    /// <summary>
    /// Create a user of the application under the given guid; its last activity is now.
    /// </summary>
    public static IVistaDBRow CreateEntry(string name, bool isAnonymous, Guid uid, IVistaDBRow app, IVistaDBTable table, IVistaDBDatabase db)
    {
      table.Insert();

      table.PutGuid(UID             , uid);
      table.PutInt64(APP_ID         , AspNetApplications.GetId(app));
      table.PutGuid(APP_UID         , AspNetApplications.GetUid(app));
      table.PutString(NAME          , name);
      table.PutString(LNAME         , name.ToLower(db.Culture));
      table.PutBoolean(ANONYMOUS    , isAnonymous);
      table.PutDateTime(LAST_ACTIVITY, DateTime.UtcNow);

      table.Post();
      return table.CurrentRow;
    }

    /// <summary>
    /// Deletes the user; its profile, membership and role rows go with it.
    /// </summary>
    public static void DeleteEntry(IVistaDBRow user, IVistaDBTable table)
    {
      table.CurrentRow = user;
      table.Delete();
    }

    /// <summary>
    /// Stamps the last activity in UTC on the row; the caller posts it.
    /// </summary>
    public static IVistaDBRow UpdateActivity(IVistaDBRow user)
    {
      user[LAST_ACTIVITY].Value = DateTime.UtcNow;
      return user;
    }
    #endregion

    #region fetch
    /// <summary>
    /// Returns the current row and advances while its key equals the filter (any row for a null
    /// filter); null at the end.
    /// </summary>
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
    /// Seeks to the first user of the application and returns the key to use as the
    /// FetchNextEntry filter.
    /// </summary>
    public static IVistaDBRow FilterByAppId(long appId, IVistaDBTable table)
    {
      table.ActiveIndex = FKEY_APPS;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[APP_ID].Value = appId;
      table.Find(key, table.ActiveIndex, false, false);
      return key;
    }

    /// <summary>
    /// Limits the table to the application's users whose last activity lies between the two dates
    /// (both included), in order of activity; FetchNextEntry then walks them with a null filter.
    /// </summary>
    public static void FilterByActivity(long appId, DateTime from, DateTime to, IVistaDBTable table)
    {
      table.ActiveIndex = ORDER_BY_ACTIVITY;
      IVistaDBRow low = table.CurrentKey;
      low.InitTop();
      low[APP_ID].Value = appId;
      low[LAST_ACTIVITY].Value = from;
      IVistaDBRow high = table.CurrentKey;
      high.InitTop();
      high[APP_ID].Value = appId;
      high[LAST_ACTIVITY].Value = to;
      table.SetScope(low, high);
    }

    public static IVistaDBRow FetchByUserName(string name, IVistaDBRow app, IVistaDBTable table, IVistaDBDatabase db)
    {
      return FetchByName(name.ToLower(db.Culture), AspNetApplications.GetId(app), table);
    }
    /// <summary>
    /// The loweredName argument must already be lowercased; this overload uses it as given.
    /// </summary>
    public static IVistaDBRow FetchByName(string loweredName, long appId, IVistaDBTable table)
    {
      table.ActiveIndex = FIND_BY_LNAME;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[LNAME].Value = loweredName;
      key[APP_ID].Value = appId;
      if (table.Find(key, FIND_BY_LNAME, false, false))
        return table.CurrentRow;

      return null;
    }

    public static IVistaDBRow FetchByUid(Guid uid, IVistaDBTable table)
    {
      table.ActiveIndex = UNIQUE_UID;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[UID].Value = uid;
      if (table.Find(key, UNIQUE_UID, false, false))
        return table.CurrentRow;

      return null;
    }

    public static IVistaDBRow FetchById(long id, IVistaDBTable table)
    {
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
    public static long GetId(Guid uid, IVistaDBTable table)
    {
      return GetId(FetchByUid(uid, table));
    }
    /// <summary>
    /// A null row yields NO_ENTRY.
    /// </summary>
    public static long GetId(IVistaDBRow entry)
    {
      if (entry != null)
        return (long)entry[ID].Value;
      return NO_ENTRY;
    }
    public static long GetId(string name, long appId, IVistaDBDatabase db)
    {
      using (IVistaDBTable table = GetTable(true, db))
        return GetId(name, appId, table, db);
    }
    public static long GetId(string name, long appId, IVistaDBTable table, IVistaDBDatabase db)
    {
      return GetId(FetchByName(name.ToLower(db.Culture), appId, table));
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
        return GetUid(FetchById(id, table));
    }

    public static long GetAppId(IVistaDBRow entry)
    {
      return (long)entry[APP_ID].Value;
    }

    public static string GetUserName(IVistaDBRow entry)
    {
      return (string)entry[NAME].Value;
    }

    public static string GetLoweredUserName(IVistaDBRow entry)
    {
      return (string)entry[LNAME].Value;
    }

    public static bool GetAnonymous(IVistaDBRow entry)
    {
      return (bool)entry[ANONYMOUS].Value;
    }

    public static DateTime GetLastActivity(IVistaDBRow entry)
    {
      return (DateTime)entry[LAST_ACTIVITY].Value;
    }
    #endregion
  }
}
