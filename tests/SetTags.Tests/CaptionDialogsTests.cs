using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Global;
using SetTagsNS;
using Xunit;

namespace SetTags.Tests
{
    /// <summary>
    /// The caption viewer's dialogs and outside calls: geocoding and image analysis against the
    /// local web-service stand-in, video captions through ffmpeg.exe and mediainfo, the batch,
    /// paste and interval dialogs, EXIF rotation. Each test has its own copy of the template
    /// database as the caption viewer's settings store.
    /// </summary>
    public class CaptionDialogsTests : IDisposable
    {
        private static readonly string ServiceURL = StartServices();
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "CaptionDialogs-" + Guid.NewGuid().ToString("N"));

        // The shared state of Common these tests change, put back afterwards for the other tests.
        private readonly object[] saved = { Common.CallingProgram, Common.bCaptionPro, Common.sEnv, Common.sEnvNetwork, Common.AppNameKey, PictureView.LocalFilesToShow };

        public CaptionDialogsTests()
        {
            Directory.CreateDirectory(Dir);
            string db = Path.Combine(Dir, "CaptionPro.vdb5");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FindAlike_Load.vdb5"), db);
            Common.CallingProgram = "CaptionPro";
            Common.bCaptionPro = true;
            Common.sEnv = Common.sEnvNetwork = "Data Source='" + db + "'";
            Common.LocalConnectionVDB.Close();
            Common.NetworkConnectionVDB.Close();
            Common.LocalConnectionVDB.ConnectionString = Common.NetworkConnectionVDB.ConnectionString = Common.sEnv;
            Common.bLocalVista = Common.bNetworkVista = true;
            Common.ConfigVDB.Clear();
            Common.AppNameKey = Common.SoftwareKey.CreateSubKey("CaptionProTests");
            Common.AppNameKey.SetValue("GeocodeURL", ServiceURL);
            Common.AppNameKey.SetValue("VisionURL", ServiceURL + "/vision/v1.0");
        }

