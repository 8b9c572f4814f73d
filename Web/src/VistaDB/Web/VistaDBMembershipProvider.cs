using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;
using VistaDB.DDA;
using VistaDB.Provider;
using VistaDB.Web.AspNetTables;

namespace VistaDB.Web
{
    /// <summary>
    /// Defines the VistaDB membership provider.
    /// </summary>
    public sealed class VistaDBMembershipProvider : MembershipProvider
    {
        private const string DEFAULT_PROVIDER_NAME = "AspNetVistaDBMembershipProvider";

        private const string DEFAULT_DESCRIPTION = "VistaDB membership provider";

        private const int SALT_SIZE = 16;

        private String appName;

        private VistaDBConnectionStringBuilder connection;

        private bool enablePasswordRetrieval;
        private bool enablePasswordReset;
        private bool requiresQuestionAndAnswer;
        private bool requiresUniqueEmail;
        private int maxInvalidPasswordAttempts;
        private int passwordAttemptWindow;
        private int minRequiredPasswordLength;
        private int minRequiredNonAlphanumericCharacters;
        private string passwordStrengthRegularExpression;
        private MembershipPasswordFormat passwordFormat;

        /// <summary>
        /// Initializes the provider from its configuration attributes; an attribute left over is
        /// reported as unrecognized.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            if (String.IsNullOrEmpty(name))
                name = DEFAULT_PROVIDER_NAME;

            if (String.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", DEFAULT_DESCRIPTION);
            }

            base.Initialize(name, config);

            try
            {
                enablePasswordRetrieval = Convert.ToBoolean(config["enablePasswordRetrieval"] ?? "false");
                enablePasswordReset = Convert.ToBoolean(config["enablePasswordReset"] ?? "true");
                requiresQuestionAndAnswer = Convert.ToBoolean(config["requiresQuestionAndAnswer"] ?? "true");
                requiresUniqueEmail = Convert.ToBoolean(config["requiresUniqueEmail"] ?? "true");
                maxInvalidPasswordAttempts = Convert.ToInt32(config["maxInvalidPasswordAttempts"] ?? "5");
                passwordAttemptWindow = Convert.ToInt32(config["passwordAttemptWindow"] ?? "10");
                minRequiredPasswordLength = Convert.ToInt32(config["minRequiredPasswordLength"] ?? "7");
                minRequiredNonAlphanumericCharacters = Convert.ToInt32(config["minRequiredNonalphanumericCharacters"] ?? "1");
                passwordStrengthRegularExpression = config["passwordStrengthRegularExpression"] ?? String.Empty;
                passwordFormat = (MembershipPasswordFormat)Enum.Parse(typeof(MembershipPasswordFormat), config["passwordFormat"] ?? "Hashed", true);

                string temp_name = config["applicationName"];
                if (String.IsNullOrEmpty(temp_name))
                    temp_name = Utils.GetDefaultAppName();

                ApplicationName = temp_name;

                connection = Utils.GetConnectionString(config["connectionStringName"]);
            }
            catch (Exception ex)
            {
                throw new ProviderException(ex.Message);
            }

            if (passwordFormat == MembershipPasswordFormat.Hashed && enablePasswordRetrieval)
                throw new ProviderException("Provider cannot retrieve hashed passwords.");

            foreach (string key in new[] { "connectionStringName", "applicationName", "commandTimeout", "name", "enablePasswordRetrieval",
                "enablePasswordReset", "requiresQuestionAndAnswer", "requiresUniqueEmail", "maxInvalidPasswordAttempts", "passwordAttemptWindow",
                "minRequiredPasswordLength", "minRequiredNonalphanumericCharacters", "passwordStrengthRegularExpression", "passwordFormat" })
                config.Remove(key);

            if (config.Count > 0)
            {
                string key = config.GetKey(0);

                if (!String.IsNullOrEmpty(key))
                    throw new ProviderException("Provider_unrecognized_attribute: " + key);
            }
        }

        #region passwords
        /// <summary>
        /// Encodes a password in the given format (a MembershipPasswordFormat) with the given salt.
        /// </summary>
        private string EncodePassword(string password, int format, string salt)
        {
            if (format == (int)MembershipPasswordFormat.Clear)
                return password;

            byte[] salted = Convert.FromBase64String(salt).Concat(Encoding.Unicode.GetBytes(password)).ToArray();

            if (format == (int)MembershipPasswordFormat.Hashed)
                using (SHA256 sha = SHA256.Create())
                    return Convert.ToBase64String(sha.ComputeHash(salted));

            return Convert.ToBase64String(EncryptPassword(salted));
        }

