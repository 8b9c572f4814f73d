using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Global;
using SetTagsNS;
using Xunit;

namespace SetTags.Tests
{
    /// <summary>
    /// The tagging core through the tag editor's own methods, on real files under the facet
    /// folder that the first run sets up.
    /// </summary>
    [Collection(SetTagsForm.Name)]
    public class SetTagsTaggingTests
    {
        private readonly SetTagsForm st;

        public SetTagsTaggingTests(SetTagsForm form)
        {
            st = form;
            st.Dialogs.Clear();
            st.Answers.Clear();
            Common.AppNameKey.SetValue("ShortcutMode", "rbDriveLetter");
        }

        private static string Unix(string path) => path.Replace('\\', '/');

        private void Input(params string[] items)
        {
            st.Run(f =>
            {
                SetTagsNS.SetTags.FilesInFolder = items;
                SetTagsNS.SetTags.InputFiles = (string[])items.Clone();
                st.Set("bFolder", false);
                st.Get<Label>("lblFile").Text = items[0];
                st.Get<TextBox>("txtTags").Text = "";
            });
        }

        /// <summary>AddTagSingle in replace mode with the given tags checked; returns the new name.</summary>
        private string Tag(string item, params string[] tags)
        {
            st.Check(tags);
            Input(item);
            st.Set("bReplace", true);
            object[] args = { item, "", false };
            st.Call("AddTagSingle", args);
            st.Set("bReplace", false);
            return (string)args[1];
        }

        private string[] Selected(bool and, params string[] tags)
        {
            st.Check(tags);
            st.Run(f => { st.Get<RadioButton>(and ? "radioAnd" : "radioOr").Checked = true; });
            return ((string[])st.Call("GetTaggedFilePathsSel2")).Select(Unix).ToArray();
        }

        [Fact]
        public void FirstRunIsLicensedByTheDemoKeyWithDefaultSettings()
        {
            Assert.Contains("License OK", st.Run(f => st.Get<Label>("lblStatus").Text));
            Assert.Equal(8, Common.LicenseCode);
            Assert.Equal(Unix(st.Facets), Unix(Common.GetFacetFolder()));
            Assert.Equal("Modified Date", Common.GetConfig(Common.sEnv, "cboFolderOrder"));
            Assert.True(st.Run(f => st.Get<GroupBox>("gpTags").Enabled));

            // A wrong key tried under License is refused and not stored; the editor goes on under
            // the demo key. (Apply's message boxes are answered while it runs.)
            string key = Common.GetConfig(Common.sEnv, "SetTagsLicenseKey");
            st.OnDialog = f =>
            {
                f.Controls["txtLicenseKey"].Text = new string('x', 64);
                f.BeginInvoke(new Action(((Button)f.Controls["cmdApply"]).PerformClick));
            };
            st.Run(f => st.Get<ToolStripMenuItem>("licenseToolStripMenuItem").PerformClick());
            Assert.Contains(st.Dialogs, d => d.Contains("decoding license key"));
            Assert.Equal(key, Common.GetConfig(Common.sEnv, "SetTagsLicenseKey"));
            Assert.Contains("License OK", st.Run(f => st.Get<Label>("lblStatus").Text));
            Assert.True(st.Run(f => st.Get<GroupBox>("gpTags").Enabled));
        }

