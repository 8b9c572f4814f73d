using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Global;
using MetadataExtractor.Formats.Xmp;
using XmpCore;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        // EXIF tags the captions are kept in: XPTitle holds the caption, XPSubject the multi-line
        // sub-caption and XPComment the packed format data that UnpackCaptionData reads back.
        private const int TagXPTitle = 0x9c9b;
        private const int TagXPComment = 0x9c9c;
        private const int TagXPKeywords = 0x9c9e;
        private const int TagXPSubject = 0x9c9f;
        private const int TagImageDescription = 0x010e;
        private const int TagDateTime = 0x0132;
        private const int TagDateTimeOriginal = 0x9003;

        #region Databases and licence

        /// <summary>
        /// Opens the local and network databases named in the registry, creating the default
        /// database on first run, then checks the licence as SetTags_Load does. Returns true when
        /// the start must stop (no database or no valid licence).
        /// </summary>
        private bool SetDBs()
        {
            try
            {
                string sExeFolder = GetExeFolder() + @"\CaptionPro\";
                object oLocalConnection = Common.AppNameKey.GetValue("LocalConnection");
                object oNetworkConnection = Common.AppNameKey.GetValue("NetworkConnection");
                // First run: the default database is created from the template and serves as both
                // the local and the network database unless a network connection is stored.
                if (Common.IsObjNullOrEmpty(oLocalConnection))
                {
                    string sDatabaseName = "CaptionPro";
                    if (Common.CreateFindAlikeDB(sExeFolder + sDatabaseName + ".vdb5"))
                    {
                        lblStatus.Text = "Failed to create D/B " + sDatabaseName + ".vdb5 from template " + sExeFolder + "FindAlike_Load.vdb5";
                        Common.ShowUserError(lblStatus.Text, "Local database creation failed");
                        return true;
                    }
                    oLocalConnection = "Data Source='" + sExeFolder + sDatabaseName + ".vdb5'";
                    Common.AppNameKey.SetValue("LocalConnection", oLocalConnection);
                    if (Common.IsObjNullOrEmpty(oNetworkConnection))
                    {
                        oNetworkConnection = oLocalConnection;
                        Common.AppNameKey.SetValue("NetworkConnection", oNetworkConnection);
                    }
                }
                if (Common.IsObjNullOrEmpty(oNetworkConnection)) oNetworkConnection = oLocalConnection;

                Common.sEnv = oLocalConnection.ToString();
                Common.bLocalVista = Common.IsVistaConnection(Common.sEnv);
                if (Common.bLocalVista)
                {
                    bLocalMissing = !File.Exists(Common.GetDbFromConnection(Common.sEnv));
                    if (Common.LocalConnectionVDB.State == ConnectionState.Open) Common.LocalConnectionVDB.Close();
                    Common.LocalConnectionVDB.ConnectionString = Common.sEnv;
                    if (!bLocalMissing) Common.LocalConnectionVDB.Open();
                }
                else
                {
                    if (Common.LocalConnection.State == ConnectionState.Open) Common.LocalConnection.Close();
                    Common.LocalConnection.ConnectionString = Common.sEnv;
                    Common.LocalConnection.Open();
                }

                Common.sEnvNetwork = oNetworkConnection.ToString();
                Common.bNetworkVista = Common.IsVistaConnection(Common.sEnvNetwork);
                if (Common.bNetworkVista)
                {
                    bNetworkMissing = !File.Exists(Common.GetDbFromConnection(Common.sEnvNetwork));
                    if (Common.NetworkConnectionVDB.State == ConnectionState.Open) Common.NetworkConnectionVDB.Close();
                    Common.NetworkConnectionVDB.ConnectionString = Common.sEnvNetwork;
                    if (!bNetworkMissing) Common.NetworkConnectionVDB.Open();
                }
                else
                {
                    if (Common.NetworkConnection.State == ConnectionState.Open) Common.NetworkConnection.Close();
                    Common.NetworkConnection.ConnectionString = Common.sEnvNetwork;
                    Common.NetworkConnection.Open();
                }

                if (bLocalMissing || bNetworkMissing)
                {
                    lblStatus.Text = "Database file " + Common.GetDbFromConnection(bLocalMissing ? Common.sEnv : Common.sEnvNetwork) + " not found. Select a different database.";
                    Common.ShowUserError(lblStatus.Text, "Database not found");
                    return true;
                }

                // Issues the demo key on first run and upgrades the database version if needed.
                Common.SetDBConnection2(lblStatus);
                SetConfigDefaults();
                TestLicense();
                return !bLicenseOK;
            }
            catch (Exception ex)
            {
                Common.LogError("SetDBs Error", ex, "", "Error", true);
                return true;
            }
        }

        /// <summary>
        /// Stores the plainest working value of each setting that the viewer reads as a number or a
        /// fixed choice and that nothing writes on a clean machine.
        /// </summary>
        private static void SetConfigDefaults()
        {
            string[,] defaults = {
                { "FontColour", Color.Black.ToArgb().ToString() },
                { "BackColour", Color.White.ToArgb().ToString() },
                { "lstFonts", "Arial" },
                { "cboFolderOrder", "File Name" },
                { "cboTitleProportion", "10" },
                { "cboCaptionProportion", "15" },
                { "chkPersistCaptions", "False" },
                { "rbPersistAndApply", "False" } };
            for (int i = 0; i <= defaults.GetUpperBound(0); i++)
                if (Common.GetConfig(Common.sEnv, defaults[i, 0], false) == "") Common.SetConfig(Common.sEnv, defaults[i, 0], defaults[i, 1], false);
            // Timer intervals in milliseconds; 0 would make Timer.Interval throw.
            if (Common.AppNameKey.GetValue("SlideShowInterval") == null) Common.AppNameKey.SetValue("SlideShowInterval", 3000);
            if (Common.AppNameKey.GetValue("VideoPauseInterval") == null) Common.AppNameKey.SetValue("VideoPauseInterval", 500);
            if (Common.AppNameKey.GetValue("cboTagOrder") == null) Common.AppNameKey.SetValue("cboTagOrder", "Tag Name");
        }

        /// <summary>
        /// Checks the licence key stored in the database and enables or disables the captioning
        /// controls by the result.
        /// </summary>
        private void TestLicense()
        {
            Dictionary<string, string> details = new Dictionary<string, string>();
            Common.IsLicensed(ref lblStatus, ref details, Common.sEnv, sWebUser);
            // IsLicensed drops the dictionary when the key is refused.
            LicenseDetails = details ?? new Dictionary<string, string>();
            bLicenseOK = lblStatus.Text.IndexOf("License OK") != -1;
            EnableControlsFromLicense(bLicenseOK);
        }

        /// <summary>
        /// Without a valid licence the captioning controls and the open menus are disabled. The
        /// licence form's verdict arrives as the status label text.
        /// </summary>
        private void EnableControlsFromLicense(bool bEnable)
        {
            if (bEnable && !bLicenseOK && lblStatus.Text.IndexOf("License OK") != -1) bLicenseOK = true;
            if (!bEnable) bLicenseOK = false;
            bool bOn = bEnable && bLicenseOK;
            cmdAutoCaption.Enabled = bOn;
            openFilesToolStripMenuItem.Enabled = bOn;
            openFolderToolStripMenuItem.Enabled = bOn;
            pasteToolStripMenuItem.Enabled = bOn;
            if (!bOn)
            {
                cmdAddToImage.Enabled = false;
                cmdClearAll.Enabled = false;
                cmdBatch.Enabled = false;
            }
        }

        /// <summary>
        /// Adds a "Caption Pro" shortcut to this program in the user's Send To folder, so files can
        /// be sent to it from Explorer.
        /// </summary>
        private void SetSendToShortcut()
        {
            try
            {
                string sSendTo = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
                if (sSendTo == "" || !System.IO.Directory.Exists(sSendTo)) return;
                string sLink = Path.Combine(sSendTo, "Caption Pro.lnk");
                if (File.Exists(sLink)) return;
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(sLink);
                shortcut.TargetPath = Application.ExecutablePath;
                shortcut.WorkingDirectory = Application.StartupPath;
                shortcut.Description = "Caption Pro";
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Common.LogError("SetSendToShortcut Error", ex, "", "Error", false);
            }
        }

        /// <summary>
        /// The application data folder; the program's own files (database, manuals, ffmpeg.exe)
        /// sit in its CaptionPro or SetTags subfolder.
        /// </summary>
        private static string GetExeFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Looks for a newer version on the download site the program fetches its files from (the
        /// registry value DownloadsURL replaces it) and hands its installer to InstallNewVersion.
        /// </summary>
        internal static void CheckForUpdates()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string sSite = Common.NullToEmpty(Common.AppNameKey.GetValue("DownloadsURL"));
                if (sSite == "") sSite = "https://downloads.example/";
                if (!sSite.EndsWith("/")) sSite += "/";
                string sProgram = Common.IsSetTags() ? "SetTags" : "CaptionPro";
                using (WebClient client = new WebClient())
                {
                    Version latest = new Version(client.DownloadString(sSite + sProgram + "Version.txt").Trim());
                    Version current = Assembly.GetExecutingAssembly().GetName().Version;
                    Cursor.Current = Cursors.Default;
                    if (latest <= current)
                    {
                        MessageBox.Show("This is the latest version (" + current + ").", "Check for Update");
                        return;
                    }
                    if (MessageBox.Show("Version " + latest + " is available. Install it now? The program will close.", "Check for Update", MessageBoxButtons.YesNo) == DialogResult.No) return;
                    string sInstaller = Common.GetTempPath() + sProgram + "Setup.exe";
                    client.DownloadFile(sSite + sProgram + "Setup.exe", sInstaller);
                    InstallNewVersion(sInstaller);
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                Common.LogError("Error checking for update. Check that Internet connection available", ex, "", "Error", true);
            }
        }

        #endregion

        #region Controls and layout

        /// <summary>
        /// Enables or disables navigation and editing controls; they are off while a batch or
        /// slideshow runs.
        /// </summary>
        private void ChangeControls(bool bEnable)
        {
            foreach (Control c in new Control[] { cmdStart, cmdBack, cmdForward, cmdEnd, hScrollSlide, txtMultiLine,
                cboTitleProportion, cboCaptionProportion, gpAlign, gpTextImage, cboAspectRatio, cmdSetModified, cmdTranslator,
                cmdSetDate, dtPickerFile, cboTag, cmdApply, rbAdd, rbRemove, gpOneAll })
                c.Enabled = bEnable;
        }

        /// <summary>
        /// Enables or disables the menus that must not be used while a batch or slideshow runs.
        /// </summary>
        private void ChangeMenuItems(bool bEnable)
        {
            fileToolStripMenuItem.Enabled = bEnable;
            editToolStripMenuItem.Enabled = bEnable;
            licenseToolStripMenuItem.Enabled = bEnable;
            metaDataToolStripMenuItem.Enabled = bEnable && LocalFilesToShow != null;
            // A batch turns Play off while it runs; the slideshow keeps it on to pause with.
            if (bEnable) startToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Toggles the control area between small (Tag "0", Plus) and large (Tag "1", Minus).
        /// </summary>
        private void ChangeSize()
        {
            if (cmdLargeSmall.Tag.ToString() == "0")
            {
                cmdLargeSmall.Tag = "1";
                cmdLargeSmall.BackgroundImage = Properties.Resources.Minus;
            }
            else
            {
                cmdLargeSmall.Tag = "0";
                cmdLargeSmall.BackgroundImage = Properties.Resources.Plus;
            }
            MoveControls();
        }

        /// <summary>
        /// Sets the splitter so the control area below the picture has the height its mode needs:
        /// none while a slideshow runs (bKeepSplit), ScaleShowControls rows when the controls are
        /// shown (cmdHideControls Tag "0"), else ScaleHideControls rows; rows double when large.
        /// bSlideshow is set when a slideshow starts or stops, and the controls are laid out anew.
        /// </summary>
        private void ChangeSplit(bool bSlideshow = false, bool bKeepSplit = false)
        {
            try
            {
                double dRows = Common.ScaleHideControls;
                if (!Common.IsSetTags() && cmdHideControls.Tag.ToString() == "0") dRows = Common.ScaleShowControls;
                if (bKeepSplit && (manualToolStripMenuItem1.Checked || startToolStripMenuItem.Checked)) dRows = 0;
                int iControls = Convert.ToInt32(cmdSize.Height * dRows * (1 + Convert.ToInt32(cmdLargeSmall.Tag)));
                int iMax = splitContainer1.Height - splitContainer1.SplitterWidth - splitContainer1.Panel2MinSize;
                int iDistance = Math.Min(iMax, Math.Max(splitContainer1.Panel1MinSize, iMax - iControls));
                if (iDistance > 0 && splitContainer1.SplitterDistance != iDistance) splitContainer1.SplitterDistance = iDistance;
                if (bSlideshow)
                {
                    gpBox1.Visible = dRows > 0;
                    MoveControls();
                }
            }
            catch (Exception ex)
            {
                Common.LogError("ChangeSplit Error", ex, "", "Error", false);
            }
        }

        /// <summary>
        /// The caption font at the given size, from the font name and style set in Options.
        /// </summary>
        private Font SetFont(float fPoints)
        {
            FontStyle style = FontStyle.Regular;
            if (FontBold) style |= FontStyle.Bold;
            if (FontItalic) style |= FontStyle.Italic;
            if (FontUnderline) style |= FontStyle.Underline;
            string sName = Common.NullToEmpty(FontName);
            if (sName == "") sName = Common.GetConfig(Common.sEnv, "lstFonts", false);
            if (sName == "") sName = "Arial";
            return new Font(sName, Math.Max(fPoints, 0.5f), style);
        }

        /// <summary>
        /// Draws the title in the top part of the video caption panel; the line takes
        /// dProportion of the caption area height.
        /// </summary>
        private void SetVideoTitle(string sTitle, int iAreaHeight, double dProportion)
        {
            if (Common.IsObjNullOrEmpty(sTitle)) return;
            using (Graphics g = panVideoCaption.CreateGraphics())
            using (Font f = FitFont(g, new string[] { sTitle }, iAreaHeight * dProportion, panVideoCaption.Width))
            using (Brush brush = new SolidBrush(CaptionColour(FontColour, "FontColour", Color.Black)))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center })
            {
                g.DrawString(sTitle, f, brush, new RectangleF(0, 0, panVideoCaption.Width, (float)(iAreaHeight * dProportion)), sf);
            }
        }

        /// <summary>
        /// Draws the multi-line caption in the video caption panel, below the title unless there
        /// is none, aligned left or centred as set.
        /// </summary>
        private void SetVideoMultiLineCaption(string sText, int iAreaHeight, Font font, double dProportion, bool bNoTitle)
        {
            if (Common.IsObjNullOrEmpty(sText)) return;
            float fTop = bNoTitle ? 0 : (float)(iAreaHeight * Common.ToDouble(cboTitleProportion.Text) / 100);
            using (Graphics g = panVideoCaption.CreateGraphics())
            using (Brush brush = new SolidBrush(CaptionColour(FontColour, "FontColour", Color.Black)))
            using (StringFormat sf = new StringFormat { Alignment = Common.bMultiLineAlignLeft ? StringAlignment.Near : StringAlignment.Center })
            {
                g.DrawString(sText.TrimEnd(), font, brush, new RectangleF(0, fTop, panVideoCaption.Width, (float)(iAreaHeight * dProportion) + font.GetHeight(g)), sf);
            }
        }

        #endregion

        #region Captions

        /// <summary>
        /// Draws the caption bar (title) and the multi-line sub-caption under the picture with the
        /// proportions, alignment, aspect ratio, font and colours set, saves the JPEG and writes
        /// the captions and the packed format data into its EXIF (see UnpackCaptionData). A picture
        /// captioned before is cut back to its original first, so the new caption replaces the old.
        /// With no text the original picture is restored. bBatch is set when a batch run calls.
        /// </summary>
        private void AddCaptionBelow(string sFile, string sMultiLine, string sTitle, bool bBatch, bool bShowErrors)
        {
            try
            {
                if (Common.IsFileReadOnly(sFile)) return;
                Cursor.Current = Cursors.WaitCursor;
                sTitle = Common.NullToEmpty(sTitle).Replace(Environment.NewLine, " ").Trim();
                sMultiLine = Common.NullToEmpty(sMultiLine).TrimEnd();
                DateTime dLastWrite = File.GetLastWriteTime(sFile);
                List<PropertyItem> props = ReadJpegProperties(sFile);
                Bitmap picture;
                using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(sFile)))
                using (Image source = Image.FromStream(ms))
                {
                    // Turn the picture upright first, so the caption goes under it as it is seen.
                    Image upright = source;
                    PropertyItem orientation = props.FirstOrDefault(p => p.Id == 0x0112);
                    if (orientation != null) source.SetPropertyItem(orientation);
                    if (ImageHelper.RotateImageByExifOrientationData(ref upright, false) != RotateFlipType.RotateNoneFlipNone)
                    {
                        props.RemoveAll(p => p.Id == 0x0112);
                        props.Add(NewProperty(0x0112, 3, new byte[] { 1, 0 }));
                    }
                    // Fields 0, 4, 5 and 6 of the packed data are the original height, width and
                    // place of the picture on the captioned one.
                    Rectangle rPicture = new Rectangle(0, 0, source.Width, source.Height);
                    string[] packed = PropertyText(props, TagXPComment).Split('X');
                    int h, w, x, y;
                    if (packed.Length > 6 && int.TryParse(packed[0], out h) && int.TryParse(packed[4], out w) &&
                        int.TryParse(packed[5], out x) && int.TryParse(packed[6], out y) &&
                        h > 0 && w > 0 && x + w <= source.Width && y + h <= source.Height)
                        rPicture = new Rectangle(x, y, w, h);
                    picture = new Bitmap(rPicture.Width, rPicture.Height);
                    if (source.HorizontalResolution > 0 && source.VerticalResolution > 0) picture.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(picture))
                        g.DrawImage(source, new Rectangle(0, 0, rPicture.Width, rPicture.Height), rPicture, GraphicsUnit.Pixel);
                }

                int W = picture.Width, H = picture.Height;
                double dTitleProportion = Common.dTitleProportion > 0 ? Common.dTitleProportion : 10;
                double dMultiLineProportion = Common.dMultiLineProportion > 0 ? Common.dMultiLineProportion : 15;
                string[] lines = sMultiLine == "" ? new string[0] : sMultiLine.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                bool bImageSubCaption = rbMultiImage.Checked && ImageCaption != null;
                int iMargin = W / 50;
                Font titleFont = null, multiFont = null;
                int iTitleHeight = 0, iMultiHeight = 0;
                using (Graphics g = Graphics.FromImage(picture))
                {
                    if (sTitle != "")
                    {
                        iTitleHeight = Convert.ToInt32(H * dTitleProportion / 100);
                        titleFont = FitFont(g, new string[] { sTitle }, iTitleHeight * 0.8, W - 2 * iMargin);
                    }
                    if (bImageSubCaption)
                        iMultiHeight = Math.Min(Convert.ToInt32(H * dMultiLineProportion / 100), ImageCaption.Height * W / ImageCaption.Width);
                    else if (lines.Length > 0)
                    {
                        // The proportion is the most the sub-caption may take; lines too wide
                        // for the picture make the font, and so the bar, smaller.
                        multiFont = FitFont(g, lines, H * dMultiLineProportion / 100 / lines.Length, W - 2 * iMargin);
                        iMultiHeight = Convert.ToInt32(multiFont.GetHeight(g) * lines.Length + iMargin / 2);
                    }
                }

                // The aspect ratio (width / height) pads the whole to that shape; a negative ratio
                // turns to the portrait form for a portrait picture (auto-orient).
                int iTotal = H + iTitleHeight + iMultiHeight, iCanvasW = W, iCanvasH = iTotal, x0 = 0, y0 = 0;
                if (Common.dAspectRatio != 0 && Common.dAspectRatio < 100)
                {
                    double dRatio = Math.Abs(Common.dAspectRatio);
                    if (Common.dAspectRatio < 0 && W < iTotal) dRatio = 1 / dRatio;
                    if ((double)W / iTotal < dRatio) iCanvasW = Convert.ToInt32(iTotal * dRatio);
                    else iCanvasH = Convert.ToInt32(W / dRatio);
                    x0 = (iCanvasW - W) / 2;
                    y0 = (iCanvasH - iTotal) / 2;
                }
                if (sTitle == "" && sMultiLine == "") { iCanvasW = W; iCanvasH = H; x0 = y0 = 0; }

                Color fore = CaptionColour(FontColour, "FontColour", Color.Black);
                Color back = CaptionColour(BackColour, "BackColour", Color.White);
                byte[] jpeg;
                using (Bitmap canvas = new Bitmap(iCanvasW, iCanvasH))
                {
                    if (picture.HorizontalResolution > 0 && picture.VerticalResolution > 0) canvas.SetResolution(picture.HorizontalResolution, picture.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(canvas))
                    using (Brush brush = new SolidBrush(fore))
                    {
                        g.Clear(back);
                        g.DrawImage(picture, x0, y0, W, H);
                        g.TextRenderingHint = TextRenderingHint.AntiAlias;
                        if (titleFont != null)
                            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                                g.DrawString(sTitle, titleFont, brush, new RectangleF(x0, y0 + H, W, iTitleHeight), sf);
                        if (multiFont != null)
                            using (StringFormat sf = new StringFormat { Alignment = Common.bMultiLineAlignLeft ? StringAlignment.Near : StringAlignment.Center })
                                g.DrawString(string.Join("\n", lines), multiFont, brush, new RectangleF(x0 + iMargin, y0 + H + iTitleHeight, W - 2 * iMargin, iMultiHeight), sf);
                        if (bImageSubCaption)
                        {
                            int iWidth = ImageCaption.Width * iMultiHeight / ImageCaption.Height;
                            int iLeft = Common.bMultiLineAlignLeft ? x0 : x0 + (W - iWidth) / 2;
                            g.DrawImage(ImageCaption, iLeft, y0 + H + iTitleHeight, iWidth, iMultiHeight);
                        }
                    }
                    jpeg = EncodeJpeg(canvas);
                }
                picture.Dispose();
                if (titleFont != null) titleFont.Dispose();
                if (multiFont != null) multiFont.Dispose();

                // Packed format data, fields separated by 'X' (read back by UnpackCaptionData).
                string[] fields = new string[19];
                fields[0] = H.ToString();
                fields[1] = dMultiLineProportion.ToString();
                fields[2] = dTitleProportion.ToString();
                fields[3] = Common.bMultiLineAlignLeft.ToString();
                fields[4] = W.ToString();
                fields[5] = x0.ToString();
                fields[6] = y0.ToString();
                fields[7] = "0";
                fields[8] = Common.dAspectRatio.ToString();
                fields[9] = Math.Max(1, Assembly.GetExecutingAssembly().GetName().Version.Build).ToString();
                fields[10] = Common.iResamplePercent.ToString();
                fields[11] = sShowWatermark;
                fields[12] = iLogoWidth.ToString();
                using (Font f = SetFont(16))
                {
                    fields[13] = f.Name.Replace("X", "");
                    fields[14] = f.Bold.ToString();
                    fields[15] = f.Italic.ToString();
                    fields[16] = f.Underline.ToString();
                }
                fields[17] = fore.ToArgb().ToString();
                fields[18] = back.ToArgb().ToString();

                SetPropertyText(props, TagXPTitle, sTitle);
                SetPropertyText(props, TagXPSubject, sMultiLine);
                SetPropertyText(props, TagXPComment, sTitle == "" && sMultiLine == "" ? "" : string.Join("X", fields));
                props.RemoveAll(p => p.Id == 0xa002 || p.Id == 0xa003 || p.Id == 0x0100 || p.Id == 0x0101);
                File.WriteAllBytes(sFile, SpliceExif(jpeg, BuildExifSegment(props)));
                File.SetLastWriteTime(sFile, dLastWrite);

                if (sTitle != "" || sMultiLine != "")
                {
                    Common.WriteUserLog(sFile, sTitle, "Add Caption", sWebUser, sIPAddress, 0);
                    Common.iUserCount++;
                    lblStatus.Text = "Caption added to " + Path.GetFileName(sFile);
                }
                else lblStatus.Text = "Caption removed from " + Path.GetFileName(sFile);
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                Common.LogError("AddCaptionBelow Error", ex, "", "Error", bShowErrors && !bBatch, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
            }
        }

        /// <summary>
        /// The largest caption font whose line fits dLineHeight pixels and whose widest line fits
        /// iWidth pixels.
        /// </summary>
        private Font FitFont(Graphics g, string[] lines, double dLineHeight, int iWidth)
        {
            dLineHeight = Math.Max(dLineHeight, 4);
            Font f = SetFontHeight(g, (float)(dLineHeight * 72 / g.DpiY), dLineHeight);
            while (f.SizeInPoints > 1 && lines.Any(l => g.MeasureString(l, f).Width > iWidth))
            {
                float fPoints = f.SizeInPoints * 0.95f;
                f.Dispose();
                f = SetFont(fPoints);
            }
            return f;
        }

        /// <summary>
        /// The colour chosen in Options, else the stored setting, else the default.
        /// </summary>
        private static Color CaptionColour(Color colour, string sSetting, Color defaultColour)
        {
            if (colour.A != 0) return colour;
            int iArgb;
            if (int.TryParse(Common.GetConfig(Common.sEnv, sSetting, false), out iArgb) && iArgb != 0) return Color.FromArgb(iArgb);
            return defaultColour;
        }

        /// <summary>
        /// Writes caption (title) and sub-caption into the file's metadata without touching the
        /// picture.
        /// </summary>
        private void SetFileMetadata(string sFile, string sTitle, string sMultiLine)
        {
            try
            {
                if (!Common.IsJpegImage(sFile) || Common.IsFileReadOnly(sFile)) return;
                List<PropertyItem> props = ReadJpegProperties(sFile);
                SetPropertyText(props, TagXPTitle, Common.NullToEmpty(sTitle).Trim());
                SetPropertyText(props, TagXPSubject, Common.NullToEmpty(sMultiLine).TrimEnd());
                WriteJpegProperties(sFile, props);
            }
            catch (Exception ex)
            {
                Common.LogError("SetFileMetadata Error", ex, "", "Error", true, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
            }
        }

        /// <summary>
        /// Reads the caption (title), multi-line sub-caption and packed format comment of a JPEG.
        /// With bPreviewOnly the comment is not read.
        /// </summary>
        private void GetJpegTags(string sFile, ref string sCaption, ref string sMultiLine, ref string sComment, bool bPreviewOnly = false)
        {
            try
            {
                List<PropertyItem> props = ReadJpegProperties(sFile);
                sCaption = PropertyText(props, TagXPTitle);
                sMultiLine = PropertyText(props, TagXPSubject);
                if (!bPreviewOnly) sComment = PropertyText(props, TagXPComment);
            }
            catch (Exception ex)
            {
                Common.LogError("GetJpegTags Error", ex, "", "Error", false, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
            }
        }

        /// <summary>
        /// GetJpegTags with the comment first, as the captioned-file search uses it.
        /// </summary>
        private void GetJpegTags2(string sFile, ref string sComment, ref string sMultiLine, ref string sTitle)
        {
            GetJpegTags(sFile, ref sTitle, ref sMultiLine, ref sComment);
        }

        /// <summary>
        /// The caption (title) of a JPEG, or "".
        /// </summary>
        private string GetCaption(string sFile, bool bShowErrors)
        {
            string sTitle = "", sMultiLine = "", sComment = "";
            GetJpegTags(sFile, ref sTitle, ref sMultiLine, ref sComment, true);
            return sTitle;
        }

        /// <summary>
        /// Reads the Windows properties of a picture: Title (XPTitle, else ImageDescription),
        /// Subject and Keywords.
        /// </summary>
        private void GetWindowsTags(string sFile, ref string sMultiLine, ref string sTitle, ref string sKeywords, bool bShowErrors = false)
        {
            try
            {
                List<PropertyItem> props = ReadJpegProperties(sFile);
                sTitle = PropertyText(props, TagXPTitle);
                if (sTitle == "") sTitle = PropertyText(props, TagImageDescription).Trim();
                sMultiLine = PropertyText(props, TagXPSubject);
                sKeywords = PropertyText(props, TagXPKeywords);
            }
            catch (Exception ex)
            {
                Common.LogError("GetWindowsTags Error", ex, "", "Error", bShowErrors, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
            }
        }

        private string GetWindowsTitle(string sFile)
        {
            string sMultiLine = "", sTitle = "", sKeywords = "";
            GetWindowsTags(sFile, ref sMultiLine, ref sTitle, ref sKeywords);
            return sTitle;
        }

        /// <summary>
        /// The Photo Gallery tags of the current file, one a line (XMP MicrosoftPhoto:LastKeywordXMP,
        /// else the Windows keywords).
        /// </summary>
        private string GetPGMeta()
        {
            try
            {
                string sTags = "";
                using (FileStream fs = File.OpenRead(LocalFilesToShow[iSeq]))
                {
                    XmpDirectory xmp = MetadataExtractor.ImageMetadataReader.ReadMetadata(fs).OfType<XmpDirectory>().FirstOrDefault();
                    if (xmp != null && xmp.XmpMeta != null)
                        foreach (IXmpPropertyInfo prop in xmp.XmpMeta.Properties)
                            if (prop.Path != null && prop.Path.StartsWith("MicrosoftPhoto:LastKeywordXMP[") && Common.NullToEmpty(prop.Value) != "")
                                sTags += prop.Value + Environment.NewLine;
                }
                if (sTags == "")
                    foreach (string sTag in PropertyText(ReadJpegProperties(LocalFilesToShow[iSeq]), TagXPKeywords).Split(';'))
                        if (sTag.Trim() != "") sTags += sTag.Trim() + Environment.NewLine;
                return sTags;
            }
            catch (Exception ex)
            {
                Common.ShowUserError("Error in GetPGMeta " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// IPTC and XMP title and description, each where selected in the batch settings, replace
        /// the caption and sub-caption.
        /// </summary>
        private void SetMetaDataFromIPTCXMP(ref string sCaption, ref string sMultiLine)
        {
            GetIPTCMeta(ref sMultiLine, ref sCaption);
            GetXMPTitleDescription(ref sMultiLine, ref sCaption);
        }

        /// <summary>
        /// The image's own bytes, as posted for image analysis.
        /// </summary>
        private static byte[] GetImageAsByteArray(string imageFilePath)
        {
            using (FileStream fileStream = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
            using (BinaryReader binaryReader = new BinaryReader(fileStream))
                return binaryReader.ReadBytes((int)fileStream.Length);
        }

        #endregion

        #region Dates

        /// <summary>
        /// The date the photo was taken (EXIF), as text, or "".
        /// </summary>
        private string GetPhotoDate(string sFile)
        {
            DateTime dt = DateTime.MinValue;
            if (GetModDateFromExif(sFile, ref dt, false)) return "";
            return dt.ToString("d MMMM yyyy");
        }

        /// <summary>
        /// Puts the EXIF date taken (else the EXIF date) into dt. Returns false when it did, true
        /// when the file has none or cannot be read.
        /// </summary>
        private bool GetModDateFromExif(string sFile, ref DateTime dt, bool bShowErrors)
        {
            try
            {
                List<PropertyItem> props = ReadJpegProperties(sFile);
                foreach (int iId in new int[] { TagDateTimeOriginal, TagDateTime })
                {
                    DateTime d;
                    if (DateTime.TryParseExact(PropertyText(props, iId).Trim(), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    {
                        dt = d;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError("GetModDateFromExif Error", ex, "", "Error", bShowErrors, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
            }
            return true;
        }

        /// <summary>
        /// Writes the date into the file's EXIF date and date taken, leaving the picture as it is.
        /// </summary>
        private void SetExifModifiedDate(string sFile, DateTime dt, bool bShowErrors)
        {
            try
            {
                DateTime dLastWrite = File.GetLastWriteTime(sFile);
                List<PropertyItem> props = ReadJpegProperties(sFile);
                string sDate = dt.ToString("yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
                SetPropertyText(props, TagDateTime, sDate);
                SetPropertyText(props, TagDateTimeOriginal, sDate);
                WriteJpegProperties(sFile, props);
                File.SetLastWriteTime(sFile, dLastWrite);
            }
            catch (Exception ex)
            {
                Common.LogError("SetExifModifiedDate Error", ex, "", "Error", bShowErrors, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
            }
        }

        /// <summary>
        /// The file beside sFacetFile (same name, perhaps numbered) whose stored Keywords name the
        /// current file as its source, or "".
        /// </summary>
        private string GetFacetFileMatchingSource(string sFacetFile)
        {
            try
            {
                string sPattern = Path.GetFileNameWithoutExtension(sFacetFile) + "*" + Path.GetExtension(sFacetFile);
                foreach (string sFile in System.IO.Directory.GetFiles(Path.GetDirectoryName(sFacetFile), sPattern))
                    if (SetTags.GetOleSummaryData(sFile, SetTags.SummaryKeywords.Keywords) == LocalFilesToShow[iSeq]) return sFile;
            }
            catch (Exception ex)
            {
                Common.LogError("GetFacetFileMatchingSource Error", ex, "", "Error", false);
            }
            return "";
        }

        #endregion

        #region EXIF

        private static List<PropertyItem> ReadJpegProperties(string sFile)
        {
            List<PropertyItem> props;
            // Read from the path: loaded from a stream, libgdiplus may leave out the EXIF.
            using (Bitmap img = new Bitmap(sFile))
                props = img.PropertyItems.ToList();
            // GDI+ gives numbers little-endian; libgdiplus gives them in the file's byte order.
            if (Type.GetType("Mono.Runtime") != null && ExifIsBigEndian(sFile))
                foreach (PropertyItem p in props)
                {
                    int iSize = p.Type == 5 || p.Type == 10 ? 4 : ExifTypeSize(p.Type);
                    for (int i = 0; iSize > 1 && i + iSize <= p.Value.Length; i += iSize) Array.Reverse(p.Value, i, iSize);
                }
            return props;
        }

        private static bool ExifIsBigEndian(string sFile)
        {
            byte[] head = new byte[65536];
            int n;
            using (FileStream fs = File.OpenRead(sFile)) n = fs.Read(head, 0, head.Length);
            for (int i = 2; i + 12 < n && head[i] == 0xFF; i += 2 + ((head[i + 2] << 8) | head[i + 3]))
                if (head[i + 1] == 0xE1 && Encoding.ASCII.GetString(head, i + 4, 4) == "Exif") return head[i + 10] == 'M';
            return false;
        }

        /// <summary>
        /// Replaces the EXIF block of a JPEG by the given properties, leaving the picture data as
        /// it is.
        /// </summary>
        private static void WriteJpegProperties(string sFile, List<PropertyItem> props)
        {
            File.WriteAllBytes(sFile, SpliceExif(File.ReadAllBytes(sFile), BuildExifSegment(props)));
        }

        private static string PropertyText(IEnumerable<PropertyItem> props, int iId)
        {
            PropertyItem p = props.FirstOrDefault(x => x.Id == iId);
            if (p == null || p.Value == null) return "";
            // The XP properties hold UTF-16 text, the others ASCII.
            Encoding enc = iId >= TagXPTitle && iId <= TagXPSubject ? Encoding.Unicode : Encoding.UTF8;
            return enc.GetString(p.Value).TrimEnd('\0');
        }

        private static void SetPropertyText(List<PropertyItem> props, int iId, string sText)
        {
            props.RemoveAll(p => p.Id == iId);
            if (sText == "") return;
            bool bXP = iId >= TagXPTitle && iId <= TagXPSubject;
            props.Add(NewProperty(iId, (short)(bXP ? 1 : 2), (bXP ? Encoding.Unicode : Encoding.ASCII).GetBytes(sText + "\0")));
        }

        private static PropertyItem NewProperty(int iId, short iType, byte[] value)
        {
            PropertyItem p = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
            p.Id = iId;
            p.Type = iType;
            p.Value = value;
            p.Len = value.Length;
            return p;
        }

        private static byte[] EncodeJpeg(Image img)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (EncoderParameters parameters = new EncoderParameters(1))
            using (MemoryStream ms = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L);
                img.Save(ms, codec, parameters);
                return ms.ToArray();
            }
        }

        // The IFD a property belongs in: 0 main, 1 Exif, 2 GPS; -1 for offsets, pointers, maker
        // notes and thumbnail data, which are not carried over.
        private static int ExifIfdOf(int iId)
        {
            if (iId == 0x8769 || iId == 0x8825 || iId == 0xa005 || iId == 0x927c || iId == 0x0111 || iId == 0x0117 ||
                iId == 0x0201 || iId == 0x0202 || (iId >= 0x5000 && iId < 0x6000)) return -1;
            if (iId < 0x0100) return 2;
            if (iId == 0x829a || iId == 0x829d || (iId >= 0x8822 && iId <= 0x8832) || (iId >= 0x9000 && iId < 0x9c00) || (iId >= 0xa000 && iId < 0xa500)) return 1;
            return 0;
        }

        private static int ExifTypeSize(short iType)
        {
            switch (iType)
            {
                case 3: case 8: return 2;
                case 4: case 9: case 11: return 4;
                case 5: case 10: case 12: return 8;
                default: return 1;
            }
        }

        private static int IfdSize(List<PropertyItem> ifd)
        {
            return 6 + 12 * ifd.Count + ifd.Sum(p => p.Value.Length > 4 ? p.Value.Length + (p.Value.Length & 1) : 0);
        }

        /// <summary>
        /// An APP1 Exif block (little-endian TIFF) holding the properties, in the form GDI+ writes.
        /// </summary>
        private static byte[] BuildExifSegment(IEnumerable<PropertyItem> props)
        {
            List<PropertyItem>[] ifd = { new List<PropertyItem>(), new List<PropertyItem>(), new List<PropertyItem>() };
            foreach (PropertyItem p in props)
            {
                int i = ExifIfdOf(p.Id);
                if (i >= 0 && p.Value != null && p.Value.Length > 0) ifd[i].Add(p);
            }
            PropertyItem exifPointer = NewProperty(0x8769, 4, new byte[4]);
            PropertyItem gpsPointer = NewProperty(0x8825, 4, new byte[4]);
            if (ifd[1].Count > 0) ifd[0].Add(exifPointer);
            if (ifd[2].Count > 0) ifd[0].Add(gpsPointer);
            int[] offset = new int[3];
            int iPos = 8;
            for (int i = 0; i < 3; i++)
            {
                ifd[i].Sort((a, b) => ((ushort)a.Id).CompareTo((ushort)b.Id));
                offset[i] = iPos;
                if (i == 0 || ifd[i].Count > 0) iPos += IfdSize(ifd[i]);
            }
            exifPointer.Value = BitConverter.GetBytes(offset[1]);
            gpsPointer.Value = BitConverter.GetBytes(offset[2]);
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(Encoding.ASCII.GetBytes("Exif\0\0II"));
                w.Write((ushort)42);
                w.Write(8);
                for (int i = 0; i < 3; i++)
                {
                    if (i > 0 && ifd[i].Count == 0) continue;
                    int iData = offset[i] + 6 + 12 * ifd[i].Count;
                    w.Write((ushort)ifd[i].Count);
                    foreach (PropertyItem p in ifd[i])
                    {
                        w.Write((ushort)p.Id);
                        w.Write((ushort)p.Type);
                        w.Write(p.Value.Length / ExifTypeSize(p.Type));
                        if (p.Value.Length <= 4)
                        {
                            w.Write(p.Value);
                            w.Write(new byte[4 - p.Value.Length]);
                        }
                        else
                        {
                            w.Write(iData);
                            iData += p.Value.Length + (p.Value.Length & 1);
                        }
                    }
                    w.Write(0);
                    foreach (PropertyItem p in ifd[i])
                        if (p.Value.Length > 4)
                        {
                            w.Write(p.Value);
                            if ((p.Value.Length & 1) == 1) w.Write((byte)0);
                        }
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The JPEG with the Exif block put after its start marker in place of any earlier one.
        /// </summary>
        private static byte[] SpliceExif(byte[] jpeg, byte[] exif)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(jpeg, 0, 2);
                int iLength = exif.Length + 2;
                ms.Write(new byte[] { 0xFF, 0xE1, (byte)(iLength >> 8), (byte)iLength }, 0, 4);
                ms.Write(exif, 0, exif.Length);
                int i = 2;
                while (i + 4 <= jpeg.Length && jpeg[i] == 0xFF && jpeg[i + 1] >= 0xE0 && jpeg[i + 1] <= 0xEF)
                {
                    int iSegment = (jpeg[i + 2] << 8) | jpeg[i + 3];
                    bool bExif = jpeg[i + 1] == 0xE1 && iSegment >= 6 && Encoding.ASCII.GetString(jpeg, i + 4, 4) == "Exif";
                    if (!bExif) ms.Write(jpeg, i, iSegment + 2);
                    i += iSegment + 2;
                }
                ms.Write(jpeg, i, jpeg.Length - i);
                return ms.ToArray();
            }
        }

        #endregion
    }
}
