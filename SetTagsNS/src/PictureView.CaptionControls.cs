/*
 * Handles the picture viewer form's menu, button, timer, combo-box and key events: it opens the
 * license, help, options, search and metadata dialogs, copies files to a chosen folder, reorders
 * the loaded files by modified date, converts aspect-ratio text to a number and resizes bitmaps.
 * Most handlers share form state: LocalFilesToShow holds the loaded file paths and iSeq indexes
 * the one on screen, so any handler that reads LocalFilesToShow[iSeq] needs a file loaded. Several
 * dialogs report back through static Common flags (bOptionsSet, bCaptionFormOpened,
 * bMultiLineCaption, bAutoCaptionFinished), which timers poll, clear and act on. Settings persist
 * through Common.GetConfig and SetConfig, keyed by Common.sEnv and a control name.
 */
using Global;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using NReco.PdfRenderer;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using static Global.Common;
using System.Linq;
using HtmlAgilityPack;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        #region Menus and Help

        /// <summary>
        /// The license form is read after ShowDialog returns, which works because it is not
        /// disposed here. Its status is fetched by control name, so that form must contain a
        /// control named lblStatus or the lookup yields null.
        /// </summary>
        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Show license form    
            Form l = new LicenseEntry.License(false);
            l.ShowDialog();

            lblStatus.Text = l.Controls["lblStatus"].Text;
            // Controls are enabled only when the status text contains "License OK" in exactly that
            // case, anywhere in the string; any other text disables them.
            if (lblStatus.Text.IndexOf("License OK") == -1)
            {
                EnableControlsFromLicense(false);
            }
            else
            {
                EnableControlsFromLicense(true);
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shown modelessly, so the viewer stays usable while the about box is open.
            AboutBoxCaptionPro s = new AboutBoxCaptionPro();
            s.Show();
        }

        private void supportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (Support s = new Support())
                s.ShowDialog();
        }

        private void errorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Modeless like the about box, so errors can be viewed alongside the main form.
            ViewErrors er = new ViewErrors();
            er.Show();
        }
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The timer is started before the dialog opens. WinForms timers still tick inside the
            // modal loop, so tmrOptions_Tick can apply font settings as soon as the options form
            // sets Common.bOptionsSet.
            tmrOptions.Enabled = true;
            Cursor.Current = Cursors.WaitCursor;
            // The Tag of the large/small button is passed as an int. A null Tag converts to 0,
            // while non-numeric text would throw.
            using (Options o = new Options(Convert.ToInt32(this.cmdLargeSmall.Tag)))
                o.ShowDialog();
            // after return process controls
            if (Common.GetConfig(Common.sEnv, "chkShowVideoControls", false) == "True")
                this.axWindowsMediaPlayer1.uiMode = "Full";
            else
                this.axWindowsMediaPlayer1.uiMode = "None";
        }

        private void cmdSetDateInfo_Click(object sender, EventArgs e)
        {
            ShowHelpTopic(this, @"Changing-Order-of-Display-by-Changing-Modified-Date.html");
        }

        private void cmdTranslator_Click(object sender, EventArgs e)
        {
            // Process.Start on a URL opens it in the default browser through the shell.
            Process.Start("https://translate.google.com/");
        }

        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "");
        }

        private void fAQToolStripMenuItem_Click(object sender, EventArgs e)
       {

            // The FAQ path is built under the user's roaming application-data folder, and
            // IsSetTags chooses which subfolder and file name are used.
            string f = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            if (Common.IsSetTags())
                f += "\\SetTags\\SetTags FAQs.pdf";
            else
                f += "\\CaptionPro\\Caption Pro FAQs.pdf";

            // A missing file is reported by message instead of letting Process.Start throw; an
            // existing PDF opens in whatever application is associated with it.
            if (!File.Exists(f))
            {
                MessageBox.Show("FAQ file " + f + " not found");

            }
            else
                Process.Start(f);
        }

        private void googlePhotosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://photos.google.com");
        }

        private void cmdSetModified_Click(object sender, EventArgs e)
        {
            // Outside IsSetTags mode the SetModified dialog handles date changes; in IsSetTags
            // mode the code below reorders in place.
            if (!Common.IsSetTags()) // Display order changes are only for SetTags
            {
                using (Form f = new SetModified())
                    f.ShowDialog();
            }
            else
            {
                // Reset display order to Modified Date near image being displayed.
                // But if have changed (e.g., from captioning), then use that
                List<string> reorder = new List<string>();
                var s = new List<FileDateTime>();

                int iChanged = 0; 
                int n = 0;
                
                // Set modified date from EXIF for each file
                foreach (string f in LocalFilesToShow)
                {
                    n++;
                    // First pass: each file's modified date is set from its EXIF data, and only
                    // files for which SetModDateFromExif returns true are counted as changed.
                    if (SetTags.SetModDateFromExif(f)) 
                        iChanged++;
                } // End of foreach name

                // Reordering is offered only when at least one date changed, because otherwise the
                // sort would reproduce the current order.
                if (iChanged != 0)
                {
                    if (MessageBox.Show(iChanged + " of " + n + " files have had Modified date changed. Redisplay images in new order?"
                                                , "Display in new order", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Sort from Modified Date
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                        // The second pass reads the last-write time of every file, not just the
                        // changed ones, so files whose dates were untouched keep their existing
                        // date in the sort.
                        foreach (string f in LocalFilesToShow)
                        {
                            DateTime d = File.GetLastWriteTime(f);
                            s.Add(new FileDateTime(f, d));
                        }

                        // OrderBy is a stable sort, so files with equal dates keep their current
                        // relative order. For example, files with times t3, t1, t2 come out as t1,
                        // t2, t3.
                        List<FileDateTime> myList = s.OrderBy(x => x.DateData).ToList();
                        reorder.Clear();
                        foreach (FileDateTime fdt in myList)
                        {
                            reorder.Add(fdt.StringData);
                        }

                        // After reordering, the old iSeq would point to a different file, so
                        // display restarts at the first (oldest) file.
                        LocalFilesToShow = reorder.ToArray();
                        iSeq = 0;
                        ShowImage(false);
                        Cursor.Current = Cursors.Default;
                    } // End of dialog box acceptance
                }
                else
                    MessageBox.Show("No file modified dates changed");
            } // End of if set tags
        } // End of Modified Date handling

        /// <summary>
        /// Reads one shell property of a file by its column header text, using late-bound Shell32
        /// COM calls. The default header is "Title".
        /// </summary>
        private string GetShellMetaData(string strFileName, string sMetaDataName = "Title")
        {
            List<string> arrHeaders = new List<string>();

            string dir = Path.GetDirectoryName(strFileName);
            string file = Path.GetFileName(strFileName);

            dynamic shell = new Shell32.Shell();
            dynamic directory = shell.NameSpace(dir);
            dynamic folderitem = directory.ParseName(file);

            // Get list of all metadata headers
            for (int i = 0; i < 32767; i++)
            {
                string header = directory.GetDetailsOf(null, i);
                if (String.IsNullOrEmpty(header)) { break; }
                arrHeaders.Add(header);
            }

            // Then return one of them as a string of metadata
            for (int i = 0; i < arrHeaders.Count; i++)
            {
                string key = arrHeaders[i];
                string value = directory.GetDetailsOf(folderitem, i);
                if (key == sMetaDataName) return Common.NullToEmpty(value);
            }

            // An unmatched header name yields "", the same as a property that is present but
            // empty.
            return ""; // Return nothing if no value
        }

        private void metaDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Guards against opening the metadata dialog with nothing loaded.
            if (!ArrayNotNullorEmpty(LocalFilesToShow))
            {
                MessageBox.Show("No file loaded for which to show metadata.");
                return;
            }

            using (MetaData m = new MetaData())
                m.ShowDialog();
        }
        #endregion

        #region Event handling
        private void rbRemove_Click(object sender, EventArgs e)
        {
            // Acts only when the radio button ends up checked, and always on the file currently
            // shown.
            if (this.rbRemove.Checked)
                SetRemoveTags(LocalFilesToShow[iSeq]);
        }

        private void copyCaptionedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Called with the default argument, so only files with captions are copied.
            CopyFiles();
        }

        /// <summary>
        /// Prompts in order: confirm, sequence-number prefix, destination folder, and then
        /// overwrite or rename if the folder already has files. A Cancel or No at any of these
        /// steps returns before anything is copied. Every file goes into one flat folder, so files
        /// with the same name from different source folders collide and go through the overwrite or
        /// rename choice.
        /// </summary>
        private void CopyFiles(bool bCaptionedOnly=true)
        // Copy captioned (not just tagged) files to another folder - keeping tags and captions
        {
            bool bAddSeq = false;
            if (!ArrayNotNullorEmpty(LocalFilesToShow))
            {
                MessageBox.Show("No files loaded to copy.");
                return;
            }

            if (MessageBox.Show("Do you really want to copy captioned/tagged files to a folder?", "Copy Captioned/Tagged files", MessageBoxButtons.YesNo) == DialogResult.No)
                return;

            MessageBoxManager.Unregister();
            if (MessageBox.Show("Add a Sequence Number Before File Name?", "Add Sequence Number to name", MessageBoxButtons.YesNo) == DialogResult.Yes)
                bAddSeq = true;

            MessageBoxManager.Unregister();

            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.Description = "Select destination folder for captioned files .";
            folderBrowserDialog1.ShowNewFolderButton = true;
            // The last destination is remembered in the registry under LastCopyFolder. If it is
            // unset or no longer exists, the browser starts at the root of drive C.
            string sParentFolder = NullToEmpty( AppNameKey.GetValue("LastCopyFolder"));
            if (sParentFolder != "" && Directory.Exists(sParentFolder))
                folderBrowserDialog1.SelectedPath = sParentFolder;

            else
                folderBrowserDialog1.SelectedPath = "C:\\";
            
            if (FolderBrowserLauncher.ShowFolderBrowser(folderBrowserDialog1, this) == DialogResult.OK)
            {   
                sParentFolder = folderBrowserDialog1.SelectedPath;
                // The folder is saved only when the user confirms with OK.
                AppNameKey.SetValue("LastCopyFolder", sParentFolder);
            }
            else
            {
                return;
            }

            // If there are files in the folder, ask whether to replace them or add a sequence number
            int iCount = Directory.GetFiles(sParentFolder, "*.*", SearchOption.AllDirectories).Length;
            // The file count includes subfolders, so the overwrite/rename prompt appears even when
            // only subfolders of the destination contain files.
            bool bOverwrite = false;
            if (iCount != 0)
            {
                DialogResult dr = MessageBox.Show("Do you want to replace existing files with the same name as captioned file (Yes)? or add sequence number (No)?", "Copy Captioned files"
                    , MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                // Yes overwrites same-named files; No keeps them and gives the new copy another
                // name; Cancel stops before copying.
                if (dr == DialogResult.Cancel)
                    return;
                else if (dr == DialogResult.Yes)
                    bOverwrite = true;
                else
                    bOverwrite = false;
            }

            // Copy captioned files. OK not ot have directories (or re-descend them), but if copy 20,000 files, don't want ot have to choose folder each time
            // So assume flat scheme for destination files. If they want tree they can regenerate the whole tree when they pull the files back in

            string sCaption = this.Text;
            int iSaved = 0; int n = 0;
            // This flag is checked after each file, and the loop stops once it is false. The title
            // tells the user that Esc stops copying, and a key event can only be seen because
            // DoEvents pumps messages every 10 files.
            bCopyCaptioned = true;
            Cursor.Current = Cursors.WaitCursor;
            string sDestFile;

            foreach (string f in LocalFilesToShow)
            {
                n++;
                // GetUpperBound(0) + 1 is the number of loaded files shown in the title.
                if (bCaptionedOnly)
                    this.Text = "Checking file " + n + " of " + (LocalFilesToShow.GetUpperBound(0) + 1).ToString() + " for caption status. Copied " + iSaved.ToString() + ". Click Esc to terminate copying.";
                else
                    this.Text = " Copied " + iSaved.ToString() + " of " + (LocalFilesToShow.GetUpperBound(0) + 1).ToString() + " files. Click Esc to terminate copying.";

                // Non-video files are tested with JpegCaptionTagsPresent. Videos count as
                // captioned when either their caption or their location caption is non-empty.
                bool bCaptioned = false;
                //Get caption status
                if (!IsCaptionableVideo(f))
                    bCaptioned = JpegCaptionTagsPresent(f, true);
                else
                {
                    string sVCaption = "";
                    string sLocationCaption = "";
                    GetVideoCaptions(f, ref sVCaption, ref sLocationCaption);
                    if (sVCaption != "" || sLocationCaption != "")
                        bCaptioned = true;
                }

                if (bCaptioned || !bCaptionedOnly)
                { // If photo has caption information, save under same folder name in the destination
                    // iSaved is incremented before the name is built, so sequence prefixes start
                    // at 0001. "D4" pads to four digits (7 becomes "0007_"), and counts above 9999
                    // simply grow wider.
                    iSaved++;
                    sDestFile=sParentFolder + "\\";
                    if (bAddSeq)
                        sDestFile += iSaved.ToString("D4") + "_";
                    sDestFile += Path.GetFileName(f);

                    // With overwrite chosen, an existing destination file is replaced. Otherwise a
                    // clashing name is passed through AddFileNameSequenceNumber before the copy.
                    if (bOverwrite)
                        System.IO.File.Copy(f, sDestFile, true);
                    else
                    {
                        if (System.IO.File.Exists(sDestFile))
                        {
                            // Generating another photo with name as well as sequence number also in folder
                            sDestFile = AddFileNameSequenceNumber(sDestFile);
                        }

                        System.IO.File.Copy(f, sDestFile);
                    }
                }

                // Pumping messages every 10 files keeps the window responsive and lets an Esc
                // press clear bCopyCaptioned.
                if (n % 10 == 0)
                    Application.DoEvents();

                if (!bCopyCaptioned)
                    // Abort copying.
                    break;
            }

            Cursor.Current = Cursors.Default;
            // The count reported includes files copied before an abort, and the window title saved
            // before the loop is restored afterwards.
            MessageBox.Show(iSaved.ToString() + " files copied to folder " + sParentFolder);
            this.Text = sCaption;
        }

        private void PictureView_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void cmdCaption_Click(object sender, EventArgs e)
        {
            // Only one multi-line caption form is allowed at a time.
            if (Common.IsFormLoadedAlready("", "CaptionMultiLine"))
            {
                MessageBox.Show("Multi-line caption form already loaded");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            // Ends the text in a newline before handing it to the multi-line caption form, so new
            // lines are added after it; the check tests whether the text ends with Environment.NewLine.
            if (this.txtTitle.Text != "" && !this.txtTitle.Text.EndsWith(System.Environment.NewLine))
                Common.sMultiLineCaption = this.txtTitle.Text + System.Environment.NewLine;
            else
                Common.sMultiLineCaption = this.txtTitle.Text;

            // The single-line title and the add button stay disabled while the multi-line caption
            // form is open. tmrMultiLine re-enables them once Common.bCaptionFormOpened goes
            // false.
            this.txtTitle.Enabled = false;
            this.cmdAddToImage.Enabled = false;
            Common.bCaptionFormOpened = true;

            tmrMultiLine.Enabled = true;
        }
        
        private void tmrOptions_Tick(object sender, EventArgs e)
        {
            // The timer polls until the options form sets the flag, then clears it and stops
            // itself, so the settings are applied once for each options session.
            if (Common.bOptionsSet) 
            {
                Common.bOptionsSet = false;
                tmrOptions.Enabled = false;

                txtTitle.Multiline = false;
                txtTitle.ScrollBars = ScrollBars.Vertical;
                txtTitle.TextAlign = HorizontalAlignment.Center;

                // Bold, italic and underline are OR'd in only when their config strings equal
                // "True" exactly; the font size is fixed at 16.
                FontStyle fs = FontStyle.Regular;
                if (Common.GetConfig(Common.sEnv, "chkBold", false) == "True")
                    fs |= FontStyle.Bold;
                if (Common.GetConfig(Common.sEnv, "chkItalic", false) == "True")
                    fs |= FontStyle.Italic;
              if (Common.GetConfig(Common.sEnv, "chkUnderline", false) == "True")
                    fs |= FontStyle.Underline;

                FontName = Common.GetConfig(Common.sEnv, "lstFonts", false);
                txtTitle.Font = new System.Drawing.Font(FontName, 16, fs);

                txtTitle.ForeColor = FontColour;
                txtTitle.BackColor = BackColour;
                // The multi-line box copies the title box's font and colours so both caption
                // editors look the same.
                txtMultiLine.Font = this.txtTitle.Font;
                txtMultiLine.ForeColor = this.txtTitle.ForeColor;
                txtMultiLine.BackColor = this.txtTitle.BackColor;
            } // End of options handling
        }

        private void tmrMultiLine_Tick(object sender, EventArgs e) // Need tmrMultiLine_Tick to display form from Options dialog menu
        {
            // From CaptionPro and this form
            if (Common.bMultiLineCaption)
            {
                // The flag is cleared before acting, so the aspect ratio is reloaded from config
                // once for each time it is raised.
                Common.bMultiLineCaption = false;
                this.cboAspectRatio.Text = Common.GetConfig(Common.sEnv, "cboAspectRatio", false);
            }

            // Once the caption form reports that it is closed, the controls are re-enabled, the
            // license is rechecked and polling stops.
            if (!Common.bCaptionFormOpened)
            {
                this.txtTitle.Enabled = true;
                this.cmdAddToImage.Enabled = true;
                TestLicense();
                tmrMultiLine.Enabled = false;
                Cursor.Current = Cursors.Default;
            }
        }

        private void cmdAutoCaption_Click(object sender, EventArgs e)
        {
            // Auto-captioning is refused for videos before the dialog is created.
            if (IsCaptionableVideo(LocalFilesToShow[iSeq]))
            {
                MessageBox.Show("Auto-captioning not available for video files");
                return;
            }

            using (AutoCaption a = new AutoCaption(Convert.ToInt32(this.cmdLargeSmall.Tag))) // "0" when image view in SmallView (so image shrinks where gets too big), 1 when LargeView
            {
                a.Owner = this;
                // ShowDialog blocks until the auto-caption form closes; the result then arrives
                // through Common and tmrAutoCaption.
                a.ShowDialog(); // Has to be shown as dialog return so label text can be spliced on to any existing label text
            }
        }

        private void tmrAutoCaption_Tick(object sender, EventArgs e)
        {
            // While auto-captioning runs, each tick keeps the wait cursor. When it finishes,
            // polling stops, any error text is shown, and Common.sTitle replaces the title box
            // text.
            if (Common.bAutoCaptionFinished)
            {
                tmrAutoCaption.Enabled = false;
                if (Common.sAutoCaptionErrMessage != "")
                    ShowUserError(Common.sAutoCaptionErrMessage);
                this.txtTitle.Text = Common.sTitle;
                EnableControlsFromLicense(true);
                Cursor.Current = Cursors.Default;
            }
            else
                Cursor.Current = Cursors.WaitCursor;
        }
        #endregion

        #region Aspect ratios
        private void cboAspectRatio_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changes made while the form is loading are ignored, so setting initial values does
            // not overwrite the saved config.
            if (bLoading)
                return;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Save current test so doesn't reset to default attempts at each reinitialistion
                Common.SetConfig(Common.sEnv, "cboAspectRatio", this.cboAspectRatio.Text, false);
                Common.dAspectRatio = TextToAspectRatio(this.cboAspectRatio.Text);
                // Values of 100 or more are the failure results of TextToAspectRatio (100 for
                // unmatched bracket text, 101 after an exception), and they end the application.
                if (Common.dAspectRatio >= 100)
                    Application.Exit();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                ShowUserError(ex.Message);
            }
        }

        /// <summary>
        /// Converts text of aspect ratio into double used to set shape of thumbnail.
        /// 1.5 is 3:2 ratio of width to height, etc.
        /// </summary>
        private double TextToAspectRatio(string sARDesc)
        {
            try
            {
                // Numeric bracket text wins. For example, "3:2 (1.5)" splits on the brackets into
                // "3:2 ", "1.5" and "", so element 1 gives 1.5. Without brackets, the Split result
                // has one element, element 1 throws, and the inner catch leaves sNumeric empty.
                string sNumeric = "";
                
                // Check for numbers in any brackets in text
                try
                {
                   sNumeric = sARDesc.Split(new char[] { '(', ')' })[1]; // To handle (, or ;
                }
                catch { } // Will jump out here when no brackets

                if (sNumeric != "")
                {
                    // When the bracket text is not numeric, the first character of the whole
                    // description selects a fixed value. Any other first character falls through
                    // to the 100 return below.
                    if (IsNumeric(sNumeric))
                        return ToDouble(sNumeric);
                    else
                    switch (sARDesc.Substring(0, 1))
                    {
                        case "N":
                            return 0;
                        case "6":
                            return -1.5;
                        case "A":
                            return -1.414;
                        case "7":
                            return -1.4;
                        case "1":
                            return -1.25;
                    }
                } // End of splitting item wiuthin brackets to get number
                else // Now split on spaces so handle text
                {
                    // "Not Set" returns 0 and must match exactly. Empty brackets such as "Custom
                    // ()" also arrive here because sNumeric stays "".
                    if (sARDesc=="Not Set") 
                        return 0; // Means use as is

                    // Otherwise the first space-separated word must be numeric: "1.78 wide" gives
                    // 1.78, while "Custom ()" throws and ends up returning 101 from the catch.
                    string[] s = sARDesc.Split(new char[] { ' ' });
                    if (IsNumeric(s[0]))
                        return ToDouble(s[0]);
                    else
                        throw new System.ArgumentException("Invalid aspect ratio string " + sARDesc);
                }

                return 100; // Invalid aspect ratio string
            }
            catch (Exception ex) // Error handling to top level can't intercept SetPictureSize height chosen
            {
                // The error is shown here and a sentinel of 101 is returned, so the caller's check
                // of 100 or more catches it.
                ShowUserError(ex.Message);
                return 101; // Force everything to hell, so don't wind up with image not framed but saved anyway because error not noticed
            }
        }
        #endregion

        #region Re-Sizing
        private void PictureView_ResizeEnd(object sender, EventArgs e)
        {
            // After a resize, the caption video window is refitted only outside IsSetTags mode and
            // only when the current file is a captionable video.
            gpBox2.Refresh();
            
            // Make sure resize video window
            if (!Common.IsSetTags() && ArrayNotNullorEmpty(LocalFilesToShow) && Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                ShowVideoCaption();

            // The split is recalculated with (false, true) when either the manual or the start
            // menu item is checked, the same choice tmrMaximise_Tick makes.
            if (this.manualToolStripMenuItem1.Checked || this.startToolStripMenuItem.Checked)
                ChangeSplit(false, true);
            else
                ChangeSplit();
        }

        private void cboTitleProportion_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The text is saved before parsing, so an unparsable entry is still stored in config.
            Common.SetConfig(Common.sEnv, "cboTitleProportion", this.cboTitleProportion.Text, false);
            Common.dTitleProportion = Common.ToDouble(this.cboTitleProportion.Text);
        }

        private void cboCaptionProportion_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same pattern as the title proportion, but for the multi-line caption proportion.
            Common.SetConfig(Common.sEnv, "cboCaptionProportion", this.cboCaptionProportion.Text, false);
            Common.dMultiLineProportion = Common.ToDouble(this.cboCaptionProportion.Text);
            
        }
        #endregion
        private void rbCentre_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both the button being cleared and the one being set, so only
            // the newly checked button updates the alignment.
            if (rbCentre.Checked)
            {
                Common.bMultiLineAlignLeft = false;
                txtMultiLine.TextAlign = HorizontalAlignment.Center;
            }
        }

        private void rbLeft_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLeft.Checked)
            {
                Common.bMultiLineAlignLeft = true;
                txtMultiLine.TextAlign = HorizontalAlignment.Left;
            }
        }

        private void lblHeight_Click(object sender, EventArgs e)
        {

        }

        private void txtTitle_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key marks the caption as entered. Return also sets bTitleReturnEntered before
            // the read-only check, so txtTitle_KeyPress swallows that Enter even when nothing is
            // saved.
            bCaptionEntered = true;
            if (e.KeyCode == Keys.Return)
            {
                
                bTitleReturnEntered = true; 
                if (IsFileReadOnly(LocalFilesToShow[iSeq]))
                {
                    MessageBox.Show("Selected file is read-only and cannot have metadata added or caption bar inserted");
                    return;
                }

                // Shift+Return calls SaveAndMove(1), and plain Return calls SaveAndMove(-2).
                if (e.Shift) // Add text to currently shown image and then go forwards
                    SaveAndMove(1);
                else
                {
                    SaveAndMove(-2);
                }
            }
        } // End of title changing

        
        private void hScrollSlide_ValueChanged(object sender, EventArgs e)
        {
            // Slider changes made by timer1 or during loading are ignored, so neither triggers a
            // redisplay.
            if (timer1.Enabled || bLoading)
                return; // Ignore if this is a problem or loading

            // Get whose value [thumbnail] it is
            iSeq = hScrollSlide.Value;
            if (Math.Abs(iSeq - lastSlideValue) == 1)
            {
                ; // It is OK for movement of one
            }

            // lastSlideValue tracks the slider position between changes.
            lastSlideValue = iSeq;
            ShowImage(true);
            // The tooltip shows the index against the upper bound, both zero-based: with 10 files
            // and the slider at the end it reads "Image 9 of 9".
            this.toolTip1.SetToolTip(this.hScrollSlide, "Image " + iSeq.ToString() + " of " + LocalFilesToShow.GetUpperBound(0) + ".");
        }

        private void txtTitle_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Each Return seen by KeyDown suppresses exactly the next KeyPress, so no Enter
            // character reaches the text box.
            if (bTitleReturnEntered)
            {
                e.Handled = true;
                bTitleReturnEntered = false;
            }
        }

        private void chkLocationPresent_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void chkLocationPresent_CheckStateChanged(object sender, EventArgs e)
        {
            // The bLocationSetting guard stops this handler from running while location state is
            // being set elsewhere.
            if (this.bLocationSetting) // Added to stop this firing form when StBind.MapStatus toggled form left not right side
                return;

            // The box always mirrors whether the current file has a latitude and longitude,
            // whatever the user clicked. Re-setting Checked raises this event once more, but the
            // second pass sets the same value and stops.
            string sLL = Options.GetFileLatLong(LocalFilesToShow[iSeq], false);
            if (sLL != "")
                chkLocationPresent.Checked = true;
            else
                chkLocationPresent.Checked = false;
        }

        private void searchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!ArrayNotNullorEmpty(LocalFilesToShow))
            {
                MessageBox.Show("No files loaded. Search operates only on  multiple loaded files.");
                return;
            }
            // An upper bound below 1 means only one file is loaded, so search needs at least two.
            if (LocalFilesToShow.GetUpperBound(0) < 1) {
                MessageBox.Show("Search only operates when more than 1 file is loaded");
                return;
            }
            Form s = new Search();
            s.Owner = this;
            s.StartPosition = FormStartPosition.Manual;
            // The form is placed a quarter of the free space in from the owner's top-left corner.
            // With the owner 1000 wide and the search form 400 wide, the X offset is (1000 - 400)
            // / 4 = 150.
            s.Location = new System.Drawing.Point(this.Location.X + (this.Width - s.Width) / 4, this.Location.Y + (this.Height - s.Height) / 4);
            s.Show();  // So pwd form can be shown afterwards
        }

        #region Image Processing Functions

        /// <summary>
        /// Draws the whole source into a new bitmap of exactly width by height using high-quality
        /// settings, and scales the DPI by percentage. The source image is disposed, so callers
        /// must not use it afterwards; the caller owns the returned bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Image image, int width, int height, float percentage)
        {
            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new System.Drawing.Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution * percentage, image.VerticalResolution * percentage);

            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // TileFlipXY mirrors the source beyond its edges, so high-quality
                    // interpolation does not blend border pixels with empty space.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }
            image.Dispose(); // To clear up resource locked problem
            return destImage;
        }

        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Image image, decimal percentage)
        // Resize an image by a percentage where percentage is 0.x
        {
            // Percentage is a fraction, and rounding goes away from zero: 1001 × 0.5 = 500.5
            // becomes 501. A result of 0 would make the Bitmap constructor throw.
            int width = (int)Math.Round(image.Width * percentage, MidpointRounding.AwayFromZero);
            int height = (int)Math.Round(image.Height * percentage, MidpointRounding.AwayFromZero);

            return ResizeImage(image, width, height, Convert.ToSingle(percentage));
        }
        #endregion

        private void dtPickerFile_ValueChanged_1(object sender, EventArgs e)
        {
        }

        private void lblCaption_Click(object sender, EventArgs e)
        {

        }

        private void cmdLargeSmall_Click(object sender, EventArgs e)
        {
            ChangeSize();
            ChangeSplit();
        }

        private void txtTitle_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// One-shot timer: it recalculates the split with the same choice as ResizeEnd and then
        /// disables itself.
        /// </summary>
        private void tmrMaximise_Tick(object sender, EventArgs e)
        {
            if (this.manualToolStripMenuItem1.Checked || this.startToolStripMenuItem.Checked)
                ChangeSplit(false, true);
            else
                ChangeSplit();
            tmrMaximise.Enabled = false;
        }

        private void imgSplit_Click(object sender, EventArgs e)
        {
            
        }

        private void imgSplit_MouseMove(object sender, MouseEventArgs e)
        {
            MouseEventArgs me = (MouseEventArgs)e;
            Point coordinates = me.Location;

            // Hovering over the splitter image shows the up-down resize cursor.
            Cursor.Current = Cursors.SizeNS;
        }
    }
}
