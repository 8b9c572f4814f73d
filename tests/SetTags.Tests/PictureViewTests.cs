using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Global;
using SetTagsNS;
using Xunit;

namespace SetTags.Tests
{
    [CollectionDefinition(CaptionViewer.Name)]
    public class CaptionViewerCollection : ICollectionFixture<CaptionViewer> { }

    /// <summary>
    /// The caption viewer as a user starts it on a folder on a clean machine (first run: database
    /// from the template, demo licence), with four JPEGs and a video. The subfolder question is
    /// answered No; a dialog that a test takes in OnDialog is handed to it, other dialogs are
    /// closed; all are recorded.
    /// </summary>
    public class CaptionViewer : IDisposable
    {
        public const string Name = "Caption viewer";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "CaptionViewer-" + Guid.NewGuid().ToString("N"));
        public PictureView Form;
        public readonly List<string> Dialogs = new List<string>();
        public Action<Form> OnDialog;   // run on the next dialog's thread, which is then closed with OK
        private readonly Thread ui;
        private readonly System.Threading.Timer watchdog;
        private readonly object[] saved = { Common.CallingProgram, Common.bCaptionPro, Common.CallingArgs, Common.bCommandLine, Common.AppNameKey, Common.sEnv, Common.sEnvNetwork };

        public CaptionViewer()
        {
            Directory.CreateDirectory(Folder);
            for (int i = 0; i < 4; i++) MakeJpeg(Path.Combine(Folder, i + ".jpg"), Color.FromArgb(60 * i, 90, 200 - 40 * i));
            Run("/usr/bin/ffmpeg", "-nostdin -v error -f lavfi -i testsrc=size=160x120:rate=10 -t 1 -pix_fmt yuv420p \"" + Path.Combine(Folder, "4.mp4") + "\"");
            // The program's own files, as the installer places them.
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CaptionPro");
            Directory.CreateDirectory(appData);
            foreach (string f in new[] { "FindAlike_Load.vdb5", "Restart.bat", "ffmpeg.exe" })
                if (!File.Exists(Path.Combine(appData, f))) File.Copy(SetTagsForm.Installed(f), Path.Combine(appData, f));
            if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\.llllll") != null)
                throw new InvalidOperationException("The caption viewer's demo licence was issued to this user before: run the tests with a fresh HOME.");

            // What Program.Main and RunCaptionPro set before the form starts.
            Common.CallingProgram = "SetTags";
            Common.bCaptionPro = true;
            Common.ConfigVDB.Clear();    // settings are cached per process, from the first database read
            watchdog = new System.Threading.Timer(_ => SetTagsForm.AnswerDialogs(Form, Dialogs, ref OnDialog,
                s => s.Contains("Include files in sub-folders") ? DialogResult.No : DialogResult.Cancel), null, 200, 200);
            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Form = new PictureView(new[] { Folder });
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            if (!shown.WaitOne(60000)) throw new TimeoutException("the caption viewer did not open");
        }

        public T Run<T>(Func<PictureView, T> action) => (T)Form.Invoke(action, Form);

        /// <summary>Calls a member of the viewer on its own thread; ref arguments come back in args.</summary>
        public object Call(string method, params object[] args) =>
            Run(f => typeof(PictureView).GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(f, args));

        public T Get<T>(string field) =>
            (T)typeof(PictureView).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(Form);

        /// <summary>Caption, sub-caption and packed data as the viewer reads them from the file.</summary>
        public string[] Tags(string file)
        {
            object[] args = { file, "", "", "", false };
            Call("GetJpegTags", args);
            return new[] { (string)args[1], (string)args[2], (string)args[3] };
        }

