using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Configuration;
using System.Web.Profile;
using System.Web.Security;
using VistaDB.DDA;
using Xunit;

// The providers as App.config (a copy of the example host's) configures them, each test in an application of its own.
[CollectionDefinition("database", DisableParallelization = true)]
public class DatabaseCollection
{
    /// <summary>Creates and initializes the configured provider the way ASP.NET does, in a new application.</summary>
    public static T NewProvider<T>(string section, params string[] attributes) where T : ProviderBase
    {
        object configured = ConfigurationManager.GetSection(section);
        ProviderSettings settings = configured is ProfileSection ? ((ProfileSection)configured).Providers[0] : ((MembershipSection)configured).Providers[0];
        NameValueCollection config = new NameValueCollection(settings.Parameters);
        config["applicationName"] = Guid.NewGuid().ToString("N");
        for (int i = 0; i < attributes.Length; i += 2)
            config[attributes[i]] = attributes[i + 1];
        T provider = (T)Activator.CreateInstance(Type.GetType(settings.Type, true));
        provider.Initialize(settings.Name, config);
        return provider;
    }
}

[Collection("database")]
public class ProfileProviderTests
{
    private static ProfileProvider NewProvider(params string[] attributes)
    {
        return DatabaseCollection.NewProvider<ProfileProvider>("system.web/profile", attributes);
    }

    private static SettingsContext Context(string user, bool authenticated)
    {
        SettingsContext context = new SettingsContext();
        context["UserName"] = user;
        context["IsAuthenticated"] = authenticated;
        return context;
    }

    /// <summary>Loads, sets and saves as ProfileBase does.</summary>
    private static void Save(ProfileProvider provider, string user, bool authenticated, string fullName = null, string theme = "Dark")
    {
        SettingsPropertyValueCollection values = provider.GetPropertyValues(Context(user, authenticated), ProfileBase.Properties);
        values["Theme"].PropertyValue = theme;
        if (fullName != null)
            values["FullName"].PropertyValue = fullName;
        provider.SetPropertyValues(Context(user, authenticated), values);
    }

    private static object Read(ProfileProvider provider, string user, string property)
    {
        return provider.GetPropertyValues(Context(user, true), ProfileBase.Properties)[property].PropertyValue;
    }

    private static string[] Names(ProfileInfoCollection profiles)
    {
        return profiles.Cast<ProfileInfo>().Select(p => p.UserName).ToArray();
    }

    [Fact]
    public void ProfileBaseSavesAndReadsThroughTheConfiguredProvider()
    {
        string user = "u" + Guid.NewGuid().ToString("N");
        ProfileBase profile = ProfileBase.Create(user, true);
        profile["FullName"] = "Ann Smith";
        profile["Visits"] = 4;
        profile.Save();

        profile = ProfileBase.Create(user, true);
        Assert.Equal("Ann Smith", profile["FullName"]);
        Assert.Equal(4, profile["Visits"]);
        Assert.Equal("Plain", profile["Theme"]);
    }

    [Fact]
    public void SaveUpdatesAndKeepsAnonymousUsersToAllowedProperties()
    {
        ProfileProvider provider = NewProvider();
        Save(provider, "ann", true, "Ann");
        Save(provider, "ann", true, "Ann B", "Light");
        Save(provider, "guest", false, "Guest");

        Assert.Equal("Ann B", Read(provider, "ann", "FullName"));
        Assert.Equal("Light", Read(provider, "ann", "Theme"));
        Assert.Equal("", Read(provider, "guest", "FullName"));
        Assert.Equal("Dark", Read(provider, "guest", "Theme"));
    }

    [Fact]
    public void GetAllProfilesPagesFiltersAndCountsEveryMatch()
    {
        ProfileProvider provider = NewProvider();
        foreach (string user in new[] { "a1", "a2", "a3" })
            Save(provider, user, true);
        Save(provider, "anon1", false);

        int total;
        ProfileInfoCollection page = provider.GetAllProfiles(ProfileAuthenticationOption.Authenticated, 1, 2, out total);
        Assert.Equal(new[] { "a3" }, Names(page));
        Assert.Equal(3, total);
        Assert.Equal(new[] { "anon1" }, Names(provider.GetAllProfiles(ProfileAuthenticationOption.Anonymous, 0, 10, out total)));
        Assert.True(provider.GetAllProfiles(ProfileAuthenticationOption.Anonymous, 0, 10, out total).Cast<ProfileInfo>().Single().IsAnonymous);
        Assert.Equal(4, provider.GetAllProfiles(ProfileAuthenticationOption.All, 0, 2, out total).Count + 2);
        Assert.Equal(4, total);
    }

