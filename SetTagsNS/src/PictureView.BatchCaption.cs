/*
 * Handles the photo window's zoom and swipe gestures, opens the current file for viewing or
 * editing, toggles the slideshow and batch modes, and builds caption and sub-caption text from
 * configuration flags and embedded metadata. Most methods work on the file at
 * LocalFilesToShow[iSeq], so iSeq must be a valid index before they run. Settings are read through
 * Common.GetConfig and the registry key Common.AppNameKey. PlayBatch sets up the current file's
 * captions, then starts timer1 at 500 ms, and StopBatch undoes its control changes. The metadata
 * readers each open the current file with MetadataExtractor, scan its directories or XMP
 * properties, and pass results back through ref parameters or return values.
 */
using Global;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MetadataExtractor;
using MetadataExtractor.Formats.Xmp;
using XmpCore;

namespace SetTagsNS
{
	public partial class PictureView : Form
	{
		#region resize
		/// <summary>
		/// Scales the picture box to (100 + scroll value) percent of the panel, using the panel
		/// height minus the menu strip, then centres it. For example, a 800x600 panel, a 24 px menu
		/// and a value of 50 give a height of 576*150/100 = 864, a width of 1200 and a left of
		/// (800-1200)/2 = -200. Integer division truncates each result.
		/// </summary>
		private void hScrollBar1_ValueChanged(object sender, EventArgs e)
		{
			pictureBox1.Height = ((splitContainer1.Panel1.Height - menuStrip1.Height) * (this.hScrollBar1.Value + 100)) / 100;
			pictureBox1.Width = (splitContainer1.Panel1.Width * (this.hScrollBar1.Value + 100)) / 100;
            pictureBox1.Left = (splitContainer1.Panel1.Width - pictureBox1.Width) / 2;
			// At zero zoom the picture fills the panel, so it sits just under the menu strip
			// instead of being centred vertically.
			if (hScrollBar1.Value == 0) pictureBox1.Top = menuStrip1.Height;
			else pictureBox1.Top = (splitContainer1.Panel1.Height - pictureBox1.Height) / 2;
		}
		#endregion

		#region swipe
		/// <summary>
		/// Stores the press point for MouseUp to measure against, and resets LastUpX/LastUpY to the
		/// same point. bDown stays true until the button is released.
		/// </summary>
		private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
		{
			DownX = e.Location.X;
			DownY = e.Location.Y;
			LastUpX = DownX;
			LastUpY = DownY;
			bDown = true;
		}

		private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
		{
			UpX = e.Location.X;
			UpY = e.Location.Y;
			// When neither menu item is checked and the picture is zoomed in, a drag pans the
			// picture by the pointer's offset. In every other case the gesture is treated as a
			// swipe.
			if (!manualToolStripMenuItem1.Checked && !startToolStripMenuItem.Checked && hScrollBar1.Value != 0)
			{
				pictureBox1.Top = pictureBox1.Top + (UpY - DownY);
				pictureBox1.Left = pictureBox1.Left + (UpX - DownX);
			}
			else
			{
				// Only horizontal travel counts, and it must be more than 50 px. With DownX 100,
				// an UpX of 160 moves forward one file and an UpX of 40 moves back one; a move of
				// exactly 50 px does nothing.
				if (UpX > DownX + 50) SaveAndMove(1);
				if (UpX < DownX - 50) SaveAndMove(-1);
			}
			bDown = false;
		}
		#endregion

		#region posiiton
		/// <summary>
		/// Keeps the batch button and cmdMultiImage mutually exclusive: when one is enabled the
		/// other is disabled, and the batch button's image matches its enabled state.
		/// </summary>
		private void cmdBatch_Change(bool bState)
		{
			if (bState)
			{
				this.cmdBatch.Enabled = true;
				cmdBatch.BackgroundImage = Properties.Resources.Play;
				cmdMultiImage.Enabled = false;
			}
			else
			{
				cmdBatch.Enabled = false;
				cmdBatch.BackgroundImage = Properties.Resources.Play_Disabled;
				cmdMultiImage.Enabled = true;
			}
		}
		#endregion

		#region mouse
		private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
		{
		}
		#endregion

        #region display
        private void label1_Click(object sender, EventArgs e)
		{
           
		}

		private void splitContainer1_Panel1_Paint(object sender, PaintEventArgs e)
		{

		}