        /// <summary>
        /// Decodes a stored password; a hashed one cannot be decoded.
        /// </summary>
        private string DecodePassword(string encodedPassword, int format)
        {
            if (format == (int)MembershipPasswordFormat.Clear)
                return encodedPassword;

            if (format == (int)MembershipPasswordFormat.Hashed)
                throw new ProviderException("Hashed passwords cannot be retrieved.");

            byte[] salted = DecryptPassword(Convert.FromBase64String(encodedPassword));
            return Encoding.Unicode.GetString(salted, SALT_SIZE, salted.Length - SALT_SIZE);
        }

        private static string NewSalt()
        {
            byte[] salt = new byte[SALT_SIZE];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            return Convert.ToBase64String(salt);
        }

        /// <summary>
        /// Answers are compared without case, so they are encoded lowered.
        /// </summary>
        private string EncodeAnswer(string answer, IVistaDBRow member, IVistaDBDatabase database)
        {
            return answer == null ? null : AspNetMembership.EncodePassword(answer.ToLower(database.Culture), EncodePassword, member);
        }

        /// <summary>
        /// Gives the reason a new password breaks the rules, or null when it keeps them.
        /// </summary>
        private string CheckNewPassword(string username, string password, bool isNewUser)
        {
            if (password.Length < MinRequiredPasswordLength)
                return "The password is shorter than " + MinRequiredPasswordLength + " characters.";

            if (password.Count(c => !Char.IsLetterOrDigit(c)) < MinRequiredNonAlphanumericCharacters)
                return "The password needs " + MinRequiredNonAlphanumericCharacters + " non-alphanumeric characters.";

            if (PasswordStrengthRegularExpression.Length > 0 && !Regex.IsMatch(password, PasswordStrengthRegularExpression))
                return "The password does not match the password strength regular expression.";

            ValidatePasswordEventArgs args = new ValidatePasswordEventArgs(username, password, isNewUser);
            OnValidatingPassword(args);

            if (args.Cancel)
                return args.FailureInformation != null ? args.FailureInformation.Message : "The password was refused.";

            return null;
        }

        /// <summary>
        /// Checks the password, counting a failure towards lockout, and stores the count.
        /// </summary>
        private bool CheckPassword(string password, IVistaDBRow member, IVistaDBTable membersTable)
        {
            string encoded = AspNetMembership.EncodePassword(password, EncodePassword, member);
            bool valid = AspNetMembership.PasswordAttempt(encoded, PasswordAttemptWindow, MaxInvalidPasswordAttempts, member);

            AspNetMembership.UpdateTableRow(member, membersTable);
            return valid;
        }

        /// <summary>
        /// Checks the password answer, counting a failure towards lockout, and stores the count.
        /// </summary>
        private bool CheckAnswer(string answer, IVistaDBRow member, IVistaDBTable membersTable, IVistaDBDatabase database)
        {
            bool valid = AspNetMembership.PasswordAnswerAttempt(EncodeAnswer(answer, member, database), PasswordAttemptWindow, MaxInvalidPasswordAttempts, member, database);

            AspNetMembership.UpdateTableRow(member, membersTable);
            return valid;
        }
        #endregion

        #region lookups
        /// <summary>
        /// Gets the membership row of the named user of this application, or null.
        /// </summary>
        private IVistaDBRow FetchMember(string username, IVistaDBTable usersTable, IVistaDBTable membersTable, IVistaDBDatabase database, out IVistaDBRow user)
        {
            long appId = AspNetApplications.GetId(ApplicationName, database);

            user = AspNetUsers.FetchById(AspNetUsers.GetId(username, appId, usersTable, database), usersTable);

            return user == null ? null : AspNetMembership.FetchByUser(user, membersTable);
        }

        private static void UpdateActivity(IVistaDBRow user, IVistaDBTable usersTable)
        {
            usersTable.CurrentRow = AspNetUsers.UpdateActivity(user);
            usersTable.Post();
        }

