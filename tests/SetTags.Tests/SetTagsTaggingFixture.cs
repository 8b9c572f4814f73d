using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Global;
using ListBoxWithToolTip;
using SetTagsNS;
using Xunit;

// The form and Common are shared state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetTags.Tests
{
    [CollectionDefinition(SetTagsForm.Name)]
    public class SetTagsFormCollection : ICollectionFixture<SetTagsForm> { }

    /// <summary>
    /// The tag editor as a user starts it on a clean machine, with no input items: the first run
    /// creates its database from the template (installed into %AppData%\SetTags as the installer
    /// does), issues the demo licence and opens the window. Everything lives under a temporary
    /// folder named OneDrive, as licence type 8 asks. Dialogs that the code opens while a call of
    /// the tests runs are handed to OnDialog or answered from Answers (else closed), and recorded
    /// in Dialogs.
    /// </summary>
    public class SetTagsForm : IDisposable
    {
        public const string Name = "SetTags form";
        public readonly string Root, Facets, Input;
        private readonly string temp;
        private readonly string[] savedEnv = { Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Environment.GetEnvironmentVariable("OneDrive") };
        public SetTagsNS.SetTags Form;
        public readonly List<string> Dialogs = new List<string>();
        public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        public Action<Form> OnDialog;   // run on the next dialog's thread, which is then closed with OK
        private readonly Thread ui;
        private readonly System.Threading.Timer watchdog;
        private int busy = 1; // dialogs are answered only while the form runs a call of ours

        public SetTagsForm()
        {
            temp = Path.Combine(Path.GetTempPath(), "SetTagsTests-" + Guid.NewGuid().ToString("N"));
            Root = Path.Combine(temp, "OneDrive");
            Facets = Path.Combine(Root, "Facets");
            Input = Path.Combine(Root, "Input");
            Directory.CreateDirectory(Input);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(temp, "config"));
            Environment.SetEnvironmentVariable("OneDrive", Root);
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SetTags");
            Directory.CreateDirectory(appData);
            File.Copy(Installed("FindAlike_Load.vdb5"), Path.Combine(appData, "FindAlike_Load.vdb5"));
            File.Copy(Installed("Restart.bat"), Path.Combine(appData, "Restart.bat"));
            if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\.jjjjjj") != null)
                throw new InvalidOperationException("The tag editor's demo licence was issued to this user before: run the tests with a fresh HOME.");

            // What Program.Main and OpenSetTags set before the form starts.
            Common.CallingProgram = "SetTags";
            Common.CallingArgs = new string[0];
            Common.bCaptionPro = false;

            watchdog = new System.Threading.Timer(_ => Answer(), null, 200, 200);
            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Form = new SetTagsNS.SetTags(new string[0]);
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!shown.WaitOne(60000)) throw new TimeoutException("the tag editor did not open");
            // timer1 finishes the start (tag list, seat check) and switches itself off.
            for (int i = 0; i < 100 && Run(f => Get<System.Windows.Forms.Timer>("timer1").Enabled); i++) Thread.Sleep(200);
            busy = 0;
        }

        /// <summary>A file that the build installs (in the test output, or the template database's folder).</summary>
        public static string Installed(string name)
        {
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                foreach (string f in new[] { Path.Combine(d.FullName, name), Path.Combine(d.FullName, "Global", "Database", name) })
                    if (File.Exists(f)) return f;
            throw new FileNotFoundException(name);
        }

        private void Answer()
        {
            if (busy == 0) return;
            AnswerDialogs(Form, Dialogs, ref OnDialog, s => Answers.Count > 0 ? Answers.Dequeue() : DialogResult.Cancel);
        }

        /// <summary>
        /// Closes each modal dialog open over the program's window, recording it as "caption: message":
        /// the next one is handed to onDialog when a test set it (on the dialog's thread, then closed
        /// with OK), the others get the answer given for their text.
        /// </summary>
        public static void AnswerDialogs(Form main, List<string> dialogs, ref Action<Form> onDialog, Func<string, DialogResult> answer)
        {
            lock (Answered)
            {
                Answered.RemoveWhere(x => !x.Visible);   // closed since, so it may be shown again
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // One answered on an earlier tick but not closed yet is left alone.
                    if (f == main || !f.Visible || !f.Modal || !Answered.Add(f)) continue;
                    try
                    {
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        string s = f.Text + ": " + (text?.GetValue(f) ?? "");
                        lock (dialogs) dialogs.Add(s);
                        Action<Form> take = Interlocked.Exchange(ref onDialog, null);
                        if (take != null) f.Invoke(take, f);
                        DialogResult r = take != null ? DialogResult.OK : answer(s);
                        f.BeginInvoke(new Action(() => f.DialogResult = r));
                    }
                    catch (InvalidOperationException)
                    {
                        // closed in the meantime
                    }
                }
            }
        }

        private static readonly HashSet<Form> Answered = new HashSet<Form>();

        /// <summary>Clicks the named button of a dialog.</summary>
        public static void Click(Form dialog, string button) => ((Button)dialog.Controls.Find(button, true)[0]).PerformClick();

        public T Run<T>(Func<SetTagsNS.SetTags, T> action)
        {
            Interlocked.Increment(ref busy);
            try { return (T)Form.Invoke(action, Form); }
            finally { Interlocked.Decrement(ref busy); }
        }

        public void Run(Action<SetTagsNS.SetTags> action) => Run<object>(f => { action(f); return null; });

        /// <summary>Calls a member of the form on its own thread; ref arguments come back in args.</summary>
        public object Call(string method, params object[] args) =>
            Run(f => typeof(SetTagsNS.SetTags).GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(f, args));

        public T Get<T>(string field) =>
            (T)typeof(SetTagsNS.SetTags).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(Form);

        public void Set(string field, object value) =>
            typeof(SetTagsNS.SetTags).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(Form, value);

        /// <summary>Adds the tags (as the tag list editor does), reloads the list and checks them.</summary>
        public void Check(params string[] tags)
        {
            Run(f =>
            {
                foreach (string t in tags)
                    if (!Common.RecordExists(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", t, "", false)) Common.AddNewTag(t, "", false, "TagNames");
                f.ShowTags();
                ToolTipListBox list = Get<ToolTipListBox>("chkListTags");
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, tags.Contains(((ListBoxItem)list.Items[i]).DisplayText));
            });
        }

        /// <summary>A new file under Input, with the given name and text.</summary>
        public string NewFile(string name, string text = "x")
        {
            string path = Path.Combine(Input, Guid.NewGuid().ToString("N").Substring(0, 6), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            watchdog.Dispose();
            try { Form.Invoke(new Action(Form.Close)); } catch (Exception) { }
            ui.Join(10000);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedEnv[0]);
            Environment.SetEnvironmentVariable("OneDrive", savedEnv[1]);
            try { Directory.Delete(temp, true); } catch (Exception) { }
        }
    }
}
