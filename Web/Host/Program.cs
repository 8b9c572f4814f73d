// Example host for the providers of VistaDB.Web: Debian's xsp4 does not start under this Mono, so this program loads
// the providers from App.config the way ASP.NET does and makes the calls a site makes, printing what comes back.
using System;
using System.Web.Profile;
using System.Web.Security;

namespace Host
{
    internal static class Program
    {
        private static void Main()
        {
            MembershipCreateStatus status;
            MembershipUser user = Membership.CreateUser("alice", "secret#1", "alice@example.org", "Pet?", "Rex", true, out status);
            Console.WriteLine("CreateUser alice: {0}, key {1}", status, user == null ? null : user.ProviderUserKey);
            Console.WriteLine("ValidateUser alice, right password: {0}", Membership.ValidateUser("alice", "secret#1"));
            Console.WriteLine("ValidateUser alice, wrong password: {0}", Membership.ValidateUser("alice", "wrong#1"));
            Console.WriteLine("GetNumberOfUsersOnline: {0}", Membership.GetNumberOfUsersOnline());
            Console.WriteLine("GetUserNameByEmail ALICE@example.org: {0}", Membership.GetUserNameByEmail("ALICE@example.org"));

            ProfileBase profile = ProfileBase.Create("alice", true);
            profile["FullName"] = "Alice Example";
            profile["Theme"] = "Dark";
            profile["Visits"] = 3;
            profile.Save();
            ProfileBase visitor = ProfileBase.Create("visitor-1", false);
            visitor["Theme"] = "Light";
            visitor.Save();

            profile = ProfileBase.Create("alice", true);
            Console.WriteLine("Profile alice: FullName={0} Theme={1} Visits={2}", profile["FullName"], profile["Theme"], profile["Visits"]);
            visitor = ProfileBase.Create("visitor-1", false);
            Console.WriteLine("Profile visitor-1: Theme={0} Visits={1}", visitor["Theme"], visitor["Visits"]);

            int total;
            foreach (ProfileInfo info in ProfileManager.GetAllProfiles(ProfileAuthenticationOption.All, 0, 10, out total))
                Console.WriteLine("GetAllProfiles: {0} anonymous={1} (total {2})", info.UserName, info.IsAnonymous, total);
            foreach (ProfileInfo info in ProfileManager.FindProfilesByUserName(ProfileAuthenticationOption.Authenticated, "al%", 0, 10, out total))
                Console.WriteLine("FindProfilesByUserName al%: {0} (total {1})", info.UserName, total);
            Console.WriteLine("GetNumberOfInactiveProfiles anonymous, since tomorrow: {0}",
                ProfileManager.GetNumberOfInactiveProfiles(ProfileAuthenticationOption.Anonymous, DateTime.Now.AddDays(1)));
            Console.WriteLine("DeleteInactiveProfiles anonymous, since tomorrow: {0}",
                ProfileManager.DeleteInactiveProfiles(ProfileAuthenticationOption.Anonymous, DateTime.Now.AddDays(1)));
            Console.WriteLine("DeleteProfiles alice: {0}", ProfileManager.DeleteProfiles(new[] { "alice" }));
            Console.WriteLine("Profile alice after delete: FullName='{0}' Theme={1}", ProfileBase.Create("alice", true)["FullName"], ProfileBase.Create("alice", true)["Theme"]);

            Console.WriteLine("DeleteUser alice: {0}", Membership.DeleteUser("alice", true));
            Console.WriteLine("ValidateUser alice after delete: {0}", Membership.ValidateUser("alice", "secret#1"));
        }
    }
}
