using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
using VistaDB.Provider;
using Xunit;

namespace Global.Tests
{
    public class LicenceTests : CommonTest
    {
        private Label lbl = new Label();
        private Dictionary<string, string> details = new Dictionary<string, string>();

        // The demo licence that this machine's first run issued.
        private void UseDemoKey() => Common.SetConfig(Common.sEnv, "SetTagsLicenseKey", DemoKey);

        [Fact]
        public void DemoKeyIsLicensedOnceOnly()
        {
            UseDemoKey();
            Common.IsLicensed(ref lbl, ref details, Common.sEnv);
            Assert.StartsWith("License OK", lbl.Text);
            Assert.Equal("Demo", details["Company"]);
            Assert.Equal(8, Common.LicenseCode);

            VistaDBConnection vdb = Common.LocalConnectionVDB;
            SqlConnection sql = new SqlConnection();
            string again = null;
            Dismissing(() => again = Common.SetDemoLic(ref vdb, ref sql, ref lbl));
            Assert.Equal("", again);
            Assert.StartsWith("Demo period expired", lbl.Text);
            Assert.Equal(DemoKey, Common.GetConfig(Common.sEnv, "SetTagsLicenseKey"));
        }

        [Fact]
        public void NearTheDemoLimitTheBuyDialogShowsOnce()
        {
            UseDemoKey();
            for (int i = 0; i < 96; i++) Common.WriteUserLog("/p/f" + i + ".jpg", "!TS!,a", "Add Selected");
            Common.bBuyLicenseShown = false;
            Assert.Equal("Buy License\n", Dismissing(() => Common.AddExpiryDate(lbl)));
            Assert.Contains("96 tags applied", lbl.Text);
            Assert.Equal("", Dismissing(() => Common.AddExpiryDate(lbl)));
        }

        [Fact]
        public void ActionLogCountsEachUserOfThePastDayOnce()
        {
            string facet = Path.Combine(Dir, "OneDrive", "Facets");
            Directory.CreateDirectory(facet);
            Common.SetConfig(Common.sEnv, "txtFacetFolder", facet);
            // lines as the tag editor appends them to <facet folder>\Actions.txt
            SimplerAES aes = new SimplerAES();
            DateTime now = DateTime.Now;
            File.WriteAllLines(Path.Combine(facet, "Actions.txt"), new[] { Tuple.Create("alice", now), Tuple.Create("bob", now.AddHours(-2)),
                Tuple.Create("alice", now.AddHours(-1)), Tuple.Create("carol", now.AddDays(-3)) }
                .Select(u => aes.Encrypt(u.Item1 + "\t" + u.Item2.ToString("dd-MMM-yyyy HH:mm:ss"))));
            Assert.Equal(2, Common.ConcurrentUsersFromFile());
        }

        [Fact]
        public void DemoIsRefusedWhenTwoUsersWorkedInTheLastDay()
        {
            UseDemoKey();
            Common.WriteUserLog("", "", "Open Application", "alice");
            Common.WriteUserLog("", "", "Open Application", "bob");
            Common.WriteUserLog("", "", "Open Application", "alice");
            Common.IsLicensed(ref lbl, ref details, Common.sEnv);
            Assert.StartsWith("Max users over  past 24 hours (2)", lbl.Text);

            // nor when the users cannot be counted
            using (VistaDBConnection c = new VistaDBConnection(Common.sEnv)) { c.Open(); new VistaDBCommand("DROP TABLE UserLog", c).ExecuteNonQuery(); }
            Dismissing(() => Common.IsLicensed(ref lbl, ref details, Common.sEnv));
            Assert.StartsWith("Invalid License key", lbl.Text);
        }
    }
}
