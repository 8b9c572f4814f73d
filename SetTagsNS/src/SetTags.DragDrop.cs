/*
 * Event handlers for the main tagging form: loading files, folders and URLs by drag and drop or
 * dialogs, choosing what the tagged-items grid shows, deleting tags from grid rows, dragging tags
 * onto rows, and the tag-list context menu. Dropped or dialog-loaded items are collected in
 * FilesInFolder, copied to InputFiles, and shown through SetDGTagged. gDisplay records which view
 * is on screen, and RefreshGrid uses it to rebuild that same view after a change. Tagged items in
 * InputFiles are told apart only by the "[!TS!" marker in their path, and mail items come from
 * AddTaggedMails or AddTaggedMails2 rather than from InputFiles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using MediaInfoDotNet;
using System.Management;
using System.Runtime.InteropServices;
using Global;
using System.Linq;
using ListBoxWithToolTip;
using HtmlAgilityPack;
using Microsoft.Win32;
using System.Security.Principal;
using System.Net.Http;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using XmpCore;
using ImageMagick;
using System.Linq.Expressions;
using NReco.PdfRenderer;
using System.Drawing.Imaging;
using System.Numerics;
using ExifLib;
using System.Security.Policy;
using System.Xml.Linq;
namespace SetTagsNS
{
    public partial class SetTags : Form
    {
        /// <summary>
        /// Rebuilds the Tagged_Items view after purging shortcuts, but only in the two shortcut
        /// modes where that is supported. The mode is read from the registry as the name of the
        /// radio button that set it.
        /// </summary>
        private void cmdRefreshGrid_Click(object sender, EventArgs e)
        {

            // Other views have their own rebuild path through RefreshGrid, so this button refuses
            // them and names the current view with underscores shown as spaces.
            if (gDisplay != GridDisplay.Tagged_Items)
            {
                MessageBox.Show("Display is showing " + gDisplay.ToString().Replace("_", " ") +
                    ". Refresh only available when showing Tagged Items via Show Tagged button using Drive Letter and Server Name shortcut modes.");
                return;
            }
            if (dgTagged.Rows.Count == 0)
            {
                MessageBox.Show("No data shown to refresh");
                return;
            }
            string sShortcutMode;

            sShortcutMode = Common.AppNameKey.GetValue("ShortcutMode").ToString();
            // Drive-letter and mapped-drive modes purge stale shortcuts first, so ShowTaggedInGrid
            // lists only what remains. The relative-path, copy and move modes get a message. A
            // mode value not listed here does nothing.
            switch (sShortcutMode) {
                case "rbDriveLetter":
                case "rbMappedDrive":
                    PurgeShortcuts(lblTagProgress,false);
                    ShowTaggedInGrid();
                    break;
                case "rbRelativePath":
                case "rbCopy":
                case "rbMove":
                    MessageBox.Show("Refresh only available when using Drive Letter and Server Name shortcut modes");
                    break;
            }

            return;
        }
        private void cmdDeleteSelectedTags_Click(object sender, EventArgs e)
        {
            DeleteSelectedFromGrid();
        }
        /// <summary>
        /// Removes tags from the grid rows the user selected, after a Yes/No confirmation. One
        /// selected row is checked for existing tags and handled by DeleteSelectedTagsSingle.
        /// Several rows go to DeleteSelectedTagsMultiple, whose result becomes the new
        /// FilesInFolder. Either way, RefreshGrid then redraws the current view.
        /// </summary>
        private void DeleteSelectedFromGrid()
        {
            if (MessageBox.Show("Delete tag(s) from " + dgTagged.SelectedRows.Count.ToString() + " items selected from grid?",
               "Delete tag(s) from items", MessageBoxButtons.YesNo) == DialogResult.No)
                return;

            // sFolderToTag is cleared first, so it is set only when the selected row really is a
            // directory.
            sFolderToTag = "";
            if (dgTagged.SelectedRows.Count == 1)
            {
                DataGridViewRow row = dgTagged.SelectedRows[0];
                // The path is built as cell 1 + separator + cell 2 + cell 3, with no separator
                // between cells 2 and 3; for example "C:\Docs", "report", ".pdf" gives
                // "C:\Docs\report.pdf".
                string file = row.Cells[1].Value.ToString() + Path.DirectorySeparatorChar + row.Cells[2].Value.ToString() + row.Cells[3].Value.ToString();
                if (IsFileOrFolder(file))
                {
                    if (Directory.Exists(file)) sFolderToTag = file; else sFolderToTag = "";
                    // For a folder row the tags are read from cell 1 alone, and that string is
                    // what DeleteSelectedTagsSingle receives.
                    if (sFolderToTag != "") file = row.Cells[1].Value.ToString();
                    if (Common.GetDocTagsFromName(ref file, false, true) == "")
                    {
                        MessageBox.Show("No tags present in file or folder path to remove.");
                        return;
                    }                 
                }
                else
                {
                    // A row that is neither a file nor a folder is treated as a mail item unless
                    // cell 1 holds a URL. For a mail item, cell 5 supplies the Outlook entry ID
                    // used to look up its tags.
                    if (!IsURL(row.Cells[1].Value.ToString()))
                    {
                        file = row.Cells[5].Value.ToString();
                        string sErr = "";
                        // Single quotes in the entry ID are doubled so the value stays inside the
                        // SQL string literal.
                        DataTable dt = Common.GetFromDB(Common.sEnv, "Select Tag from MailTags Inner Join Mail on Mail.MailID = MailTags.MailID where Mail.OutlookEntryID = '" + file.Replace("'", "''") + "'", ref sErr);
                        if (sErr != "")
                            Common.ShowUserError("Error " + sErr + " getting MailTags from Mail inner Join MailTags with EntryID = " + file);
                        // A null or empty table stops the delete here; only a mail item with tags
                        // continues to DeleteSelectedTagsSingle.
                        if ( dt == null || dt.Rows.Count == 0)
                        {
                            MessageBox.Show("No tags applied mail item  to remove.");
                            return;
                        }
                    }
                    else // must be URL for this branch
                    {
                        file = row.Cells[1].Value.ToString();
                        // An empty tag string from GetURLTags means the URL has nothing to remove,
                        // so the delete stops before any change is made.
                        string sTagsURL = GetURLTags(row.Cells[1].Value.ToString());
                        if (sTagsURL == "")
                        {
                            MessageBox.Show("No tags applied to URL  to remove.");                            
                            return;
                        }
                    }
                }
          
                string sResult = "";
                DeleteSelectedTagsSingle(file, ref sResult,true);
                // sResult from the delete is shown in lblFile only when the grid holds exactly one
                // row.
                if (dgTagged.Rows.Count == 1) lblFile.Text = sResult;
            }
            else
            {
                // bFolders is set for every row that is not an existing directory, while
                // sFolderToTag keeps the last row that is one. Both being set means the selection
                // mixes the two kinds, which is refused below.
                bool bFolders = false;
                List<string> lFiles = new List<string>();
                foreach (DataGridViewRow row in dgTagged.SelectedRows) // grid selected files
                {
                    string file = row.Cells[1].Value.ToString() + Path.DirectorySeparatorChar + row.Cells[2].Value.ToString() + row.Cells[3].Value.ToString();
                    // Folder rows with empty cells 2 and 3 end in a separator; trimming it turns
                    // "C:\Docs\" into "C:\Docs" so Directory.Exists and the tag lookup see the
                    // plain folder path.
                    file = file.TrimEnd(Path.DirectorySeparatorChar);
                    if (Directory.Exists(file)) sFolderToTag = file; else bFolders = true;
                    if (!IsFileOrFolder(file)) // is it a Mail item or URL?
                    {
                        if (!IsURL(row.Cells[1].Value.ToString()))
                        {
                            file = row.Cells[5].Value.ToString();
                        }
                        else
                        {
                            file = row.Cells[1].Value.ToString(); // URL
                        }
                    }                        
                    
                    lFiles.Add (file);  // list made up of file, folder or Mail EntryID

                }
                if (bFolders && sFolderToTag !="")
                {
                    MessageBox.Show("Deleting tags from selection containing folder and other item  types not supported. Ensure selection only contains folders or only contains other item types");
                    return;
                }           
                List<string> lRet= DeleteSelectedTagsMultiple(lFiles);  // returns list of tagged items inside selected operations

                // The returned list replaces the loaded items, so a later Input_Data refresh shows
                // the post-delete paths.
                FilesInFolder = lRet.ToArray();
            }
            RefreshGrid();

        }
        /// <summary>
        /// Re-runs the data source that matches gDisplay. Only one branch can apply, because
        /// gDisplay holds a single value.
        /// </summary>
        private void RefreshGrid()
        {
            if (gDisplay == GridDisplay.Input_Data)
            {
                // Input_Data is rebuilt from the last tagged folder when the input came from a
                // folder, otherwise from FilesInFolder as it now stands.
                if (bFolder)
                    AddFolderContentToGrid(Common.AppNameKey.GetValue("LastTagFolder").ToString());
                else
                    SetDGTagged(FilesInFolder, true,false);
            }
            if (gDisplay == GridDisplay.Tagged_Items)
            {
                ShowTaggedInGrid();               
            }
            if (gDisplay == GridDisplay.All_Tagged_Items_In_Input)
            {
                // Only input paths that contain the "[!TS!" marker count as tagged in this view.
                string[] sShow = InputFiles.Where(x => x.Contains("[!TS!")).ToArray();
                SetDGTagged(sShow, true, false);
            }
            if (gDisplay == GridDisplay.All_Tagged_Items)
            {
                // This mode is rebuilt from GetTaggedFilePathsAll2, not from InputFiles, so it can
                // list tagged items that were never loaded as input.
                string[] sTagged = GetTaggedFilePathsAll2(true, true);
                SetDGTagged(sTagged, true, false);
            }
            if (gDisplay == GridDisplay.Untagged_Items)
            {
                // Untagged items are the input paths without the marker, listed after untagged
                // mail items from AddTaggedMails2 with MailTag.NoTag. For example, input {a,
                // b[!TS!x]} plus one untagged mail gives {mail, a}.
                List<string> lTemp = InputFiles.Where(x => x.Contains("[!TS!")).ToList();
                string[] sShow = InputFiles.Except(lTemp).ToArray();

                List<string> lTotal = new List<string>();
                AddTaggedMails2(ref lTotal, null, MailTag.NoTag);

                foreach (string s in sShow)
                {
                    lTotal.Add(s);
                }               

                SetDGTagged(lTotal.ToArray(), true, false);
            }
            
        }
        /// <summary>
        /// Switches to the Input_Data view and shows every loaded item, tagged or not.
        /// </summary>
        private void cmdShowInput_Click(object sender, EventArgs e)
        {
            gDisplay = GridDisplay.Input_Data;
            
            if (InputFiles.Count() == 0)
            {
                MessageBox.Show("No files loaded");
            }
            else
                SetDGTagged(InputFiles, true,false);
        }     
        /// <summary>
        /// Lists mail items with any tag first, then input paths carrying the "[!TS!" marker. A
        /// later RefreshGrid in this mode rebuilds from GetTaggedFilePathsAll2 instead.
        /// </summary>
        private void cmdShowAll_Click(object sender, EventArgs e)
        {
            gDisplay = GridDisplay.All_Tagged_Items;
            string[] sShow = InputFiles.Where(x => x.Contains("[!TS!")).ToArray();
            List<string> lReturn = new List<string>();
            AddTaggedMails2(ref lReturn, null, MailTag.AnyTag);
            foreach (string s in sShow)
            {
                lReturn.Add(s);
            }
            SetDGTagged(lReturn.ToArray(), true, false);
        }
        /// <summary>
        /// Builds the same untagged list as RefreshGrid's Untagged_Items branch, but collects mail
        /// items with AddTaggedMails and an empty string in place of AddTaggedMails2 and null.
        /// </summary>
        private void cmdShowNone_Click(object sender, EventArgs e)
        {
            gDisplay = GridDisplay.Untagged_Items;
            
            List<string> lTemp = InputFiles.Where(x => x.Contains("[!TS!")).ToList();
            string[] sShow = InputFiles.Except(lTemp).ToArray();
          
            List<string> lTotal = new List<string>();
            AddTaggedMails(ref lTotal, "", MailTag.NoTag);

            foreach (string s in sShow)
            {
                lTotal.Add(s);
            }
            
            SetDGTagged(lTotal.ToArray(), true, false);
        }
        /// <summary>
        /// Pauses the player on the first tick after it starts playing, which leaves a still frame,
        /// and then stops the timer. Until playback starts, the timer keeps ticking.
        /// </summary>
        private void tmrVideo_Tick(object sender, EventArgs e)
        {
            if (axShow.playState == WMPLib.WMPPlayState.wmppsPlaying)
            {
                axShow.Ctlcontrols.pause();
                tmrVideo.Enabled = false;
            }
        }

        private void button1_Click_1(object sender, EventArgs e)
        {

        }

        private void dgTagged_DoubleClick(object sender, EventArgs e)
        {
            OpenSelectedItem();

        }
        /// <summary>
        /// Only raises the bStopLoad flag and shows "Stopping.."; the loading loop that reads the
        /// flag decides when to stop.
        /// </summary>
        private void cmdStopLoad_Click(object sender, EventArgs e)
        {
            bStopLoad = true;
            lblTagProgress.Text = "Stopping..";
            return;
        }

        private void lblStatus_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A right click selects just the row under the pointer and opens it. Clicks on headers or
        /// empty space give RowIndex -1 and are ignored, and any error is shown to the user instead
        /// of being thrown.
        /// </summary>
        private void dgTagged_MouseDown(object sender, MouseEventArgs e)
        {


            try
            {

                if (e.Button == MouseButtons.Right)
                {

                    DataGridView.HitTestInfo hit = dgTagged.HitTest(e.X, e.Y);

                    if (hit.RowIndex == -1) return;
                    dgTagged.ClearSelection();
                    dgTagged.Rows[hit.RowIndex].Selected = true;
                    OpenSelectedItem();
                }
            }
            catch (Exception ex)
            {
                Common.ShowUserMessage(ex.Message, "");
            }

        }
        /// <summary>
        /// The info buttons each open a fixed help topic; the All and None buttons share the same
        /// page.
        /// </summary>
        private void cmdShowInputInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Loading-Items.html");
        }
        private void cmdShowTaggedInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Displaying-Tagged-and-Untagged-Items.html");
        }
        private void cmdShowAllInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "All-Tagged-and-Not-Tagged-Display.html");
        }
        private void cmdShowNoneInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "All-Tagged-and-Not-Tagged-Display.html");
        }
        private void cmdRefreshInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Purging-the-Facet-Folder.html");
        }
        /// <summary>
        /// Watches the tag name/description file in the facet folder. When its last-write time,
        /// compared as a string, no longer matches the value stored in the registry, it offers a
        /// restart.
        /// </summary>
        private void tmrTagNameDesc_Tick(object sender, EventArgs e)
        {
            string sTagListFn = Common.GetFacetFolder() + "\\TagNameDesc.txt";
            if (File.Exists(sTagListFn) && Common.AppNameKey.GetValue("TagNameDescDate") != null)
            {
                string sDateDiff = File.GetLastWriteTime(sTagListFn).ToString();

                if (sDateDiff != Common.AppNameKey.GetValue("TagNameDescDate").ToString())
                {
                    // The timer is stopped before the prompt, so the question is asked once;
                    // answering No leaves it stopped.
                    tmrTagNameDesc.Enabled = false;
                    if (MessageBox.Show("Tag list " + sTagListFn + " has changed. Restart SetTags?",
                        "Tag list has changed", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // On Yes, the changed file is loaded before the restart so the new list is
                        // what the next session starts with.
                        LoadNameDescFile(sTagListFn, false);
                        Common.CloseAndRestart();
                    }
                }
                
            }
        }
        /// <summary>
        /// From ResizeBegin until resize_flag is set true again, Resize events skip MoveControls,
        /// so controls are not re-laid-out at every step of a drag-resize.
        /// </summary>
        private void SetTags_ResizeBegin(object sender, EventArgs e)
        {
            resize_flag = false;
        }
        private void SetTags_Resize(object sender, EventArgs e)
        {
            if (!resize_flag) return;
            MoveControls();
            resize_flag = true;
        }
        
        /// <summary>
        /// Accepts a drop on the file label. File-list data is preferred; if there is none, a
        /// single text item is taken as a URL, and any other data is ignored.
        /// </summary>
        private void lblFile_DragDrop(object sender, DragEventArgs e)
        {
            List<string> lFiles = new List<string>();
            if (e.Data.GetData(DataFormats.FileDrop) == null)  // see if it was text as URL dragged
            {
                if (e.Data.GetData(DataFormats.Text) != null)  // URLs dragged
                {
                    lFiles.Add ((string)e.Data.GetData(DataFormats.Text));
                }
                else return;
            }
            else
            {
                string[] sDragged = (string[])e.Data.GetData(DataFormats.FileDrop);
                lFiles = sDragged.ToList();
            }
            if (!lFiles.Any()) return;
            
            int iFolders = 0;
            int iFiles = 0;
            List<string> lFolders = new List<string>();
            List<string> lFilesRet = new List<string>();

            // Each item is sorted into folders (lFolders) or files and URLs (lFilesRet). Items
            // that are neither get a message, and text that looks like an Outlook message gets a
            // different message.
            foreach (string filedrag in lFiles)
            {
                bool bMatch = false;
                if (System.IO.Directory.Exists(filedrag))
                {
                    bMatch = true;
                    iFolders++;
                    lFolders.Add(filedrag);
                }
                if (System.IO.File.Exists(filedrag) || IsURL(filedrag))
                {
                    bMatch = true;
                    iFiles++;
                    lFilesRet.Add(filedrag);
                }
                if (IsDraggedOutlookMailMessage(filedrag))
                {
                    MessageBox.Show("Dropped Item appears to be an Outlook mail message. These can only be tagged from within the Outlook application. Close SetTags and click Tag Selected from the SetTags Ribbon item in Outlook");
                }
                else if (!bMatch)
                {
                    MessageBox.Show("Item " + filedrag + "is not a file, folder or URL and cannot be tagged.");
                }
            }

            if (iFolders == 0 && iFiles == 0)
            {
                MessageBox.Show("No taggable files, folders or URLs present in dropped items");
                return;
            }
            // A non-empty FilesInFolder leads to an Append or Replace choice. Replace sets the
            // offset to 0, so the new items overwrite from the start.
            int iFilesInFolderAppended = FilesInFolder == null ? 0 : FilesInFolder.Length;
            if (iFilesInFolderAppended > 0)
                if (MessageBox.Show(iFilesInFolderAppended.ToString() + " Items already loaded. Append new items to existing (Yes) or Replace (No)?", "Items already loaded",
                    MessageBoxButtons.YesNo) == DialogResult.No) iFilesInFolderAppended = 0;

            // Folders go to CheckFolders together with the append offset; files are not added here
            // for folders.
            if (iFolders >= 1) // No need to add files in folders to FilesInFolder as these are expanded
            {
                CheckFolders(lFolders.ToArray(), iFilesInFolderAppended);
            }

            if (iFiles >0)
            {
                // New files are written after the first iFilesInFolderAppended + iFolders slots.
                // For example, with 3 items kept and 1 folder, two files go to indexes 4 and 5 as
                // the array grows to 5 and then 6. Array.Resize also trims leftover entries when
                // Replace makes the array shorter.
                int iCount = 1;
                foreach (string s in lFilesRet)
                {
                    Array.Resize(ref FilesInFolder, iCount + iFilesInFolderAppended + iFolders);
                    FilesInFolder[iFilesInFolderAppended + iFolders + iCount - 1] = s;
                    iCount ++;
                }
                // The label shows the path when exactly one item was dropped, otherwise a generic
                // text.
                if (lFiles.Count() == 1) lblFile.Text = lFilesRet.ToArray()[0];
                else lblFile.Text = "Multiple files Selected";

                cmdDeleteAll.Enabled = true;
                deleteAllToolStripMenuItem.Enabled = true;
                cmdCreateFacets.Enabled = true;
                createFacetsToolStripMenuItem.Enabled = true;
                bMultiFiles = true;

                txtTags.Text = "";
                // Only a single dropped URL is stored in the URL table, with its page text and
                // load time. An existing record is kept unless the user agrees to replace it, in
                // which case it is deleted first so the insert does not duplicate it.
                if (iFiles == 1 && IsURL(lFilesRet.ToArray()[0]))
                {                   
                    string sURL = lFilesRet.ToArray()[0];
                    bool bStore = true;
                    if (Common.RecordExists(Common.sEnvNetwork, "URL", "URL", sURL, "", true))
                    {
                        if (MessageBox.Show("Database entry  already exists for URL" + sURL + ". Do you want to replace it?", "Replace existing URL record",
                          MessageBoxButtons.YesNo) == DialogResult.No) bStore = false;
                        else
                            Common.RecordDelete(Common.sEnvNetwork, "URL", "URL", sURL);  // delete existing tag URL entry
                    }
                    if (bStore)
                    {
                        string sPageText = GetURLContent(sURL, 8000);
                        Common.RecordInsert3(Common.sEnvNetwork, "URL", "URL", sURL, "DateLoaded", DateTime.Now, "Text", sPageText);
                    }
                }

                SetDGTagged(FilesInFolder, true,false);
            }
            // The apply and delete-selected buttons are enabled only when tags are already
            // selected in the tag list.
            if (chkListTags.SelectedItems.Count > 0)
            {
                cmdApply.Enabled = true;
                cmdDelSelected.Enabled = true;
            }

            // Whatever FilesInFolder now holds becomes the input set, including folder slots.
            InputFiles = FilesInFolder;
            return;

        }
        /// <summary>
        /// Returns true when the text has more than one tab character; "a\tb" gives false and
        /// "a\tb\tc" gives true.
        /// </summary>
        private bool IsDraggedOutlookMailMessage(string sTest)
        {
            int iTabCount = sTest.Count(ch => ch == '\t');
            if (iTabCount >1 ) return true; else return false;

        }
        private void SetTags_DragEnter(object sender, DragEventArgs e)
        {
        }
        private void SetTags_DragDrop(object sender, DragEventArgs e)
        {

        }
        /// <summary>
        /// The drag effect follows the data formats lblFile_DragDrop reads: a file list gets Copy,
        /// text (a URL) gets All, and anything else is refused.
        /// </summary>
        private void lblFile_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
            {
                if (e.Data.GetDataPresent(DataFormats.Text)) {
                    e.Effect = DragDropEffects.All; // can be dragged a URL text
                }
                else
                   e.Effect = DragDropEffects.None;
            }
        }
        private void deleteAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteAllTagsMaster();
        }
        private void createFacetsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateFacets();
        }
        private void infoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Creating-Facet-Folder.html");
        }
        private void infoToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Delete-Operations.html");
        }

        /// <summary>
        /// Keeps the rule that the view box is shown only together with the input data box: turning
        /// the view box on also turns the input box on. Both states are saved to the registry as
        /// "True" or "False".
        /// </summary>
        private void viewBoxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            viewBoxChecked = !viewBoxChecked; // viewBox/MediaPlayer  and inputBox.
            viewBoxToolStripMenuItem.Checked = viewBoxChecked;
            Common.AppNameKey.SetValue("viewBoxChecked", viewBoxChecked.ToString());

            if (viewBoxChecked == true && inputDataBoxChecked == false)
            {
                inputDataBoxChecked = !inputDataBoxChecked;
                inputDataBoxToolStripMenuItem.Checked = inputDataBoxChecked;
                Common.AppNameKey.SetValue("inputDataBoxChecked", inputDataBoxChecked.ToString());
            }
            MoveControls();
        }

        private void inputDataBoxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            inputDataBoxChecked = !inputDataBoxChecked;
            inputDataBoxToolStripMenuItem.Checked = inputDataBoxChecked;
            Common.AppNameKey.SetValue("inputDataBoxChecked", inputDataBoxChecked.ToString());

            // Turning the input box off also turns the view box off, keeping the same rule from
            // the other side.
            if (inputDataBoxChecked == false && viewBoxChecked == true)
            {
                viewBoxChecked = !viewBoxChecked;
                viewBoxToolStripMenuItem.Checked = viewBoxChecked;
                Common.AppNameKey.SetValue("viewBoxChecked", viewBoxChecked.ToString());
            }
            MoveControls();
        }
        /// <summary>
        /// A Ctrl+mouse-down starts tmrchkList, whose tick begins dragging the checked tags;
        /// without Ctrl, clicks act normally on the list.
        /// </summary>
        private void chkListTags_MouseDown(object sender, MouseEventArgs e)
        {

            if (Control.ModifierKeys == Keys.Control )
            {
                tmrchkList.Enabled = true;
            }
            
        }

        /// <summary>
        /// Drops dragged tag text onto a grid row. e.X and e.Y are screen coordinates, so they are
        /// converted to grid client coordinates before the hit test, and a drop outside a row does
        /// nothing.
        /// </summary>
        private void dgTagged_DragDrop(object sender, DragEventArgs e)
        {
            if (chkListTags.SelectedItems.Count == 0) MessageBox.Show("No tag selected to be dragged onto file in grid");
            string sText = (string)e.Data.GetData(DataFormats.Text);
            Point clientPoint = new Point(e.X, e.Y);
            Point pt = dgTagged.PointToClient(clientPoint);
            DataGridView.HitTestInfo hit = dgTagged.HitTest(pt.X, pt.Y);
            if (hit.RowIndex == -1) return;
            // All rows are deselected first, so AddTagToSelected acts only on the row under the
            // drop point.
            for (int i = 0; i < dgTagged.Rows.Count; i++)
            {
                dgTagged.Rows[i].Selected = false;
            }
            dgTagged.Rows[hit.RowIndex].Selected = true;
            if (sText != "") AddTagToSelected();
            // Only the Input_Data view is redrawn here, from the folder or from FilesInFolder, so
            // the new tag shows in the row.
            if (gDisplay == GridDisplay.Input_Data)
            {
                if (bFolder)
                    AddFolderContentToGrid(Common.AppNameKey.GetValue("LastTagFolder").ToString());
                else
                    SetDGTagged(FilesInFolder, true,false);
            }
        }
        /// <summary>
        /// Starts a Copy drag of the checked tags, carrying DisplayText for one item or a
        /// comma-separated list for several; for example "Work" and "Tax" give "Work,Tax". It runs
        /// once per start because the timer is stopped at the end.
        /// </summary>
        private void tmrchkList_Tick(object sender, EventArgs e)
        {
            if (chkListTags.CheckedItems.Count != 0)
            {
                if (chkListTags.CheckedItems.Count == 1)
                {

                    ListBoxItem itm = chkListTags.CheckedItems[0] as ListBoxItem;
                    if (itm != null)
                    {
                        chkListTags.DoDragDrop(itm.DisplayText.ToString(),
                            DragDropEffects.Copy);
                    }
                }
                else
                {
                    string sTags = "";
                    foreach (ListBoxItem itm in chkListTags.CheckedItems)
                    {
                        sTags = sTags + itm.DisplayText + ",";
                    }
                    // Removes the trailing comma that the loop leaves after the last tag.
                    sTags = sTags.Substring(0, sTags.Length - 1);
                    chkListTags.DoDragDrop(sTags,
                        DragDropEffects.Copy);
                }
            }
            tmrchkList.Enabled = false;
        }
        /// <summary>
        /// The grid accepts only text, which is the format tmrchkList_Tick drags.
        /// </summary>
        private void dgTagged_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }
        private void chkListTags_DragLeave(object sender, EventArgs e)
        {
        }
        private void cmListTags_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// The first character of the clicked menu item's text must be a digit and chooses the
        /// action. For example, an item beginning "3" shows untagged input; digits outside 1 to 6
        /// do nothing after the menu closes.
        /// </summary>
        private void cmListTags_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // bAutoTag is cleared on every menu action, so only case 6 can run auto-tagging, and
            // then only if the flag is true after its dialog closes.
            bAutoTag = false;
            cmListTags.Hide();
            int iSelect = Convert.ToInt32(e.ClickedItem.Text.Substring(0, 1));
            switch (iSelect)
            {
                case 1:
                    if (chkListTags.CheckedItems.Count == 0)
                    {
                        MessageBox.Show("No tags selected to show");
                        return;
                    }

                    ShowTaggedInGrid(); 
                    return;
                case 2:
                    // Yes lists every tagged item via GetTaggedFilePathsAll2; No lists only marked
                    // paths from the input; Cancel leaves the grid as it is.
                    DialogResult dr= MessageBox.Show("Do you want to show all tagged items (Yes) or only tagged items in input data (No)?", "Show all tagged items", MessageBoxButtons.YesNoCancel);
                    if (dr== DialogResult.Cancel) return;

                    if (dr== DialogResult.Yes)
                    {
                        gDisplay = GridDisplay.All_Tagged_Items;

                        string[] sRet;
                        sRet = GetTaggedFilePathsAll2(true, true);

                        SetDGTagged(sRet, true, false);
                    }
                    if (dr== DialogResult.No)
                    {
                        if (InputFiles == null)
                        {
                            dgTagged.Rows.Clear();
                            lblGrid.Text = "";
                            MessageBox.Show("No input data loaded.");
                            return;
                        }
                        string[] sShow = InputFiles.Where(x => x.Contains("[!TS!")).ToArray();
                        gDisplay = GridDisplay.All_Tagged_Items_In_Input;
                        
                        SetDGTagged(sShow, true, false);
                    }
                    return;
                case 3:
                    if (InputFiles == null)
                    {
                        dgTagged.Rows.Clear();
                        lblGrid.Text = "";
                        MessageBox.Show("No input data loaded.");
                        return;                        
                    }
                    // Mail items without tags are appended after the untagged input paths. Unlike
                    // the other views, this call passes false as SetDGTagged's second argument.
                    gDisplay = GridDisplay.Untagged_Items;
                    var lTemp = InputFiles.Where(x => x.Contains("[!TS!")).ToList();
                    List<string> lAll = InputFiles.Except(lTemp).ToList();


                    AddTaggedMails2(ref lAll, null, MailTag.NoTag);
                
                    SetDGTagged(lAll.ToArray(), false, false);
               
                    return;
                case 4:
                    if (InputFiles == null)
                    {
                        dgTagged.Rows.Clear();
                        lblGrid.Text = "";
                        MessageBox.Show("No input data loaded.");
                        return;

                    }
                    if (chkListTags.CheckedItems.Count == 0)
                    {
                        MessageBox.Show("No tags selected to add");
                        return;
                    }
                    
                    ApplySelectedTags();

                    return;
                case 5:
                    if (InputFiles == null)
                    {
                        dgTagged.Rows.Clear();
                        lblGrid.Text = "";
                        MessageBox.Show("No input data loaded.");
                        return;
                    }
                    if (chkListTags.CheckedItems.Count == 0)
                    {
                        MessageBox.Show("No tags selected to remove");
                        return;
                    }
                    
                    // Removal needs a facet folder, since the tag folders and shortcuts live
                    // there; without one, the grid is cleared and the user is told.
                    if (string.IsNullOrEmpty(Common.GetFacetFolder()))
                    {
                        dgTagged.Rows.Clear();
                        lblGrid.Text = "";
                        MessageBox.Show("No facet folder in which to create tag folders and shortcuts set. Select a folder location with Browse button");
                        return;
                    }
                    DeleteSelectedTagsMaster();


                    return;
                case 6:
                    ApplyAutoTag o = new ApplyAutoTag();
                    o.ShowDialog();

                    if (InputFiles == null)
                    {
                        dgTagged.Rows.Clear();
                        lblGrid.Text = "";
                        MessageBox.Show("No input data loaded.");
                        return;
                    }
                    string err = "";
                    // Loads only rules with AutoRuleUse true, one row per rule/search pair, into
                    // dtAuto before AddTagsMaster runs.
                    string sSelect = "Select AutoRuleName.AutoRuleOperation,AutoRuleName.AutoRuleTag,AutoRuleSearch.AutoRuleSearch,AutoRuleSearch.AutoRuleRegex from AutoRuleName Inner Join AutoRuleSearch On AutoRuleName.AutoRuleID = AutoRuleSearch.AutoRuleID where AutoRuleUse = true";
                    dtAuto = Common.GetFromDB(Common.sEnvNetwork, sSelect, ref err);

                    if (bAutoTag)
                    {
                        AddTagsMaster();
                        Common.AddExpiryDate(lblStatus);
                        bAutoTag = false;   // Add Tag(s) goes back to the checked tags
                    }
                    ShowTags();

                    return;
            }
        }
        /// <summary>
        /// One-shot timer: previews the selected item once and then stops.
        /// </summary>
        private void tmrPreview_Tick(object sender, EventArgs e)
        {
            PreviewSelectedItem();
            tmrPreview.Enabled = false;
        }
        /// <summary>
        /// Mouse-down on the drag label starts the same tag drag as Ctrl+click on the tag list,
        /// with no modifier key needed.
        /// </summary>
        private void lblDragTag_MouseDown(object sender, MouseEventArgs e)
        {
            tmrchkList.Enabled = true;
        }

        /// <summary>
        /// After the modal rule editor closes, ShowTags redraws the tag list so rule changes show
        /// at once.
        /// </summary>
        private void autoRuleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            AutoRule ar = new AutoRule();
            ar.ShowDialog();

            ShowTags();
        }

        /// <summary>
        /// Only raises bStop; the loop that reads it does the stopping.
        /// </summary>
        private void cmdStop2_Click(object sender, EventArgs e)
        {
            bStop = true;
        }

        /// <summary>
        /// Lets the user pick several folders and passes them to CheckFolders with offset 0, which
        /// replaces the loaded items instead of appending. Errors are logged, not shown.
        /// </summary>
        private void tagFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                MessageBoxManager.Unregister();
                FolderSelectDialog fd = new FolderSelectDialog();
                fd.Title = "Select one or more folders to tag";
                fd.Multiselect = true;
                fd.InitialDirectory = Common.NullToEmpty(Common.AppNameKey.GetValue("LastTagFolderName"));
                fd.ShowDialog();
                string[] sFolder = fd.FileNames;
                CheckFolders(sFolder, 0);
            }

            catch (Exception ex)
            {
                Common.LogError("TagFolderToolStripMenuItem_Click Error", ex);
            }
            
        }

        /// <summary>
        /// Adds every directory below path depth-first, each entry followed by its own subtree,
        /// tagged with its depth. Children of path get recurse and grandchildren get recurse + 1. A
        /// directory whose listing is denied stays in the list but adds no children.
        /// </summary>
        private static void FoldersUnder(ref List<FolderData> dirList, string path, int recurse)
        {
            try
            {
                foreach (var directoryPath in Directory.GetDirectories(path))
                {
                    dirList.Add(new FolderData(directoryPath, recurse));
                    FoldersUnder(ref dirList, directoryPath, recurse + 1);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
        }
        /// <summary>
        /// Returns sFolder followed by its immediate subdirectories; for example C with A and B
        /// inside gives [C, A, B]. Entries are shifted up by one so that sFolder can take slot 0.
        /// </summary>
        private string[] GetSubDirectories(string sFolder)
        {
            string[] sSubFolder = Directory.GetDirectories(sFolder);

            foreach (string sDir in sSubFolder)
            {
                LoadSubDirs(sDir);
            }
            Array.Resize(ref sSubFolder, sSubFolder.GetLength(0) + 1);

            for (int i = sSubFolder.GetLength(0) - 2; i >= 0; i--)
            {
                sSubFolder[i + 1] = sSubFolder[i];
            }
            sSubFolder[0] = sFolder;
            return sSubFolder;
        }
        /// <summary>
        /// Recurses depth-first through every directory below dir.
        /// </summary>
        private void LoadSubDirs(string dir)
        {
            string[] dirs = Directory.GetDirectories(dir);

            foreach (string sDir in dirs)
            {
                LoadSubDirs(sDir);
            }
        }

        private void cmdLoadInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Loading-Files-And-Folders-from-Explorer.html");

        }

        private void txtDragDrop_DragEnter(object sender, DragEventArgs e)
        {

        }

        private void txtDragDrop_DragDrop(object sender, DragEventArgs e)
        {

        }

        private void dgTagged_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {

        }

        /// <summary>
        /// Lets a dialog load web pages into FilesInFolder after saving the current items. A
        /// non-null FilesInFolder after the dialog closes becomes the new input; if it is still
        /// null, the saved items are restored.
        /// </summary>
        private void tagWebPageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] sLoaded = FilesInFolder;
            FilesInFolder = null;           
            Form sLoadPage = new LoadWebPage();
           
            sLoadPage.ShowDialog();

            if (FilesInFolder != null)
            {
                gDisplay = GridDisplay.Input_Data;
                InputFiles = FilesInFolder;
                bFolder = false;
                // Each URL is stored with its page text. Declining to replace an existing record
                // skips only that URL's storing; the URL still stays in the input.
                foreach (string file in FilesInFolder) // in case multiple URLs have been concatenated into one
                {
                    if (Common.RecordExists(Common.sEnvNetwork, "URL", "URL", file, "", true))
                    {
                        if (MessageBox.Show("Database entry  already exists for URL" + file + ". Do you want to replace it?", "Replace existing URL record",
                          MessageBoxButtons.YesNo) == DialogResult.No) continue;
                        Common.RecordDelete(Common.sEnvNetwork, "URL", "URL", file);  // delete existing tag URL entry
                    }
                    string sPageText = GetURLContent(file, 8000);
                    Common.RecordInsert3(Common.sEnvNetwork, "URL", "URL", file, "DateLoaded", DateTime.Now, "Text", sPageText);
                }
                // GetUpperBound(0) of 0 means exactly one URL, so its tags go into the tag box and
                // its address into the label.
                if (FilesInFolder.GetUpperBound(0)==0)
                {
                    txtTags.Text = GetURLTags(FilesInFolder[0]);
                    lblFile.Text = FilesInFolder[0];
                }
                else
                    lblFile.Text = "Multiple URLs";
                SetDGTagged(FilesInFolder, true,false);
            }
            else FilesInFolder = sLoaded;   // Cancel: the input loaded before stays the input
        }

        private void gpInput_Enter(object sender, EventArgs e)
        {

        }
    }
}
