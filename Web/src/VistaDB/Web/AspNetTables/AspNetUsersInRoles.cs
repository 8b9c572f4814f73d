using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VistaDB.DDA;

namespace VistaDB.Web.AspNetTables
{
  //This mapping cross-references users with their roles. The bridging query is:
  //    exists (select 1 from 
  //            Users U, 
  //            Roles R, 
  //            UsersInRoles UR
  //            where U.UserRowId = UR.UserRowId () and R.RoleRowId = UR.RoleRowId ())

  /// <summary>
  /// Table binding type. Binds users with roles.
  /// </summary>
  /// <remarks>
  /// Ideal for general storage queries.
  /// </remarks>
  static class AspNetUsersInRoles
  {
    #region constants
    /// <summary>
    /// Constants are public so other table helpers can filter and join on this table's index and
    /// column names.
    /// </summary>
    public const string TABLE_NAME   = "aspnet_UsersInRoles";
    public const string KEY          = "PK_aspnet_UsersInRoles";
    public const string UNIQUE_UID   = "UK_aspnet_UsersInRoles_RoleId_UserId";
    public const string FKEY_ROLES   = "FK_UsersRole_Role";
    public const string FKEY_USERS   = "FK_UsersRole_User";
    //
    public const string ROLE_ID      = "RoleRowId";
    public const string ROLE_UID     = "RoleId";
    public const string USER_ID      = "UserRowId";
    public const string USER_UID     = "UserId";
    #endregion

