/*
 * Stores ASP.NET membership records in the aspnet_Membership table, one row per user and
 * application, and gives the provider the helpers to create, find, page through, read and change
 * those rows. Lookups set an active index, build a key on the table's CurrentKey, call Find and
 * return the current row or null, so each lookup moves the table cursor and later scans start from
 * there. The Update, Increment and Attempt methods only change values on a row passed in;
 * UpdateTableRow writes such a row back and posts it. CreateTable needs the applications and users
 * tables to exist first, because it adds cascading foreign keys to both.
 */
using System;
using System.Linq;
using System.Web;
using System.Configuration.Provider;
using System.Web.Management;
using System.Web.Security;
using VistaDB.DDA;

namespace VistaDB.Web.AspNetTables
{
    /// <summary>
    /// Defines a aspnet_Membership table object.
    /// </summary>
    internal static class AspNetMembership
    {
        /// <summary>
        /// Returned by GetUserId for a null row, matching the 0 that AspNetApplications.GetId
        /// returns for a missing application.
        /// </summary>
        private const int     NO_ENTRY    = 0;

        private const string  TABLE_NAME     = "aspnet_Membership"; 

        /// <summary>
        /// Index names: the primary key and UNIQUE_UID are compound keys over the user and
        /// application; FIND_BY_LEMAIL pairs the lowered email with the application row id.
        /// </summary>
        private const string  KEY            = "PK_aspnet_Membership";
        private const string  UNIQUE_UID     = "UK_aspnet_Membership_UserId_ApplicationId";
        private const string  FIND_BY_LEMAIL = "IX_aspnet_Membership_LoweredEmail";
        /// <summary>
        /// These are foreign key names; FilterByAppId also uses FKEY_APPS as the active index name
        /// to walk the rows of one application.
        /// </summary>
        private const string  FKEY_APPS      = "FK_Membership_Application";
        private const string  FKEY_USERS     = "FK_Membership_User";

        /// <summary>
        /// UserRowId and ApplicationRowId hold bigint row ids of the users and applications tables,
        /// while UserId and ApplicationId hold their guids, so a member can be found by either
        /// pair.
        /// </summary>
        private const string  USER_ID        = "UserRowId";
        private const string  USER_UID       = "UserId";
        private const string  APP_ID         = "ApplicationRowId";
        private const string  APP_UID        = "ApplicationId";
        private const string  PASSWORD       = "Password";
        private const string  PWD_FORMAT     = "PasswordFormat";
        private const string  PWD_SALT       = "PasswordSalt";
        private const string  MOBILE_PIN     = "MobilePIN";
        private const string  EMAIL          = "Email";
        private const string  LEMAIL         = "LoweredEmail";
        private const string  PWD_QUESTION   = "PasswordQuestion";
        private const string  PWD_ANSWER     = "PasswordAnswer";
        private const string  APPROVED       = "IsApproved";
        private const string  LOCKED         = "IsLockedOut";
        private const string  CREATED        = "CreateDate";
        private const string  LASTLOGIN      = "LastLoginDate";
        private const string  PWD_CHANGED    = "LastPasswordChangedDate";
        private const string  LAST_LOCKOUT   = "LastLockoutDate";
        private const string  FAILED_PWD_COUNT= "FailedPasswordAttemptCount";
        private const string  FAILED_PWD_START= "FailedPasswordAttemptWindowStart";
        private const string  FAILED_ANS_COUNT= "FailedPasswordAnswerAttemptCount";
        private const string  FAILED_ANS_START= "FailedPasswordAnswerAttemptWindowStart";
        private const string  COMMENT        = "Comment";

        /// <summary>
        /// Gets the membership table name.
        /// </summary>
        public static string TableName
        {
            get { return TABLE_NAME; }
        }