    [Fact]
    public void FindProfilesByUserNameMatchesLikePatterns()
    {
        ProfileProvider provider = NewProvider();
        foreach (string user in new[] { "Bob", "bobby", "rob" })
            Save(provider, user, true);

        int total;
        Assert.Equal(new[] { "Bob", "bobby" }, Names(provider.FindProfilesByUserName(ProfileAuthenticationOption.All, "BOB%", 0, 10, out total)));
        Assert.Equal(new[] { "Bob", "rob" }, Names(provider.FindProfilesByUserName(ProfileAuthenticationOption.All, "_ob", 0, 10, out total)));
        Assert.Equal(new[] { "bobby" }, Names(provider.FindProfilesByUserName(ProfileAuthenticationOption.All, "b%", 1, 1, out total)));
        Assert.Equal(2, total);
    }

    [Fact]
    public void InactiveProfilesAreThoseLastActiveOnOrBeforeTheDate()
    {
        ProfileProvider provider = NewProvider();
        Save(provider, "old", true);
        Save(provider, "oldguest", false);
        Thread.Sleep(30);
        DateTime since = DateTime.UtcNow;
        Thread.Sleep(30);
        Save(provider, "new", true);

        int total;
        Assert.Equal(new[] { "old", "oldguest" }, Names(provider.GetAllInactiveProfiles(ProfileAuthenticationOption.All, since, 0, 10, out total)).OrderBy(n => n));
        Assert.Equal(new[] { "old" }, Names(provider.FindInactiveProfilesByUserName(ProfileAuthenticationOption.Authenticated, "O%", since, 0, 10, out total)));
        Assert.Equal(1, provider.GetNumberOfInactiveProfiles(ProfileAuthenticationOption.Anonymous, since));
        Assert.Equal(0, provider.GetNumberOfInactiveProfiles(ProfileAuthenticationOption.All, since.AddMinutes(-1)));

        Assert.Equal(2, provider.DeleteInactiveProfiles(ProfileAuthenticationOption.All, since));
        Assert.Equal(0, provider.GetNumberOfInactiveProfiles(ProfileAuthenticationOption.All, since));
        Assert.Empty(provider.GetAllInactiveProfiles(ProfileAuthenticationOption.All, since, 0, 10, out total));
        Assert.Empty(provider.FindInactiveProfilesByUserName(ProfileAuthenticationOption.All, "%", since, 0, 10, out total));
        Assert.Equal("Dark", Read(provider, "new", "Theme"));
        Assert.Equal(0, provider.DeleteInactiveProfiles(ProfileAuthenticationOption.All, since.AddMinutes(-1)));
    }

    [Fact]
    public void DeleteProfilesRemovesTheNamedUsersPropertiesOnly()
    {
        ProfileProvider provider = NewProvider();
        Save(provider, "x", true, "X");
        Save(provider, "y", true, "Y");
        Save(provider, "z", true, "Z");

        Assert.Equal(1, provider.DeleteProfiles(new[] { "x" }));
        int total;
        ProfileInfoCollection y = provider.FindProfilesByUserName(ProfileAuthenticationOption.All, "y", 0, 1, out total);
        Assert.Equal(1, provider.DeleteProfiles(y));

        Assert.Equal("", Read(provider, "x", "FullName"));
        Assert.Equal("Plain", Read(provider, "y", "Theme"));
        Assert.Equal("Z", Read(provider, "z", "FullName"));
        Assert.Equal(new[] { "z" }, Names(provider.FindProfilesByUserName(ProfileAuthenticationOption.All, "%", 0, 10, out total)));
        Assert.Equal(new[] { "z" }, Names(provider.GetAllProfiles(ProfileAuthenticationOption.All, 0, 10, out total)));
        Assert.Equal(1, total);
        Assert.Throws<ArgumentNullException>(() => provider.DeleteProfiles((ProfileInfoCollection)null));
        Assert.Throws<ArgumentException>(() => provider.DeleteProfiles(new ProfileInfoCollection()));
    }

