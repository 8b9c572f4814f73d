/*
 * Partial class of the PictureView form that handles splitter resizing, loading files by drop or
 * paste, slideshow and manual playback, writing video captions, and starting a new installer.
 * LocalFilesToShow holds the loaded files and iSeq is the index of the one on screen; nearly every
 * handler reads LocalFilesToShow[iSeq] and then calls ShowImage to redraw. tmrSlideShow moves iSeq
 * forward, tmrVideo pauses a playing video just before its end, and tmrVideoCaption draws the
 * caption panel and saves it into the video file. The menu item text Play, Pause and Resume, and
 * the Tag strings "0" and "1" on buttons, record playback state between handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Linq;
using Global;
using NReco.PdfRenderer;
using VistaDB.DDA;
using VistaDB.Provider;
using VistaDB;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {

        #region Splitter


        // mouse up is raised even after a double click, so have flag to lock out splitter movement during double clicks
        private void imgSplit_MouseUp(object sender, MouseEventArgs e)
        {
            // The MouseDown handler saved the press position in iShiftDownY; here the form height
            // changes by how far the mouse moved. The double-click flag only skips the single
            // MouseUp that follows a double click, so the next real drag works again.
            if (bDoubleClick)
            {
                bDoubleClick = false;
                return;
            }
            // The parameter is already a MouseEventArgs, so this cast always succeeds.
            MouseEventArgs mea = (MouseEventArgs)e;
            Point pt = mea.Location;
            Cursor.Current = Cursors.Default;
            // Both Y values are relative to the splitter control, so a press at 10 and a release
            // at -40 give iDiff 50, and the form shrinks by 50 pixels; dragging downward gives a
            // negative iDiff and the form grows.
            int iDiff = iShiftDownY - pt.Y;
            // Leaving the Maximized state makes Windows restore the earlier normal bounds, so
            // width and height are read before the change and applied again afterwards.
            if (mLastState == FormWindowState.Maximized)
            {
                // Preserve width, height and left/top positions
                int iWidth = Width;
                int iHeight = Height;
                WindowState = mLastState = FormWindowState.Normal;
                Height = iHeight - iDiff;
                Width = iWidth;
                // The form was maximised, so it is moved to the screen corner to keep it where it
                // was.
                Left = Top = 0;
            }
            else
            {
                Height = Height - iDiff;
            }
            // Lays out the split panels again for the new height.
            ChangeSplit(false, false);
        }

        private void imgSplit_MouseDown(object sender, MouseEventArgs e)
        {
            Cursor.Current = Cursors.SizeNS;
            MouseEventArgs mea = (MouseEventArgs)e;
            Point pt = mea.Location;
            // Only the Y position is needed, because the splitter moves vertically.
            iShiftDownY = pt.Y;
        }

        private void imgSplit_MouseLeave(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.Default;
        }

        private void imgSplit_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Acts only when the form is within one splitter width of the saved maximised height.
            // For example, with height 1000, iMaximisedHeight 1010 and imgSplit.Width 20, the gap
            // of 10 passes and the height becomes 500; a 300-pixel form would become 200, because
            // 200 is the floor.
            if (Math.Abs(this.Height - iMaximisedHeight) < imgSplit.Width)
            {
                // Set before the resize so that the MouseUp raised after this double click returns
                // without moving the splitter a second time.
                bDoubleClick = true;
                this.Height = Math.Max(this.Height / 2, 200);
                ChangeSplit(false, false);
            }
        }
        
        #endregion


        
        #region CaptionProControls

        
        private void txtTitle_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            Cursor.Current = Cursors.Default;
        }


        private void addMultiLineCaptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=OozITUqF6_c");
        }

        private void captionsOnMultipleFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=DV765K9O0hY");
        }

        
        #endregion

        private void setTitleAndLocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=t4uFhi4O9Mc");
        }
        private void cmdBatch_Click(object sender, EventArgs e)
        {
            // Tag "1" means the button shows Play and no batch is running; any other value means a
            // batch is running and this click stops it.
            if (cmdBatch.Tag.ToString() == "1")
            {
                cmdBatch.Tag = "0";
                cmdBatch.BackgroundImage = Properties.Resources.Pause;
                // Outside SetTags the batch runs straight away inside this call; in SetTags timer1
                // is enabled and the batch starts on its tick.
                if (!Common.IsSetTags()) PlayBatch(); else timer1.Enabled = true;
                // PlayBatch can clear bRunBatch, so the button is checked again afterwards and put
                // back to Play if the batch did not go ahead.
                if (!bRunBatch)
                {
                    // Batch may have been cancelled
                    cmdBatch.Tag = "1";
                    cmdBatch.BackgroundImage = Properties.Resources.Play;
                }
            }
            else
            {
                StopBatch();
            }
        }



        // Slide show
        private void tmrSlideShow_Tick(object sender, EventArgs e)
        {
            // While a captionable video is still playing the tick does nothing, so the slideshow
            // waits for tmrVideo to pause the video near its end before moving on.
            if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                if (axWindowsMediaPlayer1.playState == WMPLib.WMPPlayState.wmppsPlaying) return;
            // When bTimerReset is set, the interval is read again from the stored
            // SlideShowInterval value, which puts back the normal timing.
            if (bTimerReset)
            {
                tmrSlideShow.Interval = Convert.ToInt32(Common.AppNameKey.GetValue("SlideShowInterval"));
                bTimerReset = false;
            }
            // GetUpperBound(0) is the last index, so for five files the index moves 0 to 4 and
            // then wraps to 0 in the else branch.
            if (iSeq < LocalFilesToShow.GetUpperBound(0))
            {
                // With skipping turned on during playback, NextCaptioned moves iSeq itself to the
                // next captioned file and sets -1 when none exists.
                if (startToolStripMenuItem.Checked && skipUncaptionedToolStripMenuItem.Checked)
                {
                    NextCaptioned(ref iSeq);
                    // No captioned file was found, so the slideshow stops, the skip option is
                    // cleared, the menu goes back to Play and the index goes back to the first
                    // file.
                    if (iSeq == -1)
                    {
                        MessageBox.Show("No captioned files or videos loaded");
                        tmrSlideShow.Enabled = false;
                        skipUncaptionedToolStripMenuItem.Checked = false;
                        startToolStripMenuItem.Text = "Play";
                        startToolStripMenuItem.Image = Properties.Resources.Play;
                        startToolStripMenuItem.Checked = false;
                        stopToolStripMenuItem.Enabled = false;
                        iSeq = 0;
                        return;
                    }
                }
                else
                {
                    iSeq += 1;
                }
            }
            else
            {
                iSeq = 0;
            }
            // No edit controls when running a slide show 
            if (startToolStripMenuItem.Checked) gpBox1.Visible = false; else gpBox1.Visible = true;
            // DoEvents lets the new image paint before the menu items change.
            ShowImage();
            Application.DoEvents();
            ChangeMenuItems(false);
        }

        private void cboAspectRatio_MouseHover(object sender, EventArgs e)
        {
        }

        private void cboTag_MouseHover(object sender, EventArgs e)
        {
        }

        // Allow combobox tip longer than the combobox width 
        private void cboTag_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Windows Forms passes index -1 when there is no item to draw.
            if (e.Index == -1)
            {
                // empty item
                // this is the last empty item in all cases
                // simply do nothing
            }
            else
            {
                string sTip = "";
                // The tooltip text comes from TagNames keyed by the item text; an item with no
                // entry gets an empty tip.
                string sTag = cboTag.Items[e.Index].ToString();
                if (TagNames.ContainsKey(sTag))
                {
                    sTip = TagNames[sTag];
                }

                // Use a point from the top of the current listbox item
                Point p = new Point(cboTag.Left + cboTag.Width + 120, splitContainer1.Panel2.Top + menuStrip1.Height + cboTag.Top);

                // The tip is shown only for the highlighted item, 120 pixels to the right of the
                // combo box, so it can be wider than the list. It is placed in form coordinates
                // built from the panel top, the menu height and the combo top.
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    cboTagToolTip.Show(sTip, this, p);
                }
                // The background and the text are drawn by hand, because this handler replaces the
                // default drawing of the item.
                e.DrawBackground();
                e.Graphics.DrawString(sTag, e.Font, Brushes.Black, new Point(e.Bounds.X, e.Bounds.Y));
            }
        }

        //  Exit so hide tip
        private void cboTag_Leave(object sender, EventArgs e)
        {
            cboTagToolTip.Hide(cboTag);
        }

        private void cboTag_MouseLeave(object sender, EventArgs e)
        {
            cboTagToolTip.Hide(cboTag);
        }

        private void cmdEdit_EnabledChanged(object sender, EventArgs e)
        {
        }

        private void hScrollBar1_VisibleChanged(object sender, EventArgs e)
        {

        }

        private void splitContainer1_DragEnter(object sender, DragEventArgs e)
        {
            // Only file-system drops are accepted; the Copy effect is what allows DragDrop to
            // fire.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        private void splitContainer1_DragDrop(object sender, DragEventArgs e)
        {
            // FileDrop data is an array of full paths, which may be files, folders or a mix.
            string[] items = (string[])e.Data.GetData(DataFormats.FileDrop);
            List<string> list = items.ToList<string>();
            // An empty drop returns here before any of the loaded state is touched.
            if (!list.Any()) return;

            // Counts how many of the dropped paths are folders; there are three cases: more than
            // one folder, one folder alone, or files only.
            int iFolder = 0;
            foreach (string item in items)
            {
                if (Directory.Exists(item)) iFolder += 1;
            }
            if (iFolder > 1)
            {
                MessageBox.Show("Only 1 folder can be included in dropped items.");
            }
            else
            {
                // One folder is allowed only when nothing else was dropped with it; that folder is
                // then loaded through LoadFromFolder.
                if (iFolder == 1)
                {
                    if (list.Count() != 1)
                        // Possibly we could load and append folders and files as long as there was only folder
                    {
                        MessageBox.Show("Mixture of files and folder cannot be loaded");
                        return;
                    }
                    LoadFromFolder(list[0]);
                }
                if (iFolder == 0)
                {
                    // A drop of files only replaces the whole loaded list rather than adding to
                    // it.
                    if (list.Count == 1)
                    {
                        Array.Resize(ref LocalFilesToShow, 1);
                        LocalFilesToShow[0] = list[0];
                    }
                    else
                    {
                        // The array grows by one for each path, so three files give lengths 1, 2
                        // and 3 and fill indexes 0 to 2.
                        int i = 1;
                        foreach (string li in list)
                        {
                            Array.Resize(ref LocalFilesToShow, i);
                            LocalFilesToShow[i - 1] = li;
                            i++;
                        }
                        // Remove any empty array elements
                        LocalFilesToShow = LocalFilesToShow.Where(w => w != null).ToArray();
                    }
                    // Arrays are reference types, so both fields now point at the same array.
                    LocalFilesToShowLoaded = LocalFilesToShow;
                    metaDataToolStripMenuItem.Enabled = true;
                    // The first dropped file is saved as LastCaptionDoc, and display starts from
                    // that file.
                    Common.AppNameKey.SetValue("LastCaptionDoc", LocalFilesToShow[0]);
                    iSeq = 0;
                    SetFileInDropbox();
                    ShowImage();
                }
            }
        }

        private void rbMultiText_CheckedChanged(object sender, EventArgs e)
        {
            // The checked state is stored as the text "True" or "False", which StopSlideshow
            // compares against when it decides whether to enable the batch button.
            Common.SetConfig(Common.sEnv, "rbMultiText", rbMultiText.Checked.ToString());
            if (rbMultiText.Checked)
            {
                txtMultiLine.ReadOnly = false;
                cmdBatch_Change(true);
            }
            else
            {
                // With multi-line text turned off, the box is made read-only and shows which image
                // caption file is in use, when one is set.
                if (ImageCaptionFile != "")
                    txtMultiLine.Text = "Image Caption from " + ImageCaptionFile;
                txtMultiLine.ReadOnly = true;
                cmdBatch_Change(false);
            }
        }

        private void cmdMultiImage_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so ImageCaptionFile is read below only after it has closed.
            using (Form fpic = new ImageCaption())
                fpic.ShowDialog(this);
            // Set text box again in case user escaped from form
            if (ImageCaptionFile != "")
              txtMultiLine.Text = "Image Caption from " + ImageCaptionFile;
            // The box always becomes read-only here, even when no caption file was chosen.
            txtMultiLine.ReadOnly = true;
        }
        private void cmdShowInputInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Adding-an-Image-Sub-Caption.html");
        }

        private void tmrLoad_Tick(object sender, EventArgs e)
        {
            // Turned off first, so this timer runs its code only once.
            tmrLoad.Enabled = false;
            // If FormWidth has been saved it means that size changed   
            if (Common.AppNameKey.GetValue("FormWidth") != null)
            {
                // A stored FormWidth means a saved size exists, and only then are the DPI values
                // recorded into dpiXLoad and dpiYLoad.
                GetDpi(ref dpiXLoad, ref dpiYLoad);
            }


        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog sets bPasteDropCancelled, which decides below whether to show the new
            // files or clear the list.
            using (PasteDragDrop pc = new PasteDragDrop(false))
                pc.ShowDialog();
            if (!bPasteDropCancelled)
                ShowImage();
            else
            {
                if (LocalFilesToShow != null)
                {
                    // Array.Clear sets the entries to null but keeps the array length.
                    Array.Clear(LocalFilesToShow, 0, LocalFilesToShow.Length);
                    Array.Clear(LocalFilesToShowLoaded, 0, LocalFilesToShow.Length);
                }
            }
        }

        private void dropToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (PasteDragDrop pc = new PasteDragDrop(false))
            {
                pc.Owner = this;
                pc.StartPosition = FormStartPosition.CenterParent;
                pc.ShowDialog();
            }
        }

        private void tmrPaste_Tick(object sender, EventArgs e)
        {
            // Runs once: it shows the current image and then turns itself off.
            ShowImage();
            tmrPaste.Enabled = false;
        }

        private void reorderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (PasteDragDrop pc = new PasteDragDrop(true))
                pc.ShowDialog();
            if (!bPasteDropCancelled)
            {
                // The scroll bar goes back to the start because the order of files has changed.
                hScrollBar1.Value = 0;
                ShowImage();
            }
            else
            {
            }
        }

        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The false argument is passed straight to CopyFiles.
            CopyFiles(false);
        }

        private void infoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Files.html");
        }

        private void infoToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Folders.html");
        }

        private void infoToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Drag_Drop___Paste_-Append-and-Re-order.html");
        }

        private void infoToolStripMenuItem3_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Re-Ordering-and-Appending.html");
        }
        private void panVideoCaption_Paint(object sender, PaintEventArgs e)
        {
            // The caption is drawn again on every repaint, so it survives being covered or
            // resized.
            WriteVideoCaption();
        }

        private void tmrVideoCaption_Tick(object sender, EventArgs e)
        {
            // Draws the caption panel, saves the title and multi-line text into the current video,
            // and adds one to the caption count; the timer is turned off only after all three
            // succeed.
            try
            {
                ShowVideoCaption();
               WriteVideoMetadata(LocalFilesToShow[iSeq], txtTitle.Text, txtMultiLine.Text);
                IncrementCaptionCount(1);
                tmrVideoCaption.Enabled = false;
            }
            catch (Exception ex)
            {
                Common.LogError("tmrVideoCaption Error", ex);
            }
        }

        private void ShowVideoCaption()
        {
            // The caption strip height is the sum of the title and caption percentages, counting
            // only the parts that have text.
            double dWays = 0.0;
            if (txtTitle.Text != "") dWays = dWays + Convert.ToDouble(cboTitleProportion.Text);
            if (txtMultiLine.Text != "") dWays = dWays + Convert.ToDouble(cboCaptionProportion.Text);
            // For example, with gpBox2 480 pixels high, a title percentage of 10 and a caption
            // percentage of 20, the result is (480 - 80) * 30 / 100 = 120 pixels.
            int iHeight = Convert.ToInt32((gpBox2.Height - 80) * dWays / 100d);
            // The player loses the strip height, 360 pixels in that example, and the caption panel
            // is placed directly below it at the same left edge and width.
            axWindowsMediaPlayer1.Height = gpBox2.Height - iHeight;
            panVideoCaption.Visible = true;
            panVideoCaption.Left = axWindowsMediaPlayer1.Left;
            panVideoCaption.Width = axWindowsMediaPlayer1.Width;
            panVideoCaption.Top = axWindowsMediaPlayer1.Height + axWindowsMediaPlayer1.Top;
            panVideoCaption.Height = iHeight;
            // The panel is cleared to white before the title and caption are drawn on it.
            using (Graphics g = panVideoCaption.CreateGraphics())
                g.Clear(Color.White);

            if (!Common.IsObjNullOrEmpty(txtTitle.Text))
            {
                string sTitle = txtTitle.Text;
                sTitle = sTitle.Replace("/r/n", " ");
                sTitle = sTitle.Replace(Environment.NewLine, " ");
                this.SetVideoTitle(sTitle, gpBox2.Height - 80, Convert.ToDouble(cboTitleProportion.Text) / 100d);
            }
            if (!Common.IsObjNullOrEmpty(txtMultiLine.Text))
            {
                // A trailing newline is added when missing, so the split below always ends with an
                // empty element that counts as a line.
                if (!txtMultiLine.Text.EndsWith(Environment.NewLine)) txtMultiLine.Text = txtMultiLine.Text + Environment.NewLine;
                string[] sTemp = txtMultiLine.Text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                // For "a" then "b" the text becomes "a", newline, "b", newline, which splits into
                // three parts, so iLines is 3.
                int iLines = sTemp.GetUpperBound(0) + 1;
                string sMline = string.Join(Environment.NewLine, sTemp);
                double dProportion = Convert.ToDouble(cboCaptionProportion.Text) / 100d;
                // The font size shares the caption percentage of the player height across the
                // lines; a 360-pixel player at 20 percent with 3 lines gives 360 * 0.2 / 3 = 24.
                float fSize = Convert.ToInt32(axWindowsMediaPlayer1.Height * dProportion / iLines);
                using (Font flFull = SetFont(fSize))
                using (Font flFont = SetFont(flFull.SizeInPoints / 2f)) // Fonts are written half size on the pdf 
                {
                // bTitle tells the caption drawing whether a title is also present; it stays true
                // only when the title text is empty.
                bool bTitle = true;
                if (!Common.IsObjNullOrEmpty(txtTitle.Text)) bTitle = false;
                SetVideoMultiLineCaption(sMline, gpBox2.Height - 80, flFont, dProportion, bTitle);
                }
            }
        }

        // Escape a value placed inside double quotes on a process command line
        private static string EscapeQuotedArg(string sValue)
        {
            // Doubles any backslashes that come right before a double quote, then escapes the
            // quote, following the Windows rules for quoted command-line arguments. For example,
            // a"b becomes a\"b, and a\"b becomes a\\\"b.
            sValue = Regex.Replace(sValue, "(\\\\*)\"", "$1$1\\\"");
            // Trailing backslashes are doubled so they do not escape the closing quote added by
            // the caller; ab\ becomes ab\\.
            return Regex.Replace(sValue, "(\\\\+)$", "$1$1");
        }

        // Using ffmpeg to write metadata worked but messed up the source video
        // We need to work on a a copy of the video as we cannot edit the source in place
        // Copy the video to the temp folder, add the metadata, delete the original and move the temp copy to the original
        private void WriteVideoMetadata(string sSourceFile, string sCaption, string sSubCaption, bool bClear = false)
        {
            // Rebuilds the video through ffmpeg into the temp folder with title and album tags,
            // replaces the target file with the result, reloads the player and puts back the
            // original last-write time. Errors are logged with the ffmpeg arguments rather than
            // thrown.
            bool bLogErrors = true;
            // Without bClear, two empty captions mean there is nothing to write.
            if ((!bClear && Common.IsObjNullOrEmpty(sCaption) && Common.IsObjNullOrEmpty(sSubCaption))) return; // To Celar, only call if there is an existing caption

            // The temp copy keeps the source file name, so a leftover copy from an earlier run is
            // deleted first.
            string sTargetTempFile = Common.GetTempPath() + Path.GetFileName(sSourceFile);
            string sArgs = "";
            string sPdfToolTempFile = "";
            try
            {
                // Both captions are turned into non-null strings; each line break in the
                // sub-caption is replaced with the literal marker, so "a", newline, "b" is stored
                // as aX!X!X!b inside the album tag.
                if (Common.IsObjNullOrEmpty(sCaption)) sCaption = ""; // This is the overall video caption, we would prefer this not to be used
                if (Common.IsObjNullOrEmpty(sSubCaption)) sSubCaption = "";
                else sSubCaption = sSubCaption.Replace("\r\n", "\n").Replace("\n", "X!X!X!");
                // Remove existing temp file if any
                if (File.Exists(sTargetTempFile)) File.Delete(sTargetTempFile);
                Cursor.Current = Cursors.WaitCursor;
                string sExeFolder = GetExeFolder();
                // ffmpeg.exe is looked for in a SetTags or CaptionPro folder under the exe folder,
                // and a missing ffmpeg or missing source file raises an error that the catch below
                // logs.
                if (Common.IsSetTags()) sExeFolder = sExeFolder + "\\SetTags\\";
                else  sExeFolder = sExeFolder + "\\CaptionPro\\";

                string sFFMpeg = sExeFolder + "ffmpeg.exe";
                 if (!File.Exists(sFFMpeg)) throw new ArgumentException("ffmpeg.exe not found at " + sFFMpeg);
                if (!File.Exists(sSourceFile)) throw new ArgumentException("Video file " + sSourceFile + " not found.");


                Process ffmpegProcess = new Process();
                ffmpegProcess.StartInfo = new ProcessStartInfo(sFFMpeg);
                ffmpegProcess.StartInfo.Verb = "open";
                // -codec copy copies the streams without re-encoding, and the two -metadata
                // options set the title and album tags; each value is escaped for use inside
                // quotes.
                sArgs = "-i \"" + sSourceFile + "\" -codec copy -metadata title=\"" + EscapeQuotedArg(sCaption) + "\" -metadata album=\"" + EscapeQuotedArg(sSubCaption) + "\" \"" + sTargetTempFile + "\"";
                ffmpegProcess.StartInfo.Arguments = sArgs;
                ffmpegProcess.StartInfo.UseShellExecute = false;
                ffmpegProcess.StartInfo.CreateNoWindow = true;
                ffmpegProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; // No window
                // The process starts with no window and no shell; only its exit is waited on, and
                // its exit code is not checked.
                ffmpegProcess.Start();
                // This waits on the ffmpeg process started here before the temp file is used.
                ffmpegProcess.WaitForExit();
                ffmpegProcess.Dispose();

                if (sPdfToolTempFile != "")
                {
                    Cursor.Current = Cursors.Default;
                    Common.KillProc("ffmpeg");
                }
                else
                {
                    // A missing temp file after ffmpeg exits counts as failure, and the original
                    // file is left untouched.
                    if (!File.Exists(sTargetTempFile))
                    {
                        Common.ShowUserMessage("Error writing video metadata to " + sTargetTempFile);
                        return;
                    }
                    // Save the write time and/or create time from the original file 
                    DateTime dLastWrite = File.GetLastWriteTime(sSourceFile); // Last time the file was changed
                    // By default the target is the source itself; a configured output folder or a
                    // next free file name can replace it.
                    string sTargetFile = sSourceFile;
                    // OK we have done the metadata in the temp folder, now delete the original and move the temp file to the original
                    if (Common.GetConfig(Common.sEnv, "rbOtherFolder", false) == "True")
                    {
                        // With the other-folder option on, the file keeps its name and goes into
                        // the configured folder.
                        string sOutFolder = Common.GetConfig(Common.sEnv, "txtOtherFolder", false);
                        if (!Directory.Exists(sOutFolder)) Common.ShowUserError("Output folder " + sOutFolder + " not found");
                        sTargetFile = sOutFolder + "\\" + Path.GetFileName(sSourceFile);
                    }
                    else
                    {
                        // When overwriting is off, getNextFileName chooses the target name instead
                        // of the source path.
                        if (Common.GetConfig(Common.sEnv, "chkOverwrite", false) == "False")
                            sTargetFile = Common.getNextFileName(sTargetFile);
                    }

                    // Delete the original file , we need to clear axWindowsMediaPlayer1 if the original is the active file so that the file can be dleeted
                    axWindowsMediaPlayer1.currentPlaylist.clear();
                    // Clearing the playlist and URL releases the player's hold on the file so it
                    // can be deleted; File.Delete does nothing if the target does not exist.
                    axWindowsMediaPlayer1.URL = null;
                    File.Delete(sTargetFile);
                    // Move the temp file to the target location
                    File.Move(sTargetTempFile, sTargetFile);
                   
                    // Windows Media Player was already loaded, so inform it of the new file
                    LocalFilesToShow[iSeq] = sTargetFile;
                    // The updated path is stored at iSeq and loaded into a fresh playlist, and
                    // playback starts again from the new file.
                    axWindowsMediaPlayer1.currentPlaylist = axWindowsMediaPlayer1.newPlaylist("aa", "");
                    axWindowsMediaPlayer1.currentPlaylist.clear();
                    axWindowsMediaPlayer1.currentPlaylist.appendItem(axWindowsMediaPlayer1.newMedia(sTargetFile));
                    axWindowsMediaPlayer1.Ctlcontrols.play();

                    // The caption display is refreshed for the rewritten file.
                    ShowCaption();
                    // Restore the write time, we also include file created time but this seems to revert to the write time after saving
                    Thread.Sleep(200);
                    // The wait gives the moved file a moment before its write time is set back; a
                    // failure there is ignored so it cannot undo the successful save.
                    try { File.SetLastWriteTime(sTargetFile, dLastWrite); } catch { }


                }
            }
            catch (Exception ex)
            {
                // bLogErrors is always true here, and the log entry includes the ffmpeg arguments
                // along with the file name and folder.
                Common.LogError("WriteVideoMetadata - Error Writing metadata", ex, " Args =  " + sArgs, "Error", bLogErrors, -1, Path.GetFileName(sSourceFile), Path.GetDirectoryName(sSourceFile));
                Cursor.Current = Cursors.Default;
                // Any ffmpeg processes still running are killed and the caption timer is stopped,
                // so a failed save is not tried again on the next tick.
                Common.KillProc("ffmpeg");
                tmrVideoCaption.Enabled = false;
            }
        }

        private void slideshowToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The player's controls are shown or hidden to match the show-controls option every
            // time this handler runs.
            if (!showVideoControlsToolStripMenuItem.Checked) axWindowsMediaPlayer1.uiMode = "None";
            else axWindowsMediaPlayer1.uiMode = "Full";
            // The menu text acts as a three-state switch: Play starts playback, Pause pauses it,
            // and Resume carries on. Only the Play path falls through to the setup after the if.
            if (startToolStripMenuItem.Text == "Play")
            {
                // We need to start
                stopToolStripMenuItem.Enabled = true;
                startToolStripMenuItem.Text = "Pause";
                startToolStripMenuItem.Image = Properties.Resources.Pause;
                startToolStripMenuItem.Checked = true;
                // Start video
                if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                {
                    axWindowsMediaPlayer1.Ctlcontrols.play();
                    tmrVideo.Enabled = true;
                }
                // In manual mode the slideshow timer stays off and only the current video plays.
                if (!manualToolStripMenuItem1.Checked) tmrSlideShow.Enabled = true;
            }
            else
            {
                if (startToolStripMenuItem.Text == "Pause")
                {
                    // Pausing stops the slideshow timer and pauses a video, and the next click
                    // reads Resume.
                    startToolStripMenuItem.Text = "Resume";
                    startToolStripMenuItem.Image = Properties.Resources.Play;
                    if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq])) axWindowsMediaPlayer1.Ctlcontrols.pause();
                    tmrSlideShow.Enabled = false;
                    return;
                }
                else if (startToolStripMenuItem.Text == "Resume")
                {
                    startToolStripMenuItem.Text = "Resume";
                    startToolStripMenuItem.Text = "Pause";
                    startToolStripMenuItem.Image = Properties.Resources.Pause;
                    // Resuming restarts a paused video together with its end-watching timer.
                    if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                    {
                        axWindowsMediaPlayer1.Ctlcontrols.play();
                        tmrVideo.Enabled = true;
                    }
                    if (!manualToolStripMenuItem1.Checked) tmrSlideShow.Enabled = true;
                    return;
                }
            }

            // First start only: the edit controls are hidden, the slideshow button changes to
            // Pause, and the interval is loaded again from the stored setting.
            stopToolStripMenuItem.Enabled = true;
            cmdHideControls.Tag = "1";
            ChangeSplit(true, true);
            cmdSlideShow.Tag = "0";
            cmdSlideShow.BackgroundImage = Properties.Resources.Pause;
            tmrSlideShow.Interval = Convert.ToInt32(Common.AppNameKey.GetValue("SlideShowInterval"));
            if (!manualToolStripMenuItem1.Checked) tmrSlideShow.Enabled = true;
            // Each top-level menu item is treated as a drop-down item so that any open menu closes
            // when the slideshow starts.
            for (int i = 0; i < menuStrip1.Items.Count; i++)
            {
                ((ToolStripDropDownItem)menuStrip1.Items[i]).HideDropDown();
            }
        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The start item is reset to Play first, so the next click begins a new run.
            startToolStripMenuItem.Checked = false;
            startToolStripMenuItem.Text = "Play";
            startToolStripMenuItem.Image = Properties.Resources.Play;
            // In manual mode only the video is stopped and the layout stays as it is; otherwise
            // the whole slideshow is closed down.
            if (manualToolStripMenuItem1.Checked)
            {
                if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq])) axWindowsMediaPlayer1.Ctlcontrols.stop();
            }
            else
            {
                StopSlideshow();
            }
        }

        private void StopSlideshow()
        {
            // Reverses what starting a slideshow did: the layout and controls come back, the
            // slideshow button shows its icon again, and the timer stops.
            axWindowsMediaPlayer1.Ctlcontrols.stop();
            cmdHideControls.Tag = "0";
            ChangeSplit(true);
            cmdSlideShow.Tag = "1";
            cmdSlideShow.BackgroundImage = Properties.Resources.Slideshow;
            tmrSlideShow.Enabled = false;
            // The batch button is enabled again only when the stored multi-line setting reads
            // "True".
            if (Common.GetConfig(Common.sEnv, "rbMultiText", false) == "True")
                cmdBatch.Enabled = true;
            // Controls return as far as the license allows, and then the general control and menu
            // states are applied.
            EnableControlsFromLicense(true);
            ChangeControls(true);
            ChangeMenuItems(true);
            stopToolStripMenuItem.Enabled = false;
        }

        private void intervalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SetSlideshowInterval sIntervalForm = new SetSlideshowInterval())
                sIntervalForm.ShowDialog();
        }

        private void infoToolStripMenuItem4_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Slideshows.html");
        }


        private void SetStartToolStrip()
        {
            // This runs only in manual mode; a video starts playing at once with the end-watching
            // timer on, while any other file leaves the player stopped and the menu showing Play.
            if (!manualToolStripMenuItem1.Checked) return;
            if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
            {
                startToolStripMenuItem.Text = "Pause";
                startToolStripMenuItem.Image = Properties.Resources.Pause;
                axWindowsMediaPlayer1.Ctlcontrols.play();
                tmrVideo.Enabled = true;
            }
            else
            {
                startToolStripMenuItem.Text = "Play";
                startToolStripMenuItem.Image = Properties.Resources.Play;
                axWindowsMediaPlayer1.Ctlcontrols.stop();
            }
        }

        private void manualToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The slideshow timer is always stopped, because manual mode moves through files by
            // hand.
            if (!showVideoControlsToolStripMenuItem.Checked) axWindowsMediaPlayer1.uiMode = "None";
            else axWindowsMediaPlayer1.uiMode = "Full";
            tmrSlideShow.Enabled = false;
            if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
            {
                startToolStripMenuItem.Text = "Pause";
                startToolStripMenuItem.Image = Properties.Resources.Pause;
                // The video goes back to the start before it plays.
                axWindowsMediaPlayer1.Ctlcontrols.currentPosition = 0;
                axWindowsMediaPlayer1.Ctlcontrols.play();
                tmrVideo.Enabled = true;

            }
            else
            {
                startToolStripMenuItem.Text = "Play";
                startToolStripMenuItem.Image = Properties.Resources.Play;
                axWindowsMediaPlayer1.Ctlcontrols.stop();
            }

            // Manual mode hides the edit group and uses the playback layout; turning manual mode
            // off puts both back and resets the menu to Play.
            if (manualToolStripMenuItem1.Checked)
            {
                ChangeSplit(true, true);
                gpBox1.Visible = false;
            }
            else
            {
                startToolStripMenuItem.Text = "Play";
                startToolStripMenuItem.Image = Properties.Resources.Play;
                stopToolStripMenuItem.Enabled = false;
                ChangeSplit(true);
                gpBox1.Visible = true;
                manualToolStripMenuItem1.Image = null;
            }
        }

        private void showVideoControlsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Applies the option to the player now and stores it as "True" or "False" under
            // chkShowVideoControls.
            if (showVideoControlsToolStripMenuItem.Checked) axWindowsMediaPlayer1.uiMode = "Full";
            else axWindowsMediaPlayer1.uiMode = "None";
            Common.SetConfig(Common.sEnv, "chkShowVideoControls", showVideoControlsToolStripMenuItem.Checked.ToString());
        }

        private void axWindowsMediaPlayer1_Enter(object sender, EventArgs e)
        {

        }

        private void beginningToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Turning a running timer off and on starts its interval again, so the first file gets
            // a full interval.
            iSeq = 0;
            if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq])) axWindowsMediaPlayer1.Ctlcontrols.currentPosition = 0;
            if (tmrSlideShow.Enabled)
            {
                tmrSlideShow.Enabled = false;
                tmrSlideShow.Enabled = true;
            }
            ShowImage();
        }

        private void endToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // GetUpperBound(0) is the last index, 4 for five files.
            iSeq = LocalFilesToShow.GetUpperBound(0);
            if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq])) axWindowsMediaPlayer1.Ctlcontrols.currentPosition = 0;
            if (tmrSlideShow.Enabled)
            {
                tmrSlideShow.Enabled = false;
                tmrSlideShow.Enabled = true;
            }
            ShowImage();
        }

        private void tmrVideo_Tick(object sender, EventArgs e)
        {
            try
            {
                // With no media loaded there is nothing to watch, so the timer turns itself off.
                if (axWindowsMediaPlayer1.currentMedia != null)
                {
                    // Remaining time is worked out in milliseconds; with a 30 s video at 29.5 s
                    // and VideoPauseInterval 1000, the 500 ms left is below the limit, so the
                    // video pauses. A position of 0 is skipped so a video that has not started yet
                    // is not paused.
                    if (((axWindowsMediaPlayer1.currentMedia.duration - axWindowsMediaPlayer1.Ctlcontrols.currentPosition) * 1000d) < Convert.ToInt32(Common.AppNameKey.GetValue("VideoPauseInterval")) &&
                     axWindowsMediaPlayer1.Ctlcontrols.currentPosition != 0)
                    {
                        // Once paused, the video is no longer playing, so the next tmrSlideShow
                        // tick moves on to the next file.
                        axWindowsMediaPlayer1.Ctlcontrols.pause();
                        tmrVideo.Enabled = false;
                    }
                }
                else
                    tmrVideo.Enabled = false;
            }
            catch (Exception x)
            {
                Common.ShowUserError(x.Message);
                tmrVideo.Enabled = false;
            }
        }

        private static void InstallNewVersion(string sInstaller)
        {

            // Run a batch job that shuts down the running program and starts the installer of the new version

            // Batch file is called Reinstall.bat and resides in the application data folder
            // it contains 2 lines: one to shut down SetTags and one to start the installer

            try
            {
                string[] batchfileargs = new string[1];
                string SpecialFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string appFolder = "";
                // appFolder is set again below to a CaptionPro or SetTags folder under the
                // application data folder.
                appFolder = SpecialFolder + "\\" + Common.CallingProgram;

                if (!Common.IsSetTags()) appFolder = SpecialFolder + "\\CaptionPro";
                else appFolder = SpecialFolder + "\\SetTags";

                // Any earlier Reinstall.bat is deleted and the file written again each time.
                string file = appFolder + "\\Reinstall.bat";
                if (File.Exists(file)) File.Delete(file);
                // The first line force-closes SetTags.exe and the second starts the installer; the
                // empty quotes are the window title that start expects before a quoted path.
                batchfileargs = new string[] {
                                    "taskkill /F /im SetTags.exe",
                                    "start \"\" \""+sInstaller+"\"",
                                };
                File.WriteAllLines(file, batchfileargs);

                Process procNew = new Process();

                procNew.StartInfo.FileName = file;
                procNew.StartInfo.WorkingDirectory = appFolder;
                // The batch runs as a separate process, so it can close this program and still go
                // on to start the installer.
                procNew.Start();
            }
            catch (Exception ex)
            {
                Common.ShowUserMessage(ex.Message);
            }
        }

        private void checkForUpdateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // All update checking is done in CheckForUpdates.
            CheckForUpdates();
        }
    }
}