        /// <summary>
        /// Creates the membership table, or opens it when it exists. The applications and users
        /// tables must exist.
        /// </summary>
        public static IVistaDBTable CreateTable(IVistaDBDatabase db)
        {
            // Only a missing table is built; an existing one is opened as it stands, so changing
            // the schema here has no effect on a database that already holds the table.
            if(!db.GetTableNames().Contains(TABLE_NAME)) {
                using(IVistaDBTableSchema schema = db.NewTable(TABLE_NAME)) {
                    foreach(string column in new[] { USER_ID, APP_ID })
                        schema.AddColumn(column, VistaDBType.BigInt);
                    foreach(string column in new[] { USER_UID, APP_UID })
                        schema.AddColumn(column, VistaDBType.UniqueIdentifier);
                    // All text fields, including the password, salt and answer, are NVarChar; the
                    // encoded form of a password is stored as a string.
                    foreach(string column in new[] { PASSWORD, PWD_SALT, MOBILE_PIN, EMAIL, LEMAIL, PWD_QUESTION, PWD_ANSWER, COMMENT })
                        schema.AddColumn(column, VistaDBType.NVarChar);
                    foreach(string column in new[] { PWD_FORMAT, FAILED_PWD_COUNT, FAILED_ANS_COUNT })
                        schema.AddColumn(column, VistaDBType.Int);
                    foreach(string column in new[] { APPROVED, LOCKED })
                        schema.AddColumn(column, VistaDBType.Bit);
                    foreach(string column in new[] { CREATED, LASTLOGIN, PWD_CHANGED, LAST_LOCKOUT, FAILED_PWD_START, FAILED_ANS_START })
                        schema.AddColumn(column, VistaDBType.DateTime);
                    // The eleven columns listed here get their attributes set; CreateEntry writes
                    // every one of them on each insert, while the remaining columns may be left
                    // empty.
                    foreach(string column in new[] { USER_ID, APP_ID, USER_UID, APP_UID, PASSWORD, PWD_FORMAT, APPROVED, LOCKED, CREATED, FAILED_PWD_COUNT, FAILED_ANS_COUNT })
                        schema.DefineColumnAttributes(column, false, false, false, false, null, column);

                    // The final flag is false for the email index, so several members of one
                    // application may share an email, and FetchByEmail returns whichever row Find
                    // lands on.
                    schema.DefineIndex(KEY, USER_ID + ";" + APP_ID, true, true);
                    schema.DefineIndex(UNIQUE_UID, USER_UID + ";" + APP_UID, false, true);
                    schema.DefineIndex(FIND_BY_LEMAIL, LEMAIL + ";" + APP_ID, false, false);

                    // Removing a user or an application removes its membership.
                    IVistaDBTable table = db.CreateTable(schema, false, false);
                    // The foreign keys are added after CreateTable returns, since they are defined
                    // on the created table and not on the schema.
                    table.CreateForeignKey(FKEY_APPS, APP_ID, AspNetApplications.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
                    table.CreateForeignKey(FKEY_USERS, USER_ID, AspNetUsers.TableName, VistaDBReferentialIntegrity.Cascade, VistaDBReferentialIntegrity.Cascade, null);
                    return table;
                }
            }

            // Opened writable, the same as a freshly created table.
            return GetTable(false, db);
        }

        /// <summary>
        /// Opens the membership table.
        /// </summary>
        public static IVistaDBTable GetTable(bool readOnly, IVistaDBDatabase db)
        {
            return db.OpenTable(TABLE_NAME, false, readOnly);
        }

        /// <summary>
        /// Updates a table row.
        /// </summary>
        public static void UpdateTableRow(IVistaDBRow row, IVistaDBTable table)
        {
            // Assigning the row as current and posting persists the changes made by
            // UpdatePassword, UpdateLockout, PasswordAttempt and the other row-changing methods,
            // which do not post.
            table.CurrentRow                       = row;
            table.Post();
        }

        /// <summary>
        /// Creates a password/membership entry.
        /// </summary>
        public static IVistaDBRow CreateEntry(long userId, long appId, string password, int passwordFormat, string passwordSalt, string email, string passwordQuestion, string passwordAnswer, IVistaDBDatabase db)
        {
            // The email is lowered with the database culture; FetchByEmail and UpdateFromUser must
            // lower the same way or lookups by email will miss.
            string                 loweredEmail = email.ToLower(db.Culture);
            // Each GetUid call opens and closes its own read-only table; an application id with no
            // row gives Guid.Empty.
            Guid                   userUid      = AspNetUsers.GetUid(userId, db);
            Guid                   appUid       = AspNetApplications.GetUid(appId, db);

            using(IVistaDBTable     table = GetTable(false, db)) {
                // A member created this way is approved, not locked and has no comment.
                return CreateEntry(userId, userUid, appId, appUid, password, passwordFormat, passwordSalt, email, loweredEmail, passwordQuestion, passwordAnswer, true, false, null, table);
            }
        }

        /// <summary>
        /// Creates a password/membership entry.
        /// </summary>
        public static IVistaDBRow CreateEntry(IVistaDBRow user, IVistaDBRow app, string password, int passwordFormat, string passwordSalt, string email, string loweredEmail, string passwordQuestion, string passwordAnswer, bool isApproved, bool isLocked, string comment, IVistaDBTable table)
        {
            // Rows are reduced to ids and guids; a null application row yields id 0 and Guid.Empty
            // from AspNetApplications.
            return CreateEntry(AspNetUsers.GetId(user), AspNetUsers.GetUid(user), AspNetApplications.GetId(app), AspNetApplications.GetUid(app), password, passwordFormat, passwordSalt, email, loweredEmail, passwordQuestion, passwordAnswer, isApproved, isLocked, comment, table);
        }

        /// <summary>
        /// Creates a password/membership entry.
        /// </summary>
        public static IVistaDBRow CreateEntry(long userId, Guid userUid, long appId, Guid appUid, string password, int passwordFormat, string passwordSalt, string email, string loweredEmail, string passwordQuestion, string passwordAnswer, bool isApproved, bool isLocked, string comment, IVistaDBTable table)
        {
            table.Insert();

            table.PutInt64(USER_ID, userId);
            table.PutGuid(USER_UID, userUid);
            table.PutInt64(APP_ID, appId);
            table.PutGuid(APP_UID, appUid);
            table.PutString(PASSWORD, password);
            table.PutInt32(PWD_FORMAT, passwordFormat);
            table.PutString(PWD_SALT, passwordSalt);
            table.PutString(EMAIL, email);
            table.PutString(LEMAIL, loweredEmail);
            table.PutString(PWD_QUESTION, passwordQuestion);
            table.PutString(PWD_ANSWER, passwordAnswer);
            table.PutBoolean(APPROVED, isApproved);
            table.PutBoolean(LOCKED, isLocked);
            // Timestamps are UTC; a member created locked also gets a last lockout time.
            table.PutDateTime(CREATED, DateTime.UtcNow);
            if(isLocked)
                table.PutDateTime(LAST_LOCKOUT, DateTime.UtcNow);
            // Failure counts start at 0 and the window starts stay empty, so the first failure
            // opens a fresh window.
            table.PutInt32(FAILED_PWD_COUNT, 0);
            table.PutInt32(FAILED_ANS_COUNT, 0);
            table.PutString(COMMENT, comment);

            table.Post();

            return table.CurrentRow;
        }

        /// <summary>
        /// Deletes a membership entry based on the userId and appId.
        /// </summary>
        public static bool DeleteEntry(long userId, long appId, IVistaDBDatabase db)
        {
            using(IVistaDBTable table = GetTable(false, db)) {
                // FetchById leaves the cursor on the found row, which is what Delete removes.
                IVistaDBRow   member  = FetchById(userId, appId, table);

                if(member != null) {
                    table.Delete();
                    return true;
                }
            }

            // Reached both when no row matches and after the using block, so false means nothing
            // was deleted.
            return false;
        }

        /// <summary>
        /// Fetches the next entry on the current table.
        /// </summary>
        public static IVistaDBRow FetchNextEntry(IVistaDBTable table, IVistaDBRow filter)
        {
            // Returns the current row and advances, or null at the end of the table or once the
            // current key no longer equals the filter; a null result ends a scan.
            IVistaDBRow           member = null;

            if(!table.EndOfTable) {
                // A null filter reads to the end of the table in the current index order; a filter
                // such as the key from FilterByAppId stops the scan at the first row of another
                // application.
                if(filter == null || table.CurrentKey.Compare(filter) == 0) {
                    member = table.CurrentRow;
                    table.Next();
                }
            }

            return member;
        }

        /// <summary>
        /// Fetches the next entry on the current table.
        /// </summary>
        public static IVistaDBRow FetchNextEntry(IVistaDBTable table, System.Text.RegularExpressions.Regex emailToMatch, IVistaDBRow filter)
        {
            // Rows whose lowered email fails the pattern are skipped, so a pattern must match
            // lower-case text; null means no matching row remains.
            IVistaDBRow           member = FetchNextEntry(table, filter);

            while(member != null) {
                if(emailToMatch.IsMatch(GetLoweredEmail(member)))
                    break;
                member            = FetchNextEntry(table, filter);
            }

            return member;
        }

        /// <summary>
        /// Gets the number of rows in the table.
        /// </summary>
        public static long GetRecordCount(IVistaDBTable table)
        {
            // This counts every row in the table, not only the rows a filter would return.
            return table.RowCount;
        }

        /// <summary>
        /// Skips the specified number of records.
        /// </summary>
        public static void SkipRecords(IVistaDBTable table, int rows)
        {
            // Moves the cursor by the given number of rows from where it is, so paging calls this
            // after FilterByAppId or another positioning step and before FetchNextEntry.
            table.MoveBy(rows);
        }

        /// <summary>
        /// Filters membership records by application id.
        /// </summary>
        public static IVistaDBRow FilterByAppId(long appId, IVistaDBTable table)
        {
            // Positions the cursor by application row id and returns the key, which callers pass
            // as the filter to FetchNextEntry.
            table.ActiveIndex              = FKEY_APPS;

            IVistaDBRow                   key  = table.CurrentKey;

            key[APP_ID].Value              = appId;

            bool                          have = table.Find(key, table.ActiveIndex, false, false);

            return key;
        }

        /// <summary>
        /// Gets the membership row by lowered email.
        /// </summary>
        public static IVistaDBRow FetchByEmail(string loweredEmail, long appId, IVistaDBTable table)
        {
            // Both parts of the compound key are filled after InitTop, so a search matches the
            // email only within one application.
            table.ActiveIndex        = FIND_BY_LEMAIL;
            IVistaDBRow cKey         = table.CurrentKey;
            cKey.InitTop();
            cKey[LEMAIL].Value       = loweredEmail;
            cKey[APP_ID].Value       = appId;

            bool have                = table.Find(cKey, FIND_BY_LEMAIL, false, false);

            if(have) return table.CurrentRow;

            return null;
        }

        /// <summary>
        /// Fetches a membership entry based on user-id and app-id guids.
        /// </summary>
        public static IVistaDBRow FetchByUid(Guid userUid, Guid appUid, IVistaDBTable table)
        {
            // Finds the member by user and application guids through the unique index.
            table.ActiveIndex        = UNIQUE_UID;
            IVistaDBRow cKey         = table.CurrentKey;
            cKey.InitTop();
            cKey[USER_UID].Value     = userUid;
            cKey[APP_UID].Value      = appUid;

            bool                    have = table.Find(cKey, UNIQUE_UID, false, false);

            if(have) return table.CurrentRow;

            return null;
        }

        /// <summary>
        /// Fetches a membership entry based on the user-id and app-id.
        /// </summary>
        public static IVistaDBRow FetchById(long userId, long appId, IVistaDBTable table)
        {
            // Finds the member by user and application row ids through the primary key.
            table.ActiveIndex      = KEY;
            IVistaDBRow cKey       = table.CurrentKey;
            cKey.InitTop();
            cKey[USER_ID].Value    = userId;
            cKey[APP_ID].Value     = appId;

            bool                    have = table.Find(cKey, KEY, false, false);

            if(have) return table.CurrentRow;

            return null;
        }

        /// <summary>
        /// Fetches a membership entry based on the user entry..
        /// </summary>
        public static IVistaDBRow FetchByUser(IVistaDBRow user, IVistaDBTable table)
        {
            table.ActiveIndex      = KEY;
            IVistaDBRow cKey       = table.CurrentKey;
            cKey.InitTop();
            // The user row supplies both its own id and its application id, so the member is
            // looked up in the user's own application.
            cKey[USER_ID].Value    = AspNetUsers.GetId(user);
            cKey[APP_ID].Value     = AspNetUsers.GetAppId(user);

            bool                    have = table.Find(cKey, KEY, false, false);

            if(have) return table.CurrentRow;

            return null;
        }

        /// <summary>
        /// Gets the current member.
        /// </summary>
        public static IVistaDBRow GetMember(IVistaDBTable table)
        {
            // Only meaningful after a Find or FetchNextEntry has placed the cursor on a row.
            return table.CurrentRow;
        }

        /// <summary>
        /// Gets the user id for this entry.
        /// </summary>
        public static long GetUserId(IVistaDBRow member)
        {
            // Reads the user row id, or 0 when no row is given.
            if(member != null)
                return (long)member[USER_ID].Value;

            return NO_ENTRY;
        }

        /// <summary>
        /// Gets the user for this membership entry.
        /// </summary>
        public static MembershipUser GetUser(string providerName, string userName, DateTime lastActivity, IVistaDBRow member)
        {
            // The provider name fills the constructor's first parameter and the user guid (alias)
            // fills its third, the provider user key.
            string                  providerUserKey = providerName;
            string                  username        = userName;
            object alias            = member[USER_UID].Value;
            string                  email           = (string)member[EMAIL].Value;
            string                  passwordQuestion= (string)member[PWD_QUESTION].Value;
            string                  comment         = (string)member[COMMENT].Value;
            bool                    isApproved      = (bool)member[APPROVED].Value;
            bool                    isLockedOut     = (bool)member[LOCKED].Value;
            DateTime                creationDate    = (DateTime)member[CREATED].Value;
            // A member who never logged in or never changed a password reports the creation date
            // for those fields.
            DateTime                lastLoginDate   = (DateTime?)member[LASTLOGIN].Value ?? (DateTime)member[CREATED].Value;
            DateTime                lastActivityDate= lastActivity;
            DateTime                lastPasswordChangedDate = (DateTime?)member[PWD_CHANGED].Value ?? (DateTime)member[CREATED].Value;
            // A member never locked out reports new DateTime(), which is DateTime.MinValue.
            DateTime                lastLockoutDate = (DateTime)(member[LAST_LOCKOUT].Value ?? new DateTime());

            return new MembershipUser(providerUserKey, username, alias, email, passwordQuestion, comment, 
                isApproved, isLockedOut, creationDate, lastLoginDate, lastActivityDate, lastPasswordChangedDate, lastLockoutDate);
        }

        /// <summary>
        /// Gets the user for this membership entry.
        /// </summary>
        public static MembershipUser GetUser(string providerName, IVistaDBRow user, IVistaDBRow member)
        {
            // Name and last activity come from the user row, the rest from the membership row.
            return GetUser(providerName, AspNetUsers.GetUserName(user), AspNetUsers.GetLastActivity(user), member);
        }

        /// <summary>
        /// Gets the user for this membership entry.
        /// </summary>
        public static MembershipUser GetUser(long userId, long appId, string providerName, IVistaDBDatabase db)
        {
            string                  userName;
            DateTime                lastActivity;

            // The users table is read and closed before the membership table is opened; a missing
            // user or membership row gives null.
            using(IVistaDBTable    table = AspNetUsers.GetTable(true, db)) {
                IVistaDBRow         user  = AspNetUsers.FetchById(userId, table);

                if(user == null)
                    return null;

                userName                  = AspNetUsers.GetUserName(user);
                lastActivity              = AspNetUsers.GetLastActivity(user);
            }

            using(IVistaDBTable table = GetTable(true, db)) {
                IVistaDBRow member           = FetchById(userId, appId, table);

                if(member != null) {
                    return GetUser(providerName, userName, lastActivity, member);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the locked out status of this membership entry.
        /// </summary>
        public static bool GetLockedOut(IVistaDBRow member)
        {
            // A null row counts as not locked out.
            return member != null && (bool)member[LOCKED].Value;
        }

        /// <summary>
        /// Gets the password for this member entry.
        /// </summary>
        public static string GetPassword(IVistaDBRow member)
        {
            // The stored value is returned as is, still in its encoded form.
            if(member != null)
                return (string)member[PASSWORD].Value;

            return string.Empty;
        }

        /// <summary>
        /// Gets the password format for this member entry.
        /// </summary>
        public static int GetPasswordFormat(IVistaDBRow member)
        {
            if(member != null)
                return (int)member[PWD_FORMAT].Value;

            // A null row reports the Clear format.
            return (int)MembershipPasswordFormat.Clear;
        }

        /// <summary>
        /// Gets the password salt for this member entry.
        /// </summary>
        public static string GetPasswordSalt(IVistaDBRow member)
        {
            if(member != null)
                return (string)member[PWD_SALT].Value;

            return string.Empty;
        }

        /// <summary>
        /// Gets the password answer for this entry.
        /// </summary>
        public static string GetPasswordAnswer(IVistaDBRow member)
        {
            if(member != null)
                return (string)member[PWD_ANSWER].Value;

            return string.Empty;
        }

        /// <summary>
        /// Gets the email for this membership entry.
        /// </summary>
        public static string GetLoweredEmail(IVistaDBRow member)
        {
            if(member != null)
                return (string)member[LEMAIL].Value;

            return string.Empty;
        }

        /// <summary>
        /// Delegate decoder for passwords.
        /// </summary>
        public delegate string PasswordDecoder(string encodedPassword, int format);

        /// <summary>
        /// Gets the password and/or the decoded password as necessary.
        /// </summary>
        public static string GetDecodedPassword(IVistaDBRow member, PasswordDecoder decoder)
        {
            // Without a decoder the stored value is returned unchanged.
            if(decoder != null) {
                return decoder(GetPassword(member), GetPasswordFormat(member));
            }

            return GetPassword(member);
        }

        /// <summary>
        /// Updates the membership password.
        /// </summary>
        public static IVistaDBRow UpdatePassword(string password, IVistaDBRow member)
        {
            // Format and salt stay as stored, so the password must already be encoded with the
            // member's own format and salt, as EncodePassword does.
            member[PASSWORD].Value    = password;
            member[PWD_CHANGED].Value = DateTime.UtcNow;
            return member;
        }

        /// <summary>
        /// Updates the membership password.
        /// </summary>
        public static IVistaDBRow UpdatePassword(string password, int passwordFormat, string passwordSalt, IVistaDBRow member)
        {
            // Sets a new format and salt along with the password; the change time is UTC.
            member[PASSWORD].Value    = password;
            member[PWD_FORMAT].Value  = passwordFormat;
            member[PWD_SALT].Value    = passwordSalt;
            member[PWD_CHANGED].Value = DateTime.UtcNow;
            return member;
        }

        /// <summary>
        /// Updates the member password answer.
        /// </summary>
        public static IVistaDBRow UpdatePasswordQuestion(string question, string answer, IVistaDBRow member)
        {
            // The answer is stored as given; PasswordAnswerAttempt later compares it ignoring
            // case.
            member[PWD_QUESTION].Value= question;
            member[PWD_ANSWER].Value  = answer;
            return member;
        }

        /// <summary>
        /// Updates the membership lockout.
        /// </summary>
        public static IVistaDBRow UpdateLockout(bool isLockedOut, IVistaDBRow member)
        {
            // The lockout date is set only when locking; unlocking leaves the last date in place
            // and clears the failure counts and their windows, as for a new entry.
            if(isLockedOut) {
                member[LAST_LOCKOUT].Value = DateTime.UtcNow;
            } else {
                member[FAILED_PWD_COUNT].Value = 0;
                member[FAILED_PWD_START].Value = null;
                member[FAILED_ANS_COUNT].Value = 0;
                member[FAILED_ANS_START].Value = null;
            }

            // The flag is set last, after the date or the counters it goes with.
            member[LOCKED].Value      = isLockedOut;
            return member;
        }

        /// <summary>
        /// Updates user information.
        /// </summary>
        public static IVistaDBRow UpdateFromUser(MembershipUser user, IVistaDBRow member, IVistaDBDatabase db)
        {
            // The lowered email is kept in step with the email so FetchByEmail still finds the
            // member after an update.
            member[EMAIL].Value            = user.Email;
            member[LEMAIL].Value           = user.Email.ToLower(db.Culture);
            member[COMMENT].Value          = user.Comment;
            member[APPROVED].Value         = user.IsApproved;
            member[LASTLOGIN].Value        = user.LastLoginDate;
            return member;
        }

        /// <summary>
        /// Encodes the password.
        /// </summary>
        public delegate string PasswordEncoder(string password, int format, string salt);

        /// <summary>
        /// Encodes the password.
        /// </summary>
        public static string EncodePassword(string password, PasswordEncoder encoder, IVistaDBRow member)
        {
            // The member's own format and salt are used, so the result can be compared with the
            // stored password in PasswordAttempt.
            return encoder(password, GetPasswordFormat(member), GetPasswordSalt(member));
        }

        /// <summary>
        /// Decodes the password if required.
        /// </summary>
        public static string DecodePassword(string encodedPassword, PasswordDecoder decoder, IVistaDBRow member)
        {
            // Decodes with the member's stored format; the decoder is required here, unlike in
            // GetDecodedPassword.
            return decoder(encodedPassword, GetPasswordFormat(member));
        }

        /// <summary>
        /// Counts password attempts.
        /// </summary>
        public static bool PasswordAttempt(string encodedPassword, int windowMinutes, int maxAttempts, IVistaDBRow member)
        {
            // A locked member fails at once, and the counter is not raised.
            if(GetLockedOut(member))
                return false;

            // The check is an exact, case-sensitive comparison of encoded strings; a null input
            // counts as a failed attempt.
            if(encodedPassword == null || !encodedPassword.Equals(GetPassword(member))) {
                // Failures past the limit lock the member: with maxAttempts 5, the sixth failure
                // in one window makes the count 6 and sets the lockout.
                int             attempts = IncrementPasswordAttempts(member, windowMinutes);

                if(attempts > maxAttempts)
                    UpdateLockout(true, member);

                return false;
            }

            // A right password before the lock sets the counter back to zero, as for a new entry.
            member[FAILED_PWD_COUNT].Value = 0;
            member[FAILED_PWD_START].Value = null;
            return true;
        }

        /// <summary>
        /// Counts password question attempts.
        /// </summary>
        public static bool PasswordAnswerAttempt(string encodedAnswer, int windowMinutes, int maxAttempts, IVistaDBRow member, IVistaDBDatabase db)
        {
            // As with passwords, a locked member fails without counting.
            if(GetLockedOut(member))
                return false;

            // Unlike the password check, answers compare after both sides are lowered with the
            // database culture, so case does not matter.
            if(encodedAnswer == null || !encodedAnswer.ToLower(db.Culture).Equals(GetPasswordAnswer(member).ToLower(db.Culture))) {
                int             attempts = IncrementPasswordAnswerAttempts(member, windowMinutes);

                if(attempts > maxAttempts)
                    UpdateLockout(true, member);

                return false;
            }

            // A right answer resets the answer counter and its window, leaving the password
            // counter alone.
            member[FAILED_ANS_COUNT].Value = 0;
            member[FAILED_ANS_START].Value = null;
            return true;
        }

        /// <summary>
        /// Increments the password answer attempt count.
        /// </summary>
        public static int IncrementPasswordAnswerAttempts(IVistaDBRow member, int windowMinutes)
        {
            DateTime                attemptStart = DateTime.UtcNow;

            // The first failure after a reset stores now as the window start; later failures keep
            // the stored start, so the window runs from the first failure, not the latest.
            if(member[FAILED_ANS_START].IsNull)
                member[FAILED_ANS_START].Value= attemptStart;
            else
                attemptStart                  = (DateTime)member[FAILED_ANS_START].Value;

            int                     attempts  = 1;

            // The count grows only while the window start is within windowMinutes of now. With a
            // 10 minute window and a start 7 minutes ago, the stored count rises by one; with a
            // start 11 minutes ago, the count becomes 1 and a new window starts now.
            if(attemptStart.CompareTo(DateTime.UtcNow.AddMinutes(-windowMinutes)) >= 0)
                attempts                      = (int)member[FAILED_ANS_COUNT].Value + 1;
            else
                attemptStart                  = DateTime.UtcNow;

            member[FAILED_ANS_START].Value    = attemptStart;
            member[FAILED_ANS_COUNT].Value    = attempts;

           // The returned count is what PasswordAnswerAttempt compares with maxAttempts.
           return attempts;
        }

        /// <summary>
        /// Increments the password attempt count.
        /// </summary>
        public static int IncrementPasswordAttempts(IVistaDBRow member, int windowMinutes)
        {
            // Same window rule as for answers, applied to the password counters and start time.
            DateTime                attemptStart = DateTime.UtcNow;

            if(member[FAILED_PWD_START].IsNull)
                member[FAILED_PWD_START].Value= attemptStart;
            else
                attemptStart                  = (DateTime)member[FAILED_PWD_START].Value;

            int                     attempts  = 1;

            // With a 10 minute window and failures at minutes 0, 4 and 9, the counts are 1, 2 and
            // 3; a failure at minute 12 gives 1 and moves the start to minute 12.
            if(attemptStart.CompareTo(DateTime.UtcNow.AddMinutes(-windowMinutes)) >= 0)
                attempts                      = (int)member[FAILED_PWD_COUNT].Value + 1;
            else
                attemptStart                  = DateTime.UtcNow;

            member[FAILED_PWD_START].Value    = attemptStart;
            member[FAILED_PWD_COUNT].Value    = attempts;

            // The returned count is what PasswordAttempt compares with maxAttempts.
            return attempts;
        }

        internal static IVistaDBRow UpdateLogin(IVistaDBRow member)
        {
            // Last login time is UTC, like the other timestamps; the row still has to be posted
            // through UpdateTableRow.
            member[LASTLOGIN].Value = DateTime.UtcNow;
            return member;
        }
    }
}