    [Fact]
    public void InitializeRejectsUnknownAttributesAndBadApplicationNames()
    {
        Assert.Throws<ProviderException>(() => NewProvider("colour", "blue"));
        Assert.Throws<ProviderException>(() => NewProvider("applicationName", new string('a', 257)));
        Assert.Throws<ProviderException>(() => NewProvider("connectionStringName", "missing"));

        ProfileProvider provider = NewProvider("applicationName", new string('a', 256));
        Assert.Throws<ArgumentException>(() => provider.ApplicationName = new string('b', 257));
        Assert.Throws<ArgumentException>(() => provider.ApplicationName = "");
        Assert.Equal(256, provider.ApplicationName.Length);
    }
}

[Collection("database")]
public class MembershipProviderTests
{
    private static MembershipProvider NewProvider(params string[] attributes)
    {
        return DatabaseCollection.NewProvider<MembershipProvider>("system.web/membership", attributes);
    }

    private static MembershipCreateStatus Create(MembershipProvider provider, string user, string password = "pass#word", string email = null)
    {
        MembershipCreateStatus status;
        provider.CreateUser(user, password, email ?? user + "@example.org", "Pet?", "Rex", true, null, out status);
        return status;
    }

    [Fact]
    public void MembershipCreatesAndValidatesThroughTheConfiguredProvider()
    {
        string user = "m" + Guid.NewGuid().ToString("N");
        MembershipCreateStatus status;
        MembershipUser created = Membership.CreateUser(user, "pass#word", user + "@example.org", "Pet?", "Rex", true, out status);

        Assert.Equal(MembershipCreateStatus.Success, status);
        Assert.True(Membership.ValidateUser(user, "pass#word"));
        Assert.False(Membership.ValidateUser(user, "Pass#word"));
        Assert.Equal(created.ProviderUserKey, Membership.GetUser(user).ProviderUserKey);
        Assert.True(Membership.DeleteUser(user));
        Assert.Null(Membership.GetUser(user));
    }

    [Fact]
    public void CreateUserRefusesBrokenRulesAndDuplicates()
    {
        MembershipProvider provider = NewProvider();
        Assert.Equal(MembershipCreateStatus.Success, Create(provider, "ann"));
        Assert.Equal(MembershipCreateStatus.DuplicateUserName, Create(provider, "ANN", email: "other@example.org"));
        Assert.Equal(MembershipCreateStatus.DuplicateEmail, Create(provider, "bob", email: "Ann@Example.org"));
        Assert.Equal(MembershipCreateStatus.InvalidPassword, Create(provider, "bob", "short#"));
        Assert.Equal(MembershipCreateStatus.InvalidPassword, Create(provider, "bob", "longenough"));
        Assert.Equal(MembershipCreateStatus.Success, Create(provider, "bob"));
    }

    [Fact]
    public void FailedPasswordsPastTheMaximumLockTheUserUntilUnlocked()
    {
        MembershipProvider provider = NewProvider();
        Create(provider, "ann");
        for (int i = 0; i < provider.MaxInvalidPasswordAttempts; i++)
            Assert.False(provider.ValidateUser("ann", "bad"));
        Assert.False(provider.GetUser("ann", false).IsLockedOut);

        Assert.False(provider.ValidateUser("ann", "bad"));
        Assert.True(provider.GetUser("ann", false).IsLockedOut);
        Assert.False(provider.ValidateUser("ann", "pass#word"));
        Assert.Throws<MembershipPasswordException>(() => provider.ResetPassword("ann", "Rex"));

        Assert.True(provider.UnlockUser("ann"));
        Assert.True(provider.ValidateUser("ann", "pass#word"));
        Assert.False(provider.ValidateUser("ann", "bad"));
        Assert.False(provider.GetUser("ann", false).IsLockedOut);
    }

