/*
 * Adds or removes one tag on a file and lays out and drives the picture viewer form.
 * DeleteSelectedTagSingle and AddTagSingle first rewrite the comma-separated tag list held in the
 * file name. They then follow the "ShortcutMode" registry value: the three shortcut modes keep
 * .lnk shortcuts in a per-tag subfolder of the facet folder, while rbMove and rbCopy keep real
 * file copies there. MoveControls sizes and places every control from the split panel's size,
 * scaled by the large/small factor in cmdLargeSmall.Tag, with a separate layout when
 * Common.IsSetTags() is true. The key and window-message overrides stop the slideshow, move
 * between files, zoom, and restart the video caption timer. All of these share LocalFilesToShow
 * with its index iSeq, plus sImage, bLoading and bMoved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Global;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using WMPLib;
using NReco.PdfRenderer;
using Point = System.Drawing.Point;
using ExifLib;
using Paths = System.IO.Path;
using System.Diagnostics;
using Path = System.IO.Path;
using System.IO.Compression;
using Rectangle = System.Drawing.Rectangle;
using ImageMagick;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        /// <summary>
        /// Removes the tag named in cboTag from sImageFile and from the facet folder, then writes
        /// the shorter tag list back. bShowErrors decides whether the user is asked to confirm and
        /// whether the cursor is reset at the end. The empty-tag message is shown whatever
        /// bShowErrors is.
        /// </summary>
        private void DeleteSelectedTagSingle(string sImageFile, bool bShowErrors)
        {
            if (cboTag.Text == "")
            { MessageBox.Show("No tag selected to remove from file"); return; }

            if (bShowErrors)
            {
                if (MessageBox.Show("Do you really want to delete selected tag from  file?", "Confirm selected tag deletion", MessageBoxButtons.YesNo) == DialogResult.No) return;
            }

            // The wait cursor is set in every case, but it is put back to the default only at the
            // two points guarded by bShowErrors.
            Cursor.Current = Cursors.WaitCursor;
            string sTag = cboTag.Text;
            if (bShowErrors) Cursor.Current = Cursors.WaitCursor;

            //Process the file - remove any SetTags information which may be embedded
            bool bRet = SetTags.ProcessFile(sImageFile, true);
            // Everything else, including the folder clean-up and the tag rewrite, runs only when
            // ProcessFile reports success. Otherwise control drops straight to the cursor reset.
            if (bRet)
            {
                // The facet folder is the root. Each tag has its own subfolder, built as sWorking
                // + "\" + tag.
                string sWorking = Common.GetFacetFolder();
                //Get the file name without any tags  
                string sFileName = SetTags.RemoveTagsFromFileName(sImageFile, bShowErrors, true);
                // The untagged base name and extension together form the shortcut search pattern.
                // For example, "photo" and ".jpg" give "photo.jpg*.lnk".
                string sNewName = Paths.GetFileNameWithoutExtension(sFileName);
                string sExt = Paths.GetExtension(sFileName);

                // sTags is the full comma-separated tag list read from the name, markers such as
                // "!TS!" included. It is compared again at the "Nothing changed" check.
                string sTags = Common.GetDocTagsFromName(ref sImageFile, false, true);
                string[] tags = sTags.Split(',');
                string sFileNameNoTags = Paths.GetFileName(SetTags.RemoveTagsFromFileName(sImageFile, bShowErrors, true));
                string[] existingTags = Common.GetDocTagsFromName(ref sImageFile, false, true).Split(',');
                string txNewTags = "";
                if (Common.AppNameKey.GetValue("ShortcutMode").ToString() is string)
                    switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                    {
                        case "rbDriveLetter":
                        case "rbMappedDrive":
                        case "rbRelativePath":
                            // In shortcut modes the tag folder must hold at least one .lnk file.
                            // If it holds none, the user is told to switch mode and the method
                            // returns before any tag is removed.
                            if (SetTags.FolderFileTypeCount(sWorking + @"\" + sTag, "*.lnk") > 0)
                            {
                                // First looks for a shortcut whose target is the current file
                                // path.
                                var LNK = SetTags.GetShortcutWithTarget(sWorking + @"\" + sTag, sNewName + sExt + "*.lnk", sImageFile);
                                if (LNK == "")//here LNK is ""
                                {
                                    // If no shortcut targets the current path, the path stored in
                                    // the file's Keywords summary property is used as a second
                                    // target. AddTagSingle writes that property.
                                    string sImageFile2 = SetTags.GetOleSummaryData(sImageFile, SetTags.SummaryKeywords.Keywords);
                                    LNK = SetTags.GetShortcutWithTarget(sWorking + @"\" + sTag, sNewName + sExt + "*.lnk", sImageFile2);
                                }

                                // After the shortcut is deleted, the tag folder itself is removed
                                // once it has no entries left.
                                if (File.Exists(LNK))
                                {
                                    File.Delete(LNK);
                                    string sDirectoryName = Paths.GetDirectoryName(LNK);
                                    int iCount = Directory.GetFileSystemEntries(sDirectoryName).Length;
                                    if (iCount == 0) Directory.Delete(sDirectoryName);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Folder " + sWorking + @"\" + sTag + " does not contain any shortcuts. Try changing operation mode to move or copy to delete");
                                return;
                            }
                            break;
                        case "rbMove":
                        case "rbCopy":
                            var dest = sWorking + @"\" + sTag;
                            // Move and copy modes expect the tag folder to hold real files and no
                            // shortcuts. The copy is looked up under its untagged name.
                            if (SetTags.FolderFileTypeCount(dest, "*.lnk") == 0 && SetTags.FolderFileTypeCount(dest, "*.*") > 0)
                            {
                                try
                                {
                                    string sFile = sWorking + @"\" + sTag + @"\" + sNewName + sExt;
                                    if (File.Exists(sFile)) File.Delete(sFile);
                                    var sFolder = sWorking + @"\" + sTag;
                                    if (System.IO.Directory.GetFileSystemEntries(sFolder).Length == 0)
                                        Directory.Delete(sFolder);
                                }
                                catch (Exception ex)
                                {
                                    // A failure here is logged, not thrown, so the tag list below
                                    // is still rewritten.
                                    Common.LogError("DeleteSelectedTagsSingle Error", ex, "", "Error", bShowErrors, -1,
                                        Paths.GetFileName(sFileName), Paths.GetDirectoryName(sFileName));
                                }
                            }
                            else
                            {
                                // Only a folder that exists but fails the check above aborts the
                                // removal. A missing tag folder lets the removal go on.
                                if (System.IO.Directory.Exists(dest))
                                {
                                    MessageBox.Show("Folder " + sWorking + @"\" + sTag + " does not contain any non-shortcuts. Try changing operation to a Shortcut mode to delete.");
                                    return;
                                }
                            }
                            break;
                    }

                // Update database entry
                foreach (string s in tags)
                    if (s != sTag && s != "!TS!" && s != "!AT!") txNewTags += s + ",";

                // Drops the trailing comma. For example, tags "!TS!,Cats,Dogs" with sTag "Cats"
                // build "Dogs," and then "Dogs".
                if (txNewTags != "") txNewTags = txNewTags.Substring(0, txNewTags.Length - 1);
                // Rebuilding with the "!TS!" prefix reproduces the original list only when sTag
                // was not present. For example, removing "Cats" from "!TS!,Dogs" gives "!TS!,Dogs"
                // again, so the method returns.
                if ("!TS!," + txNewTags == sTags) //Nothing changed
                {   // Only the background tag found; nothing to do
                    if (bShowErrors) Cursor.Current = Cursors.Default;
                    return;
                }

                // The removal is logged with the web user and IP fields of the form.
                Common.WriteUserLog(sImageFile, sTag, "Remove Selected", sWebUser, sIPAddress, 0);

                string sFound = "", sRejected = "", strFileToShow = "";
                //Refresh the embedded tags
                if (Common.AppNameKey.GetValue("ShortcutMode").ToString() is string)
                    switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                    {
                        case "rbDriveLetter":
                        case "rbMappedDrive":
                        case "rbRelativePath":
                            // Only the shortcut modes rename the file to carry the reduced list.
                            // The returned path replaces the current entry so later navigation
                            // finds the renamed file.
                            SetTags.AddFileNameTags(sImageFile, "!TS!," + txNewTags, false, ref sFound, ref sRejected, ref strFileToShow);
                            if (strFileToShow != "") LocalFilesToShow[iSeq] = strFileToShow;
                            break;
                        case "rbMove":
                        case "rbCopy": //Haven't changed the file itself
                            break;
                    }
                // When the removed tag is one of the selected filter tags, the file no longer
                // matches the filter. It is dropped from the list, the index steps back one unless
                // it is already at zero, and the viewer re-shows and switches to add mode.
                if (SetTags.SelectedTags.Contains(cboTag.Text))
                {
                    // Where removes every entry equal to the current path, not just the one at
                    // iSeq.
                    LocalFilesToShow = LocalFilesToShow.Where(w => w != LocalFilesToShow[iSeq]).ToArray();
                    if (iSeq > 0) iSeq--;
                    ShowImage(false);
                    rbAdd.Checked = true;
                }
            }

            if (bShowErrors) Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Adds sTagApply to the tags in sFile's name, renames the file, and then creates a
        /// shortcut or copies or moves the file into each tag folder, depending on ShortcutMode.
        /// Any exception is logged and the cursor is reset.
        /// </summary>
        private void AddTagSingle(string sFile, string sTagApply)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The modification time is read before the rename so that it can be handed to
                // CreateShortcut.
                DateTime lastModifiedDate = File.GetLastWriteTime(sFile);
                string sTagsPresent = Common.GetDocTagsFromName(ref sFile, false, true);
                List<string> tagsPresent = new List<string>();
                // tagsPresent holds only real tags. The "!TS!" and "!AT!" markers and empty
                // entries left by surrounding commas are skipped.
                string[] tags = sTagsPresent.Split(',');
                foreach (string s in tags)
                {
                    if (s != "!TS!" && s != "!AT!" && s != "")
                    {
                        tagsPresent.Add(s);
                    }
                }
                string sTagsToSave = sTagsPresent;
                // A new tag is appended wrapped in commas. For example, "!TS!,Dogs" plus "Cats"
                // gives "!TS!,Dogs,Cats,". A tag already present leaves the list unchanged.
                if (!tagsPresent.Contains(sTagApply)) { sTagsToSave = sTagsToSave + "," + sTagApply + ","; }
                string sFilename = Paths.GetFileName(SetTags.RemoveTagsFromFileName(sFile, true, true));
                // Worked case for a file with no tags: sTagsToSave is ",Cats,", whose Substring(1)
                // is "Cats,". It gets the "!TS!" prefix to become "!TS!,Cats," and then loses its
                // trailing comma to become "!TS!,Cats".
                if (sTagsToSave.Substring(1) != ",")
                {
                    if (sTagsPresent != "") { }
                    else sTagsToSave = "!TS!" + sTagsToSave;
                    if (sTagsToSave.Substring(sTagsToSave.Length - 1) == ",") sTagsToSave = sTagsToSave.Substring(0, sTagsToSave.Length - 1);
                }
                else sTagsToSave = sTagsPresent;

                // A list holding only the marker is not logged.
                if (sTagsToSave != "!TS!,") Common.WriteUserLog(sFile, sTagsToSave, "Add Selected", "", "", 0);

                string sFound = "", sRejected = "", strFileToShow = "";
                // The displayed file's image or playlist is released before the rename, based on
                // sImage, the file currently shown. Non-PDF images are detached from pictureBox1
                // and then disposed.
                if (Common.CheckFileStatus(sImage, Common.FileStatus.ImageFile))
                {
                    if (Paths.GetExtension(sFile) != ".pdf" && pictureBox1.Image != null)
                    { var img = pictureBox1.Image; pictureBox1.Image = null; img.Dispose(); }
                }
                else
                {
                    if (Common.CheckFileStatus(sImage, Common.FileStatus.VideoFile))
                    {
                        axWindowsMediaPlayer1?.currentPlaylist.clear();
                    }
                }

                // The follow-up runs when AddFileNameTags returns false. strFileToShow, as set by
                // that call, replaces the current list entry and becomes the path used below.
                if (!SetTags.AddFileNameTags(sFile, sTagsToSave, true, ref sFound, ref sRejected, ref strFileToShow))
                {
                    LocalFilesToShow[iSeq] = strFileToShow;
                    if (Paths.GetExtension(sFile) != ".pdf") sImage = LocalFilesToShow[iSeq];
                    // Builds the window title. For example, iSeq 2 of a 10-entry list shows "File
                    // name.jpg - 3 of 10".
                    this.Text = "File " + Paths.GetFileName(strFileToShow) + " - " + (iSeq + 1) + " of " + (LocalFilesToShow.GetUpperBound(0) + 1);
                    sTagsPresent = sFound;
                    if (strFileToShow != "") sFile = strFileToShow;
                    // This is ONLY for future searching
                    SetTags.SetOleSummaryData(sFile, sFile, true, SetTags.SummaryKeywords.Keywords);

                    //******************** Now work out the tags and carry out the operation
                    if (Common.AppNameKey.GetValue("ShortcutMode").ToString() is string)
                        switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                        {
                            case "rbDriveLetter":
                            case "rbMappedDrive":
                            case "rbRelativePath":
                                // Shortcut modes hand the full tag list, the untagged name, the
                                // new path and the saved modification time to CreateShortcut.
                                SetTags.CreateShortcut(Common.GetFacetFolder(), sTagsToSave, sFilename, strFileToShow, lastModifiedDate, true, true, true);
                                break;
                            case "rbMove":
                            case "rbCopy":
                                // The tag list is read again from the renamed file so that every
                                // tag, not only the new one, gets a folder entry.
                                string[] copyTags = Common.GetDocTagsFromName(ref sFile, false, true).Split(',');
                                foreach (string s in copyTags)
                                {
                                    if (s != "!TS!" && s != "!AT!" && s != "")
                                    {
                                        // Each tag's date is set from the renamed file's write
                                        // time.
                                        DateTime iniDT = File.GetLastWriteTime(strFileToShow);
                                        SetTags.SetTagDate(s, iniDT, true);
                                        string folderPath = Common.GetFacetFolder() + "\\" + s;
                                        string sDestinationFile = folderPath + "\\" + sFilename;
                                        if (!Directory.Exists(folderPath))
                                        {
                                            Directory.CreateDirectory(folderPath);
                                        }

                                        // An existing destination with the same length counts as
                                        // the same file and is left alone. One with a different
                                        // length gets a numbered name. For example, a maximum
                                        // sequence of 2 gives "photo(3).jpg".
                                        if (File.Exists(sDestinationFile))
                                        {
                                            // Check that existing file is not the same, may occur when two different tagged files with the same name are being processed
                                            FileInfo fi1 = new FileInfo(sDestinationFile);
                                            FileInfo fi2 = new FileInfo(strFileToShow);
                                            if (fi1.Length != fi2.Length)
                                            {
                                                int sameName = Common.GetMaxFileSequenceNumber(folderPath, sFilename);
                                                sDestinationFile = folderPath + @"\" + Paths.GetFileNameWithoutExtension(sDestinationFile) + "(" + (sameName + 1) + ")" + Paths.GetExtension(sDestinationFile);
                                                // Copies in rbCopy mode, or when the file had tags
                                                // before, so that the source survives for the other
                                                // folders. Otherwise it moves.
                                                if (Common.AppNameKey.GetValue("ShortcutMode").ToString() == "rbCopy" || tags.GetUpperBound(0) > 0)
                                                    File.Copy(strFileToShow, sDestinationFile);
                                                else
                                                    File.Move(strFileToShow, sDestinationFile);
                                                SetTags.SetOleSummaryData(sDestinationFile, strFileToShow, true, SetTags.SummaryKeywords.Keywords);
                                            }
                                        }
                                        else
                                        {
                                            if (Common.AppNameKey.GetValue("ShortcutMode").ToString() == "rbCopy")
                                            {
                                                File.Copy(strFileToShow, sDestinationFile);
                                                // In copy mode, a source that lies inside the facet
                                                // folder is renamed to its untagged name after
                                                // copying. sFile follows it, so the Keywords written
                                                // below point at the untagged path.
                                                if (strFileToShow.IsSubPathOf(Common.GetFacetFolder()))
                                                {
                                                    string sNewFile = SetTags.RemoveTagsFromFileName(strFileToShow, false, true);
                                                    sFile = sNewFile;
                                                    if (sNewFile != strFileToShow) File.Move(strFileToShow, sNewFile);
                                                    strFileToShow = sNewFile;
                                                }
                                            }
                                            else
                                            {
                                                // tags comes from the name before this tag was
                                                // added. An upper bound of 0 means the file had no
                                                // tags, so this is its only one, and then it is moved straight
                                                // into the folder. Otherwise it is copied into each
                                                // folder and the source is deleted after the loop.
                                                if (tags.GetUpperBound(0) == 0)
                                                { File.Move(strFileToShow, sDestinationFile); }
                                                else
                                                    File.Copy(strFileToShow, sDestinationFile);
                                            }
                                        }
                                        // Every destination's Keywords property records sFile, the
                                        // path DeleteSelectedTagSingle falls back to when
                                        // searching for shortcuts.
                                        SetTags.SetOleSummaryData(sDestinationFile, sFile, true, SetTags.SummaryKeywords.Keywords);
                                    }
                                }
                                // In move mode, a file that had tags before was copied into each
                                // folder. The source is deleted only after the loop has placed all
                                // copies.
                                if (tags.GetUpperBound(0) > 0 && Common.AppNameKey.GetValue("ShortcutMode").ToString() == "rbMove")
                                {
                                    File.Delete(strFileToShow); //Delete source file
                                }
                                break;
                            default:
                                break;
                        }
                }
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                // The local names File and Path hide the System.IO type and the alias inside this
                // catch block.
                string File = Paths.GetFileName(sFile);
                string Path = Paths.GetDirectoryName(sFile);
                Common.LogError("AddTagSingle", ex, "", "Error", true, -1, File, Path);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Resizes are ignored while the form is loading, and otherwise re-run the full layout.
        /// </summary>
        private void splitContainer1_Panel1_Resize(object sender, EventArgs e)
        {
            if (bLoading) return;
            MoveControls();
        }

        /// <summary>
        /// Lays out every control from the size of splitContainer1.Panel1. The scale factor 1 +
        /// cmdLargeSmall.Tag doubles fonts and button sizes when Tag is 1. While not loading, it
        /// also saves the form size to the registry.
        /// </summary>
        private void MoveControls()
        {
            if (!bLoading)
            {
                Common.AppNameKey.SetValue("FormWidth", this.Width);
                Common.AppNameKey.SetValue("FormHeight", this.Height);
            }
            else
            {
                // On first use, with no stored size yet, a default of 1057 by 790 is written
                // during loading.
                if (Common.AppNameKey.GetValue("FormWidth") == null)
                {
                    Common.AppNameKey.SetValue("FormWidth", 1057);
                    Common.AppNameKey.SetValue("FormHeight", 790);
                }
            }
            gpBox1.Width = splitContainer1.Panel1.Width;
            // Walks the call stack. If any caller's method name contains "ChangeSplit",
            // ChangeSplit is not called again from inside itself.
            var st = new StackTrace();
            var sf = st.GetFrames();
            bool bChanging = false;
            foreach (StackFrame s in sf)
            {
                if (s.GetMethod().Name.IndexOf("ChangeSplit") != -1)
                {
                    bChanging = true;
                    break;
                }
            }
            // In manual split mode the splitter is never adjusted automatically.
            if (manualToolStripMenuItem1.Checked) bChanging = true;
            if (!bChanging) ChangeSplit(false, false);

            // The menu font is 9 points times the scale factor, so 18 points when large.
            var iFontSize = (float)9 * (1 + Convert.ToInt32(cmdLargeSmall.Tag));
            Font drawFont = new Font("Segoe UI", iFontSize);

            menuStrip1.Font = drawFont;
            // The menu height follows the same factor: 28 px, or 56 px when large.
            menuStrip1.Height = 28 * (1 + Convert.ToInt32(cmdLargeSmall.Tag));

            gpBox2.Top = menuStrip1.Height;
            gpBox2.Left = 0;
            gpBox2.Width = splitContainer1.Panel1.Width - splitContainer1.Left;
            gpBox2.Height = splitContainer1.Panel1.Height - menuStrip1.Height;
            axWindowsMediaPlayer1.Left = 0;
            axWindowsMediaPlayer1.Width = splitContainer1.Panel1.Width;
            pvHost1.Width = splitContainer1.Panel1.Width;
            pictureBox1.Width = splitContainer1.Panel1.Width;
            pictureBox1.Top = 0;
            axWindowsMediaPlayer1.Top = 0;
            pictureBox1.Height = gpBox2.Height;
            axWindowsMediaPlayer1.Height = gpBox2.Height;
            // Leaves a caption strip below the video. The title and caption proportion combos give
            // percentages of the panel height. For example, a height of 600 with 10 and 15 gives
            // 150 px of caption and 450 px of player.
            if (Common.CallingProgram == "SetTags" && !Common.IsSetTags())
            {
                double dProportion = 0;
                if (!Common.IsObjNullOrEmpty(txtTitle.Text)) dProportion += Convert.ToDouble(cboTitleProportion.Text);
                if (!Common.IsObjNullOrEmpty(txtMultiLine.Text)) dProportion += Convert.ToDouble(cboCaptionProportion.Text);
                int iPropSize= Convert.ToInt32(gpBox2.Height * dProportion / 100);
                axWindowsMediaPlayer1.Height = gpBox2.Height - iPropSize;

                //To allow for captions
                panVideoCaption.Top = axWindowsMediaPlayer1.Height;
                panVideoCaption.Height = iPropSize;
                panVideoCaption.Width = axWindowsMediaPlayer1.Width;
            }

            pvHost1.Height = gpBox2.Height;
            hScrollBar1.Left = splitContainer1.Panel1.Width / 2 - hScrollBar1.Width / 2;
            lblZoom.Left = hScrollBar1.Left - lblZoom.Width;
            // HSpacing and VSpacing come from the cmdSize reference button. They are the units for
            // the gaps and sizes used throughout this layout.
            HSpacing = cmdSize.Width / 10;
            VSpacing = cmdSize.Height;
            cmdAutoCaption.Height = Convert.ToInt32(VSpacing * 0.7222222222222222 * (1 + Convert.ToInt32(cmdLargeSmall.Tag)));
            hScrollSlide.Height = cmdAutoCaption.Height;
            lblSlide.Top = hScrollSlide.Top + hScrollSlide.Height / 2 - lblSlide.Height / 2;
            // SetEmbed sets txtTitle.Width, which the hScrollSlide width below depends on, so it
            // must run first.
            SetEmbed();
            txtTitle.Top = cmdAutoCaption.Top + cmdAutoCaption.Height + VSpacing / 6;
            cmdEmbed.Top = txtTitle.Top;
            txtTitle.Height = Convert.ToInt32(VSpacing * (1 + Convert.ToInt32(cmdLargeSmall.Tag)));
            lblTitle.Top = txtTitle.Top + txtTitle.Height / 2 - lblTitle.Height / 2;
            hScrollSlide.Width = txtTitle.Left + txtTitle.Width - (lblSlide.Left + lblSlide.Width);
            cmdSlideShow.Width = 0;
            cmdSlideShow.Visible = false;
            // The SetTags layout hides the caption, title, alignment and aspect controls and pulls
            // the remaining controls up.
            if (Common.IsSetTags())
            {
                cmdTranslator.Left = lblZoom.Left - Convert.ToInt32(cmdTranslator.Width * 1.1);
                lblAspectRatio.Visible = false;
                cboAspectRatio.Visible = false;
                cmdStart.Top = txtTitle.Top + txtTitle.Height + VSpacing * 4 / 3;
                hScrollBar1.Top = txtTitle.Top + txtTitle.Height + VSpacing / 3;
                lblTitle.Visible = false;
                txtTitle.Visible = false;
                cboTitleProportion.Visible = false;
                lblTitle.Visible = false;
                lblHeight.Visible = false;
                gpTextImage.Visible = false;
                txtMultiLine.Visible = false;
                cboCaptionProportion.Visible = false;
                gpAlign.Visible = false;
                gpTextImage.Visible = false;
                cmdLargeSmall.Visible = false;
                cmdHideControls.Visible = false;
                imgSplit.Visible = false;
                cmdAddToImage.Visible = false;
                cmdTranslator.Visible = false;
                gpOneAll.Visible = false;
                // This overrides the cmdStart position set a few lines above.
                cmdStart.Top = dtPickerFile.Top;
                cmdAutoCaption.Visible = false;
                chkLocationPresent.Visible = false;
                cmdClearAll.Visible = false;

                // bMoved makes the upward shift of 4.5 VSpacing happen once. Without it, every
                // resize would push the visible controls further up.
                foreach (Control c in gpBox1.Controls.OfType<Control>())
                {
                    if (c.Visible == true && !bMoved)
                    {
                        Debug.Print("Visible Control = " + c.Name + " " + c.Top.ToString());
                        c.Top = c.Top - Convert.ToInt32(VSpacing * 4.5);
                    }
                }
                hScrollBar1.Width = HSpacing * 20;
                hScrollBar1.Top = cboTag.Top - cmdAddToImage.Height - VSpacing / 4;
                bMoved = true;
            }
            else
            {
                // The caption layout stacks the multi-line caption box under the title and puts
                // the navigation row below it.
                cmdAddToImage.Top = hScrollBar1.Top;
                txtMultiLine.Top = txtTitle.Top + txtTitle.Height + VSpacing / 3;
                gpTextImage.Visible = true;
                gpTextImage.Top = txtMultiLine.Top;
                txtMultiLine.Width = txtTitle.Left + txtTitle.Width - gpTextImage.Width - HSpacing;
                txtMultiLine.Height = 2 * Convert.ToInt32(VSpacing * (1 + Convert.ToInt32(cmdLargeSmall.Tag)));
                cmdStart.Top = txtMultiLine.Top + txtMultiLine.Height + VSpacing * 4 / 3;

                hScrollBar1.Top = txtMultiLine.Top + txtMultiLine.Height + VSpacing / 3;
                cmdBatch.Width = cmdBack.Width;
                // Integer arithmetic applies here. For example, a VSpacing of 27 gives 54 / 36 = 1
                // px.
                gpOneAll.Top = txtMultiLine.Top + txtMultiLine.Height + 2*VSpacing/36;
            }

            lblTitle.Left = txtTitle.Left - lblTitle.Width;

            // The navigation buttons are squares of VSpacing times the scale factor, laid left to
            // right with gaps that are fractions of HSpacing.
            cmdStart.Left = HSpacing / 8;
            cmdStart.Width = Convert.ToInt32(VSpacing * (1 + Convert.ToInt32(cmdLargeSmall.Tag)));
            cmdStart.Height = Convert.ToInt32(VSpacing * (1 + Convert.ToInt32(cmdLargeSmall.Tag)));

            cmdBack.Left = cmdStart.Left + cmdStart.Width + HSpacing / 4;
            cmdBack.Top = cmdStart.Top;
            cmdBack.Width = cmdStart.Width;
            cmdBack.Height = cmdStart.Height;

            cmdSlideShow.Left = cmdBack.Left + cmdBack.Width + HSpacing / 4;

            cmdBatch.Left = cmdSlideShow.Left + cmdSlideShow.Width + HSpacing / 8;
            cmdBatch.Top = cmdStart.Top;
            cmdBatch.Width = cmdStart.Width;
            cmdBatch.Height = cmdStart.Height;

            cmdForward.Left = cmdBatch.Left + cmdBatch.Width + HSpacing / 4;
            cmdForward.Top = cmdStart.Top;
            cmdForward.Width = cmdStart.Width;
            cmdForward.Height = cmdStart.Height;

            cmdEnd.Left = cmdForward.Left + cmdStart.Width + HSpacing / 4;
            cmdEnd.Top = cmdStart.Top;
            cmdEnd.Width = cmdStart.Width;
            cmdEnd.Height = cmdStart.Height;

            cmdEdit.Top = cmdStart.Top;
            cmdEdit.Left = cmdEnd.Left + cmdEnd.Width + HSpacing / 3;
            cmdEdit.Height = cmdStart.Height;

            cboTitleProportion.Top = txtTitle.Top;
            // With no file list yet, or a file that is not a captionable video, the title
            // proportion combo sits just right of txtTitle. A captionable video moves it to line
            // up with the alignment group.
            if (LocalFilesToShow != null)
            {
                if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                    cboTitleProportion.Left = txtTitle.Left + pictureBox1.Width - txtTitle.Left - gpAlign.Width - HSpacing * 2 + HSpacing / 2;
                else
                    cboTitleProportion.Left = txtTitle.Left + txtTitle.Width + HSpacing / 2;
            }
            else
                cboTitleProportion.Left = txtTitle.Left + txtTitle.Width + HSpacing / 2;
            // The combo font is 7.8 points times the scale factor. The caption and title fonts use
            // 12 and 12.7 points through SetFont.
            var iFontCboSize = (float)7.8 * (1 + Convert.ToInt32(cmdLargeSmall.Tag));
            Font cboFontCbo = new Font("Microsoft Sans Serif", iFontCboSize);
            cboTitleProportion.Font = cboFontCbo;

            var iFontCaptionSize = (float)12 * (1 + Convert.ToInt32(cmdLargeSmall.Tag));
            Font drawCaptionFont = SetFont(iFontCaptionSize);
            txtMultiLine.Font = drawCaptionFont;
            var iFontTitleSize = (float)12.7 * (1 + Convert.ToInt32(cmdLargeSmall.Tag));
            Font drawTitleFont = SetFont(iFontTitleSize);
            txtTitle.Font = drawTitleFont;

            // Zoom is a percentage added to 100. A scroll value of 50 makes the picture 150% of
            // the available height. A non-zero zoom centres it vertically, and zero pins it to the
            // top.
            pictureBox1.Height = (splitContainer1.Panel1.Height - menuStrip1.Height) * (hScrollBar1.Value + 100) / 100;
            if (hScrollBar1.Value == 0)
                pictureBox1.Top = 0;
            else
                pictureBox1.Top = (splitContainer1.Panel1.Height - pictureBox1.Height) / 2;

            lblHeight.Top = cboTitleProportion.Top - lblHeight.Height - VSpacing / 6;
            lblHeight.Left = cboTitleProportion.Left - cboTitleProportion.Width / 6;

            cboCaptionProportion.Top = txtMultiLine.Top;
            cboCaptionProportion.Left = cboTitleProportion.Left;
            cboCaptionProportion.Font = cboFontCbo;

            gpAlign.Left = cboCaptionProportion.Left;
            // The gap below the caption combo grows fivefold in large mode, since 1 + 4 * Tag is
            // 5.
            gpAlign.Top = cboCaptionProportion.Top + cboCaptionProportion.Height + HSpacing / 4 * (1 + 4 * Convert.ToInt32(cmdLargeSmall.Tag));
            var iAlignRight = gpAlign.Left + gpAlign.Width;
            lblZoom.Top = hScrollBar1.Top + hScrollBar1.Height / 2 - lblZoom.Height / 2;

            cmdAddToImage.Width = gpAlign.Width;

            cmdApply.Left = txtTitle.Left + txtTitle.Width - cmdApply.Width;
            cboTag.Left = cmdApply.Left - Convert.ToInt32(cboTag.Width * 1.05);
            rbAdd.Left = cboTag.Left - rbAdd.Width;
            rbRemove.Left = rbAdd.Left;

            cmdHideControls.Top = cboTitleProportion.Top;
            // Gives square buttons 1.4 times cmdSize.Height in large mode and 1.0 times it
            // otherwise.
            cmdHideControls.Width = Convert.ToInt32(cmdSize.Height * (1.0+Convert.ToInt32(cmdLargeSmall.Tag)*0.4));
            cmdHideControls.Height = cmdHideControls.Width;
            cmdHideControls.Left = gpAlign.Left + gpAlign.Width - cmdHideControls.Width;
            cmdLargeSmall.Top = cmdHideControls.Top;
            cmdLargeSmall.Width = cmdHideControls.Width;
            cmdLargeSmall.Height = cmdHideControls.Width;
            cmdLargeSmall.Left = cmdHideControls.Left - cmdLargeSmall.Width - HSpacing / 6;
            cmdLargeSmall.Top = cmdHideControls.Top;

            imgSplit.Left = cmdLargeSmall.Left;
            imgSplit.Top = cmdLargeSmall.Top - cmdLargeSmall.Height;
            imgSplit.Width = cmdLargeSmall.Width;
            imgSplit.Height = cmdLargeSmall.Height * 4 / 5;

            // In the SetTags layout the one/all group, add-to-image button and date controls hang
            // off the tag combo and radio buttons. The other layout anchors them to the right edge
            // of the alignment group.
            if (Common.IsSetTags())
            {
                gpOneAll.Left = cboTag.Left + cboTag.Width - gpOneAll.Width;

                cmdAddToImage.Left = gpOneAll.Left - cmdAddToImage.Width;

                cmdSetDateInfo.Left = rbRemove.Left - cmdSetDateInfo.Width - HSpacing;
                cmdSetDate.Left = cmdSetDateInfo.Left - cmdSetDate.Width - HSpacing / 2;
                dtPickerFile.Left = cmdSetDate.Left - dtPickerFile.Width - HSpacing / 4;

                cmdClearAll.Top = cmdApply.Top;
                cmdClearAll.Left = cmdApply.Left + cmdApply.Width + HSpacing / 2;
                cmdClearAll.Height = cmdApply.Height;
            }
            else
            {
                gpOneAll.Left = cmdClearAll.Left - gpOneAll.Width;
                cmdAddToImage.Top = hScrollBar1.Top;
                cmdAddToImage.Left = iAlignRight - cmdAddToImage.Width;
                cmdAddToImage.Height = cmdSlideShow.Height;

                cmdTranslator.Top = cmdAddToImage.Top;
                cmdTranslator.Left = cmdAddToImage.Left - Convert.ToInt32(cmdTranslator.Width * 1.1);
                cmdTranslator.Height = cmdSlideShow.Height;

                cmdSetModified.Top = cmdAddToImage.Top;
                cmdSetModified.Visible = true;
                cmdSetModified.Left = cmdTranslator.Left - Convert.ToInt32(cmdSetModified.Width * 1.1);
                cmdSetModified.Height = cmdSlideShow.Height;

                cmdClearAll.Top = cmdAddToImage.Top + cmdAddToImage.Height + VSpacing / 6;
                cmdClearAll.Left = iAlignRight - cmdClearAll.Width;
                cmdClearAll.Height = cboAspectRatio.Height;
                // If cmdSetModified would overlap the centred zoom bar, the bar and its label are
                // moved left of it.
                if (cmdSetModified.Left < hScrollBar1.Left + hScrollBar1.Width)
                {
                    hScrollBar1.Left = cmdSetModified.Left - hScrollBar1.Width - HSpacing;
                    lblZoom.Left = hScrollBar1.Left - lblZoom.Width;
                }
            }

            lblAspectRatio.Left = cmdClearAll.Left - lblAspectRatio.Width - HSpacing / 2;
            // The aspect ratio combo sits one gap below cmdSetModified. In the SetTags layout both
            // are hidden.
            cboAspectRatio.Top = cmdSetModified.Top + cmdSetModified.Height + VSpacing / 6;
            cboAspectRatio.Left = lblAspectRatio.Left - cboAspectRatio.Width - HSpacing / 2;
            cboAspectRatio.Font = cboFontCbo;
            lblAspectRatio.Top = cboAspectRatio.Top + cboAspectRatio.Height / 2 - lblAspectRatio.Height / 2;
            lblStatus.Left = cmdEdit.Left + Convert.ToInt32(cmdEdit.Width * 1.1);
            lblStatus.Top = cmdStart.Top;
            // The status label fills the space between the edit button and the aspect ratio combo.
            lblStatus.Width = cboAspectRatio.Left - lblStatus.Left - HSpacing / 4;
            lblProgress2.Left = 0;
        }

        /// <summary>
        /// Sets the title box width so that the alignment group fits to its right. For a
        /// captionable video it also leaves room for cmdEmbed placed right after it; otherwise
        /// cmdEmbed is hidden.
        /// </summary>
        private void SetEmbed()
        {

            if (LocalFilesToShow != null)
            {
                if (!Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                {
                    txtTitle.Width = pictureBox1.Width - txtTitle.Left - gpAlign.Width -  HSpacing * 2;
                    cmdEmbed.Visible = false;
                }
                else
                {
                    txtTitle.Width = pictureBox1.Width - txtTitle.Left - cmdEmbed.Width - gpAlign.Width-  HSpacing * 3;
                    cmdEmbed.Left = txtTitle.Left + txtTitle.Width + HSpacing;
                    cmdEmbed.Visible = true;
                }
            }
            else
            {
                txtTitle.Width = pictureBox1.Width - txtTitle.Left - gpAlign.Width -  HSpacing * 2;
                cmdEmbed.Visible = false;
            }
        }

        /// <summary>
        /// With an item index of -1, CB_SETITEMHEIGHT sets the height of the combo's selection
        /// field rather than that of a list item.
        /// </summary>
        private void SetComboBoxHeight(IntPtr comboBoxHandle, int comboBoxDesiredHeight)
        {
            const int itemIndexForTextBox = -1;

            SendMessage(comboBoxHandle, CB_SETITEMHEIGHT, itemIndexForTextBox, comboBoxDesiredHeight);
        }

        private void splitContainer1_Panel2_Resize(object sender, EventArgs e)
        {
        }

        private void splitContainer1_Panel2_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        private void PictureView_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// For WM_SYSCOMMAND maximize (0xF030) or restore (0xF120), it restarts the video caption
        /// timer when a captionable video is shown outside SetTags. Errors, such as an empty list,
        /// are swallowed, and so are errors from default handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x112) // WM_SYSCOMMAND
            {
                if (m.WParam == new IntPtr(0xF030) || m.WParam == new IntPtr(0xF120))  //Maximize or restore
                {
                    try
                    {
                        if (!Common.IsSetTags() && Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                            tmrVideoCaption.Enabled = true;
                    }
                    catch { }
                }
            }
            try
            {
                base.WndProc(ref m);
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// Keyboard shortcuts for the whole form. Escape stops a running slideshow, Left and Right
        /// save and move one file, and Up and Down change the zoom by 2. The base result is still
        /// returned, so normal key handling continues. After an exception the method returns true,
        /// which marks the key as handled.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {

            try
            {
                if (keyData == Keys.Escape)
                {
                    bCopyCaptioned  = false;
                    // A cmdBatch.Tag of "0" marks a running slideshow. Resetting it to "1" and
                    // showing the Play image puts the button back in its start state.
                    if (cmdBatch.Tag.ToString() == "0")  //ie slideshow is playing
                    {
                        cmdBatch.Tag = "1"; //Takes in to account the behaviour of the button
                        cmdBatch.BackgroundImage = Properties.Resources.Play;
                        timer1.Enabled = false;
                        tmrSlideShow.Enabled = false;
                        StopSlideshow();
                        ChangeControls(true);
                        this.Text = this.Text.Replace(" - Slideshow", "");
                    }
                }
                if (keyData == Keys.Left)
                {
                    SaveAndMove(-1);
                }
                if (keyData == Keys.Right)
                {
                    SaveAndMove(1);
                }
                if (keyData == Keys.Up)
                {
                    // Up only steps when Value is at most Maximum - 2, so Value + 2 never passes
                    // Maximum. Down only steps from 2 or more, so Value never goes below 0.
                    if (hScrollBar1.Value < hScrollBar1.Maximum - 1) hScrollBar1.Value = hScrollBar1.Value + 2;
                }
                if (keyData == Keys.Down)
                {
                    if (hScrollBar1.Value > 1) hScrollBar1.Value = hScrollBar1.Value - 2;
                }


                return base.ProcessCmdKey(ref msg, keyData);
            }
            catch (Exception ex)
            {
                Common.LogError("ProcessCmdKey", ex, "", "Error", true, -1, null, null);
                //Something went wrong when trying to move to previous/next frame after pressing left/right arrow key
                return true;
            }
        }

        /// <summary>
        /// Saves any edited title or caption before moving on, comparing them with the values
        /// stored at load. A captionable video is re-shown and the caption timer started. Other
        /// files get the text drawn below them by AddCaptionBelow.
        /// </summary>
        private void ApplyAndMoveNext()
        {
            //Applies any change to the file as appropriate before moving to the next file
            if (!Common.IsSetTags())
            {
                if (txtMultiLine.Text != Common.sMultiLineLoaded || txtTitle.Text != Common.sTitleLoaded)
                {
                    if(!Common.IsSetTags() && Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                    {
                        ShowImage(true);
                        tmrVideoCaption.Enabled = true;
                    }
                    else
                    AddCaptionBelow(LocalFilesToShow[iSeq], txtMultiLine.Text, txtTitle.Text, false, true);
                }
            }
            bCaptionEntered = false;
            // At the last file iSeq stays put, so ShowImage shows the same file again.
            if (iSeq < LocalFilesToShow.GetUpperBound(0)) iSeq++;
            ShowImage(true);
            txtTitle.Focus();
        }

        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {

        }
    }
}
