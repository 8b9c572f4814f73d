using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;
using Xunit;

namespace SetTagsNS.Tests
{
    /// <summary>
    /// The tag editor's dialogs and outside calls, each on a fresh copy of the template database
    /// (local and network on one file) and a temporary folder; the ShortcutMode registry value
    /// is put back afterwards.
    /// </summary>
    [Collection("SetTags")]
    public class SetTagsHandlersTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "SetTagsHandlers-" + Guid.NewGuid().ToString("N"));
        private readonly object oldMode = Common.AppNameKey.GetValue("ShortcutMode");

        public SetTagsHandlersTests()
        {
            Directory.CreateDirectory(Dir);
            string db = Path.Combine(Dir, "SetTags.vdb5");
            File.Copy(global::SetTags.Tests.SetTagsForm.Installed("FindAlike_Load.vdb5"), db);
            Common.CallingProgram = "SetTags";
            Global.Tests.TestDatabase.Use(db);
            Environment.SetEnvironmentVariable("DSOFILE_STORE_DIR", Path.Combine(Dir, "dso"));
        }

        public void Dispose()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close();
            if (oldMode != null) Common.AppNameKey.SetValue("ShortcutMode", oldMode);
            Common.LocalConnectionVDB.Close();
            Common.NetworkConnectionVDB.Close();
            Common.ConfigVDB.Clear();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        private string Make(string name)
        {
            string f = Path.Combine(Dir, name);
            File.WriteAllText(f, "x");
            return f;
        }

        // Shows the dialog and clicks the named button; message boxes it opens are closed and
        // their texts returned.
        private static string Click(Form f, string button)
        {
            string seen = "";
            f.Show();
            using (new System.Threading.Timer(_ =>
            {
                foreach (Form m in Application.OpenForms.Cast<Form>().Where(m => m != f && m.Modal).ToArray())
                    m.BeginInvoke(new Action(() => { seen += m.Text + "|"; m.Close(); }));
            }, null, 300, 300))
                ((Button)f.Controls.Find(button, true)[0]).PerformClick();
            return seen;
        }

        private static T Find<T>(Form f, string name) where T : Control
        {
            return (T)f.Controls.Find(name, true)[0];
        }

        [Fact]
        public void ShortcutsAreFoundByTheirTargetInEachShortcutMode()
        {
            string target = Make("photo.jpg");
            string facet = Path.Combine(Dir, "Facets");
            foreach (string mode in new[] { "rbDriveLetter", "rbRelativePath" })
            {
                Common.AppNameKey.SetValue("ShortcutMode", mode);
                SetTags.CreateShortcut(facet, "!TS!,Holiday", "photo", target, DateTime.Now, false);
                string tagDir = facet + "\\Holiday";
                string link = tagDir + "\\photo.lnk";
                Assert.True(File.Exists(link), mode);
                if (mode == "rbDriveLetter")
                    Assert.Equal(link.Replace('\\', '/'), SetTags.GetShortcutWithTarget(tagDir, "*.lnk", target).Replace('\\', '/'));
                SetTags.DeleteShortcutsWithTarget(tagDir, "*.lnk", target);
                Assert.False(File.Exists(link), mode);
            }
        }

        [Fact]
        public void SummaryKeywordsReadBackAsSaved()
        {
            string f = Make("copy.jpg");
            Assert.Equal("", SetTags.GetOleSummaryData(f, SetTags.SummaryKeywords.Keywords));
            SetTags.SetOleSummaryData(f, "/data/photo[!TS!,a].jpg", false, SetTags.SummaryKeywords.Keywords);
            Assert.Equal("/data/photo[!TS!,a].jpg", SetTags.GetOleSummaryData(f, SetTags.SummaryKeywords.Tags));
        }

        // A JPEG holding only an EXIF GPS block: 51 30 36 N, 0 7 12 W.
        private string GpsJpeg()
        {
            List<byte> t = new List<byte>();
            Action<int> u16 = v => t.AddRange(new[] { (byte)v, (byte)(v >> 8) });
            Action<int> u32 = v => { u16(v & 0xFFFF); u16(v >> 16); };
            t.AddRange(new byte[] { (byte)'I', (byte)'I', 42, 0 }); u32(8);
            u16(1); u16(0x8825); u16(4); u32(1); u32(26); u32(0);          // IFD0: GPS IFD at 26
            u16(4);                                                        // GPS IFD, data from 80
            u16(1); u16(2); u32(2); t.AddRange(new byte[] { (byte)'N', 0, 0, 0 });
            u16(2); u16(5); u32(3); u32(80);
            u16(3); u16(2); u32(2); t.AddRange(new byte[] { (byte)'W', 0, 0, 0 });
            u16(4); u16(5); u32(3); u32(104);
            u32(0);
            foreach (int v in new[] { 51, 1, 30, 1, 36, 1, 0, 1, 7, 1, 12, 1 }) u32(v);
            List<byte> app1 = new List<byte>(new byte[] { (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 });
            app1.AddRange(t);
            List<byte> jpg = new List<byte> { 0xFF, 0xD8, 0xFF, 0xE1, (byte)((app1.Count + 2) >> 8), (byte)(app1.Count + 2) };
            jpg.AddRange(app1);
            jpg.AddRange(new byte[] { 0xFF, 0xD9 });
            string f = Path.Combine(Dir, "gps.jpg");
            File.WriteAllBytes(f, jpg.ToArray());
            return f;
        }

        [Fact]
        public void LatLongIsReadFromTheFileGps()
        {
            string[] ll = Options.GetFileLatLong(GpsJpeg(), false).Split(',');
            Assert.Equal(51.51, double.Parse(ll[0], System.Globalization.CultureInfo.InvariantCulture), 6);
            Assert.Equal(-0.12, double.Parse(ll[1], System.Globalization.CultureInfo.InvariantCulture), 6);
            Assert.Equal("", Options.GetFileLatLong(Make("plain.jpg"), false));
        }

        [Fact]
        public void OptionsAreSavedWhereTheTaggingCodeReadsThem()
        {
            string skip = Make("skip-me.txt"), keep = Make("keep.txt");
            Options o = new Options(0, "Filter");
            Find<RadioButton>(o, "rbCopy").Checked = true;
            Find<TextBox>(o, "txtFacetFolder").Text = Path.Combine(Dir, "OneDrive");
            Find<CheckBox>(o, "chkSetTagFilter").Checked = true;
            Find<RadioButton>(o, "rbExclude").Checked = true;
            Find<RadioButton>(o, "radioButtonLocal").Checked = true;
            Find<TextBox>(o, "txtSetTagFilterExclude").Text = "^skip";
            Click(o, "cmdSave");

            Assert.Equal("rbCopy", Common.AppNameKey.GetValue("ShortcutMode"));
            Assert.Equal(Path.Combine(Dir, "OneDrive"), Common.GetFacetFolder());
            Assert.False(SetTags.ProcessFile(skip, false));
            Assert.True(SetTags.ProcessFile(keep, false));
            Assert.True(Common.bOptionsSet);

            // Opened again, the dialog shows what was saved.
            Options again = new Options(0);
            Assert.True(Find<RadioButton>(again, "rbCopy").Checked);
            Assert.Equal("^skip", Find<TextBox>(again, "txtSetTagFilterExclude").Text);
        }

        [Fact]
        public void SavedRuleIsWhatAutoTagLoads()
        {
            Common.NetworkConnectionVDB.Open();
            Common.AddNewTag("Invoices", "", false, "TagNames");
            AutoRule ar = new AutoRule();
            Find<CheckBox>(ar, "chkFileName").Checked = false;
            Find<TextBox>(ar, "txtRuleName").Text = "Invoice files";
            Find<ComboBox>(ar, "cboRuleTag").Text = "Invoices";
            Find<CheckBox>(ar, "chkPath").Checked = true;
            Find<CheckBox>(ar, "chkUse").Checked = true;
            Find<DataGridView>(ar, "dgSearch").Rows.Add("inv[0-9]+", true);
            Assert.Equal("", Click(ar, "cmdSave"));

            // The query of the tag list's auto-tag item (SetTags.12.cs).
            string err = "";
            DataTable dt = Common.GetFromDB(Common.sEnvNetwork, "Select AutoRuleName.AutoRuleOperation,AutoRuleName.AutoRuleTag,AutoRuleSearch.AutoRuleSearch,AutoRuleSearch.AutoRuleRegex from AutoRuleName Inner Join AutoRuleSearch On AutoRuleName.AutoRuleID = AutoRuleSearch.AutoRuleID where AutoRuleUse = true", ref err);
            Assert.Equal("", err);
            DataRow r = Assert.Single(dt.Rows.Cast<DataRow>());
            Assert.Equal(2, Convert.ToInt32(r[0]));
            Assert.Equal("Invoices", r[1]);
            Assert.Equal("inv[0-9]+", r[2]);
            Assert.True(Convert.ToBoolean(r[3]));
        }

        [Fact]
        public void RefusedLicenceKeyIsNotStored()
        {
            Common.SetConfig(Common.sEnv, "SetTagsLicenseKey", "");
            LicenseEntry.License l = new LicenseEntry.License(true);
            Find<TextBox>(l, "txtLicenseKey").Text = new string('x', 64);
            Click(l, "cmdApply");
            Assert.DoesNotContain("License OK", l.Controls["lblStatus"].Text);
            Assert.Equal("", Common.GetConfig(Common.sEnv, "SetTagsLicenseKey"));
        }
    }
}
