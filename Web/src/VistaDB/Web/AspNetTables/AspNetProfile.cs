/*
 * Manages the aspnet_Profile table through the VistaDB DDA API, holding one row per user and
 * property name with a string value, a binary value and a UTC update time. CreateTable builds the
 * schema or opens the existing table, and the other methods take that open table and act on its
 * current row. Reading a user's rows is a two-step walk: FilterById or FilterByUser seeks to the
 * user's first row and returns a key, then FetchNextEntry is called repeatedly with that key until
 * it yields null. The table's active index and current row are shared state, so each seek replaces
 * the position left by the previous call.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Profile;
using VistaDB.DDA;

namespace VistaDB.Web.AspNetTables
{
  static class AspNetProfile
  {
    #region constants
    const string TABLE_NAME      = "aspnet_Profile";
    const string KEY             = "PK_aspnet_Profile";
    const string UNIQUE_UID      = "UK_aspnet_Profile_UserId_PropertyName";
    const string FIND_BY_USER    = "IX_aspnet_Profile_UserRowId";
    const string ORDER_BY_UPDATE = "IX_aspnet_Profile_UserRowId_LastUpdatedDate";
    const string FKEY_USERS      = "FK_Profile_User";

    const string USER_ID         = "UserRowId";
    const string USER_UID        = "UserId";
    const string NAME            = "PropertyName";
    const string VALUE           = "PropertyValueString";
    const string BINARY          = "PropertyValueBinary";
    const string LAST_UPDATE     = "LastUpdatedDate";

    const string SQL_PROPERTIES  = "PropertyNames";
    const string SQL_VALUES      = "PropertyValuesString";
    const string SQL_BINARIES    = "PropertyValuesBinary";
    #endregion

    #region table operations
    /// <summary>
    /// Create the profile table, or open it when it exists. The users table must exist.
    /// </summary>
    public static IVistaDBTable CreateTable(IVistaDBDatabase db)
    {
      if (!db.GetTableNames().Contains(TABLE_NAME))
      {
        using (IVistaDBTableSchema schema = db.NewTable(TABLE_NAME))
        {
          const bool NOT_NULL = false;

          schema.AddColumn(USER_ID, VistaDBType.BigInt); schema.DefineColumnAttributes(USER_ID, NOT_NULL, false, false, false, null, "User ID (row binding)");
          schema.AddColumn(USER_UID, VistaDBType.UniqueIdentifier); schema.DefineColumnAttributes(USER_UID, NOT_NULL, false, false, false, null, "User ID");
          schema.AddColumn(NAME, VistaDBType.NVarChar); schema.DefineColumnAttributes(NAME, NOT_NULL, false, false, false, null, "Property name");
          schema.AddColumn(VALUE, VistaDBType.NVarChar);
          schema.AddColumn(BINARY, VistaDBType.VarBinary);
          schema.AddColumn(LAST_UPDATE, VistaDBType.DateTime); schema.DefineColumnAttributes(LAST_UPDATE, NOT_NULL, false, false, false, null, "Last update (UTC)");

          // The primary key on UserRowId plus PropertyName and the unique index on UserId plus
          // PropertyName each allow only one row per user per property, so inserting an existing
          // pair is rejected when posted.
          schema.DefineIndex(KEY, USER_ID + ";" + NAME, true, true);
          schema.DefineIndex(UNIQUE_UID, USER_UID + ";" + NAME, false, true);

          // Removing a user removes its profile rows.
          IVistaDBTable table = db.CreateTable(schema, false, false);
          table.CreateForeignKey(FKEY_USERS, USER_ID, AspNetUsers.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
          return table;
        }
      }
      // An existing table is opened writable as it is, without checking its columns or indexes
      // against the schema above.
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
    // NOTE: profiles cannot be identified by name alone because the parameters are different per application
    // NOTE: profiles are not saved until the app actually updates values

    public static IVistaDBRow CreateEntry(long userId, Guid userUid, string name, string value, byte[] binaryValue, IVistaDBTable table)
    {
      // insert a new profile entry into the table
      Debug.Assert(userUid != Guid.Empty);
      Debug.Assert(userId != AspNetUsers.NO_ENTRY);

      // create the new entry
      table.Insert();

      // store entry properties in columns
      table.PutInt64(USER_ID, userId);
      table.PutGuid(USER_UID, userUid);
      table.PutString(NAME  , name  );
      table.PutString(VALUE , value );
      table.PutBinary(BINARY, binaryValue);
      // Stored in UTC, which is also the value GetLastUpdate returns when it has no row.
      table.PutDateTime(LAST_UPDATE, DateTime.UtcNow);

      // apply insert and get written properties
      table.Post();
      // After Post the current row holds the values as written, and that row is what callers pass
      // back to UpdateTableRow or DeleteEntry.
      return table.CurrentRow;
    }

    /// <summary>
    /// Converts an ASP.NET settings value into row data. A byte[] SerializedValue goes only to the
    /// binary column and a string goes only to the string column. Anything else, including null,
    /// leaves both null. For example, the string "blue" gives data "blue" and binaryData null.
    /// </summary>
    public static IVistaDBRow CreateEntry(IVistaDBRow user, SettingsPropertyValue value, IVistaDBTable table)
    {
      long userId;
      Guid userUid;
      string data;
      byte[] binaryData;

      // get user id
      userId = AspNetUsers.GetId(user);
      userUid = AspNetUsers.GetUid(user);

      // extract property data
      data = null;
      binaryData = null;
      if (value.SerializedValue is byte[])
        binaryData = (byte[])value.SerializedValue;
      else if (value.SerializedValue is string)
        data = (string)value.SerializedValue;

      // create entry
      return CreateEntry(userId, userUid, value.Name, data, binaryData, table);
    }

    public static void UpdateTableRow(IVistaDBRow row, IVistaDBTable table)
    {
      UpdateTableRow(true, row, table);
    }
    /// <summary>
    /// The row must come from this table. Making it current and posting writes its field values
    /// back. Passing false keeps the stored LastUpdatedDate, while the one-argument overload always
    /// stamps the current UTC time.
    /// </summary>
    public static void UpdateTableRow(bool updateLastUpdate, IVistaDBRow row, IVistaDBTable table)
    {
      if (updateLastUpdate)
        row[LAST_UPDATE].Value = DateTime.UtcNow;
      table.CurrentRow = row;
      table.Post();
    }

    public static void DeleteEntry(IVistaDBRow property, IVistaDBTable table)
    {
      table.CurrentRow = property;
      table.Delete();
    }
    #endregion

    #region fetch
    /// <summary>
    /// Returns the current row and advances only while its key equals the filter. It returns null
    /// at end of table or at the first row whose key differs, which ends the caller's loop. With a
    /// null filter every remaining row is returned in index order.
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
    #endregion

    #region find
    public static bool FindById(long userId, IVistaDBTable table)
    {
      // The foreign key's name is used as the index, so the seek runs on UserRowId alone.
      table.ActiveIndex = FKEY_USERS;
      IVistaDBRow key = table.CurrentKey;
      // InitTop resets the key's fields before the user id is set, so the other key columns do not
      // narrow the seek.
      key.InitTop();
      key[USER_ID].Value = userId;
      return table.Find(key, FKEY_USERS, false, false);
    }
    public static IVistaDBRow FilterById(long userId, IVistaDBTable table)
    {
      table.ActiveIndex = FKEY_USERS;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[USER_ID].Value = userId;
      // The result of Find is ignored. FetchNextEntry's key comparison decides afterwards whether
      // the position really belongs to this user, so a user with no rows yields null on the first
      // fetch.
      table.Find(key, FKEY_USERS, false, false);
      // The returned key is the filter for FetchNextEntry and must not be changed during the walk.
      return key;
    }
    public static IVistaDBRow FilterByUser(IVistaDBRow user, IVistaDBTable table)
    {
      long userId = AspNetUsers.GetId(user);
      return FilterById(userId, table);
    }
    #endregion

    #region traits
    public static long GetUserId(IVistaDBRow property)
    {
      return (long)property[USER_ID].Value;
    }
    public static Guid GetUserUid(IVistaDBRow property)
    {
      return (Guid)property[USER_UID].Value;
    }

    public static string GetName(IVistaDBRow property)
    {
      return (string)property[NAME].Value;
    }

    public static bool HasValue(IVistaDBRow property)
    {
      return !property[VALUE].IsNull;
    }
    public static string GetValue(IVistaDBRow property)
    {
      return (string)property[VALUE].Value;
    }

    public static bool HasBinary(IVistaDBRow property)
    {
      return !property[BINARY].IsNull;
    }
    public static byte[] GetBinary(IVistaDBRow property)
    {
      return (byte[])property[BINARY].Value;
    }

    /// <summary>
    /// A null row gives the current UTC time, so GetInfo still works for a user without any stored
    /// property.
    /// </summary>
    public static DateTime GetLastUpdate(IVistaDBRow property)
    {
      if (property != null)
        return (DateTime)property[LAST_UPDATE].Value;
      return DateTime.UtcNow;
    }
    #endregion

    #region profile manager
    public static ProfileInfo GetInfo(IVistaDBRow user, IVistaDBRow property)
    {
      // get user information
      string name;
      bool anon;
      DateTime lastAct;
      name = AspNetUsers.GetUserName(user);
      anon = AspNetUsers.GetAnonymous(user);
      lastAct = AspNetUsers.GetLastActivity(user);

      // create info block
      return new ProfileInfo(name, anon, lastAct, GetLastUpdate(property), -1);
    }

    /// <summary>
    /// Only changes the row in memory. UpdateTableRow must follow for the change to be stored and
    /// its timestamp refreshed.
    /// </summary>
    public static IVistaDBRow UpdateProfile(string value, byte[] binaryValue, IVistaDBRow property)
    {
      property[VALUE].Value = value;
      property[BINARY].Value = binaryValue;
      return property;
    }
    /// <summary>
    /// Uses the same mapping as CreateEntry, so a value that is neither string nor byte[] clears
    /// both columns.
    /// </summary>
    public static IVistaDBRow UpdateProfile(SettingsPropertyValue value, IVistaDBRow property)
    {
      string data = null;
      byte[] binaryData = null;
      if (value.SerializedValue is byte[])
        binaryData = (byte[])value.SerializedValue;
      else if (value.SerializedValue is string)
        data = (string)value.SerializedValue;
      return UpdateProfile(data, binaryData, property);
    }
    #endregion
  }
}