        public void Dispose()
        {
            Common.LocalConnectionVDB.Close();
            Common.NetworkConnectionVDB.Close();
            Common.ConfigVDB.Clear();
            Common.CallingProgram = (string)saved[0];
            Common.bCaptionPro = (bool)saved[1];
            Common.sEnv = (string)saved[2];
            Common.sEnvNetwork = (string)saved[3];
            Common.LocalConnectionVDB.ConnectionString = Common.sEnv ?? "";
            Common.NetworkConnectionVDB.ConnectionString = Common.sEnvNetwork ?? "";
            Common.AppNameKey = (Microsoft.Win32.RegistryKey)saved[4];
            PictureView.LocalFilesToShow = PictureView.LocalFilesToShowLoaded = (string[])saved[5];
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Runs the web-service stand-in in a process of its own, as it runs beside the program
        /// (in this process MetadataExtractor's code-page provider breaks Mono's HttpListener).
        /// </summary>
        private static string StartServices()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Process service = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServices.exe") + "\" " + port)
            { UseShellExecute = false, RedirectStandardOutput = true });
            service.StandardOutput.ReadLine();     // written once it listens
            AppDomain.CurrentDomain.DomainUnload += (s, e) => service.Kill();   // the runner unloads the test domain
            return "http://127.0.0.1:" + port;
        }

        [Fact]
        public void GpsPhotoGetsTheAddressOfItsPlace()
        {
            string file = MakeJpeg("canberra.jpg", Color.Green, 1, -35.2809, 149.13);
            string latLong = Options.GetFileLatLong(file, false);

            Assert.Equal("Canberra ACT, Australia", Common.GetAddressFromLatLong(latLong, file));
            Assert.Equal("", Common.GetAddressFromLatLong("0,-150", file));        // ocean: no result
            Assert.Equal("", Common.GetAddressFromLatLong("north,west", file));    // refused request
        }

        [Fact]
        public void MetadataOfTheFileShownIsListed()
        {
            PictureView.LocalFilesToShow = new[] { MakeJpeg("gps.jpg", Color.Green, 1, 51.5, -0.12) };
            PictureView.iSeq = 0;
            using (MetaData f = new MetaData())
            {
                ListViewItem lat = Control<ListView>(f, "lvMeta").Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "GPS Latitude");
                Assert.Equal("GPS", lat.Text);
                Assert.StartsWith("51", lat.SubItems[2].Text);
            }
        }

        [Fact]
        public void AutoCaptionDescribesTheImage()
        {
            Assert.Equal("A wide picture mostly blue", RunDoCaption(MakeJpeg("sky.jpg", Color.RoyalBlue, 1)));
            Assert.Equal("", Common.sAutoCaptionErrMessage);

            string notImage = Path.Combine(Dir, "notes.jpg");
            File.WriteAllText(notImage, "not an image");
            RunDoCaption(notImage);
            Assert.Equal("Image Analysis Caption error: Input data is not a valid image.", Common.sAutoCaptionErrMessage);
        }

        /// <summary>The auto-caption dialog's call, made on a viewer whose window is never built.</summary>
        private static string RunDoCaption(string file)
        {
            PictureView pv = (PictureView)FormatterServices.GetUninitializedObject(typeof(PictureView));
            SynchronizationContext.SetSynchronizationContext(null);
            Common.sTitle = "";
            typeof(PictureView).GetMethod("DoCaption", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pv, new object[] { file });
            for (int i = 0; i < 200 && !Common.bAutoCaptionFinished; i++) Thread.Sleep(50);
            Assert.True(Common.bAutoCaptionFinished);
            return Common.sTitle;
        }

        [Fact]
        public void VideoCaptionWrittenByFfmpegIsReadBack()
        {
            string video = Path.Combine(Dir, "clip.mp4");
            Run("/usr/bin/ffmpeg", "-nostdin -v error -f lavfi -i testsrc=size=160x120:rate=10 -t 1 -pix_fmt yuv420p \"" + video + "\"");
            string captioned = Path.Combine(Dir, "captioned.mp4");
            // The arguments as WriteVideoMetadata gives them to ffmpeg.exe.
            Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe"), "-i \"" + video + "\" -codec copy -metadata title=\"Bondi \\\"Beach\\\"\" -metadata album=\"Sunday" +
                "X!X!X!Low tide\" \"" + captioned + "\"");

            string caption = "", subCaption = "";
            PictureView.GetVideoCaptions(captioned, ref caption, ref subCaption);
            Assert.Equal("Bondi \"Beach\"", caption);
            Assert.Equal("Sunday" + Environment.NewLine + "Low tide", subCaption);
        }

        private static void Run(string exe, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void BatchSettingsAreSavedOnlyOnOK()
        {
            using (SlideshowSettings f = new SlideshowSettings(0))
            {
                Assert.True(Control<RadioButton>(f, "rbCaptionNone").Checked);   // nothing saved yet
                Control<RadioButton>(f, "rbCaptionLocation").Checked = true;
                Control<RadioButton>(f, "rbSetCaptions").Checked = true;
                Click(f, "cmdCancel");
            }
            Assert.False(PictureView.bRunBatch);
            Assert.Equal("", Common.GetConfig(Common.sEnv, "rbCaptionLocation"));

            using (SlideshowSettings f = new SlideshowSettings(0))
            {
                Control<RadioButton>(f, "rbCaptionLocation").Checked = true;
                Control<RadioButton>(f, "rbSubCaptionFile").Checked = true;
                Click(f, "cmdOK");
            }
            Assert.True(PictureView.bRunBatch);
            Assert.Equal("True", Common.GetConfig(Common.sEnv, "rbCaptionLocation"));
            Assert.Equal("False", Common.GetConfig(Common.sEnv, "rbCaptionNone"));
            Assert.Equal("False", Common.GetConfig(Common.sEnv, "rbSubCaptionNone"));
            Assert.Equal("True", Common.GetConfig(Common.sEnv, "rbDisplayOnly"));
            using (SlideshowSettings f = new SlideshowSettings(0))
                Assert.True(Control<RadioButton>(f, "rbSubCaptionFile").Checked);
        }

        [Fact]
        public void ReorderedFilesBecomeTheViewerList()
        {
            PictureView.LocalFilesToShow = new[] { "a.jpg", "b.jpg", "c.jpg" };
            using (PasteDragDrop f = new PasteDragDrop(true))
            {
                ListBox lst = Control<ListBox>(f, "lstFiles");
                lst.SelectedIndex = 2;
                Click(f, "cmdUp");
                Click(f, "cmdOK");
            }
            Assert.False(PictureView.bPasteDropCancelled);
            Assert.Equal(new[] { "a.jpg", "c.jpg", "b.jpg" }, PictureView.LocalFilesToShow);
            Assert.Same(PictureView.LocalFilesToShow, PictureView.LocalFilesToShowLoaded);

            using (PasteDragDrop f = new PasteDragDrop(true))
                Click(f, "cmdCancel");
            Assert.True(PictureView.bPasteDropCancelled);
        }

        [Fact]
        public void SlideshowIntervalIsSavedInMilliseconds()
        {
            Common.AppNameKey.DeleteValue("SlideShowInterval", false);
            using (SetSlideshowInterval f = new SetSlideshowInterval())
            {
                Assert.Equal(1, Control<NumericUpDown>(f, "nudInterval").Value);    // never 0
                Control<NumericUpDown>(f, "nudInterval").Value = 4;
                Click(f, "cmdOK");
            }
            Assert.Equal(4000, Convert.ToInt32(Common.AppNameKey.GetValue("SlideShowInterval")));
        }

        [Fact]
        public void ImageTakenSidewaysIsTurnedUpright()
        {
            Image img = Image.FromFile(MakeJpeg("side.jpg", Color.Red, 6));
            Assert.Equal(RotateFlipType.Rotate90FlipNone, ImageHelper.RotateImageByExifOrientationData(ref img, true));
            Assert.Equal(new Size(60, 80), img.Size);
            Assert.Equal(1, img.GetPropertyItem(0x0112).Value[0]);
            Assert.Equal(RotateFlipType.RotateNoneFlipNone, ImageHelper.RotateImageByExifOrientationData(ref img, true));
            img.Dispose();
        }

        /// <summary>Shows the dialog (a button of a hidden form does not click) and clicks the button.</summary>
        private static void Click(Form f, string name)
        {
            f.Show();
            Control<Button>(f, name).PerformClick();
        }

        private static T Control<T>(Form f, string name) where T : Control
        {
            return (T)f.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// An 80x60 JPEG of one colour with an EXIF block holding its orientation and, when given,
        /// a GPS position.
        /// </summary>
        private string MakeJpeg(string name, Color colour, short orientation, double lat = double.NaN, double lng = double.NaN)
        {
            byte[] jpeg;
            using (Bitmap bmp = new Bitmap(80, 60))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(colour);
                bmp.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            MemoryStream tiff = new MemoryStream();
            BinaryWriter w = new BinaryWriter(tiff);
            w.Write(new byte[] { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0 });
            w.Write((short)2);                                              // IFD0 at 8
            w.Write((short)0x0112); w.Write((short)3); w.Write(1); w.Write((int)orientation);
            w.Write((ushort)0x8825); w.Write((short)4); w.Write(1); w.Write(38);
            w.Write(0);
            w.Write((short)4);                                              // GPS IFD at 38
            w.Write((short)1); w.Write((short)2); w.Write(2); w.Write(lat < 0 ? 'S' : 'N'); w.Write(new byte[3]);
            w.Write((short)2); w.Write((short)5); w.Write(3); w.Write(92);
            w.Write((short)3); w.Write((short)2); w.Write(2); w.Write(lng < 0 ? 'W' : 'E'); w.Write(new byte[3]);
            w.Write((short)4); w.Write((short)5); w.Write(3); w.Write(116);
            w.Write(0);
            foreach (double v in new[] { Math.Abs(lat), Math.Abs(lng) })    // degrees, minutes, seconds/100
            {
                double d = double.IsNaN(v) ? 0 : v;
                w.Write((int)d); w.Write(1);
                w.Write((int)(d * 60 % 60)); w.Write(1);
                w.Write((int)Math.Round(d * 360000 % 6000)); w.Write(100);
            }
            if (double.IsNaN(lat)) { tiff.SetLength(38); tiff.Position = 8; w.Write((short)1); tiff.Position = 22; w.Write(0); }
            byte[] exif = tiff.ToArray();
            string file = Path.Combine(Dir, name);
            using (FileStream fs = File.Create(file))
            {
                int len = 2 + 6 + exif.Length;
                fs.Write(jpeg, 0, 2);
                fs.Write(new byte[] { 0xFF, 0xE1, (byte)(len >> 8), (byte)len, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }, 0, 10);
                fs.Write(exif, 0, exif.Length);
                fs.Write(jpeg, 2, jpeg.Length - 2);
            }
            return file;
        }
    }
}