        /// <summary>
        /// Pages through the members of this application whose lowered user name matches (all
        /// when nameMatch is null); totalRecords counts every match.
        /// </summary>
        private MembershipUserCollection FindUsers(Regex nameMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            MembershipUserCollection users = new MembershipUserCollection();
            totalRecords = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                using (IVistaDBTable membersTable = AspNetMembership.GetTable(true, database))
                {
                    IVistaDBRow usersFilter = AspNetUsers.FilterByAppId(appId, usersTable);
                    IVistaDBRow user;

                    while ((user = AspNetUsers.FetchNextEntry(usersTable, usersFilter)) != null)
                    {
                        IVistaDBRow member;

                        if (nameMatch != null && !nameMatch.IsMatch(AspNetUsers.GetLoweredUserName(user)))
                            continue;

                        if ((member = AspNetMembership.FetchByUser(user, membersTable)) == null)
                            continue;

                        totalRecords++;
                        if (users.Count < pageSize && totalRecords > (long)pageIndex * pageSize)
                            users.Add(AspNetMembership.GetUser(Name, user, member));
                    }
                }
            }

            return users;
        }
        #endregion

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion,
            string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            status = MembershipCreateStatus.Success;

            if (String.IsNullOrEmpty(username) || username.Length > 256)
                status = MembershipCreateStatus.InvalidUserName;
            else if (String.IsNullOrEmpty(password) || CheckNewPassword(username, password, true) != null)
                status = MembershipCreateStatus.InvalidPassword;
            else if (RequiresQuestionAndAnswer && String.IsNullOrEmpty(passwordQuestion))
                status = MembershipCreateStatus.InvalidQuestion;
            else if (RequiresQuestionAndAnswer && String.IsNullOrEmpty(passwordAnswer))
                status = MembershipCreateStatus.InvalidAnswer;
            else if (RequiresUniqueEmail && String.IsNullOrEmpty(email))
                status = MembershipCreateStatus.InvalidEmail;
            else if (providerUserKey != null && !(providerUserKey is Guid))
                status = MembershipCreateStatus.InvalidProviderUserKey;

            if (status != MembershipCreateStatus.Success)
                return null;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                // Application, user and membership rows are written in one transaction; leaving
                // early rolls it back.
                database.BeginTransaction();

                using (IVistaDBTable appTable = AspNetApplications.GetTable(false, database))
                using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
                using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
                {
                    IVistaDBRow appRow = AspNetApplications.FetchByName(ApplicationName, appTable, database);

                    if (appRow == null)
                        appRow = AspNetApplications.CreateEntry(ApplicationName, appTable, database);

                    string loweredEmail = email == null ? null : email.ToLower(database.Culture);

                    // A user row that the profile provider made already is taken over.
                    IVistaDBRow user = AspNetUsers.FetchByUserName(username, appRow, usersTable, database);

                    if (user != null && AspNetMembership.FetchByUser(user, membersTable) != null)
                        status = MembershipCreateStatus.DuplicateUserName;
                    else if (providerUserKey != null && AspNetUsers.FetchByUid((Guid)providerUserKey, usersTable) != null)
                        status = MembershipCreateStatus.DuplicateProviderUserKey;
                    else if (RequiresUniqueEmail && AspNetMembership.FetchByEmail(loweredEmail, AspNetApplications.GetId(appRow), membersTable) != null)
                        status = MembershipCreateStatus.DuplicateEmail;

                    if (status != MembershipCreateStatus.Success)
                        return null;

                    if (user == null)
                        user = AspNetUsers.CreateEntry(username, false, (Guid?)providerUserKey ?? Guid.NewGuid(), appRow, usersTable, database);

                    int format = (int)PasswordFormat;
                    string salt = NewSalt();
                    string answer = passwordAnswer == null ? null : EncodePassword(passwordAnswer.ToLower(database.Culture), format, salt);

                    IVistaDBRow member = AspNetMembership.CreateEntry(user, appRow, EncodePassword(password, format, salt), format, salt,
                        email, loweredEmail, passwordQuestion, answer, isApproved, false, null, membersTable);

                    database.CommitTransaction();

                    return AspNetMembership.GetUser(Name, user, member);
                }
            }
        }

        /// <summary>
        /// Deletes the user's membership; with deleteAllRelatedData also the user row, and with it
        /// the user's profile and roles.
        /// </summary>
        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);
                long userId = AspNetUsers.GetId(username, appId, database);
                bool deleted = AspNetMembership.DeleteEntry(userId, appId, database);

                if (deleteAllRelatedData && userId != AspNetUsers.NO_ENTRY)
                {
                    using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
                        AspNetUsers.DeleteEntry(AspNetUsers.FetchById(userId, usersTable), usersTable);
                    deleted = true;
                }

                return deleted;
            }
        }

        /// <summary>
        /// Checks the user's password; a failure counts towards lockout, a success stamps the last
        /// login and activity.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
            {
                IVistaDBRow user;
                IVistaDBRow member = FetchMember(username, usersTable, membersTable, database, out user);

                if (member == null || !AspNetMembership.GetUser(Name, user, member).IsApproved)
                    return false;

                if (!CheckPassword(password, member, membersTable))
                    return false;

                AspNetMembership.UpdateTableRow(AspNetMembership.UpdateLogin(member), membersTable);
                UpdateActivity(user, usersTable);
                return true;
            }
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
            {
                IVistaDBRow user;
                IVistaDBRow member = FetchMember(username, usersTable, membersTable, database, out user);

                if (member == null || !CheckPassword(oldPassword, member, membersTable))
                    return false;

                string error = CheckNewPassword(username, newPassword, false);
                if (error != null)
                    throw new ArgumentException(error, "newPassword");

                AspNetMembership.UpdateTableRow(AspNetMembership.UpdatePassword(AspNetMembership.EncodePassword(newPassword, EncodePassword, member), member), membersTable);
                return true;
            }
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
            {
                IVistaDBRow user;
                IVistaDBRow member = FetchMember(username, usersTable, membersTable, database, out user);

                if (member == null || !CheckPassword(password, member, membersTable))
                    return false;

                AspNetMembership.UpdateTableRow(AspNetMembership.UpdatePasswordQuestion(newPasswordQuestion, EncodeAnswer(newPasswordAnswer, member, database), member), membersTable);
                return true;
            }
        }

        /// <summary>
        /// Returns the stored password when the format allows it, after checking the answer when
        /// answers are required.
        /// </summary>
        public override string GetPassword(string username, string answer)
        {
            if (!EnablePasswordRetrieval)
                throw new NotSupportedException("Password retrieval is not enabled.");

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
            {
                IVistaDBRow member = FetchAnsweredMember(username, answer, usersTable, membersTable, database);

                return AspNetMembership.GetDecodedPassword(member, DecodePassword);
            }
        }

        /// <summary>
        /// The member row of a user who is not locked out and, where answers are required, gave the
        /// right answer; else the exception that GetPassword and ResetPassword throw.
        /// </summary>
        private IVistaDBRow FetchAnsweredMember(string username, string answer, IVistaDBTable usersTable, IVistaDBTable membersTable, IVistaDBDatabase database)
        {
            IVistaDBRow user;
            IVistaDBRow member = FetchMember(username, usersTable, membersTable, database, out user);

            if (member == null)
                throw new ProviderException("The user was not found.");

            if (AspNetMembership.GetLockedOut(member))
                throw new MembershipPasswordException("The user is locked out.");

            if (RequiresQuestionAndAnswer && !CheckAnswer(answer, member, membersTable, database))
                throw new MembershipPasswordException("The password answer is wrong.");
            return member;
        }

        /// <summary>
        /// Sets and returns a new generated password, after checking the answer when answers are
        /// required.
        /// </summary>
        public override string ResetPassword(string username, string answer)
        {
            if (!EnablePasswordReset)
                throw new NotSupportedException("Password reset is not enabled.");

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
            {
                IVistaDBRow member = FetchAnsweredMember(username, answer, usersTable, membersTable, database);

                string password = Membership.GeneratePassword(Math.Max(MinRequiredPasswordLength, 14), MinRequiredNonAlphanumericCharacters);

                AspNetMembership.UpdateTableRow(AspNetMembership.UpdatePassword(AspNetMembership.EncodePassword(password, EncodePassword, member), member), membersTable);
                return password;
            }
        }

        public override bool UnlockUser(string userName)
        {
            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
            {
                IVistaDBRow user;
                IVistaDBRow member = FetchMember(userName, usersTable, membersTable, database, out user);

                if (member == null)
                    return false;

                AspNetMembership.UpdateTableRow(AspNetMembership.UpdateLockout(false, member), membersTable);
                return true;
            }
        }

        public override void UpdateUser(MembershipUser user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(false, database))
            {
                IVistaDBRow userRow;
                IVistaDBRow member = FetchMember(user.UserName, usersTable, membersTable, database, out userRow);

                if (member == null)
                    throw new ProviderException("The user was not found.");

                if (RequiresUniqueEmail)
                {
                    IVistaDBRow other = AspNetMembership.FetchByEmail(user.Email.ToLower(database.Culture), AspNetUsers.GetAppId(userRow), membersTable);

                    if (other != null && AspNetMembership.GetUserId(other) != AspNetMembership.GetUserId(member))
                        throw new ProviderException("The E-mail supplied is invalid.");
                }

                AspNetMembership.UpdateTableRow(AspNetMembership.UpdateFromUser(user, member, database), membersTable);
            }
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(true, database))
            {
                IVistaDBRow user;
                IVistaDBRow member = FetchMember(username, usersTable, membersTable, database, out user);

                if (member == null)
                    return null;

                if (userIsOnline)
                    UpdateActivity(user, usersTable);

                return AspNetMembership.GetUser(Name, user, member);
            }
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            if (providerUserKey == null)
                throw new ArgumentNullException("providerUserKey");

            if (!(providerUserKey is Guid))
                throw new ArgumentException("The provider user key is not a Guid.", "providerUserKey");

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(true, database))
            {
                IVistaDBRow user = AspNetUsers.FetchByUid((Guid)providerUserKey, usersTable);
                IVistaDBRow member = user == null ? null : AspNetMembership.FetchByUser(user, membersTable);

                if (member == null)
                    return null;

                if (userIsOnline)
                    UpdateActivity(user, usersTable);

                return AspNetMembership.GetUser(Name, user, member);
            }
        }

        public override string GetUserNameByEmail(string email)
        {
            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
            using (IVistaDBTable membersTable = AspNetMembership.GetTable(true, database))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);
                IVistaDBRow member = AspNetMembership.FetchByEmail((email ?? String.Empty).ToLower(database.Culture), appId, membersTable);

                if (member == null)
                    return null;

                return AspNetUsers.GetUserName(AspNetUsers.FetchById(AspNetMembership.GetUserId(member), usersTable));
            }
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            return FindUsers(null, pageIndex, pageSize, out totalRecords);
        }

        /// <summary>
        /// Finds users by a SQL LIKE pattern over their names, without case.
        /// </summary>
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            return FindUsers(Utils.BuildRegExFromMatch(usernameToMatch.ToLowerInvariant()), pageIndex, pageSize, out totalRecords);
        }

        /// <summary>
        /// Finds users by a SQL LIKE pattern over their e-mail addresses, without case.
        /// </summary>
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            MembershipUserCollection users = new MembershipUserCollection();
            totalRecords = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                Regex reg = Utils.BuildRegExFromMatch(emailToMatch.ToLower(database.Culture));
                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                using (IVistaDBTable membersTable = AspNetMembership.GetTable(true, database))
                {
                    IVistaDBRow filter = AspNetMembership.FilterByAppId(appId, membersTable);
                    IVistaDBRow member;

                    while ((member = AspNetMembership.FetchNextEntry(membersTable, reg, filter)) != null)
                    {
                        totalRecords++;
                        if (users.Count < pageSize && totalRecords > (long)pageIndex * pageSize)
                            users.Add(AspNetMembership.GetUser(Name, AspNetUsers.FetchById(AspNetMembership.GetUserId(member), usersTable), member));
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Counts the members of this application active within Membership.UserIsOnlineTimeWindow.
        /// </summary>
        public override int GetNumberOfUsersOnline()
        {
            int count = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                using (IVistaDBTable membersTable = AspNetMembership.GetTable(true, database))
                {
                    AspNetUsers.FilterByActivity(appId, DateTime.UtcNow.AddMinutes(-Membership.UserIsOnlineTimeWindow), DateTime.MaxValue, usersTable);

                    IVistaDBRow user;

                    while ((user = AspNetUsers.FetchNextEntry(usersTable, (IVistaDBRow)null)) != null)
                        if (AspNetMembership.FetchByUser(user, membersTable) != null)
                            count++;
                }
            }

            return count;
        }

        public override string ApplicationName
        {
            get { return appName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("ApplicationName");

                if (value.Length > 256)
                    throw new ArgumentException("Provider application name is too long");

                appName = value;
            }
        }

        public override bool EnablePasswordRetrieval { get { return enablePasswordRetrieval; } }
        public override bool EnablePasswordReset { get { return enablePasswordReset; } }
        public override bool RequiresQuestionAndAnswer { get { return requiresQuestionAndAnswer; } }
        public override bool RequiresUniqueEmail { get { return requiresUniqueEmail; } }
        public override int MaxInvalidPasswordAttempts { get { return maxInvalidPasswordAttempts; } }
        public override int PasswordAttemptWindow { get { return passwordAttemptWindow; } }
        public override MembershipPasswordFormat PasswordFormat { get { return passwordFormat; } }
        public override int MinRequiredPasswordLength { get { return minRequiredPasswordLength; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return minRequiredNonAlphanumericCharacters; } }
        public override string PasswordStrengthRegularExpression { get { return passwordStrengthRegularExpression; } }
    }
}
