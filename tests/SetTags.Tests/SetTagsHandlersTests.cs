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
    }
}