        public static void MakeJpeg(string file, Color colour, int width = 320, int height = 240)
        {
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(colour);
                bmp.Save(file, ImageFormat.Jpeg);
            }
        }

        public static Size SizeOf(string file)
        {
            using (Image img = Image.FromStream(new MemoryStream(File.ReadAllBytes(file)))) return img.Size;
        }

        public static void Run(string exe, string args, IDictionary<string, string> env = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo(exe, args) { UseShellExecute = false };
            if (env != null) foreach (var kv in env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(120000), exe + " did not finish");
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void Dispose()
        {
            try { Form.Invoke(new Action(Form.Close)); } catch (Exception) { }
            ui.Join(10000);
            watchdog.Dispose();
            Common.CallingProgram = (string)saved[0];
            Common.bCaptionPro = (bool)saved[1];
            Common.CallingArgs = (string[])saved[2];
            Common.bCommandLine = (bool)saved[3];
            Common.AppNameKey = (Microsoft.Win32.RegistryKey)saved[4];
            Common.sEnv = (string)saved[5];
            Common.sEnvNetwork = (string)saved[6];
            Common.ConfigVDB.Clear();
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// The caption viewer's jobs: adding and clearing the caption below a picture, moving with
    /// skip-uncaptioned, the video caption through ffmpeg; the command-line caption run.
    /// </summary>
    [Collection(CaptionViewer.Name)]
    public class PictureViewTests
    {
        private readonly CaptionViewer v;

        public PictureViewTests(CaptionViewer viewer)
        {
            v = viewer;
            v.Run(f =>
            {
                PictureView.iSeq = 0;
                Common.dAspectRatio = 0;
                return 0;
            });
        }

        private string File(int i) => PictureView.LocalFilesToShow[i];

        private void Caption(int i, string title, string multiLine) =>
            v.Call("AddCaptionBelow", File(i), multiLine, title, false, true);

        [Fact]
        public void ViewerStartsOnTheFolderLicensed()
        {
            Assert.True(v.Get<bool>("bLicenseOK"), v.Run(f => v.Get<Label>("lblStatus").Text) + " | " + string.Join(" | ", v.Dialogs));
            Assert.Equal("25", v.Get<Dictionary<string, string>>("LicenseDetails")["Max Users"]);
            Assert.Equal(5, PictureView.LocalFilesToShow.Length);
        }

        [Fact]
        public void CaptionAddedToImageIsReadBackWhenShown()
        {
            string file = File(0);
            v.Run(f =>
            {
                Common.dTitleProportion = 10;
                Common.dMultiLineProportion = 20;
                Common.bMultiLineAlignLeft = true;
                Common.dAspectRatio = 1.5;
                v.Get<TextBox>("txtTitle").Text = "Bondi";
                v.Get<TextBox>("txtMultiLine").Text = "Sunday" + Environment.NewLine + "Low tide";
                return 0;
            });
            v.Call("cmdAddToImage_Click", null, EventArgs.Empty);
            Size captioned = CaptionViewer.SizeOf(file);
            Assert.True(captioned.Height > 240);
            Assert.Equal(1.5, (double)captioned.Width / captioned.Height, 2);
            Assert.True(PictureView.JpegCaptionTagsPresent(file));

            // Shown again from the file alone: text and format come back.
            v.Run(f =>
            {
                Common.dTitleProportion = Common.dMultiLineProportion = Common.dAspectRatio = 0;
                Common.bMultiLineAlignLeft = false;
                v.Get<TextBox>("txtTitle").Text = v.Get<TextBox>("txtMultiLine").Text = "";
                f.ShowImage(false);
                return 0;
            });
            Assert.Equal("Bondi", v.Run(f => v.Get<TextBox>("txtTitle").Text));
            Assert.True(v.Run(f => v.Get<Button>("cmdEdit").Enabled));     // Edit.. for a picture
            Assert.Equal(new[] { "Sunday", "Low tide" }, v.Run(f => v.Get<TextBox>("txtMultiLine").Text).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(new[] { 10d, 20d, 1.5 }, new[] { Common.dTitleProportion, Common.dMultiLineProportion, Common.dAspectRatio });
            Assert.True(Common.bMultiLineAlignLeft);

            // A new caption replaces the bar instead of adding a second one.
            Caption(0, "Bondi beach", "Sunday" + Environment.NewLine + "Low tide");
            Assert.Equal(captioned, CaptionViewer.SizeOf(file));
        }

        /// <summary>
        /// A camera JPEG with big-endian EXIF (taken sideways, 72 dpi): the caption goes under the
        /// upright picture and the numbers in its EXIF keep their values.
        /// </summary>
        [Fact]
        public void CaptionKeepsTheValuesOfBigEndianExif()
        {
            string file = Path.Combine(v.Folder, "camera.jpg");
            CaptionViewer.MakeJpeg(file, Color.Red, 64, 48);
            byte[] jpeg = System.IO.File.ReadAllBytes(file);
            byte[] tiff = { 0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8, 0, 2,
                            0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0,           // Orientation 6
                            0x01, 0x1A, 0, 5, 0, 0, 0, 1, 0, 0, 0, 38,          // XResolution at 38
                            0, 0, 0, 0, 0, 0, 0, 72, 0, 0, 0, 1 };
            using (FileStream fs = System.IO.File.Create(file))
            {
                fs.Write(jpeg, 0, 2);
                fs.Write(new byte[] { 0xFF, 0xE1, 0, (byte)(tiff.Length + 8), (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }, 0, 10);
                fs.Write(tiff, 0, tiff.Length);
                fs.Write(jpeg, 2, jpeg.Length - 2);
            }
            v.Call("AddCaptionBelow", file, "", "Upright", false, true);
            Assert.Equal(48, CaptionViewer.SizeOf(file).Width);
            using (Bitmap img = new Bitmap(file))
            {
                Assert.Equal(1, BitConverter.ToInt16(img.GetPropertyItem(0x0112).Value, 0));
                Assert.Equal(72, BitConverter.ToInt32(img.GetPropertyItem(0x011A).Value, 0));
            }
        }

        [Fact]
        public void ClearAllRestoresThePicture()
        {
            Caption(1, "Harbour", "");
            Assert.NotEqual(new Size(320, 240), CaptionViewer.SizeOf(File(1)));
            v.Run(f => { PictureView.iSeq = 1; return 0; });
            v.Call("cmdClearAll_Click", null, EventArgs.Empty);
            Assert.Equal(new Size(320, 240), CaptionViewer.SizeOf(File(1)));
            Assert.False(PictureView.JpegCaptionTagsPresent(File(1)));
            Assert.Equal(new[] { "", "", "" }, v.Tags(File(1)));
        }

        [Fact]
        public void SkipUncaptionedMovesBetweenCaptionedFilesAndSavesTheEdit()
        {
            Caption(1, "One", "");
            Caption(3, "Three", "");
            Caption(2, "", "");
            v.Run(f =>
            {
                v.Get<ToolStripMenuItem>("startToolStripMenuItem").Checked = true;
                v.Get<ToolStripMenuItem>("skipUncaptionedToolStripMenuItem").Checked = true;
                f.ShowImage(false);
                return 0;
            });
            try
            {
                v.Call("SaveAndMove", 1);
                Assert.Equal(1, PictureView.iSeq);
                v.Run(f => { v.Get<TextBox>("txtTitle").Text = "One edited"; return 0; });
                typeof(PictureView).GetField("bCaptionEntered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(v.Form, true);
                v.Call("SaveAndMove", 1);
                Assert.Equal(3, PictureView.iSeq);
                v.Call("SaveAndMove", 1);   // only the uncaptioned video lies further on
                Assert.Equal(3, PictureView.iSeq);
                v.Call("SaveAndMove", 0);   // start: the first captioned file
                Assert.Equal(1, PictureView.iSeq);
                v.Call("SaveAndMove", 3);
                v.Call("SaveAndMove", -1);
                Assert.Equal(1, PictureView.iSeq);
                Assert.Equal("One edited", v.Tags(File(1))[0]);
            }
            finally
            {
                v.Run(f =>
                {
                    v.Get<ToolStripMenuItem>("startToolStripMenuItem").Checked = false;
                    v.Get<ToolStripMenuItem>("skipUncaptionedToolStripMenuItem").Checked = false;
                    return 0;
                });
            }
        }

        [Fact]
        public void ReturnInTheCaptionSavesAndStaysOnTheFile()
        {
            v.Run(f => { PictureView.iSeq = 2; f.ShowImage(false); v.Get<TextBox>("txtTitle").Text = "Stays"; return 0; });
            v.Call("txtTitle_KeyDown", null, new KeyEventArgs(Keys.Return));
            Assert.Equal(2, PictureView.iSeq);
            Assert.Equal("Stays", v.Tags(File(2))[0]);
        }

        /// <summary>
        /// A batch captioned by the GPS address, through the geocoding service: each picture gets
        /// the address of its place (none for a place without one). Without the geocoding host the
        /// program says so.
        /// </summary>
        [Fact]
        public void BatchCaptionsByTheAddressOfTheGpsPosition()
        {
            string[] before = PictureView.LocalFilesToShow;
            string[] gps = { CaptionDialogsTests.MakeJpeg(Path.Combine(v.Folder, "canberra.jpg"), Color.Green, 1, -35.2809, 149.13),
                             CaptionDialogsTests.MakeJpeg(Path.Combine(v.Folder, "ocean.jpg"), Color.Blue, 1, 0, -150) };
            string[] settings = { "rbCaptionNone", "False", "rbCaptionLocation", "True", "rbSubCaptionNone", "True", "rbSetCaptions", "True", "rbDisplayOnly", "False" };
            for (int i = 0; i < settings.Length; i += 2) Common.SetConfig(Common.sEnv, settings[i], settings[i + 1]);
            Action batch = () =>
            {
                v.Run(f => { f.ShowImage(false); return 0; });
                v.OnDialog = f => SetTagsForm.Click(f, "cmdOK");
                v.Call("cmdBatch_Click", null, EventArgs.Empty);
                for (int i = 0; i < 100 && v.Run(f => v.Get<System.Windows.Forms.Timer>("timer1").Enabled); i++) Thread.Sleep(200);
            };
            try
            {
                // from the first picture, as the slider cannot stand beyond the shorter list
                v.Run(f => { v.Get<ScrollBar>("hScrollSlide").Value = 0; PictureView.LocalFilesToShow = PictureView.LocalFilesToShowLoaded = gps; return 0; });
                Common.AppNameKey.SetValue("GeocodeURL", CaptionDialogsTests.ServiceURL);
                batch();
                Assert.Equal(new[] { "Canberra ACT, Australia", "" }, gps.Select(g => v.Tags(g)[0]).ToArray());

                Common.AppNameKey.SetValue("GeocodeURL", "http://geocode.invalid");
                batch();
                Assert.Contains(v.Dialogs, d => d.Contains("Web service for geolocation not available"));
                v.Call("cmdBatch_Click", null, EventArgs.Empty);     // Pause, as the user stops it
            }
            finally
            {
                v.Run(f => { PictureView.LocalFilesToShow = PictureView.LocalFilesToShowLoaded = before; return 0; });
                Common.AppNameKey.DeleteValue("GeocodeURL", false);
                for (int i = 0; i < settings.Length; i += 2) Common.SetConfig(Common.sEnv, settings[i], settings[i] == "rbCaptionNone" || settings[i] == "rbSubCaptionNone" ? "True" : "False");
                Common.SetConfig(Common.sEnv, "rbCaptionFolder", "False");
            }
        }

        [Fact]
        public void PictureTooSmallToCaptionGetsTheProgramsMessage()
        {
            string small = Path.Combine(v.Folder, "small.jpg");
            CaptionViewer.MakeJpeg(small, Color.Yellow, 80, 60);
            string[] before = PictureView.LocalFilesToShow;
            try
            {
                // shown after a picture of captionable size, as when moving through a folder
                v.Run(f => { f.ShowImage(false); PictureView.LocalFilesToShow = PictureView.LocalFilesToShowLoaded = new[] { small }; f.ShowImage(false); return 0; });
                Assert.Contains(v.Dialogs, d => d.Contains("Image height less than 200 pixels"));

                // A caption typed on it is not burned in, on Return nor on moving on.
                v.Run(f => { v.Get<TextBox>("txtTitle").Text = "Small"; return 0; });
                v.Call("txtTitle_KeyDown", null, new KeyEventArgs(Keys.Return));
                v.Run(f => { v.Get<TextBox>("txtTitle").Text = "Small"; return 0; });
                v.Call("cmdForward_Click", null, EventArgs.Empty);
                Assert.Equal(new Size(80, 60), CaptionViewer.SizeOf(small));
            }
            finally
            {
                v.Run(f => { PictureView.LocalFilesToShow = PictureView.LocalFilesToShowLoaded = before; f.ShowImage(false); return 0; });
            }
        }

        [Fact]
        public void BatchCaptionsEveryImageWithItsFileName()
        {
            string[] settings = { "rbCaptionNone", "False", "rbCaptionFile", "True", "rbSubCaptionNone", "True", "rbSetCaptions", "True", "rbDisplayOnly", "False" };
            for (int i = 0; i < settings.Length; i += 2) Common.SetConfig(Common.sEnv, settings[i], settings[i + 1]);
            try
            {
                v.Run(f => { f.ShowImage(false); return 0; });
                // The batch button; its settings dialog is answered OK, then timer1 drives the
                // files after the first.
                v.OnDialog = f => SetTagsForm.Click(f, "cmdOK");
                v.Call("cmdBatch_Click", null, EventArgs.Empty);
                for (int i = 0; i < 100 && v.Run(f => v.Get<System.Windows.Forms.Timer>("timer1").Enabled); i++) Thread.Sleep(200);
                Assert.False(v.Run(f => v.Get<System.Windows.Forms.Timer>("timer1").Enabled));
                Assert.Equal(new[] { "0", "1", "2", "3" }, Enumerable.Range(0, 4).Select(i => v.Tags(File(i))[0]).ToArray());

                // Numbering the file names in order, run twice on a folder: the second run finds the number already there.
                string dir = Directory.CreateDirectory(Path.Combine(v.Folder, "numbered")).FullName;
                CaptionViewer.MakeJpeg(Path.Combine(dir, "pic.jpg"), Color.Gray);
                Common.SetConfig(Common.sEnv, "chkSequence", "True");
                Action<Form> settingsOK = null;   // another dialog (Mono reading the renamed path) leaves it for the settings
                settingsOK = f => { if (f.Text == "Batch Settings") SetTagsForm.Click(f, "cmdOK"); else v.OnDialog = settingsOK; };
                for (int run = 0; run < 2; run++)
                {
                    v.Run(f => { PictureView.LocalFilesToShow = Directory.GetFiles(dir); PictureView.iSeq = 0; f.ShowImage(false); return 0; });
                    v.OnDialog = settingsOK;
                    v.Call("cmdBatch_Click", null, EventArgs.Empty);
                    for (int i = 0; i < 100 && v.Run(f => v.Get<System.Windows.Forms.Timer>("timer1").Enabled); i++) Thread.Sleep(200);
                }
                Assert.Equal(new[] { Path.Combine(dir, "0000_pic.jpg") }, Directory.GetFiles(dir));
            }
            finally
            {
                Common.SetConfig(Common.sEnv, "chkSequence", "False");
                v.Run(f => { PictureView.LocalFilesToShow = PictureView.LocalFilesToShowLoaded; return 0; });
                for (int i = 0; i < settings.Length; i += 2) Common.SetConfig(Common.sEnv, settings[i], settings[i] == "rbCaptionNone" || settings[i] == "rbSubCaptionNone" ? "True" : "False");
            }
        }

        [Fact]
        public void VideoCaptionIsWrittenByFfmpegAndReadBack()
        {
            v.Run(f => { PictureView.iSeq = 4; return 0; });
            v.Call("WriteVideoMetadata", File(4), "Harbour", "Line one" + Environment.NewLine + "Line two", false);
            string caption = "", subCaption = "";
            PictureView.GetVideoCaptions(File(4), ref caption, ref subCaption);
            Assert.Equal("Harbour", caption);
            Assert.Equal("Line one" + Environment.NewLine + "Line two", subCaption);
        }

        [Fact]
        public void MetadataOfTheFileShownIsListed()
        {
            v.Run(f => { PictureView.iSeq = 2; return 0; });
            string[] rows = null;
            v.OnDialog = f => rows = ((ListView)f.Controls.Find("lvMeta", true)[0]).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + "=" + i.SubItems[2].Text).ToArray();
            v.Call("metaDataToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Contains("File Name=2.jpg", rows);
            Assert.Contains("Data Precision=8 bits", rows);
        }

        [Fact]
        public void ReorderedFilesAreShownInTheirNewOrder()
        {
            string[] before = (string[])PictureView.LocalFilesToShow.Clone();
            try
            {
                v.OnDialog = f =>
                {
                    ((ListBox)f.Controls.Find("lstFiles", true)[0]).SelectedIndex = 2;
                    SetTagsForm.Click(f, "cmdUp");
                    SetTagsForm.Click(f, "cmdOK");
                };
                v.Call("reorderToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { before[0], before[2], before[1] }, PictureView.LocalFilesToShow.Take(3));
                Assert.Equal(0, PictureView.iSeq);
            }
            finally
            {
                v.Run(f => { PictureView.LocalFilesToShow = PictureView.LocalFilesToShowLoaded = before; return 0; });
            }
        }

        [Fact]
        public void SlideshowIntervalIsSavedInMilliseconds()
        {
            v.OnDialog = f =>
            {
                ((NumericUpDown)f.Controls.Find("nudInterval", true)[0]).Value = 4;
                SetTagsForm.Click(f, "cmdOK");
            };
            v.Call("intervalToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal(4000, Convert.ToInt32(Common.AppNameKey.GetValue("SlideShowInterval")));
        }

        [Fact]
        public void DateTakenIsWrittenAndReadBackInverted()
        {
            DateTime taken = new DateTime(2019, 7, 14, 10, 30, 0);
            DateTime modified = System.IO.File.GetLastWriteTime(File(2));
            v.Call("SetExifModifiedDate", File(2), taken, true);
            object[] args = { File(2), DateTime.MinValue, false };
            // false means the date was found (the batch writes it back only then).
            Assert.False((bool)v.Call("GetModDateFromExif", args));
            Assert.Equal(taken, (DateTime)args[1]);
            Assert.Equal(modified, System.IO.File.GetLastWriteTime(File(2)), TimeSpan.FromSeconds(1));
            Assert.True((bool)v.Call("GetModDateFromExif", File(4), DateTime.MinValue, false));
        }

        /// <summary>
        /// SetTags.exe started on JPEG copies with a caption and title, as the web caption service
        /// calls it (-u user, results to -out/-err files): every file is captioned, the count is
        /// reported and the process ends. It runs as a first start under its own HOME.
        /// </summary>
        [Fact]
        public void CommandLineCaptionsEveryFileAndReports()
        {
            string home = Path.Combine(v.Folder, "cli");
            string registry = Path.Combine(home, ".mono", "registry", "CurrentUser", "software");
            Directory.CreateDirectory(Path.Combine(registry, "findalike"));
            Directory.CreateDirectory(Path.Combine(registry, "captionpro"));
            System.IO.File.WriteAllText(Path.Combine(registry, "captionpro", "values.xml"), "<values><value name=\"WebApp\" type=\"string\">True</value></values>");
            string appData = Path.Combine(home, ".config", "CaptionPro");
            Directory.CreateDirectory(appData);
            foreach (string f in new[] { "FindAlike_Load.vdb5", "Restart.bat" }) System.IO.File.Copy(SetTagsForm.Installed(f), Path.Combine(appData, f));
            string[] copies = { Path.Combine(home, "a.jpg"), Path.Combine(home, "b.jpg") };
            foreach (string c in copies) CaptionViewer.MakeJpeg(c, Color.SeaGreen, 400, 300);
            string outFile = Path.Combine(home, "out.txt");

            CaptionViewer.Run("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetTags.exe") + "\" \"" + copies[0] + "\" \"" + copies[1] +
                "\" -c \"Line one\\r\\nLine two\" -t Harbour -tp 12 -u tester -out \"" + outFile + "\" -err \"" + Path.Combine(home, "err.txt") + "\"",
                new Dictionary<string, string> { { "HOME", home }, { "XDG_CONFIG_HOME", Path.Combine(home, ".config") } });

            Assert.Contains("2 of License limit  of 25 captions applied.", System.IO.File.ReadAllText(outFile));
            foreach (string c in copies)
            {
                Assert.True(PictureView.JpegCaptionTagsPresent(c));
                Assert.True(CaptionViewer.SizeOf(c).Height > 300 + 300 * 12 / 100);
            }
        }
    }
}
