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
        internal static readonly string ServiceURL = StartServices();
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
            Global.Tests.TestDatabase.Use(db);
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
        public void AutoCaptionDescribesTheImage()
        {
            Assert.Equal("A wide picture mostly blue", RunDoCaption(MakeJpeg(Path.Combine(Dir, "sky.jpg"), Color.RoyalBlue, 1)));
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

        /// <summary>
        /// A 320x240 JPEG of one colour with an EXIF block holding its orientation and, when given,
        /// a GPS position.
        /// </summary>
        internal static string MakeJpeg(string file, Color colour, short orientation, double lat = double.NaN, double lng = double.NaN)
        {
            byte[] jpeg;
            using (Bitmap bmp = new Bitmap(320, 240))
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