    #region utility
    public static string TableName
    {
      get { return TABLE_NAME; }
    }
    #endregion
    #region table operations
    /// <summary>
    /// Create a memory-map or binary table of roles between users and roles.
    /// </summary>
    /// <param name="db">The database from which the table is created.</param>
    /// <returns>The opened table.</returns>
    public static IVistaDBTable CreateTable(IVistaDBDatabase db)
    {
      // create usersinroles table & set index position
      if (!db.GetTableNames().Contains(TABLE_NAME))
      {
        // CREATE
        // ~~~~~~
        //  CREATE TABLE aspnet_usersinroles
        //  (
        //   UserRowId    bigint NOT NULL references aspnet_Users (UserRowId),
        //   RoleRowId    bigint NOT NULL references aspnet_Roles (RoleRowId),
        //   UserId       uniqueidentifier NOT NULL,
        //   RoleId       uniqueidentifier NOT NULL,
        //   PRIMARY KEY ( UserRowId, RoleRowId ),
        //   FOREIGN KEY ( UserRowId ) REFERENCES aspnet_Users,
        //   FOREIGN KEY ( RoleRowId ) REFERENCES aspnet_Roles,
        //   UNIQUE      ( UserId,  RoleId)
        //  );
        using (IVistaDBTableSchema schema = db.NewTable(TABLE_NAME))
        {
          // DefineColumnAttributes takes "allow nulls" first, so false here means NOT NULL.
          const bool NOT_NULL = false;

          // create the user in role column
          schema.AddColumn(ROLE_ID, VistaDBType.BigInt); schema.DefineColumnAttributes(ROLE_ID, NOT_NULL, false, false, false, null, "Role ID (row binding)");
          schema.AddColumn(USER_ID, VistaDBType.BigInt); schema.DefineColumnAttributes(USER_ID, NOT_NULL, false, false, false, null, "User ID (row binding)");
          // The primary key is ordered RoleRowId then UserRowId, so lookups by this key must set
          // both parts.
          schema.DefineIndex(KEY, ROLE_ID + ';' + USER_ID, true, true);

          // create unique user/role columns that span table boundaries
          schema.AddColumn(ROLE_UID, VistaDBType.UniqueIdentifier); schema.DefineColumnAttributes(ROLE_UID, NOT_NULL, false, false, false, null, "Role ID");
          schema.AddColumn(USER_UID, VistaDBType.UniqueIdentifier); schema.DefineColumnAttributes(USER_UID, NOT_NULL, false, false, false, null, "User ID");
          // The guid index is unique but not the primary key; it keeps one binding per role and
          // user pair, by guid.
          schema.DefineIndex(UNIQUE_UID, ROLE_UID + ';' + USER_UID, false, true);

          // The foreign keys are added after the table exists, because they are created on the
          // open table. The referenced roles and users tables must already exist.
          IVistaDBTable table = db.CreateTable(schema, false, false);
          // Cascade on both update and delete: removing a role or a user also removes its
          // bindings.
          table.CreateForeignKey(FKEY_ROLES, ROLE_ID, AspNetRoles.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
          table.CreateForeignKey(FKEY_USERS, USER_ID, AspNetUsers.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
          return table;
        }
      }
      // When the table already exists, it is opened as it is; its schema is not checked or
      // upgraded here.
      return GetTable(false, db);
    }

    /// <summary>
    /// Upgrade the table of roles between users and roles, or create it if missing.
    /// </summary>
    /// <param name="db">The database from which the table is created.</param>
    /// <returns>The opened table.</returns>
    public static IVistaDBTable AlterSqlTable(IVistaDBDatabase db)
    {
      // NOTE: using default case-insensitive collation
      IVistaDBTable table;

      // create usersinroles table & set index position
      if (db.GetTableNames().Contains(TABLE_NAME))
      {
        // CREATE
        // ~~~~~~
        //
        // CREATE TABLE aspnet_UsersInRoles
        // (
        //    RoleRowId   BIGINT NOT NULL,
        //    RoleId      UNIQUEIDENTIFIER,
        //    UserRowId   BIGINT NOT NULL,
        //    UserId      UNIQUEIDENTIFIER,
        // 
        //    PRIMARY KEY(RoleRowId, UserRowId),
        //    UNIQUE(RoleId, UserId),
        //
        //    CONSTRAINT FK_UsersRole_User FOREIGN KEY (UserRowId) REFERENCES aspnet_Users (UserRowId),
        //    CONSTRAINT FK_UsersRole_Role FOREIGN KEY (RoleRowId) REFERENCES aspnet_Roles (RoleRowId),
        // );
        using (IVistaDBTableSchema schema = db.TableSchema(TABLE_NAME))
        {
          // Both row id columns present means the table was already upgraded, so the upgrade is
          // skipped.
          if (schema[USER_ID] != null && schema[ROLE_ID] != null)
            return GetTable(false, db);

          // drop all constraints
          List<string> indices = new List<string>();
          // Every constraint is collected here. The names are collected first, because
          // dropping while iterating would change the collection being read.
          foreach (IVistaDBConstraintInformation info in schema.Constraints.Values)
          {
            IVistaDBConstraintInformation ct = info;
            indices.Add(ct.Name);
          }
          foreach (string index in indices)
            schema.DropConstraint(index);

          // drop all indices
          indices.Clear();
          // Indexes still left after the constraints are dropped are removed as well, so the old
          // keys cannot block the rows while the new columns are filled.
          foreach (IVistaDBIndexInformation info in schema.Indexes.Values)
          {
            indices.Add(info.Name);
          }
          foreach (string index in indices)
            schema.DropIndex(index);

          // create the user in role column
          if (schema[ROLE_ID] == null || schema[USER_ID] == null)
          {
            // Step 1: force add new column, leave null default invalid temporarily
            if (schema[ROLE_ID] == null)
              schema.AddColumn(ROLE_ID, VistaDBType.BigInt);
            // The new columns are added as nullable; existing rows have no values for them yet,
            // and a NOT NULL column could not be added to a table that already has rows.
            if (schema[USER_ID] == null)
              schema.AddColumn(USER_ID, VistaDBType.BigInt);

            // Step 1: alter table
            db.AlterTable(TABLE_NAME, schema);

            // Step 2: set the user row ids
            using (IVistaDBTable userRoleTable = table = GetTable(false, db))
            {
              Dictionary<Guid, long> roleIds = new Dictionary<Guid, long>();
              Dictionary<Guid, long> userIds = new Dictionary<Guid, long>();

              // open driving tables in order to look up ids from guids
              userRoleTable.ActiveIndex = null;
              using (IVistaDBTable roleTable = AspNetRoles.GetTable(true, db))
              using (IVistaDBTable userTable = AspNetUsers.GetTable(true, db))
              {
                // walk whole table
                userRoleTable.First();
                while (!userRoleTable.EndOfTable)
                {
                  // find id associated with role uid
                  Guid roleUid = (Guid)userRoleTable.CurrentRow[ROLE_UID].Value;
                  long roleId;
                  // Each guid is looked up once, since many bindings share the same role or user.
                  // A guid with no match stores 0.
                  if (!roleIds.TryGetValue(roleUid, out roleId))
                  {
                    roleId = AspNetRoles.GetId(roleUid, roleTable);
                    roleIds.Add(roleUid, roleId);
                  }
                  userRoleTable.CurrentRow[ROLE_ID].Value = roleId;

                  // find id associated with user uid
                  Guid userUid = (Guid)userRoleTable.CurrentRow[USER_UID].Value;
                  long userId;
                  if (!userIds.TryGetValue(userUid, out userId))
                  {
                    userId = AspNetUsers.GetId(userUid, userTable);
                    userIds.Add(userUid, userId);
                  }
                  userRoleTable.CurrentRow[USER_ID].Value = userId;

                  // add the updated row
                  userRoleTable.Post();

                  // next
                  userRoleTable.Next();
                }
              }
            }

            // Step 3: create the properly bound columns
            schema.DefineColumnAttributes(ROLE_ID, false, false, false, false, null, "Role ID (row binding)");
            schema.DefineColumnAttributes(USER_ID, false, false, false, false, null, "User ID (row binding)");
          }

          // Step 4: CreateTable unique index
          schema.DefineIndex(KEY, ROLE_ID + ';' + USER_ID, true, true);
          schema.DefineIndex(UNIQUE_UID, ROLE_UID + ';' + USER_UID, false, true);

          // Step 5: final alter
          db.AlterTable(TABLE_NAME, schema);
        }

        // create constraints
        table = GetTable(false, db);
        // The foreign keys are created on a fresh handle after the last alter, because all
        // constraints were dropped above.
        table.CreateForeignKey(FKEY_ROLES, ROLE_ID, AspNetRoles.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
        table.CreateForeignKey(FKEY_USERS, USER_ID, AspNetUsers.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
      }
      else
        table = CreateTable(db);
      return table;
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
    /// <summary>
    /// Looks up both guids through separate read-only opens, then inserts through another table
    /// instance.
    /// </summary>
    public static IVistaDBRow CreateEntry(long userId, long roleId, IVistaDBDatabase db)
    {
      // get the uids associated with the user/role
      Guid userUid = AspNetUsers.GetUid(userId, db);
      Guid roleUid = AspNetRoles.GetUid(roleId, db);

      // add the entry to the table
      return CreateEntry(userId, userUid, roleId, roleUid, db);
    }
    public static IVistaDBRow CreateEntry(long userId, Guid userUid, long roleId, Guid roleUid, IVistaDBDatabase db)
    {
      // insert a new entry into the table
      using (IVistaDBTable table = GetTable(false, db))
        return CreateEntry(userId, userUid, roleId, roleUid, table);
    }
    public static IVistaDBRow CreateEntry(IVistaDBRow user, IVistaDBRow role, IVistaDBTable table)
    {
      // get user id
      long userId = AspNetUsers.GetId(user);
      Guid userUid = AspNetUsers.GetUid(user);
      long roleId = AspNetRoles.GetId(role);
      Guid roleUid = AspNetRoles.GetUid(role);

      // create entry
      return CreateEntry(userId, userUid, roleId, roleUid, table);
    }
    /// <summary>
    /// All four keys must be real. The pair must not already exist, or the unique indexes reject
    /// the insert.
    /// </summary>
    public static IVistaDBRow CreateEntry(long userId, Guid userUid, long roleId, Guid roleUid, IVistaDBTable table)
    {
      // insert a new user/role binding into the table
      Debug.Assert(roleUid != Guid.Empty);
      Debug.Assert(userUid != Guid.Empty);
      Debug.Assert(roleId != AspNetRoles.NO_ENTRY);
      Debug.Assert(userId != AspNetUsers.NO_ENTRY);

      // create the new entry
      table.Insert();

      // store binding properties in columns
      table.PutInt64(ROLE_ID, roleId);
      table.PutGuid(ROLE_UID, roleUid);
      table.PutInt64(USER_ID, userId);
      table.PutGuid(USER_UID, userUid);

      // apply insert and get written properties
      table.Post();
      return table.CurrentRow;
    }

    public static bool DeleteEntry(IVistaDBRow user, IVistaDBRow role, IVistaDBTable table)
    {
      long userId = AspNetUsers.GetId(user);
      long roleId = AspNetRoles.GetId(role);
      return DeleteEntry(userId, roleId, table);
    }
    /// <summary>
    /// Returns false when there is no such binding. The delete acts on the row that the fetch left
    /// current.
    /// </summary>
    public static bool DeleteEntry(long userId, long roleId, IVistaDBTable table)
    {
      // seek to the entry
      if (FetchById(userId, roleId, table) != null)
      {
        table.Delete();
        return true;
      }
      return false;
    }
    public static bool DeleteEntry(Guid userUid, Guid roleUid, IVistaDBTable table)
    {
      // seek to the entry
      if (FetchByUid(userUid, roleUid, table) != null)
      {
        table.Delete();
        return true;
      }
      return false;
    }
    #endregion

    #region fetch
    /// <summary>
    /// Fetch the current entry and advance if filter is NULL or matches key; 
    /// otherwise return NULL.
    /// </summary>
    /// <remarks>
    /// System.Web.Membership manages the resources with a generic method, this keeps the code clean.
    /// </remarks>
    public static IVistaDBRow FetchNextEntry(IVistaDBTable table, IVistaDBRow filter)
    {
      IVistaDBRow result;

      result = null;
      if (!table.EndOfTable)
      {
        // As with the other tables, the filter must be a key of the active index, such as the one
        // FilterByRoleId or FilterByUserId returns.
        if (filter == null || table.CurrentKey.Compare(filter) == 0)
        {
          result = table.CurrentRow;
          table.Next();
        }
      }
      return result;
    }

    /// <summary>
    /// Find a row by its predefined index.
    /// </summary>
    /// <param name="userId">The user id.</param>
    /// <param name="roleId">The role id.</param>
    /// <param name="table">The table to search.</param>
    /// <returns>A found entry or NULL if not found.</returns>
    public static IVistaDBRow FetchById(long userId, long roleId, IVistaDBTable table)
    {
      // find the entry via role and user row ids
      table.ActiveIndex = KEY;
      IVistaDBRow key = table.CurrentKey;
      // InitTop clears the key first; both key parts are then set, so the search matches exactly
      // one binding.
      key.InitTop();
      key[ROLE_ID].Value = roleId;
      key[USER_ID].Value = userId;
      if (table.Find(key, KEY, false, false))
        return table.CurrentRow;

      return null;
    }
    public static IVistaDBRow FetchByUid(Guid userUid, Guid roleUid, IVistaDBTable table)
    {
      // find the entry via role and user GUIDs
      table.ActiveIndex = UNIQUE_UID;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[ROLE_UID].Value = roleUid;
      key[USER_UID].Value = userUid;
      if (table.Find(key, UNIQUE_UID, false, false))
        return table.CurrentRow;

      return null;
    }

    /// <summary>
    /// Seeks to the first binding of the role and returns the key to use as the FetchNextEntry
    /// filter.
    /// </summary>
    public static IVistaDBRow FilterByRoleId(long roleId, IVistaDBTable table)
    {
      table.ActiveIndex = FKEY_ROLES;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[ROLE_ID].Value = roleId;
      table.Find(key, table.ActiveIndex, false, false);
      return key;
    }

    public static IVistaDBRow FilterByUserId(long userId, IVistaDBTable table)
    {
      table.ActiveIndex = FKEY_USERS;
      IVistaDBRow key = table.CurrentKey;
      key.InitTop();
      key[USER_ID].Value = userId;
      table.Find(key, table.ActiveIndex, false, false);
      return key;
    }
    #endregion

    #region traits
    [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "bindings")]
    public static bool HasUsers(long roleId, IVistaDBDatabase db)
    {
      bool valid;
      using (IVistaDBTable bindings = GetTable(true, db))
      {
        IVistaDBRow filter = FilterByRoleId(roleId, bindings);
        // Find positions the table at or after the key, so EndOfTable being false does not by
        // itself prove that this role has a binding.
        valid = FetchNextEntry(bindings, filter) != null;
      }
      return valid;
    }
    [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "bindings")]
    public static bool HasRoles(long userId, IVistaDBDatabase db)
    {
      bool valid;
      using (IVistaDBTable bindings = GetTable(true, db))
      {
        IVistaDBRow filter = FilterByUserId(userId, bindings);
        valid = FetchNextEntry(bindings, filter) != null;
      }
      return valid;
    }
    public static bool HasId(long userId, long roleId, IVistaDBDatabase db)
    {
      using (IVistaDBTable bindings = GetTable(true, db))
        return HasId(userId, roleId, bindings);
    }
    public static bool HasId(IVistaDBRow user, IVistaDBRow role, IVistaDBTable table)
    {
      long userId = AspNetUsers.GetId(user);
      long roleId = AspNetRoles.GetId(role);
      return HasId(userId, roleId, table);
    }
    public static bool HasId(long userId, long roleId, IVistaDBTable table)
    {
      return FetchById(userId, roleId, table) != null;
    }
    public static bool HasUid(Guid userUid, Guid roleUid, IVistaDBDatabase db)
    {
      using (IVistaDBTable bindings = GetTable(true, db))
        return HasUid(userUid, roleUid, bindings);
    }
    public static bool HasUid(Guid userUid, Guid roleUid, IVistaDBTable table)
    {
      return FetchByUid(userUid, roleUid, table) != null;
    }

    /// <summary>
    /// A null row gives 0, the same id the roles and users helpers use for "no entry".
    /// </summary>
    public static long GetUserId(IVistaDBRow entry)
    {
      if (entry != null)
        return (long)entry[USER_ID].Value;
      return AspNetUsers.NO_ENTRY;
    }
    public static long GetRoleId(IVistaDBRow entry)
    {
      if (entry != null)
        return (long)entry[ROLE_ID].Value;
      return AspNetRoles.NO_ENTRY;
    }
    #endregion
  }
}