    /// <summary>Moves every stored failure window start back past the 10 minute window, in the database file.</summary>
    private static void ExpireFailureWindows()
    {
        using (IVistaDBDatabase db = VistaDBDatabase.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebTests.vdb5")))
        using (IVistaDBTable table = db.OpenTable("aspnet_Membership", false, false))
            for (table.First(); !table.EndOfTable; table.Next())
                foreach (string start in new[] { "FailedPasswordAttemptWindowStart", "FailedPasswordAnswerAttemptWindowStart" })
                    if (!table.CurrentRow[start].IsNull)
                    {
                        table.PutDateTime(start, DateTime.UtcNow.AddMinutes(-11));
                        table.Post();
                    }
    }

    [Fact]
    public void ARightPasswordOrAnswerClearsTheFailuresAndAnExpiredWindowStartsANewOne()
    {
        foreach (bool answers in new[] { false, true })
        {
            string user = "w" + Guid.NewGuid().ToString("N");
            MembershipCreateStatus status;
            MembershipUser member = Membership.CreateUser(user, "pass#word", user + "@example.org", "Pet?", "Rex", true, out status);
            Action fail = answers ? (Action)(() => Assert.Throws<MembershipPasswordException>(() => member.ResetPassword("Cat")))
                                  : () => Assert.False(Membership.ValidateUser(user, "bad"));
            fail();
            fail();
            Assert.True(answers ? member.ResetPassword("Rex") != null : Membership.ValidateUser(user, "pass#word"));
            for (int i = 0; i < Membership.MaxInvalidPasswordAttempts; i++)
                fail();
            Assert.False(Membership.GetUser(user, false).IsLockedOut);

            ExpireFailureWindows();
            for (int i = 0; i < Membership.MaxInvalidPasswordAttempts; i++)
                fail();
            Assert.False(Membership.GetUser(user, false).IsLockedOut);
            fail();
            Assert.True(Membership.GetUser(user, false).IsLockedOut);
        }
    }

    [Fact]
    public void PasswordsAndAnswersChangeResetAndAreRetrievedAsTheFormatAllows()
    {
        MembershipProvider provider = NewProvider();
        Create(provider, "ann");
        Assert.False(provider.ChangePassword("ann", "wrong#1", "next#word"));
        Assert.Throws<ArgumentException>(() => provider.ChangePassword("ann", "pass#word", "short"));
        Assert.True(provider.ChangePassword("ann", "pass#word", "next#word"));
        Assert.True(provider.ValidateUser("ann", "next#word"));

        Assert.True(provider.ChangePasswordQuestionAndAnswer("ann", "next#word", "Town?", "Oslo"));
        Assert.Throws<MembershipPasswordException>(() => provider.ResetPassword("ann", "Rex"));
        string reset = provider.ResetPassword("ann", "OSLO");
        Assert.True(provider.ValidateUser("ann", reset));
        Assert.Throws<NotSupportedException>(() => provider.GetPassword("ann", "Oslo"));
        Assert.Throws<ProviderException>(() => NewProvider("enablePasswordRetrieval", "true"));

        MembershipProvider clear = NewProvider("passwordFormat", "Clear", "enablePasswordRetrieval", "true");
        Create(clear, "bob");
        Assert.Equal("pass#word", clear.GetPassword("bob", "rex"));
    }

    [Fact]
    public void UsersAreFoundCountedUpdatedAndDeleted()
    {
        MembershipProvider provider = NewProvider();
        Create(provider, "Ann", email: "ann@mail.org");
        Create(provider, "anna", email: "anna@work.org");
        Create(provider, "bob", email: "bob@mail.org");

        int total;
        Assert.Equal(new[] { "anna" }, provider.GetAllUsers(1, 1, out total).Cast<MembershipUser>().Select(u => u.UserName));
        Assert.Equal(3, total);
        Assert.Equal(new[] { "Ann", "anna" }, provider.FindUsersByName("ann%", 0, 10, out total).Cast<MembershipUser>().Select(u => u.UserName));
        Assert.Equal(new[] { "Ann", "bob" }, provider.FindUsersByEmail("%@MAIL.org", 0, 10, out total).Cast<MembershipUser>().Select(u => u.UserName).OrderBy(n => n));
        Assert.Equal("anna", provider.GetUserNameByEmail("ANNA@work.org"));
        Assert.Equal(3, provider.GetNumberOfUsersOnline());

        MembershipUser bob = provider.GetUser("bob", true);
        Assert.Equal("bob", provider.GetUser(bob.ProviderUserKey, false).UserName);
        bob.Email = "bob@new.org";
        bob.Comment = "moved";
        provider.UpdateUser(bob);
        Assert.Equal("moved", provider.GetUser("bob", false).Comment);
        Assert.Equal("bob", provider.GetUserNameByEmail("bob@new.org"));
        bob.Email = "ann@mail.org";
        Assert.Throws<ProviderException>(() => provider.UpdateUser(bob));

        Assert.True(provider.DeleteUser("bob", true));
        Assert.False(provider.DeleteUser("bob", true));
        Assert.Null(provider.GetUser("bob", false));
        provider.GetAllUsers(0, 10, out total);
        Assert.Equal(2, total);
    }
}
