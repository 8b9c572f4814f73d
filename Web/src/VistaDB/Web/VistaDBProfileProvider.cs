using System;
using System.Collections.Specialized;
using VistaDB.DDA;
using VistaDB.Web.AspNetTables;
using System.Configuration;
using System.Configuration.Provider;
using System.Web;
using System.Web.Configuration;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VistaDB.Provider;
using System.Data;
using System.Web.Profile;

namespace VistaDB.Web
{
	/// <summary>
	/// Defines the VistaDB profile provider.
	/// </summary>
	public sealed class VistaDBProfileProvider : System.Web.Profile.ProfileProvider
	{
        private const string CONTEXT_USERNAME = "UserName";
        private const string CONTEXT_AUTH = "IsAuthenticated";

        private const string ALLOW_ANON = "AllowAnonymous";

        private const string DEFAULT_PROVIDER_NAME = "AspNetVistaDBProfileProvider";

        private const string DEFAULT_DESCRIPTION = "VistaDB profile provider";

        private String appName;

        private VistaDBConnectionStringBuilder connection;

        /// <summary>
        /// Builds an empty value for each requested property. ProviderSpecific serialization is
        /// resolved here to String for primitives and strings, and to Xml otherwise, so stored
        /// values can be read back in a known format.
        /// </summary>
        private SettingsPropertyValueCollection InitPropertyValues(SettingsContext context, SettingsPropertyCollection collection) 
	    {
            SettingsPropertyValueCollection col = new SettingsPropertyValueCollection();

		    if (collection.Count > 0)
		    {
                foreach (SettingsProperty pp in collection)
			    {
                    // This changes the SerializeAs of the shared property object, not only of the
                    // value created here.
                    if (pp.SerializeAs == SettingsSerializeAs.ProviderSpecific)
				    {
                        
                        if ((pp.PropertyType.IsPrimitive) || (pp.PropertyType == typeof(string)))
						    pp.SerializeAs = SettingsSerializeAs.String;
					    else
						    pp.SerializeAs = SettingsSerializeAs.Xml;
				    }
				
                    col.Add(new SettingsPropertyValue(pp));
			    }
		    }
            return col;
	    }

        /// <summary>
        /// Initializes the VistaDBProfileProvider object and sets the configuration values.
        /// </summary>
        /// <param name="name">The friendly name of the provider.</param>
        /// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            if (String.IsNullOrEmpty(name))
                name = DEFAULT_PROVIDER_NAME;

            // A missing or empty description is replaced with the default before the base class
            // reads it.
            if (String.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", DEFAULT_DESCRIPTION);
            }

            base.Initialize(name, config);

            // Without an applicationName attribute the default application name is used; the
            // setter still checks length.
            string temp_name = config["applicationName"];
            if (String.IsNullOrEmpty(temp_name))
                temp_name = Utils.GetDefaultAppName();

            try
            {
                ApplicationName = temp_name;
            }
            catch (Exception ex)
            {
                // Setter failures are rethrown as ProviderException so configuration errors
                // surface as provider errors.
                throw new ProviderException(ex.Message);
            }

            try
            {
                string connstr = config["connectionStringName"];

                connection = Utils.GetConnectionString(connstr);
            }
            catch (Exception ex)
            {
                throw new ProviderException(ex.Message);
            }

            // Known attributes are removed so that any key left over is reported as unrecognized.
            config.Remove("connectionStringName");
            config.Remove("applicationName");
            config.Remove("commandTimeout");
            config.Remove("name");
            config.Remove("keep");

            // Only the first leftover key is reported; the rest are not checked.
            if (config.Count > 0)
            {
                string key = config.GetKey(0);

                if (!String.IsNullOrEmpty(key))
                    throw new ProviderException("Provider_unrecognized_attribute: " + key);
            }
        }