		/// <summary>
		/// Captionable videos are rejected before any file handling. For other files, bPreview
		/// chooses between a read-only viewing copy and editing the file in place.
		/// </summary>
		private void cmdEdit_Click(object sender, EventArgs e)
		{
            if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
            {
                MessageBox.Show("Video files cannot be edited from Caption Pro");
                return;
            }
			if (!bPreview) EditFile();
			else ViewFile();
		}
		/// <summary>
		/// Opens a copy instead of the original, so nothing done in the viewer can change the
		/// source file.
		/// </summary>
		private void ViewFile()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// The copy always goes to the same temp name with the original extension kept, so
				// the shell opens it with the usual program and each view replaces the previous
				// copy.
				string Ext = Path.GetExtension(LocalFilesToShow[iSeq]);
				string tempFile = Path.Combine(Path.GetTempPath(), "Temp" + Ext);
				if (File.Exists(tempFile)) File.SetAttributes(tempFile, FileAttributes.Normal);
				File.Copy(LocalFilesToShow[iSeq], tempFile, true);
				// Set after the copy. File.Copy with overwrite fails on an existing read-only
				// target, so the attribute of an earlier copy is cleared first.
				File.SetAttributes(tempFile, FileAttributes.ReadOnly);
				// Process.Start can return null when no new process is started, so the result is
				// disposed only if present. The method does not wait for the viewer to close.
				Process.Start(tempFile)?.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch (Exception Ex)
			{
				Cursor.Current = Cursors.Default;
                Common.LogError("ViewFile Error", Ex);
            }
		}
		/// <summary>
		/// Finds the default .jpg program and the process name it runs under, counts its instances,
		/// starts the file with the shell, and blocks until the editor is done. It then puts back
		/// the file's original modified date and redisplays the image. Any exception ends the
		/// sequence and is only logged.
		/// </summary>
		private void EditFile()
		{
            int iProcesses = 0;
            try
			{
				// get name of associated app and adjust process name as it may differ
				string Assoc = Common.AssocQueryString(Common.AssocStr.FriendlyAppName, ".jpg");
				string sWindows = Common.WindowsProductName();
				string sProcess = "";
				// Maps the Windows version and default program to the process name to watch. Any
				// other combination leaves sProcess empty.
				if (sWindows.StartsWith("Windows 7") || sWindows.StartsWith("Windows 8"))
				{
					if (Assoc == "Windows Photo Viewer")
						sProcess = "dllhost";
				}
				if (sWindows.StartsWith("Windows 10"))
				{
					if (Assoc == "Windows Photo Viewer")
						sProcess = "rundll32";
                    if (Assoc == "Photos")
                        sProcess = "Microsoft.Photos";
                }

                // Counts only instances this user can open a handle to, and each Process object is
                // disposed. This count is the baseline that the wait loop further down compares
                // against.
                foreach (Process MyProcess in Process.GetProcessesByName(sProcess))
                {
                    if (ProcessAccessibleForCurrentUser(MyProcess)) iProcesses++;
                    MyProcess.Dispose();
                }
                if (Assoc == "Windows Photo Viewer")
					if (MessageBox.Show("Only image rotation possible with Windows Photo Viewer as default image editor. Change default image editor if cropping or other manipulations required. Continue?", "Image Editor limited capability", MessageBoxButtons.YesNo) == DialogResult.No) return;
				// For these two process names, an instance already running is closed first if the
				// user agrees. The baseline is then reset to zero, so the later wait only tracks
				// instances started after this point.
				if ((sProcess == "dllhost"  || sProcess=="Microsoft.Photos") && iProcesses >= 1)
				{
                    if (MessageBox.Show(Assoc + " already running. Close it and continue (Yes) or return (No)?", "Image Editor limited capability", MessageBoxButtons.YesNo) == DialogResult.No) return;
					foreach (Process MyProcess in Process.GetProcessesByName(sProcess))
					{
                        if (ProcessAccessibleForCurrentUser(MyProcess)) MyProcess.Kill();
                        MyProcess.Dispose();
					}
					iProcesses = 0;                   
                }
				// Captured before launch, because editing can change the modified date; it is
				// restored after the editor closes.
				DateTime OrigDate = File.GetLastWriteTime(LocalFilesToShow[iSeq]);
				Process MyEdit = Process.Start(LocalFilesToShow[iSeq]);
				// A null result means there is no process object to wait on. The code pauses
				// briefly, then uses the file's sharing state and process counts to decide when
				// editing has finished.
				if (MyEdit == null)
				{
					Thread.Sleep(300);
                    // The registry value "Debug" equal to "True" turns on diagnostic message boxes
                    // at each stage of this method.
                    if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") MessageBox.Show("Process is null");
					if (Common.CheckFileStatus(LocalFilesToShow[iSeq], Common.FileStatus.FileSharingError))
					{
                        Process[] EditProcesses = Process.GetProcessesByName(sProcess);
                        // GetUpperBound(0) + 1 is the array length; it is used only in the debug
                        // message.
                        int edited = EditProcesses.GetUpperBound(0) + 1;
                        foreach (Process MyProcess in EditProcesses) MyProcess.Dispose();
                        if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") MessageBox.Show(edited + " instances of Process " + sProcess + " found.");
                        // Polls every 100 ms on the UI thread, with no timeout, until the number
                        // of the user's processes with this name falls back to the baseline. For
                        // example, a baseline of 1 that rises to 2 when the editor opens keeps
                        // waiting until the count is 1 again.
                        while (GetCurrentUserProcesses(sProcess) > iProcesses)
						{
							Thread.Sleep(100);
						}
					}
                    // For PDFs, waits until no process with the name in the loop remains,
                    // disposing each batch of process objects before sleeping 100 ms.
                    if (Path.GetExtension(LocalFilesToShow[iSeq]).ToLower() == ".pdf")
                    {
                        MessageBox.Show("Close Microsoft Edge after view/edit if used as default application for PDF files");
                        Process[] EdgeProcesses;
                        while ((EdgeProcesses = Process.GetProcessesByName("MicrosoftEdge")).GetUpperBound(0) > -1)
                        {
                            foreach (Process MyProcess in EdgeProcesses) MyProcess.Dispose();
                            Thread.Sleep(100);
                        }
                    }
                }
				else
				{
					// Waits while the editor runs and responds, so an editor that stops responding
					// also ends the wait. iLoop only makes the debug message appear once.
					int iLoop = 0;
					while (!MyEdit.HasExited && MyEdit.Responding)
					{
                        if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True" && iLoop == 0) MessageBox.Show("Process name = " + MyEdit.ProcessName);
						Thread.Sleep(100);
						iLoop++;
					}
					MyEdit.Dispose();
				}
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") MessageBox.Show("About to set last write time for " + LocalFilesToShow[iSeq]);
                File.SetLastWriteTime(LocalFilesToShow[iSeq], OrigDate);  // need to do this as edit can change last write date
                // Runs four passes (0 to 3), sleeping 500 ms on each pass where the date still
                // differs, so at most about 2 seconds pass before the final check. The date is
                // reapplied inside the loop on each such pass.
                for (int iLoop = 0; !(iLoop > 3); iLoop++)
                {
                     if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") MessageBox.Show("Checking last write time for " + LocalFilesToShow[iSeq]);
                    if (File.GetLastWriteTime(LocalFilesToShow[iSeq]) != OrigDate)
                    {
                        File.SetLastWriteTime(LocalFilesToShow[iSeq], OrigDate);
                        Thread.Sleep(500);
                    }
                }
                // A mismatch left after the retry passes is reported to the user and not thrown.
                if (File.GetLastWriteTime(LocalFilesToShow[iSeq]) != OrigDate)
                    MessageBox.Show("Failed to reset Modified date after edit. Change date manually using Set Modified", "Date Reset failure");
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") MessageBox.Show("Calling Show Image");
                ShowImage(false);
            }
			catch (Exception Ex)
            {
                Common.LogError("EditFile", Ex);
            }
		}
		/// <summary>
		/// Counts processes with the given name whose handle this user can obtain. Any error is
		/// logged and returns 0, and a 0 ends the wait loop in EditFile at once.
		/// </summary>
		private int GetCurrentUserProcesses(string sProcessName)
		{
            try 
            {
                int processes = 0;
                foreach (Process MyProcess in Process.GetProcessesByName(sProcessName))
                {
                    if (ProcessAccessibleForCurrentUser(MyProcess)) processes++;
                    MyProcess.Dispose();
                }
                return processes;
            }
            catch (Exception Ex)
            {
                Common.LogError("GetCurrentUserProcesses", Ex);
                return 0;
            }
        }
        /// <summary>
        /// Check whether process belongs to current user
        /// </summary>
        /// <param name="process">Process under consideration</param>
        /// <returns>true for own process else false</returns>
        private static bool ProcessAccessibleForCurrentUser(System.Diagnostics.Process process)
        {
            // Any exception from reading Handle returns false, including a process that exited
            // between being listed and being checked.
            try
            {
                IntPtr h = process.Handle; // don't need return val but on retrieval generates exception if not own process
                return true;
            }
            catch
            {                
                return false;
            }
        }

