using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Global;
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

        protected CommonTest()
        {
            Dir = Path.Combine(Path.GetTempPath(), "GlobalTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Db = Path.Combine(Dir, "SetTags.vdb5");
            File.Copy(Template(), Db);
            Common.CallingProgram = "SetTags";
            Common.bCaptionPro = false;
            Common.CallingArgs = new string[0];
            Common.sEnv = Common.sEnvNetwork = "Data Source='" + Db + "'";
            Common.LocalConnectionVDB.Close();
            Common.NetworkConnectionVDB.Close();
            Common.LocalConnectionVDB.ConnectionString = Common.sEnv;
            Common.NetworkConnectionVDB.ConnectionString = Common.sEnv;
            Common.bLocalVista = Common.bNetworkVista = true;
            Common.ConfigVDB.Clear();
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
                string f = Path.Combine(d.FullName, "001_Global", "Database", "FindAlike_Load.vdb5");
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