        /// <summary>
        /// Deletes all user-profile data for profiles in which the last activity date occurred before the specified date.
        /// </summary>
        /// <param name="authenticationOption">One of the <see cref="System.Web.Profile.ProfileAuthenticationOption"/> values. Only profiles that match the specified authentication option will be deleted.</param>
        /// <param name="userInactiveSinceDate">A <see cref="System.DateTime"/> that identifies which user profiles are considered inactive. If the <crt:bold>LastActivityDate</crt:bold> value of a user profile occurs on or before this date and time, the profile is considered inactive.</param>
        /// <returns>The number of profiles deleted from the data source.</returns>
        /// <exception cref="System"/>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption,
            DateTime userInactiveSinceDate)
        {
            int profiles = 0;

            // Fetches every inactive profile in one page; Int32.MaxValue as page size with page
            // index 0 keeps the page product at zero and avoids overflow.
            ProfileInfoCollection collection = GetAllInactiveProfiles(authenticationOption, userInactiveSinceDate, 
                0, Int32.MaxValue, out profiles);

            // The collection overload throws on an empty collection, so the empty case returns
            // zero here instead.
            if (collection.Count > 0)
                return DeleteProfiles(collection);

            return 0;
        }

        /// <summary>
        /// Deletes profile properties and information for the supplied list of profiles.
        /// </summary>
        /// <param name="usernames">A string array of profile names for profiles to be deleted.</param>
        /// <returns>The number of profiles deleted from the data source.</returns>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override int DeleteProfiles(string[] usernames)
        {
            int profilesCount = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
                {
                    using (IVistaDBTable profileTable = AspNetProfile.GetTable(false, database))
                    {
                        // Each name counts as deleted even when its user has no profile rows, so
                        // the result is the number of names given, not the number of rows removed.
                        foreach (string name in usernames)
                        {
                            long userId = AspNetUsers.GetId(name, appId, usersTable, database);

                            IVistaDBRow row = AspNetProfile.FilterById(userId, profileTable);

                            IVistaDBRow profileRow;

                            // All property rows for the user are deleted, as each property is
                            // stored in its own row.
                            while ((profileRow = AspNetProfile.FetchNextEntry(profileTable, row)) != null)
                            {
                                AspNetProfile.DeleteEntry(profileRow, profileTable);
                            }

                            profilesCount++;
                        }
                    }
                }
            }

            return profilesCount;
        }

        /// <summary>
        /// Deletes profile properties and information for profiles that match the supplied list of profile names.
        /// </summary>
        /// <param name="profiles">A <see cref="System.Web.Profile.ProfileInfoCollection"/> of information about profiles that are to be deleted.</param>
        /// <returns>The number of profiles deleted from the data source.</returns>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.ArgumentException"/>
        public override int DeleteProfiles(ProfileInfoCollection profiles)
        {
            if (profiles == null)
                throw new ArgumentNullException("profiles");

            // An empty collection is rejected rather than returning zero.
            if (profiles.Count < 1)
                throw new ArgumentException("Parameter profiles cannot be an empty collection.", "profiles");

            string[] names = new String[profiles.Count];

            int i = 0;
            foreach (ProfileInfo profile in profiles)
            {
                names[i] = profile.UserName;
                i += 1;
            }

            return DeleteProfiles(names);
        }

        /// <summary>
        /// Retrieves profile information for profiles in which the last activity date occurred on or before the specified date and the user name matches the specified user name.
        /// </summary>
        /// <param name="authenticationOption">One of the <see cref="System.Web.Profile.ProfileAuthenticationOption"/> values, specifying whether anonymous, authenticated, or both types of profiles are returned.</param>
        /// <param name="usernameToMatch">The user name to search for.</param>
        /// <param name="userInactiveSinceDate">A <see cref="System.DateTime"/> that identifies which user profiles are considered inactive. If the <crt:bold>LastActivityDate</crt:bold> value of a user profile occurs on or before this date and time, the profile is considered inactive.</param>
        /// <param name="pageIndex">The index of the page of results to return. <crt:bold>pageIndex</crt:bold> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched profiles.</param>
        /// <returns>A <see cref="System.Web.Profile.ProfileInfoCollection"/> containing user-profile information for inactive profiles where the user name matches the supplied <crt:bold>usernameToMatch</crt:bold> parameter.</returns>
        /// <exception cref="System"/>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override ProfileInfoCollection FindInactiveProfilesByUserName(
            ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate,
            int pageIndex, int pageSize, out int totalRecords)
        {
            bool anon_all = authenticationOption == ProfileAuthenticationOption.All;
            bool anon_yes = authenticationOption == ProfileAuthenticationOption.Anonymous;

            ProfileInfoCollection pic = new ProfileInfoCollection();
            totalRecords = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                // As in FindProfilesByUserName, the lowered pattern is matched against the lowered
                // user name.
                Regex reg = Utils.BuildRegExFromMatch(usernameToMatch.ToLower(database.Culture));

                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                {
                    // Restricts users to this application with last activity between
                    // DateTime.MinValue and the given date, which includes that date.
                    AspNetUsers.FilterByActivity(appId, DateTime.MinValue, userInactiveSinceDate, usersTable);

                    using (IVistaDBTable profileTable = AspNetProfile.GetTable(true, database))
                    {
                        IVistaDBRow row;

                        // A null filter row is passed because the activity filter is already
                        // applied to the table itself, unlike the application filter used by the
                        // listing methods.
                        while ((row = AspNetUsers.FetchNextEntry(usersTable, (IVistaDBRow)null)) != null)
                        {
                            if ((anon_all) || (AspNetUsers.GetAnonymous(row) == anon_yes))
                            {
                                string user = AspNetUsers.GetLoweredUserName(row);

                                bool match = reg.IsMatch(user);

                                if (match)
                                {
                                    long userId = AspNetUsers.GetId(row);
                                    if (!AspNetProfile.FindById(userId, profileTable))
                                        continue;

                                    IVistaDBRow pf = AspNetProfile.FilterById(userId, profileTable);

                                    // Paging counts every match, then keeps only the ones past the
                                    // earlier pages. With pageIndex 2 and pageSize 10, matches 21
                                    // to 30 are returned, and totalRecords still counts every
                                    // match.
                                    totalRecords++;
                                    // The outer test stops adding once the page is full but the
                                    // loop keeps running so totalRecords reaches the full match
                                    // count.
                                    if (pic.Count < pageSize)
                                        if (totalRecords > (pageIndex * pageSize))
                                        {
                                            IVistaDBRow profrow = AspNetProfile.FetchNextEntry(profileTable, pf);
                                            pic.Add(AspNetProfile.GetInfo(row, profrow));
                                        }
                                }
                            }
                        }
                    }
                }
            }

            return pic;
        }

        /// <summary>
        /// Retrieves profile information for profiles where the user name matches the supplied user name.
        /// </summary>
        /// <param name="authenticationOption">One of the <see cref="System.Web.Profile.ProfileAuthenticationOption"/> values, specifying whether anonymous, authenticated, or both types of profiles are returned.</param>
        /// <param name="usernameToMatch">The user name to search for.</param>
        /// <param name="pageIndex">The index of the page of results to return. <crt:bold>pageIndex</crt:bold> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched profiles.</param>
        /// <returns>A <see cref="System.Web.Profile.ProfileInfoCollection"/> containing user-profile information about the profiles where the user name matches the supplied <crt:bold>usernameToMatch</crt:bold> parameter.</returns>
        /// <exception cref="System"/>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override ProfileInfoCollection FindProfilesByUserName(
            ProfileAuthenticationOption authenticationOption, string usernameToMatch, int pageIndex,
            int pageSize, out int totalRecords)
        {
            bool anon_all = authenticationOption == ProfileAuthenticationOption.All;
            bool anon_yes = authenticationOption == ProfileAuthenticationOption.Anonymous;

            ProfileInfoCollection pic = new ProfileInfoCollection();
            totalRecords = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                // The pattern is lowered with the database culture and matched against the lowered
                // user name, so this search ignores case in the same culture the database uses.
                Regex reg = Utils.BuildRegExFromMatch(usernameToMatch.ToLower(database.Culture));

                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                {
                    IVistaDBRow usersFilter = AspNetUsers.FilterByAppId(appId, usersTable);

                    using (IVistaDBTable profileTable = AspNetProfile.GetTable(true, database))
                    {
                        IVistaDBRow row;

                        while ((row = AspNetUsers.FetchNextEntry(usersTable, usersFilter)) != null)
                        {
                            if ((anon_all) || (AspNetUsers.GetAnonymous(row) == anon_yes))
                            {
                                string user = AspNetUsers.GetLoweredUserName(row);

                                bool match = reg.IsMatch(user);

                                if (match)
                                {
                                    long userId = AspNetUsers.GetId(row);
                                    if (!AspNetProfile.FindById(userId, profileTable))
                                        continue;

                                    IVistaDBRow pf = AspNetProfile.FilterById(userId, profileTable);

                                    totalRecords++;
                                    if (pic.Count < pageSize)
                                        if (totalRecords > (pageIndex * pageSize))
                                        {
                                            IVistaDBRow profrow = AspNetProfile.FetchNextEntry(profileTable, pf);
                                            pic.Add(AspNetProfile.GetInfo(row, profrow));
                                        }
                                }
                            }
                        }
                    }
                }
            }

            return pic;
        }

        /// <summary>
        /// Retrieves profile information for inactive profiles in which the last-activity date occurred on or before the specified date.
        /// </summary>
        /// <param name="authenticationOption">One of the <see cref="System.Web.Profile.ProfileAuthenticationOption"/> values, specifying whether anonymous, authenticated, or both types of profiles are returned.</param>
        /// <param name="userInactiveSinceDate">A <see cref="System.DateTime"/> that identifies which user profiles are considered inactive. If the <crt:bold>LastActivityDate</crt:bold> value of a user profile occurs on or before this date and time, the profile is considered inactive.</param>
        /// <param name="pageIndex">The index of the page of results to return. <crt:bold>pageIndex</crt:bold> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched profiles.</param>
        /// <returns>A <see cref="System.Web.Profile.ProfileInfoCollection"/> containing user-profile information about the inactive profiles.</returns>
        /// <exception cref="System"/>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override ProfileInfoCollection GetAllInactiveProfiles(
            ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex,
            int pageSize, out int totalRecords)
        {
            bool anon_all = authenticationOption == ProfileAuthenticationOption.All;
            bool anon_yes = authenticationOption == ProfileAuthenticationOption.Anonymous;

            ProfileInfoCollection pic = new ProfileInfoCollection();
            totalRecords = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                {
                    AspNetUsers.FilterByActivity(appId, DateTime.MinValue, userInactiveSinceDate, usersTable);

                    using (IVistaDBTable profileTable = AspNetProfile.GetTable(true, database))
                    {
                        IVistaDBRow row;

                        while ((row = AspNetUsers.FetchNextEntry(usersTable, (IVistaDBRow)null)) != null)
                        {
                            if ((anon_all) || (AspNetUsers.GetAnonymous(row) == anon_yes))
                            {
                                string user = AspNetUsers.GetUserName(row);

                                long userId = AspNetUsers.GetId(row);
                                if (!AspNetProfile.FindById(userId, profileTable))
                                    continue;

                                IVistaDBRow pf = AspNetProfile.FilterById(userId, profileTable);

                                totalRecords++;
                                if (pic.Count < pageSize)
                                    if (totalRecords > (pageIndex * pageSize))
                                    {
                                        IVistaDBRow profrow = AspNetProfile.FetchNextEntry(profileTable, pf);
                                        pic.Add(AspNetProfile.GetInfo(row, profrow));
                                    }
                            }
                        }
                    }
                }
            }

            return pic;
        }

        /// <summary>
        /// Retrieves profile information for all profiles stored in the data source.
        /// </summary>
        /// <param name="authenticationOption">One of the <see cref="System.Web.Profile.ProfileAuthenticationOption"/> values, specifying whether anonymous, authenticated, or both types of profiles are returned.</param>
        /// <param name="pageIndex">The index of the page of results to return. <crt:bold>pageIndex</crt:bold> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched profiles.</param>
        /// <returns>A <see cref="System.Web.Profile.ProfileInfoCollection"/> containing user-profile information for all profiles in the data source.</returns>
        /// <exception cref="System"/>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override ProfileInfoCollection GetAllProfiles(ProfileAuthenticationOption authenticationOption,
            int pageIndex, int pageSize, out int totalRecords)
        {
            bool anon_all = authenticationOption == ProfileAuthenticationOption.All;
            bool anon_yes = authenticationOption == ProfileAuthenticationOption.Anonymous;

            ProfileInfoCollection pic = new ProfileInfoCollection();
            totalRecords = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                {
                    IVistaDBRow usersFilter = AspNetUsers.FilterByAppId(appId, usersTable);

                    using (IVistaDBTable profileTable = AspNetProfile.GetTable(true, database))
                    {
                        IVistaDBRow row;

                        while ((row = AspNetUsers.FetchNextEntry(usersTable, usersFilter)) != null)
                        {
                            if ((anon_all) || (AspNetUsers.GetAnonymous(row) == anon_yes))
                            {
                                string user = AspNetUsers.GetUserName(row);

                                long userId = AspNetUsers.GetId(row);
                                if (!AspNetProfile.FindById(userId, profileTable))
                                    continue;

                                IVistaDBRow pf = AspNetProfile.FilterById(userId, profileTable);

                                totalRecords++;
                                if (pic.Count < pageSize)
                                    if (totalRecords > (pageIndex * pageSize))
                                    {
                                        IVistaDBRow profrow = AspNetProfile.FetchNextEntry(profileTable, pf);
                                        pic.Add(AspNetProfile.GetInfo(row, profrow));
                                    }
                            }
                        }
                    }
                }
            }

            return pic;
        }

        /// <summary>
        /// Gets the number of profiles in which the last activity date occurred on or before the specified date.
        /// </summary>
        /// <param name="authenticationOption">One of the <see cref="System.Web.Profile.ProfileAuthenticationOption"/> values.</param>
        /// <param name="userInactiveSinceDate">A <see cref="System.DateTime"/> that identifies which user profiles are considered inactive. If the <crt:bold>LastActivityDate</crt:bold> value of a user profile occurs on or before this date and time, the profile is considered inactive.</param>
        /// <returns>The number of profiles in which the last activity date occurred on or before the specified date.</returns>
        /// <exception cref="System"/>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption,
            DateTime userInactiveSinceDate)
        {
            bool anon_all = authenticationOption == ProfileAuthenticationOption.All;
            bool anon_yes = authenticationOption == ProfileAuthenticationOption.Anonymous;

            int count = 0;

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);

                using (IVistaDBTable usersTable = AspNetUsers.GetTable(true, database))
                {
                    AspNetUsers.FilterByActivity(appId, DateTime.MinValue, userInactiveSinceDate, usersTable);

                    using (IVistaDBTable profileTable = AspNetProfile.GetTable(true, database))
                    {
                        IVistaDBRow row;

                        while ((row = AspNetUsers.FetchNextEntry(usersTable, (IVistaDBRow)null)) != null)
                        {
                            if ((anon_all) || (AspNetUsers.GetAnonymous(row) == anon_yes))
                            {
                                long userId = AspNetUsers.GetId(row);
                                // Only users that actually have a profile row are counted.
                                if (AspNetProfile.FindById(userId, profileTable))
                                    count++;
                            }
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Returns all the profile property values for the specified object.
        /// </summary>
        /// <param name="context">A <see cref="System.Configuration.SettingsContext"/> describing the current application use (not used).</param>
        /// <param name="collection">A <see cref="System.Configuration.SettingsPropertyCollection"/> containing the settings property group whose values are to be retrieved.</param>
        /// <returns>A <see cref="System.Configuration.SettingsPropertyValueCollection"/> containing the profile property values for the specified object.</returns>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context,
            SettingsPropertyCollection collection)
        {
            // The user name comes from the settings context, not from a parameter.
            string username = (string)context[CONTEXT_USERNAME];

            SettingsPropertyValueCollection values = InitPropertyValues(context, collection);

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                long appId = AspNetApplications.GetId(ApplicationName, database);
                long userId = AspNetUsers.GetId(username, appId, database);

                using (IVistaDBTable profileTable = AspNetProfile.GetTable(true, database))
                {
                    IVistaDBRow row = AspNetProfile.FilterById(userId, profileTable);

                    IVistaDBRow profRow;

                    while ((profRow = AspNetProfile.FetchNextEntry(profileTable, row)) != null)
                    {
                        string name = AspNetProfile.GetName(profRow);

                        // Stored rows whose names are not among the requested properties are
                        // skipped.
                        SettingsPropertyValue prop = values[name];

                        if (prop != null)
                        {
                            // A text value takes priority; the binary column is read only when the
                            // text column is empty. A property with neither keeps its default.
                            if (AspNetProfile.HasValue(profRow))
                                prop.SerializedValue = AspNetProfile.GetValue(profRow);
                            else
                                if (AspNetProfile.HasBinary(profRow))
                                    prop.SerializedValue = AspNetProfile.GetBinary(profRow);
                        }
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Sets profile property values for the specified object.
        /// </summary>
        /// <param name="context">A <see cref="System.Configuration.SettingsContext"/> describing the current application use (not used).</param>
        /// <param name="collection">A <see cref="System.Configuration.SettingsPropertyValueCollection"/> containing the profile property values to be set.</param>
        /// <exception cref="System.Configuration.Provider.ProviderException"/>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            string username = (string)context[CONTEXT_USERNAME];
            bool isAnonymous = !(((bool)context[CONTEXT_AUTH]));

            using (IVistaDBDatabase database = Utils.GetDatabaseInstance(connection))
            {
                // Application, user and profile rows are written under one transaction so a partly
                // saved profile is not committed.
                database.BeginTransaction();

                bool update = false;

                using (IVistaDBTable appTable = AspNetApplications.GetTable(false, database))
                {
                    IVistaDBRow appRow = AspNetApplications.FetchByName(ApplicationName, appTable, database);

                    // The application and user rows are created on first save, so a visitor with
                    // no stored data gets both before any profile row is written.
                    if (appRow == null)
                        appRow = AspNetApplications.CreateEntry(ApplicationName, appTable, database);

                    using (IVistaDBTable usersTable = AspNetUsers.GetTable(false, database))
                    {
                        IVistaDBRow userRow = AspNetUsers.FetchByUserName(username, appRow, usersTable, database);

                        if (userRow == null)
                            userRow = AspNetUsers.CreateEntry(username, isAnonymous, appRow, usersTable, database);

                        using (IVistaDBTable profileTable = AspNetProfile.GetTable(false, database))
                        {
                            IVistaDBRow profileRow = AspNetProfile.FilterByUser(userRow, profileTable);
                            List<string> keywords = new List<string>();

                            IVistaDBRow profRow;

                            while ((profRow = AspNetProfile.FetchNextEntry(profileTable, profileRow)) != null)
                            {
                                string name = AspNetProfile.GetName(profRow);

                                SettingsPropertyValue val = collection[name];

                                // A property missing from the collection is treated as not
                                // allowing anonymous storage without reading its attributes.
                                bool allowAnonymous = val != null && ((bool)val.Property.Attributes[ALLOW_ANON]);

                                // A stored property is removed when the settings collection no
                                // longer has it, when it has reverted to its default, or when the
                                // user is anonymous and the property does not allow anonymous
                                // storage. Removed names are recorded so the insert pass below
                                // does not recreate them.
                                if ((val == null) || (val.UsingDefaultValue) || ((isAnonymous) && (!allowAnonymous)))
                                {
                                    AspNetProfile.DeleteEntry(profRow, profileTable);
                                    keywords.Add(name);
                                    update = true;
                                }
                                else
                                    if (val.IsDirty)
                                    {
                                        AspNetProfile.UpdateProfile(val, profRow);
                                        AspNetProfile.UpdateTableRow(profRow, profileTable);
                                        keywords.Add(name);
                                        update = true;
                                    }
                            }

                            // Second pass inserts dirty, non-default properties that had no stored
                            // row. Names already deleted or updated in the first pass are skipped
                            // through the keyword list, so a property never gets two rows.
                            foreach (SettingsPropertyValue val in collection)
                            {
                                // The cast requires every property to carry an AllowAnonymous
                                // attribute of type bool; a missing attribute makes the unboxing
                                // throw before any check on the value.
                                bool allowAnonymous = ((bool)val.Property.Attributes[ALLOW_ANON]);

                                if ((val.IsDirty) && (!val.UsingDefaultValue) && (!keywords.Contains(val.Name)))
                                {
                                    // Anonymous users may only create rows for properties that
                                    // allow anonymous storage; signed-in users may create any.
                                    if ((!isAnonymous) || (allowAnonymous))
                                    {
                                        AspNetProfile.CreateEntry(userRow, val, profileTable);
                                        update = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // The transaction is committed only when a row was deleted, updated or inserted. A
                // newly created application or user row alone does not set the flag, so it is not
                // committed here.
                if (update)
                    database.CommitTransaction();
            }
        }

        /// <summary>
        /// Gets or sets the name of the application to store and retrieve profile information for.
        /// </summary>
        /// <exception cref="System.ArgumentException"/>
        public override string ApplicationName
        {
            get { return appName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("ApplicationName");

                // Names longer than 256 characters are rejected; exactly 256 is accepted.
                if (value.Length > 256)
                    throw new ArgumentException("Provider application name is too long");

                appName = value;
            }
        }
    }
}