		#endregion

		#region slideshow
		/// <summary>
		/// Clears the tag combo box and refills it. Add mode offers every tag; the other mode
		/// offers only tags that belong to the current image, found according to the ShortcutMode
		/// registry value.
		/// </summary>
		private void rbAdd_CheckedChanged(object sender, EventArgs e)
		{
			// Populate tag combo box as either includes or excludes all tags
			this.cboTag.Items.Clear();
			if (rbAdd.Checked)
			{
				// add all tags
				ShowTagsAll();
			}
			else
			{
				cboTag.Text = "";
				string[] sTags;
				string sTagFolder;
				string value = Common.AppNameKey.GetValue("ShortcutMode").ToString();
                switch (value)
                {
                    case "rbDriveLetter":
                    case "rbMappedDrive":
                    case "rbRelativePath":
                        // Tags come back as one comma-separated string. Marker entries and empty
                        // items are skipped, so "a,!TS!,,b" adds only "a" and "b".
                        sTags = Common.GetDocTagsFromName(ref sImage, false, true).Split(',');
                        foreach (string sTag in sTags)
                        {
                            if (sTag != "!TS!" && sTag != "!AT!" && sTag != "")
                            {
                                this.cboTag.Items.Add(sTag);
                            }
                        }
                        break;
                    case "rbMove":
                    case "rbCopy":
                        // add tags corresponding to shortcut document and folder
                        sTagFolder = Path.GetDirectoryName(sImage);
                        this.cboTag.Items.Add(Path.GetFileName(sTagFolder));
                        break;
                    default:
                        // in title mode 
                        break;
				}
			}
		}
		private void cmdSlideShow_Click(object sender, EventArgs e)
		{
			// The button's Tag stores its state: "1" means stopped, so a click starts the show,
			// and "0" means running, so a click stops it. The timer interval is the
			// SlideShowInterval registry value in milliseconds.
			if (cmdSlideShow.Tag.ToString() == "1")
			{
				cmdSlideShow.Tag = "0";
				cmdSlideShow.BackgroundImage = Properties.Resources.Pause;
				tmrSlideShow.Interval = Convert.ToInt32(Common.AppNameKey.GetValue("SlideShowInterval"));
				tmrSlideShow.Enabled = true;
				this.cmdBatch.Enabled = false;
			}
			else
			{
                axWindowsMediaPlayer1.Ctlcontrols.stop();
                cmdSlideShow.Tag = "1";
				cmdSlideShow.BackgroundImage = Properties.Resources.Slideshow;
				tmrSlideShow.Enabled = false;
				// On stop, the batch button is enabled again only in multi-text mode;
				// license-based control states are then reapplied.
				if (Common.GetConfig(Common.sEnv, "rbMultiText") == "True") this.cmdBatch.Enabled = true;
				EnableControlsFromLicense(true);
			}
		}
		// stop batch process
		private void StopBatch()
		{
			// Tag "1" marks the batch as idle. Turning off timer1 stops the batch. The " -
			// Slideshow" suffix that PlayBatch adds to the title is removed, and the sync-folder
			// controls are re-enabled under the same condition that disabled them.
			this.cmdBatch.Tag = "1";
			this.cmdBatch.BackgroundImage = Properties.Resources.Play;
			timer1.Enabled = false;
			ChangeControls(true);
			ChangeMenuItems(true);
			this.Text = this.Text.Replace(" - Slideshow", "");
			if (Common.bWriteToDropboxFolder && Common.GetConfig(Common.sEnv, "rbDisplayOnly") != "True") EnableDropBox(true);
		}
		/// <summary>
		/// Centres the form caption by adding leading spaces measured in the form's font. A caption
		/// wider than the form is left as it is.
		/// </summary>
		private void UpdateTextPosition()
		{
			using (Graphics graph = this.CreateGraphics())
			{
				double strLen = graph.MeasureString(this.Text.Trim(), this.Font).Width;
				if (strLen > this.Width) return;
				// Example: a form 800 px wide, a caption 200 px wide and a 4 px space give padLen
				// 300. The loop adds spaces while actLen + 4 < 300, which is 74 times, so with the
				// first space the caption gets 75 leading spaces. Trimming first stops earlier
				// padding from building up.
				double padLen = this.Width / 2 - strLen / 2;
				double onePad = graph.MeasureString(" ", this.Font).Width;
				string padString = " ";
				double actLen = 0.00;
				while (actLen + onePad < padLen)
				{
					padString += " ";
					actLen += onePad;
				}
				this.Text = padString + this.Text.Trim();
			}
		}
        /// <summary>
        /// Prepares the current file for a batch run. It picks caption and sub-caption text from
        /// the configured sources, checks the license caption count, writes the captions, and can
        /// rename the file with a sequence number before timer1 starts. bRunBatch is set by the
        /// settings dialog; cancelling it, or an unreachable geocoding host, returns before timer1
        /// is enabled.
        /// </summary>
        private void PlayBatch()
        {
            if (!timer1.Enabled)  // a running batch (timer1) keeps the settings chosen at its start
            {
                SlideshowSettings Form1 = new SlideshowSettings(Convert.ToInt32(cmdLargeSmall.Tag))
                {
                    Owner = this
                };
                Form1.ShowDialog();  // set up required captions
            Form1.Dispose();
            }
            if (!bRunBatch) return;	// selected cancel 
            cmdSlideShow.Enabled = false;
            this.stopToolStripMenuItem.Enabled = false;
            this.startToolStripMenuItem.Enabled = false;
            string sCaption = "";
            string sMultiLine = "";
            string sWebAddress = "";
            // Starts from the file's existing embedded captions. The configuration checks below
            // can overwrite them, and where several flags are true the last one checked wins; for
            // example, with both the folder and file flags set, the file name becomes the caption.
            if (!Common.IsCaptionableVideo(LocalFilesToShow[iSeq])) GetJpegTags(LocalFilesToShow[iSeq], ref sCaption, ref sMultiLine, ref sWebAddress, true); else GetVideoCaptions(LocalFilesToShow[iSeq], ref sCaption, ref sMultiLine);
            if (Common.GetConfig(Common.sEnv, "rbCaptionNone") == "False")
            {
                if (Common.GetConfig(Common.sEnv, "rbCaptionFolder") == "True" || Common.GetConfig(Common.sEnv, "rbGooglePhotosAlbum") == "True") sCaption = Path.GetFileName(Path.GetDirectoryName(LocalFilesToShow[iSeq]));
                if (Common.GetConfig(Common.sEnv, "rbWindowsTitle") == "True") sCaption = GetWindowsTitle(LocalFilesToShow[iSeq]);
                if (Common.GetConfig(Common.sEnv, "rbPicasaTitle") == "True") sCaption = GetPicasaMeta(PicasaMetaType.Title);
                if (Common.GetConfig(Common.sEnv, "rbCaptionFile") == "True") sCaption = Path.GetFileNameWithoutExtension(LocalFilesToShow[iSeq]);
                if (!Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                {
                    if (Common.GetConfig(Common.sEnv, "rbCaptionLocation") == "True")
                    {
                        // An unreachable geocoding host switches the setting to folder captions
                        // and leaves the batch unstarted. If the file has no coordinates the
                        // caption is empty.
                        if (!SetTags.PingHost(new Uri(Common.GeocodeURL()).Host))
                        {
                            Common.SetConfig(Common.sEnv, "rbCaptionLocation", "False");
                            Common.SetConfig(Common.sEnv, "rbCaptionFolder", "True");
                            Cursor.Current = Cursors.Default;
                            MessageBox.Show("Web service for geolocation not available - setting Caption option to Folder. Check whether computer has Internet connection.");
                            return;
                        }
                        string sLatLong = Options.GetFileLatLong(LocalFilesToShow[iSeq], false);
                        sCaption = sLatLong == "" ? "" : Common.GetAddressFromLatLong(sLatLong, LocalFilesToShow[iSeq], true);
                    }
                }
            }
            // Sub-caption sources are checked in order, then SetMetaDataFromIPTCXMP can replace
            // both texts. After that, the folder, file name or location options override the
            // sub-caption.
            if (Common.GetConfig(Common.sEnv, "rbCaptionNone") == "False" && Common.GetConfig(Common.sEnv, "rbSubCaptionNone") == "False")
            {
                if (!Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                {
                    if (Common.GetConfig(Common.sEnv, "rbPhotoGallery") == "True") sMultiLine = GetPGMeta();
                    if (Common.GetConfig(Common.sEnv, "rbPicasa") == "True") sMultiLine = GetPicasaMeta(PicasaMetaType.Tags);
                    if (Common.GetConfig(Common.sEnv, "rbGooglePhotosDescription") == "True") sMultiLine = GetGooglePhotosDescription();
                    if (Common.GetConfig(Common.sEnv, "rbDatePhotoTaken") == "True") sMultiLine = GetPhotoDate(LocalFilesToShow[iSeq]);
                    SetMetaDataFromIPTCXMP(ref sCaption, ref sMultiLine);
                }
                if (Common.GetConfig(Common.sEnv, "rbSubCaptionFolder") == "True") sMultiLine = Path.GetFileName(Path.GetDirectoryName(LocalFilesToShow[iSeq]));
                if (Common.GetConfig(Common.sEnv, "rbSubCaptionFile") == "True") sMultiLine = Path.GetFileNameWithoutExtension(LocalFilesToShow[iSeq]);
                if (Common.GetConfig(Common.sEnv, "rbSubCaptionLocation") == "True")
                {
                    if (!SetTags.PingHost(new Uri(Common.GeocodeURL()).Host))
                    {
                        Common.SetConfig(Common.sEnv, "rbSubCaptionLocation", "False");
                        Common.SetConfig(Common.sEnv, "rbSubCaptionFolder", "True");
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Web service for geolocation not available - setting Caption option to Folder. Check whether computer has Internet connection.");
                        return;
                    }
                    string sLatLong = Options.GetFileLatLong(LocalFilesToShow[iSeq], false);
                    sMultiLine = sLatLong == "" ? "" : Common.GetAddressFromLatLong(sLatLong, LocalFilesToShow[iSeq], true);
                }
            }
            // With captions off, the folder option uses the full directory path, not just the last
            // folder name. Here the metadata sources are checked after folder and file name, so
            // they take precedence.
            if (Common.GetConfig(Common.sEnv, "rbCaptionNone") == "True" && Common.GetConfig(Common.sEnv, "rbSubCaptionNone") == "False")
            {
                if (Common.GetConfig(Common.sEnv, "rbSubCaptionFolder") == "True")
                {
                    sMultiLine = Path.GetDirectoryName(LocalFilesToShow[iSeq]);
                }
                if (Common.GetConfig(Common.sEnv, "rbSubCaptionFile") == "True")
                {
                    sMultiLine = Path.GetFileNameWithoutExtension(LocalFilesToShow[iSeq]);
                }
                if (Common.GetConfig(Common.sEnv, "rbSubCaptionLocation") == "True" && !Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                {
                    if (!SetTags.PingHost(new Uri(Common.GeocodeURL()).Host))
                    {
                        Common.SetConfig(Common.sEnv, "rbSubCaptionLocation", "False");
                        Common.SetConfig(Common.sEnv, "rbSubCaptionFolder", "True");
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Web service for geolocation not available - setting Caption option to Folder. Check whether computer has Internet connection.");
                        return;
                    }
                    string sLatLong = Options.GetFileLatLong(LocalFilesToShow[iSeq], false);
                    sMultiLine = sLatLong == "" ? "" : Common.GetAddressFromLatLong(sLatLong, LocalFilesToShow[iSeq], true);
                }
                if (!Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                {
                    if (Common.GetConfig(Common.sEnv, "rbPhotoGallery") == "True")
                    {
                        sMultiLine = GetPGMeta();
                    }
                    if (Common.GetConfig(Common.sEnv, "rbPicasa") == "True") sMultiLine = GetPicasaMeta(PicasaMetaType.Tags);
                    if (Common.GetConfig(Common.sEnv, "rbGooglePhotosDescription") == "True") sMultiLine = GetGooglePhotosDescription();
                    if (Common.GetConfig(Common.sEnv, "rbDatePhotoTaken") == "True") sMultiLine = GetPhotoDate(LocalFilesToShow[iSeq]);
                }
            }
            if (Common.GetConfig(Common.sEnv, "rbSetCaptions") == "True" || Common.GetConfig(Common.sEnv, "rbPersistAndApply") == "True") // need to check if license count exceeded
            {
                // The remaining file count is GetUpperBound(0) - iSeq. With 10 files and iSeq 2
                // there are 7 left, so a count of 95 against a limit of 100 gives 102 and triggers
                // the prompt. Declining stops the batch.
                if (Common.iUserCount + (LocalFilesToShow.GetUpperBound(0) - iSeq) > Common.iMaxUsers)
                {
                    if (MessageBox.Show("Adding captions to all remaining files will exceed license caption limit of " + Common.iMaxUsers + ". Do you want to proceed anyway?", "License Limit will be exceeded", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        StopBatch();
                        return;
                    }
                }
                else
                {
                    // Reached only when single captions fit. It assumes five captions per file for
                    // multi-line text; for example, 90 + 5*7 = 125 exceeds 100.
                    if (Common.iUserCount + 5 * (LocalFilesToShow.GetUpperBound(0) - iSeq) > Common.iMaxUsers)
                    {
                        if (MessageBox.Show("Adding captions and multi-line sub-captions to all remaining files will exceed license caption limit of " + Common.iMaxUsers + ". Do you want to proceed anyway?", "License Limit will be exceeded", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            StopBatch();
                            return;
                        }
                    }
                }
            }
            SetFileInDropbox();
            // The sync-folder controls stay disabled for the run; StopBatch re-enables them.
            if (Common.bWriteToDropboxFolder && Common.GetConfig(Common.sEnv, "rbDisplayOnly") != "True") EnableDropBox(false);
            timer1.Enabled = true;
            // Resets the shared multi-caption counter before the timer starts.
            Common.iMultiCount = 0;
            timer1.Interval = 500;
            if (Common.GetConfig(Common.sEnv, "chkSetToDateTaken") == "True" && !Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
            {
                DateTime dt = File.GetLastWriteTime(LocalFilesToShow[iSeq]);
                // dt starts as the current modified date and is passed by ref. The file's date is
                // written only when GetModDateFromExif returns false.
                if (!GetModDateFromExif(LocalFilesToShow[iSeq], ref dt, false))
                {
                    File.SetLastWriteTime(LocalFilesToShow[iSeq], dt);
                }
            }
            // only insert caption if no other caption defined
            if ((Common.GetConfig(Common.sEnv, "rbAspectRatio") == "True" || Common.GetConfig(Common.sEnv, "rbSetFonts") == "True") && !Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
            {
                // Reads the existing captions from sImage and keeps the third value in
                // Common.sComment. If both captions are empty and the WindowsMeta registry value
                // is "True", it falls back to the file's Windows tags before rewriting the image
                // with them.
                string sWM = "";
                string sC = "";
                string sMl = "";
                GetJpegTags(sImage, ref sC, ref sMl, ref sWM, false);  // not just preview
                Common.sComment = sWM ?? "";
                if (Common.AppNameKey.GetValue("WindowsMeta") != null && (sC == "" && sMl == ""))
                {
                    if (Common.AppNameKey.GetValue("WindowsMeta").ToString() == "True")
                    {
                        string strKeywords = "";
                        GetWindowsTags(sImage, ref sMl, ref sC, ref strKeywords, false);
                    }
                }

                AddCaptionBelow(LocalFilesToShow[iSeq], sMl, sC, true, true);
            }
            // need to set multi-line before single-line as it changes the single-line caption
            // need check here also for persistence
            if (Common.GetConfig(Common.sEnv, "rbSetCaptions") == "True" || Common.GetConfig(Common.sEnv, "rbPersistAndApply") == "True")
                if (Common.GetConfig(Common.sEnv, "rbPersistAndApply") == "True")
                {
                    // The text box contents replace the computed captions, and copies go to the
                    // shared Common fields so later code can tell whether a caption was changed.
                    sMultiLine = this.txtMultiLine.Text; // apply saved captions
                    sCaption = this.txtTitle.Text; // apply saved captions
                    Common.sMultiLineCaption = txtMultiLine.Text; // need save for test whether caption changed
                    Common.sTitle = txtTitle.Text;
                }
            // if file is movie here ignore
            if (!Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
            {
                // Writes the chosen captions. In persist mode, a second call repeats the write
                // with the text box values.
                AddCaptionBelow(LocalFilesToShow[iSeq], sMultiLine, sCaption, true, true);
                if (Common.GetConfig(Common.sEnv, "rbPersistAndApply") == "True")
                {
                    AddCaptionBelow(LocalFilesToShow[iSeq], this.txtMultiLine.Text, this.txtTitle.Text, true, true);
                    Common.sMultiLineCaption = txtMultiLine.Text; // need save for test whether caption changed
                    Common.sTitle = txtTitle.Text;
                }
                if (Common.GetConfig(Common.sEnv, "chkSequence") == "True")
                {
                    int iNumber = 0;
                    string sFull = LocalFilesToShow[iSeq];
                    string sFile = Path.GetFileName(sFull);
                    // Strips an existing four-digit prefix and underscore so that repeated runs
                    // don't stack numbers; for example, iSeq 7 turns "0003_beach.jpg" into
                    // "0007_beach.jpg". Any file already at the target path is deleted before the
                    // move, and the array entry is updated so later steps use the new name.
                    if (Int32.TryParse(sFile.Substring(0, 4), out iNumber))
                        if (sFile.Substring(4, 1) == "_") sFile = sFile.Substring(5);
                    string sNew = Path.GetDirectoryName(sFull) + @"\" + iSeq.ToString("D4") + "_" + sFile;
                    if (!string.Equals(Path.GetFullPath(sNew), Path.GetFullPath(sFull), StringComparison.OrdinalIgnoreCase))
                    {
                        if (File.Exists(sNew)) File.Delete(sNew);
                        File.Move(LocalFilesToShow[iSeq], sNew);
                    }
                    LocalFilesToShow[iSeq] = sNew;
                }
            }
            string sEquals = "";
            // Joins the selected tags with the chosen conjunction for the title; for example,
            // "a,b" becomes "a OR b".
            if (SetTags.bOrConjunction) sEquals = SetTags.SelectedTags.Replace(",", " OR ");
            else sEquals = SetTags.SelectedTags.Replace(",", " AND ");
            this.Text = "File " + Path.GetFileName(LocalFilesToShow[iSeq]) + " - " + (iSeq + 1) + " of " + (LocalFilesToShow.GetUpperBound(0) + 1) + " with tag(s) " + sEquals + " - Slideshow";
        }
        /// <summary>
        /// Scans every metadata directory for tags by name. When the matching flags are set,
        /// "Object Name" becomes the caption and "Caption/Abstract" becomes the sub-caption, with
        /// each colon turned into a line break ("Day 1:Beach" becomes two lines). The last match
        /// wins, and on error the ref values stay unchanged.
        /// </summary>
        private void GetIPTCMeta(ref string sMultiLine, ref string sCaption)
        {
            try
            {
                using (FileStream fs = File.OpenRead(LocalFilesToShow[iSeq]))
                {
                    IReadOnlyList<MetadataExtractor.Directory> dirs = ImageMetadataReader.ReadMetadata(fs);

                    foreach (MetadataExtractor.Directory Dir in dirs)
                    {
                        foreach (Tag TagDetail in Dir.Tags)
                        {
                            if (TagDetail.Name == "Object Name") if (Common.GetConfig(Common.sEnv, "rbIPTCTitle") == "True") sCaption = TagDetail.Description;
                            if (TagDetail.Name == "Caption/Abstract") if (Common.GetConfig(Common.sEnv, "rbIPTCDescription") == "True") sMultiLine = TagDetail.Description.Replace(":", Environment.NewLine);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Common.ShowUserError("Error in GetIPTCMeta " + Ex.Message);
            }
        }
#region metadata
        /// <summary>
        /// Uses only the first XMP directory and reads the first entry of the title and description
        /// arrays. Values are assigned only when their flags are set.
        /// </summary>
        private void GetXMPTitleDescription(ref string sMultiLine, ref string sCaption)
        {
            try
            {
                using (FileStream fs = File.OpenRead(LocalFilesToShow[iSeq]))
                {
                    IReadOnlyList<MetadataExtractor.Directory> dirs = ImageMetadataReader.ReadMetadata(fs);
                    // obtain the Xmp specific profile
                    var xmpDirectory = dirs.OfType<XmpDirectory>().FirstOrDefault();

                    if (xmpDirectory != null)
                    {
                        // note special case: "dc:description" used by Exif for the image caption is returned here with path "dc:description[language-code]"
                        // you can obtain this path directly with `prop.Path`
                        if (xmpDirectory.XmpMeta != null) foreach (IXmpPropertyInfo prop in xmpDirectory.XmpMeta.Properties)
                        {
                            if (prop.Path == "dc:title[1]") if (Common.GetConfig(Common.sEnv, "rbXMPTitle") == "True") sCaption = prop.Value;
                            if (prop.Path == "dc:description[1]") if (Common.GetConfig(Common.sEnv, "rbXMPDescription") == "True") sMultiLine = prop.Value;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Common.ShowUserError("Error in GetXMPTitleDescription " + Ex.Message);
            }
        }
        private string GetGooglePhotosDescription()
        {
            try
            {
                // The sidecar file is the full file name plus ".json"; for example, IMG_1.jpg
                // becomes IMG_1.jpg.json.
                var jsonFile = LocalFilesToShow[iSeq] + ".json";
                if (!File.Exists(jsonFile)) return "";
                string sGMeta = File.ReadAllText(jsonFile);
                // The match needs this exact key, colon and single space. The 16 skipped
                // characters are that prefix, so the value runs from there to the next quote.
                int iSt = sGMeta.IndexOf("\"description\": \"");
                if (iSt == -1) return "";
                iSt = iSt + 16;
                int iEnd = sGMeta.IndexOf("\"", iSt);
                if (iEnd == -1) return "";
                if (iSt == iEnd) return "";
                string sMultiLine = sGMeta.Substring(iSt, iEnd - iSt);            //unescape the description string
                // For example, the raw text Sun\nset unescapes to two lines, and the line break is
                // then changed to the platform newline. An empty value or a missing closing quote
                // returns "".
                sMultiLine = Regex.Unescape(sMultiLine);
                //convert linebreaks
                sMultiLine = sMultiLine.Replace("\n", Environment.NewLine);
                return sMultiLine;
            }
            catch (Exception Ex)
            {
                Common.ShowUserError(Ex.Message);
                return "";
            }
        }
        // returns subject tags if MetaType == PicasaMetaTypes.Tags else Description
        private string GetPicasaMeta(PicasaMetaType MetaType = PicasaMetaType.Tags)
        {
            try
            {
                // Tags mode collects every non-empty property whose path contains "dc:subject",
                // one per line with NUL characters removed. The other mode keeps the first
                // description entry. No XMP directory gives "".
                var allTags = "";
                using (FileStream fs = File.OpenRead(LocalFilesToShow[iSeq]))
                {
                    IReadOnlyList<MetadataExtractor.Directory> dirs = ImageMetadataReader.ReadMetadata(fs);
                    var xmpDirectory = dirs.OfType<XmpDirectory>().FirstOrDefault();

                    if (xmpDirectory == null) return "";
                    if (xmpDirectory.XmpMeta != null) foreach (IXmpPropertyInfo prop in xmpDirectory.XmpMeta.Properties)
                    {
                        // Errors on a single property are ignored so the rest of the scan
                        // continues. Debug.Print only writes in debug builds.
                        try
                        {
                            if (prop.Path != null)
                            {
                                Debug.Print(prop.Path + " " + prop.Value);
                                if (MetaType == PicasaMetaType.Tags)
                                {
                                    if (prop.Path.IndexOf("dc:subject") != -1 && prop.Value != "") allTags = allTags + prop.Value.Replace("\0", "") + Environment.NewLine;
                                }
                                else
                                {
                                    if (prop.Path == "dc:description[1]" && prop.Value != "") allTags = prop.Value.Replace("\0", "");        // dc:description is translated as dc:description [xyz] where xyz is first 3 letters of default national language
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return allTags;
            }
            catch (Exception Ex)
            {
                Common.ShowUserError("Error in GetPicasaMeta " + Ex.Message);
                return "";
            }
        }
#endregion
#endregion
    }
}