        [Theory]
        [InlineData("rbDriveLetter")]
        [InlineData("rbCopy")]
        [InlineData("rbMove")]
        public void TaggingRenamesAndFilesInFacetsAndDeletingUndoes(string mode)
        {
            // Tags of their own, as a tag folder holds either shortcuts or copies.
            Common.AppNameKey.SetValue("ShortcutMode", mode);
            string b = "B" + mode, r = "R" + mode;
            string Entry(string tag, string name) => Path.Combine(st.Facets, tag, mode == "rbDriveLetter" ? name + ".lnk" : name);
            string one = Tag(st.NewFile("one.txt"), r, b);
            string two = Tag(st.NewFile("two.txt"), r, b);

            Assert.EndsWith("one[!TS!," + b + "," + r + "].txt", one);
            Assert.True(File.Exists(Entry(r, "one.txt")));
            Assert.True(File.Exists(Entry(b, "one.txt")));
            Assert.Equal(mode != "rbMove", File.Exists(one));
            string listed = mode == "rbDriveLetter" ? one : Entry(r, "one.txt");
            Assert.Contains(Unix(listed), Selected(false, r));
            if (mode == "rbMove") return;

            st.Check(b);
            object[] args = { one, "", false };
            st.Call("DeleteSelectedTagsSingle", args);
            Assert.EndsWith("one[!TS!," + r + "].txt", (string)args[1]);
            Assert.False(File.Exists(Entry(b, "one.txt")));
            Assert.True(File.Exists(Entry(r, "one.txt")));

            st.Call("DeleteAllTagsSingle", two, false);
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(two), "two.txt")));
            Assert.False(File.Exists(Entry(r, "two.txt")));
            Assert.False(File.Exists(Entry(b, "two.txt")));
            Assert.Empty(st.Dialogs);
            if (mode != "rbCopy") return;

            // In Copy mode a copy in the facet folder, selected with another file, is tagged too.
            st.Check("G" + mode);
            Input(Entry(r, "one.txt"), st.NewFile("three.txt"));
            Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            st.Call("AddTagsMaster");
            Assert.True(File.Exists(Entry("G" + mode, "one.txt")));
        }

        [Fact]
        public void AddTagsMultipleTagsEachFileAndReturnsTheNewNames()
        {
            List<string> files = new List<string> { st.NewFile("m1.txt"), st.NewFile("m2.txt") };
            st.Check("Green");
            Input(files.ToArray());
            st.Set("bReplace", true);
            object[] args = { files };
            st.Call("AddTagsMultiple", args);
            st.Set("bReplace", false);
            List<string> tagged = (List<string>)args[0];
            Assert.Equal(2, tagged.Count);
            Assert.All(tagged, t => Assert.True(File.Exists(t) && t.EndsWith("[!TS!,Green].txt")));

            // Append: after the tags an item has, and alone on an item with none.
            st.Check("Red");
            Input(tagged[0], st.NewFile("m3.txt"));
            st.Set("bAppend", true);
            args = new object[] { SetTagsNS.SetTags.FilesInFolder.ToList() };
            st.Call("AddTagsMultiple", args);
            st.Set("bAppend", false);
            tagged = (List<string>)args[0];
            Assert.EndsWith("m1[!TS!,Green,Red].txt", tagged[0]);
            Assert.EndsWith("m3[!TS!,Red].txt", tagged[1]);

            // Stopped before the next file: only what was tagged comes back.
            st.Set("bStop", true);
            args = new object[] { new List<string> { st.NewFile("m4.txt") } };
            st.Call("AddTagsMultiple", args);
            Assert.Empty((List<string>)args[0]);

            // A name without an extension takes its tags at the end.
            Assert.EndsWith("noext[!TS!,Red]", Tag(st.NewFile("noext"), "Red"));
        }

        [Fact]
        public void CancelledWebPageDialogLeavesTheInputLoadedBefore()
        {
            string file = st.NewFile("kept.txt");
            Input(file);
            st.Call("tagWebPageToolStripMenuItem_Click", null, EventArgs.Empty);   // the dialog, cancelled
            st.Check("Red");
            Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            st.Call("AddTagsMaster");
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(file), "kept[!TS!,Red].txt")));
        }

        [Fact]
        public void RowsOfAllTaggedAreTaggedWithNoInputLoaded()
        {
            string[] names = { Path.GetFileNameWithoutExtension(Tag(st.NewFile("all1.txt"), "Olive")), Path.GetFileNameWithoutExtension(Tag(st.NewFile("all2.txt"), "Olive")) };
            st.Run(f => { SetTagsNS.SetTags.InputFiles = null; SetTagsNS.SetTags.FilesInFolder = new string[0]; });
            st.Answers.Enqueue(DialogResult.Yes);   // all tagged items
            st.Call("cmListTags_ItemClicked", null, new ToolStripItemClickedEventArgs(st.Get<ContextMenuStrip>("cmListTags").Items[1]));
            st.Check("Plum");
            st.Run(f =>
            {
                foreach (DataGridViewRow row in st.Get<DataGridView>("dgTagged").Rows) row.Selected = names.Contains(row.Cells[2].Value);
            });
            st.Answers.Enqueue(DialogResult.Yes);   // add to the 2 items selected
            st.Answers.Enqueue(DialogResult.No);    // Append
            st.Call("AddTagToSelected");
            Assert.True(File.Exists(Path.Combine(st.Facets, "Plum", "all1.txt.lnk")));
            Assert.True(File.Exists(Path.Combine(st.Facets, "Plum", "all2.txt.lnk")));
        }

        [Fact]
        public void AndKeepsItemsWithEveryTagOrKeepsItemsWithAny()
        {
            string one = Unix(Tag(st.NewFile("one.txt"), "Red"));
            string both = Unix(Tag(st.NewFile("both.txt"), "Red", "Blue"));

            string[] and = Selected(true, "Red", "Blue");
            Assert.Contains(both, and);
            Assert.DoesNotContain(one, and);
            string[] or = Selected(false, "Red", "Blue");
            Assert.Contains(both, or);
            Assert.Contains(one, or);
        }

        [Fact]
        public void ExportZipsTheTaggedFilesByTag()
        {
            Tag(st.NewFile("export.txt", "exported"), "Red");
            string zip = Path.Combine(st.Root, "export.zip");
            st.Call("ExportTaggedFiles", zip);
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                ZipArchiveEntry entry = archive.Entries.Single(e => Unix(e.FullName) == "Tagged Files/Red/export.txt");
                using (StreamReader r = new StreamReader(entry.Open())) Assert.Equal("exported", r.ReadToEnd());
            }
        }

        [Fact]
        public void WebPageTextIsStoredAndItsTagsAreRows()
        {
            // A plain socket server: HttpListener's request parsing fails under Mono once a
            // code-page encoding provider is registered.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string url = "http://localhost:" + ((IPEndPoint)server.LocalEndpoint).Port + "/page";
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient c = server.AcceptTcpClient())
                        using (NetworkStream ns = c.GetStream())
                        {
                            StreamReader r = new StreamReader(ns);
                            while (r.ReadLine() != "") { }
                            string body = "<html><head><script>var x = 1;</script></head><body><h1>Hello</h1>\n<p>tags &amp; pages</p></body></html>";
                            byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            ns.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                Assert.Equal("Hello tags & pages", SetTagsNS.SetTags.GetURLContent(url, 8000));
                Assert.Equal("Hello", SetTagsNS.SetTags.GetURLContent(url, 5));
                // As a URL passed at start or through Tag Web Page is stored.
                Assert.True(Common.RecordInsert3(Common.sEnvNetwork, "URL", "URL", url, "DateLoaded", DateTime.Now, "Text", SetTagsNS.SetTags.GetURLContent(url, 8000)));
                st.Call("SetDGTagged", new[] { url }, true, false);
                Assert.Equal(1, st.Run(f => st.Get<DataGridView>("dgTagged").Rows.Count));

                Tag(url, "Red");
                Assert.Equal("!TS!,Red", st.Call("GetURLTags", url));
                Assert.Equal("Hello tags & pages", st.Call("GetUrlContentFromDb", url));
                Assert.Contains(url, Selected(false, "Red"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void MailItemsShowAndTheirTagsAreRows()
        {
            // The mail client's add-in writes the Mail row before it starts SetTags with the EntryID.
            using (VistaDB.Provider.VistaDBConnection c = new VistaDB.Provider.VistaDBConnection(Common.sEnv))
            using (VistaDB.Provider.VistaDBCommand cmd = new VistaDB.Provider.VistaDBCommand("Insert into Mail (MailFolder, MailSubject, OutlookEntryID, [Date], BodyText) Values (@F, @S, @E, @D, @B)", c))
            {
                c.Open();
                cmd.Parameters.AddWithValue("@F", "Inbox");
                cmd.Parameters.AddWithValue("@S", "Hello");
                cmd.Parameters.AddWithValue("@E", "ENTRY1");
                cmd.Parameters.AddWithValue("@D", new DateTime(2024, 1, 2));
                cmd.Parameters.AddWithValue("@B", "Body");
                cmd.ExecuteNonQuery();
                cmd.Parameters["@E"].Value = "ENTRY2";
                cmd.ExecuteNonQuery();
                cmd.Parameters["@E"].Value = "ENTRY3";
                cmd.Parameters["@F"].Value = @"\\Mailbox\Inbox\Old";
                cmd.ExecuteNonQuery();
            }

            st.Call("AddMailMessagesToGrid", new object[] { new[] { "ENTRY1" } });
            Assert.Equal("MailIcon", st.Run(f => st.Get<DataGridView>("dgTagged").Rows[0].Cells[0].Tag));

            Tag("ENTRY1", "Red");
            Assert.Equal("!TS!,Red", st.Call("GetMailTags", "ENTRY1"));
            Assert.Contains("ENTRY1", Selected(false, "Red"));
            Tag("ENTRY2", "Green");
            string[] either = Selected(false, "Red", "Green");
            Assert.Contains("ENTRY1", either);
            Assert.Contains("ENTRY2", either);
            Tag("ENTRY2", "Green", "Red");
            string[] both = Selected(true, "Red", "Green");
            Assert.Contains("ENTRY2", both);
            Assert.DoesNotContain("ENTRY1", both);

            // Several at once, with no cloud folder notice, as mails lie in no folder.
            st.Check("Blue");
            Input("ENTRY1", "ENTRY2");
            Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            st.Call("AddTagsMaster");
            Assert.DoesNotContain(st.Dialogs, d => d.StartsWith("Not in a cloud folder"));
            Assert.Equal("!TS!,Blue", st.Call("GetMailTags", "ENTRY1"));
            Assert.Equal("!TS!,Blue", st.Call("GetMailTags", "ENTRY2"));

            // Both mail rows of the grid at once.
            st.Call("AddMailMessagesToGrid", new object[] { new[] { "ENTRY1", "ENTRY2" } });
            st.Check("Plum");
            st.Run(f => { foreach (DataGridViewRow row in st.Get<DataGridView>("dgTagged").Rows) row.Selected = true; });
            st.Answers.Enqueue(DialogResult.Yes);   // add to the 2 items selected
            st.Answers.Enqueue(DialogResult.No);    // Append
            st.Call("AddTagToSelected");
            Assert.Equal("!TS!,Blue,Plum", st.Call("GetMailTags", "ENTRY1"));
            Assert.Equal("!TS!,Blue,Plum", st.Call("GetMailTags", "ENTRY2"));

            // A mail whose recorded folder has gone from its store is reported, not categorised
            // in the folder above it.
            string inbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Outlook", "Mailbox", "Inbox");
            Directory.CreateDirectory(inbox);
            File.WriteAllText(Path.Combine(inbox, "ENTRY3.item"), "Subject: Moved\r\n\r\nBody");
            st.Dialogs.Clear();
            Tag("ENTRY3", "Red");
            Assert.Contains(st.Dialogs, d => d.Contains("Mail message not found"));
        }

        [Fact]
        public void CreateFacetsFilesTaggedNamesWithoutChangingThem()
        {
            string file = st.NewFile("facet[!TS!,Teal].txt");
            st.Check();
            Input(file);
            Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            st.Call("CreateFacets");
            Assert.True(File.Exists(file));
            Assert.True(File.Exists(Path.Combine(st.Facets, "Teal", "facet.txt.lnk")));
            Assert.True(Common.RecordExists(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", "Teal", "", false));
        }

        [Fact]
        public void ShortcutsFollowARenamedFileAndRefreshDropsThoseOfADeletedFile()
        {
            string[] files = { Tag(st.NewFile("s1.txt"), "Lime", "Navy"), Tag(st.NewFile("s2.txt"), "Lime", "Navy"), Tag(st.NewFile("s3.txt"), "Lime", "Navy") };
            st.Check("Navy");
            object[] args = { files[0], "", false };
            st.Call("DeleteSelectedTagsSingle", args);
            files[0] = (string)args[1];
            Assert.EndsWith("s1[!TS!,Lime].txt", files[0]);

            // A rename that fails (here a path over 255 characters) leaves the item's name in the
            // input list.
            string deep = st.NewFile(Path.Combine(new string('d', 240), "long[!TS!,Lime,Navy].txt"));
            Input(deep);
            st.Call("DeleteSelectedTagsSingle", deep, "", false);
            Assert.Equal(deep, SetTagsNS.SetTags.InputFiles[0]);

            // Show Tagged, then Refresh after a tagged file is deleted (a clean machine has no mail store yet).
            st.Check("Lime");
            st.Call("ShowTaggedInGrid");
            Assert.Contains(Path.GetFileNameWithoutExtension(files[0]), st.Run(f => st.Get<DataGridView>("dgTagged").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value).ToArray()));
            File.Delete(files[2]);
            st.Answers.Enqueue(DialogResult.Yes); // "Do you really want to update targets ..."
            st.Call("cmdRefreshGrid_Click", null, EventArgs.Empty);
            Assert.False(File.Exists(Path.Combine(st.Facets, "Lime", "s3.txt.lnk")));
            Assert.DoesNotContain(st.Dialogs, d => d.StartsWith("Error"));

            Input(files[0], files[1]);
            st.Answers.Enqueue(DialogResult.Yes); // "Input Data"
            st.Call("DeleteAllTagsMaster");
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(files[0]), "s1.txt")));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(files[1]), "s2.txt")));
            Assert.Empty(Directory.GetFiles(Path.Combine(st.Facets, "Lime")));
            Assert.Empty(Directory.GetFiles(Path.Combine(st.Facets, "Navy")));
        }

        [Fact]
        public void LicenceTypeEightRefusesAFacetFolderOutsideTheCloud()
        {
            string file = st.NewFile("local.txt");
            string local = Path.Combine(Path.GetDirectoryName(st.Root), "LocalFacets");
            Directory.CreateDirectory(local);
            st.Check("Red");
            Input(file);
            Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            Common.SetConfig(Common.sEnvNetwork, "txtFacetFolder", local, true);
            try
            {
                st.Call("AddTagsMaster");
            }
            finally
            {
                Common.SetConfig(Common.sEnvNetwork, "txtFacetFolder", st.Facets, true);
            }
            Assert.True(File.Exists(file));
            Assert.Contains(st.Dialogs, d => d.Contains("is not in a cloud folder"));
        }

        [Fact]
        public void FoldersTakeOneSlotEachAndOneFolderShowsItsFiles()
        {
            string d1 = Path.GetDirectoryName(st.NewFile("f1.txt"));
            string d2 = Path.GetDirectoryName(st.NewFile("f2.txt"));
            Input("kept.txt");
            st.Call("CheckFolders", new[] { d1, d2 }, 1);
            Assert.Equal(new[] { "kept.txt", d1, d2 }, SetTagsNS.SetTags.FilesInFolder);

            st.Call("CheckFolders", new[] { d1 }, 0);
            Assert.Equal(new[] { d1 }, SetTagsNS.SetTags.FilesInFolder);
            Assert.True(st.Get<bool>("bFolder"));
            Assert.Equal(new[] { Path.Combine(d1, "f1.txt") }, SetTagsNS.SetTags.InputFiles);
            Assert.Equal(d1, Common.AppNameKey.GetValue("LastTagFolder"));

            st.Check("Red");
            Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            st.Call("AddTagsMaster");   // the question answered Cancel
            Assert.Contains(st.Dialogs, d => d.Contains("Tag 1 files in selected folder and sub-folders (Yes) or 1 in selected folder only"));
        }

        [Fact]
        public void TagListFileIsWrittenWithItsDateAndLoadedBack()
        {
            st.Check("Red");
            string list = Path.Combine(st.Facets, "TagNameDesc.txt");
            Assert.Contains("Red\t", File.ReadAllText(list));
            Assert.Equal(File.GetLastWriteTime(list).ToString(), Common.AppNameKey.GetValue("TagNameDescDate"));

            // Edit Tag List's Add with no name
            st.Run(f => Common.AddNewTag("", "", true, "TagNames"));
            Assert.Contains(st.Dialogs, d => d.Contains("No text for new tag entered"));

            File.AppendAllText(list, Environment.NewLine + "Purple\tA colour");
            st.Call("LoadNameDescFile", list, false);
            string sErr = "";
            DataTable dt = Common.GetFromDB(Common.sEnvNetwork, "Select Description from TagNames where ConceptNamesDisplay = 'Purple'", ref sErr);
            Assert.Equal("A colour", dt.Rows[0][0]);
            Assert.Empty(Common.GetFromDB(Common.sEnvNetwork, "Select Description from TagNames where ConceptNamesDisplay = ''", ref sErr).Rows);
        }

        [Fact]
        public void SetImageDatesTakesTheExifDateTaken()
        {
            string jpg = st.NewFile("photo.jpg");
            File.WriteAllBytes(jpg, ExifJpeg("2001:02:03 04:05:06"));
            Input(jpg);
            st.Call("SetDates", "Images");
            Assert.Equal(new DateTime(2001, 2, 3, 4, 5, 6), File.GetLastWriteTime(jpg));

            // The month tag from the date taken, and a tag listed after it, as two tags.
            Assert.EndsWith("photo[!TS!,2001-02 (Feb),beach].jpg", Tag(jpg, Common.AutoTimeTag, "beach"));

            // Appended, the month tag and a tag listed after it follow the tags the photo has.
            string bay = st.NewFile("bay.jpg");
            File.WriteAllBytes(bay, ExifJpeg("2002:03:04 05:06:07"));
            bay = Tag(bay, "beach");
            st.Check(Common.AutoTimeTag, "sea");
            Input(bay);
            st.Set("bAppend", true);
            object[] args = { bay, "", false };
            st.Call("AddTagSingle", args);
            st.Set("bAppend", false);
            Assert.EndsWith("bay[!TS!,beach,2002-03 (Mar),sea].jpg", (string)args[1]);
        }

        [Fact]
        public void ContentRuleTagsMatchingPageTextAndSkipsOtherFiles()
        {
            string url = "http://127.0.0.1:9/invoices", jpg = st.NewFile("invoice.jpg");
            File.WriteAllBytes(jpg, ExifJpeg("2001:02:03 04:05:06"));
            Common.RecordInsert3(Common.sEnvNetwork, "URL", "URL", url, "DateLoaded", DateTime.Now, "Text", "two invoices due");
            st.Check("Invoices");
            // The rule as Auto Rule.. saves it; then the tag list's auto-tag item, applied.
            st.OnDialog = f =>
            {
                f.Controls.Find("txtRuleName", true)[0].Text = "Invoice text";
                f.Controls.Find("cboRuleTag", true)[0].Text = "Invoices";
                ((CheckBox)f.Controls.Find("chkFileName", true)[0]).Checked = false;
                ((CheckBox)f.Controls.Find("chkContent", true)[0]).Checked = true;
                ((CheckBox)f.Controls.Find("chkUse", true)[0]).Checked = true;
                ((DataGridView)f.Controls.Find("dgSearch", true)[0]).Rows.Add("invoices", false);
                SetTagsForm.Click(f, "cmdSave");
            };
            st.Call("autoRuleToolStripMenuItem_Click", null, EventArgs.Empty);
            Input(url, jpg);
            Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            st.Dialogs.Clear();
            st.OnDialog = f => SetTagsForm.Click(f, "cmdApply");
            st.Call("cmListTags_ItemClicked", null, new ToolStripItemClickedEventArgs(st.Get<ContextMenuStrip>("cmListTags").Items[5]));
            Assert.Equal("!TS!,Invoices", st.Call("GetURLTags", url));
            Assert.True(File.Exists(jpg));
            Assert.Equal(1, st.Dialogs.Count);   // the Apply Auto Tag dialog only

            // Add Tag(s) afterwards tags with the checked tags again.
            st.Check("Red");
            Input(url);
            st.Call("AddTagsMaster");
            Assert.Contains("Red", (string)st.Call("GetURLTags", url));
        }

        /// <summary>A JPEG holding only an EXIF block with DateTimeOriginal.</summary>
        private static byte[] ExifJpeg(string taken)
        {
            MemoryStream tiff = new MemoryStream();
            BinaryWriter w = new BinaryWriter(tiff);
            w.Write(Encoding.ASCII.GetBytes("II*\0")); w.Write(8);
            w.Write((short)1); w.Write((ushort)0x8769); w.Write((short)4); w.Write(1); w.Write(26); w.Write(0);
            w.Write((short)1); w.Write((ushort)0x9003); w.Write((short)2); w.Write(20); w.Write(44); w.Write(0);
            w.Write(Encoding.ASCII.GetBytes(taken + "\0"));
            byte[] exif = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff.ToArray()).ToArray();
            int len = exif.Length + 2;
            return new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)(len >> 8), (byte)len }.Concat(exif).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
        }

        /// <summary>The viewer opened from the tag editor: its Apply adds and removes the chosen tag.</summary>
        [Fact]
        public void ViewerApplyAddsThenRemovesTheTagOnTheCurrentFile()
        {
            string file = st.NewFile("beach.jpg");
            CaptionViewer.MakeJpeg(file, Color.Khaki);
            st.Check("Sand");
            PictureView pv = st.Run(f =>
            {
                SetTagsNS.SetTags.FilesToShow = new[] { file };
                return new PictureView(null);
            });
            try
            {
                Func<string, Control> c = name => (Control)typeof(PictureView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pv);
                Assert.Contains("Sand", st.Run(f => ((ComboBox)c("cboTag")).Items.Cast<string>().ToArray()));
                Action apply = () => st.Run(f => typeof(PictureView).GetMethod("cmdApply_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pv, new object[] { null, EventArgs.Empty }));
                st.Run(f => { ((RadioButton)c("rbCurrent")).Checked = true; ((RadioButton)c("rbAdd")).Checked = true; c("cboTag").Text = "Sand"; return 0; });
                apply();
                string tagged = PictureView.LocalFilesToShow[0];
                Assert.True(Path.GetFileName(tagged).Contains("Sand"), tagged + " | " + string.Join(" | ", st.Dialogs));
                Assert.True(System.IO.File.Exists(tagged));
                Assert.Single(Directory.GetFiles(Path.Combine(Common.GetFacetFolder(), "Sand"), "*.lnk"));

                st.Run(f => { ((RadioButton)c("rbRemove")).Checked = true; c("cboTag").Text = "Sand"; return 0; });
                st.Answers.Enqueue(DialogResult.Yes);
                apply();
                string untagged = PictureView.LocalFilesToShow[0];
                Assert.DoesNotContain("Sand", Path.GetFileName(untagged));
                Assert.True(System.IO.File.Exists(untagged));
                Assert.False(Directory.Exists(Path.Combine(Common.GetFacetFolder(), "Sand")) && Directory.GetFiles(Path.Combine(Common.GetFacetFolder(), "Sand"), "*.lnk").Length > 0);
            }
            finally
            {
                st.Run(f => { pv.Dispose(); return 0; });
            }
        }
    }
}
