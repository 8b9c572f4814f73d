using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Global;
using Microsoft.Win32;
using Xunit;

// Common is one static class: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Global.Tests
{
    /// <summary>
    /// Each test gets a fresh copy of the template database that ships with Global, set up as
    /// the tag editor sets it up on a first run (local and network on the same file).
    /// </summary>
    public abstract class CommonTest : IDisposable
    {
        protected readonly string Dir;
        protected readonly string Db;

        // The tag editor's first run, once for this test assembly on the fresh machine that build.sh gives it:
        // its database from the template installed in %AppData%\SetTags, and the demo licence that it issues,
        // whose key the tests that need the demo share.
        protected static readonly string FirstRunDb = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SetTags", "SetTags.vdb5");
        protected static readonly bool FirstRunCreateFailed;
        protected static readonly string FirstRunStatus, DemoKey;

        static CommonTest()
        {
            if (Registry.CurrentUser.OpenSubKey(@"Software\Classes\.jjjjjj") != null)
                throw new InvalidOperationException("The tag editor's demo licence was issued to this user before: run the tests with a fresh HOME.");
            Common.CallingProgram = "SetTags";
            Common.bCaptionPro = false;
            Common.CallingArgs = new string[0];
            FirstRunCreateFailed = Common.CreateFindAlikeDB(FirstRunDb);
            TestDatabase.Use(FirstRunDb);
            Label lbl = new Label();
            Common.SetDBConnection2(lbl);
            var details = new Dictionary<string, string>();
            Common.IsLicensed(ref lbl, ref details, Common.sEnv);
            FirstRunStatus = lbl.Text;
            DemoKey = Common.GetConfig(Common.sEnv, "SetTagsLicenseKey");
        }

        protected CommonTest()
        {
            Dir = Path.Combine(Path.GetTempPath(), "GlobalTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Db = Path.Combine(Dir, "SetTags.vdb5");
            File.Copy(Template(), Db);
            Common.CallingProgram = "SetTags";
            Common.bCaptionPro = false;
            Common.CallingArgs = new string[0];
            TestDatabase.Use(Db);
        }

        public void Dispose()
        {
            Common.LocalConnectionVDB.Close();
            Common.NetworkConnectionVDB.Close();
            Common.ConfigVDB.Clear();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        private static string Template()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string found = Directory.GetFiles(dir, "FindAlike_Load.vdb5", SearchOption.AllDirectories).FirstOrDefault();
            for (DirectoryInfo d = new DirectoryInfo(dir); found == null && d != null; d = d.Parent)
            {
                string f = Path.Combine(d.FullName, "Global", "Database", "FindAlike_Load.vdb5");
                if (File.Exists(f)) found = f;
            }
            return found ?? throw new FileNotFoundException("template database FindAlike_Load.vdb5");
        }

        /// <summary>
        /// Runs the action while closing any dialog it opens; returns their captions.
        /// </summary>
        protected static string Dismissing(Action action)
        {
            string seen = "";
            using (new System.Threading.Timer(_ =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    f.BeginInvoke(new Action(() => { seen += f.Text + "\n"; f.Close(); }));
            }, null, 300, 300))
                action();
            return seen;
        }
    }
}
