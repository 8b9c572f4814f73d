/*
 * Builds a zip of tagged files by clearing and recreating a "Tagged Files" folder in the temp
 * directory, mirroring the facet folder's subfolders into it, resolving each shortcut found
 * through the Shell32 COM API, and copying each target that exists, under a tag-stripped name,
 * into both that folder and the archive. The rest of the partial class lays out the form's groups,
 * split panes and preview controls from the two view checkboxes and the saved splitter distance.
 * It also defines the tagged-files grid columns and polls the URLTags table and link list,
 * refreshing the grid only when a snapshot differs from the one kept from the previous poll.
 */
using Global;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace SetTagsNS
{
    public partial class SetTags : Form
    {
        /// <summary>
        /// Writes the archive at sZipPath from the shortcuts under the facet folder; every error is
        /// logged rather than thrown, and the wait cursor is reset on each exit path that reaches a
        /// reset.
        /// </summary>
        private void ExportTaggedFiles(string sZipPath)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                int j = 0;
                // The old archive is removed because the archive is later opened in Update mode,
                // which would otherwise add entries alongside the ones already there.
                if (File.Exists(sZipPath)) File.Delete(sZipPath);
                // GetTempPath returns a path ending in a separator, so plain concatenation gives a
                // folder directly under the temp directory.
                string sTempTagged = Path.GetTempPath() + "Tagged Files";
                if (Directory.Exists(sTempTagged))
                {
                    DirectoryInfo dr = new DirectoryInfo(sTempTagged);
                    // Starting from an empty array means a failed GetFiles leaves nothing to
                    // delete instead of a null array.
                    FileInfo[] fis = new FileInfo[] { };
                    try
                    {
                        fis = dr.GetFiles("*.*", SearchOption.AllDirectories);
                    }
                    catch (Exception) { }
                    // GetUpperBound(0) is the count minus one, so this loop runs when at least
                    // one file was found.
                    if (fis.GetUpperBound(0) >= 0)
                    {
                        foreach (FileInfo fi in fis)
                        {
                            string sf = fi.FullName;
                            // Attributes are reset to Normal first so that read-only files can
                            // still be deleted.
                            File.SetAttributes(sf, FileAttributes.Normal);
                            File.Delete(sf);
                        }
                    }
                    try
                    {
                        // If the recursive delete fails, the export stops here with the old zip
                        // already deleted and no new one written.
                        Directory.Delete(sTempTagged, true);
                    }
                    catch (Exception ex)
                    {
                        Common.LogError("ExportTaggedFile Error - Temporary Facet folder locked. Restart SetTags", ex, "Temporary Facet folder locked. Restart SetTags");
                        Cursor.Current = Cursors.Default;
                        return;
                    }
                }
                Directory.CreateDirectory(sTempTagged);
                // This is called only after the folder has been recreated, so it works in the
                // empty folder.
                CreateTagNameDescFile(sTempTagged);
                string sLocalFacetFolder = Common.GetFacetFolder();
                if (Directory.Exists(sLocalFacetFolder))
                {
                    string sFile = "";
                    DirectoryInfo dSearch = new DirectoryInfo(sLocalFacetFolder);
                    List<string> sFiles = new List<string>();
                    try
                    {
                        // Shortcut paths are gathered into sFiles by reference; an exception is
                        // swallowed and the export continues with whatever sFiles holds.
                        ShowAllFilesUnder(dSearch.FullName, 0, ref sFiles, "*.lnk");
                    }
                    catch (Exception) { }
                    // Only top-level subfolders are mirrored, because each copy is placed under
                    // the name of the folder that holds its shortcut.
                    DirectoryInfo[] dFolders = dSearch.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var dFolder in dFolders)
                    {
                        Directory.CreateDirectory(sTempTagged + "\\" + dFolder.Name);
                    }
                    if (sFiles.Count() > 0)
                    {
                        // The archive is created only when at least one shortcut was found;
                        // disposing it at the end of the using block writes the zip.
                        using (var archive = System.IO.Compression.ZipFile.Open(sZipPath, System.IO.Compression.ZipArchiveMode.Update))
                        {
                            foreach (var sPath in sFiles)
                            {
                                try
                                {
                                    string dPath = Path.GetDirectoryName(sPath);
                                    string fPath = Path.GetFileName(sPath);
                                    // Late-bound Shell32 calls locate the shortcut through its
                                    // folder namespace and file name, and GetLink then exposes the
                                    // link's Path and Description.
                                    dynamic shell = new Shell32.Shell();
                                    dynamic folder = shell.NameSpace(dPath);
                                    dynamic folderItem = folder.ParseName(fPath);
                                    // sFile is cleared first, so a shortcut that cannot be parsed
                                    // exports nothing into this tag's folder.
                                    sFile = "";
                                    if (folderItem != null)
                                    {
                                        dynamic p2 = folderItem.GetLink;
                                        // Ordinary targets are resolved with the SLR_UPDATE flag
                                        // and their path is used; for targets where
                                        // TargetsExplorer is true, the first eight characters of
                                        // Description are dropped and the rest is made absolute
                                        // against the shortcut's folder.
                                        if (!TargetsExplorer((string)p2.Path))
                                        {
                                            p2.Resolve((int)SLR_FLAGS.SLR_UPDATE);
                                            sFile = p2.Path;
                                        }
                                        else
                                        {
                                            string sTarget = p2.Description;
                                            sFile = Common.GetAbsolutePath(sTarget.Substring(8), dPath);
                                        }
                                    }
                                    string sFolderName = Path.GetFileName(dPath);
                                    // The copy goes to temp\<tag folder name>\<target name with
                                    // tags removed>; when no target was found, sFile is empty, so
                                    // the File.Exists check below is false and nothing is copied.
                                    string sFileToAdd = sTempTagged + @"\" + sFolderName + @"\" + RemoveTagsFromFileName(Path.GetFileName(sFile), true, true);
                                    if (File.Exists(sFile))
                                    {
                                        // File.Copy does not overwrite, so a second shortcut in
                                        // the same folder whose cleaned name matches an earlier
                                        // one throws; the catch below logs it and the loop moves
                                        // on to the next shortcut.
                                        File.Copy(sFile, sFileToAdd);
                                        // The entry keeps the same Tagged Files\<folder>\<name>
                                        // layout inside the archive as on disk.
                                        string sEntryName = @"Tagged Files\" + sFolderName + @"\" + Path.GetFileName(sFileToAdd);
                                        System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, sFileToAdd, sEntryName);
                                    }
                                    // j counts each shortcut that got through without an
                                    // exception, whether or not a file was copied, and that count
                                    // is what the final message reports.
                                    j += 1;
                                    // The label is refreshed only on every tenth shortcut; for 25
                                    // shortcuts it updates at 10 and 20, then the finished message
                                    // follows.
                                    if (j % 10 == 0)
                                    {
                                        lblTagProgress.Text = "Exporting File " + j.ToString() + " of " + sFiles.Count().ToString() + " from  facet folder to Zip archive at " + sZipPath;
                                        lblTagProgress.Refresh();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Common.LogError("ExportTaggedFiles Error", ex);
                                }
                            }
                            // The cursor reset and finished message only happen when shortcuts
                            // were found; other paths that finish normally leave the wait cursor
                            // as set.
                            Cursor.Current = Cursors.Default;
                            lblTagProgress.Text = "Finished exporting " + j.ToString() + " files  from  facet folder to Zip archive at " + sZipPath;
                            lblTagProgress.Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError("ExportTaggedFiles Error", ex);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Recursively copies files, then subfolders; a destination file that already exists makes
        /// File.Copy throw, and nothing here catches the exception.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        private void exportInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Exporting-Tagged-Files.html");
        }

        /// <summary>
        /// Polls until the PictureView form is no longer loaded, then disables itself so ShowTags
        /// runs once.
        /// </summary>
        private void tmrPictureView_Tick(object sender, EventArgs e)
        {
            if (!Common.IsFormLoadedAlready("PictureView", ""))
            {
                tmrPictureView.Enabled = false;
                ShowTags();
            }
        }

        /// <summary>
        /// Re-lays out the controls, then stores the new size under AppNameKey and sets
        /// resize_flag.
        /// </summary>
        private void SetTags_ResizeEnd(object sender, EventArgs e)
        {
            MoveControls();
            Common.AppNameKey.SetValue("FormWidth", Width);
            Common.AppNameKey.SetValue("FormHeight", Height);
            resize_flag = true;
        }

        protected override void WndProc(ref Message m)
        {
            try
            {
                // The window state is recorded before base.WndProc handles the message, so it
                // reflects the state before this message takes effect; WParam 61472 is recorded as
                // Minimized outright.
                if (m.Msg == 274)
                {
                    if (m.WParam == new IntPtr(61472))
                        previousWindowState = FormWindowState.Minimized;
                    else previousWindowState = WindowState;
                }
                // Exceptions from the base handler are swallowed along with any from the check
                // above.
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Padding is taken from cmdApply's height; InitScreen runs first because it sets
        /// splitShow.Left, which the width calculation below depends on.
        /// </summary>
        private void MoveControls()
        {
            try
            {
                int Padding = cmdApply.Height;
                InitScreen();
                splitShow.Width = ClientSize.Width - splitShow.Left;
                splitShow.Height = ClientSize.Height - splitShow.Top - menuStrip1.Height;
                // The saved splitter distance is reapplied after the split container is resized,
                // so the user's split is kept.
                if (Common.AppNameKey.GetValue("SplitterDistance") != null)
                    splitShow.SplitterDistance = Convert.ToInt32(Common.AppNameKey.GetValue("SplitterDistance"));
                dgTagged.Left = Padding;
                dgTagged.Width = splitShow.Panel1.Width - 2 * Padding;
                dgTagged.Height = splitShow.Panel1.Height - dgTagged.Top;

                // The four preview controls are stacked over the same area of Panel2; txtShow
                // reuses pbShow's Left and Top, which were just set to the same Padding and 0.
                pvShow.Top = 0;
                pvShow.Left = Padding;
                pvShow.Width = splitShow.Panel2.Width - pvShow.Left - Padding;
                pvShow.Height = splitShow.Panel2.Height - pvShow.Top;
                pvShow.Refresh();
                pbShow.Top = 0;
                pbShow.Left = Padding;
                pbShow.Width = splitShow.Panel2.Width - pbShow.Left - Padding;
                pbShow.Height = splitShow.Panel2.Height - pbShow.Top;
                txtShow.Top = 0;
                txtShow.Left = Padding;
                txtShow.Width = splitShow.Panel2.Width - pbShow.Left - Padding;
                txtShow.Height = splitShow.Panel2.Height - pbShow.Top;
                this.axShow.Top = 0;
                this.axShow.Left = Padding;
                this.axShow.Width = splitShow.Panel2.Width - this.axShow.Left - Padding;
                this.axShow.Height = splitShow.Panel2.Height - this.axShow.Top;
                // Centres the label horizontally over Panel2; with Panel2 at Left 300, Width 400
                // and a label 100 wide, Left is 300 + 200 - 50 = 450.
                lblNoPreview.Left = splitShow.Panel2.Left + splitShow.Panel2.Width / 2 - lblNoPreview.Width / 2;
                lblNoPreview.Top = splitShow.Panel2.Height / 2 - lblNoPreview.Height / 2;
                lblPreviewError.Left = lblNoPreview.Left;
                lblPreviewError.Top = lblNoPreview.Top;
                lblShowFile.Left = splitShow.Panel2.Left + splitShow.Panel2.Width / 2 - lblShowFile.Width / 2;
            }
            catch (Exception ex) { }
        }

        private void ShowEmail(string sEntryID, string sFolder)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // An empty sOutlookExeLocation is treated as Outlook not being installed;
                // otherwise Outlook.exe is started with a select switch for the entry ID.
                if (sOutlookExeLocation != "")
                    Process.Start(sOutlookExeLocation + @"\Outlook.exe", "/select outlook:" + sEntryID);
                else MessageBox.Show("Outlook not installed");
            }
            catch
            {
                Common.ShowUserMessage("Failed to show mail message - may have been deleted.");
                Cursor.Current = Cursors.Default;
            }
        }

        private void ShowEmailCmd(string sEntryID)
        {
        }

        /// <summary>
        /// Label widths are rebuilt from gpTags.Width on every call, so repeated calls do not keep
        /// adding width; the case with the view box checked and the input box unchecked leaves
        /// splitShow.Left and gpInput.Width unchanged.
        /// </summary>
        private void InitScreen()
        {            
            lblStatus.Width = gpTags.Width - 10;
            lblTagProgress.Width = gpTags.Width;
            if (viewBoxChecked && inputDataBoxChecked)
            {
                splitShow.Left = gpView.Left + gpView.Width;
                gpInput.Width = gpView.Left + gpView.Width - gpInput.Left;
                lblTagProgress.Width += gpInput.Width + gpView.Width;
                lblStatus.Width += gpInput.Width + gpView.Width;
            }
            if (!viewBoxChecked && inputDataBoxChecked)
            {
                splitShow.Left = gpView.Left;
                gpInput.Width = gpActions.Left + gpActions.Width - gpInput.Left;
                lblTagProgress.Width += gpInput.Width;
                lblStatus.Width += gpInput.Width;
            }
            if (!viewBoxChecked && !inputDataBoxChecked)
            {
                splitShow.Left = gpTags.Left + gpTags.Width;
                gpInput.Width = gpTags.Left + gpTags.Width - gpInput.Left;
            }

            // lblFile gets equal margins inside gpInput, and cmdLoadInfo is aligned to its
            // bottom-right corner.
            lblFile.Width = gpInput.Width - lblFile.Left * 2;
            cmdLoadInfo.Left = lblFile.Left + lblFile.Width - cmdLoadInfo.Width;
            cmdLoadInfo.Top = lblFile.Top + lblFile.Height - cmdLoadInfo.Height;
            txtTags.Width = gpInput.Width - txtTags.Left * 2;
            cmdStopLoad.Left = gpInput.Width - lblFile.Left;
        }

        private void cmdShowTagged_Click(object sender, EventArgs e)
        {
            ShowTaggedInGrid();
        }

        private void ShowTaggedInGrid()
        {
            // The grid is filled only when GetFilesToShow returns false; InputFiles falls back to
            // FilesToShow when it has not been set.
            if (!GetFilesToShow())
            {
                gDisplay = GridDisplay.Tagged_Items;
                if (InputFiles == null)
                    InputFiles = FilesToShow;
                SetDGTagged(FilesToShow, true, false);
            }
        }

        /// <summary>
        /// Column order is Type image, Folder/URL, File/Mail Subject, Ext, Modified, two hidden
        /// columns, then the editable Description at index 7.
        /// </summary>
        private void InitDGTagged()
        {
            try
            {
                dgTagged.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dgTagged.EnableHeadersVisualStyles = false;
                dgTagged.ColumnHeadersHeight = 40;
                DataGridViewImageColumn imageColumn = new DataGridViewImageColumn();
                imageColumn.ImageLayout = DataGridViewImageCellLayout.Zoom;
                imageColumn.Width = 60;
                imageColumn.HeaderText = "Type";
                dgTagged.Columns.Add(imageColumn);
                DataGridViewColumn c2 = new DataGridViewTextBoxColumn();
                c2.Width = 290;
                c2.HeaderText = "Folder/URL";
                dgTagged.Columns.Add(c2);
                DataGridViewColumn c3 = new DataGridViewTextBoxColumn();
                c3.Width = 190;
                c3.HeaderText = "File/Mail Subject";
                dgTagged.Columns.Add(c3);
                DataGridViewColumn c4 = new DataGridViewTextBoxColumn();
                c4.Width = 60;
                c4.HeaderText = "Ext/Mail or URL Tag";
                dgTagged.Columns.Add(c4);
                DataGridViewColumn c7 = new DataGridViewTextBoxColumn();
                c7.Width = 180;
                c7.HeaderText = "Modified";
                dgTagged.Columns.Add(c7);
                DataGridViewColumn c6 = new DataGridViewTextBoxColumn();
                // The two hidden columns keep their index positions in the grid, so column order
                // here must match the order the rows are filled in. No width is set: a width
                // below the minimum throws under Mono.
                c6.Visible = false;
                dgTagged.Columns.Add(c6);
                DataGridViewColumn c8 = new DataGridViewTextBoxColumn();
                c8.Visible = false;
                dgTagged.Columns.Add(c8);
                DataGridViewColumn c5 = new DataGridViewTextBoxColumn();
                c5.Width = 120;
                c5.HeaderText = "Description\r\n(Click to Edit)";
                c5.DefaultCellStyle.BackColor = Color.LightGoldenrodYellow;
                dgTagged.Columns.Add(c5);
            }
            catch (Exception ex)
            {
                Common.LogError("InitDGTagged Error", ex);
            }
        }

        /// <summary>
        /// Tables count as equal when their row counts match and the column iField values, joined
        /// in row order, are equal; rows "ab","c" and "a","bc" both join to "abc" and so compare
        /// equal.
        /// </summary>
        private bool CompareDataTables(DataTable tableA, DataTable tableB, int iField)
        {
            if (tableA.Rows.Count != tableB.Rows.Count) return false;
            string sa = "";
            foreach (DataRow dr in tableA.Rows)
            {
                sa += dr.Field<string>(iField);
            }
            string sb = "";
            foreach (DataRow dr in tableB.Rows)
            {
                sb += dr.Field<string>(iField);
            }
            if (sa == sb) return true;
            else return false;
        }

        public void UpdateDGTagged()
        {
            try
            {
                // The interval is reset to one second on each call, undoing the ten-second
                // back-off set after an error.
                tmrTaggedUpdate.Interval = 1000;
                // No polling is done in the network Vista mode, before dgTaggedFiles exists, or
                // while the grid shows input data.
                if (Common.bNetworkVista || dgTaggedFiles == null || gDisplay == GridDisplay.Input_Data) return;
                tmrTaggedUpdate.Interval = 1000;             //can change refresh interval here as required

                /* faster to check that there are the same number of extra links as taggedfiles and to use row count of URLTags to avoid reading tagged files within db list (it should be small) */
                List<string> alllinks = GetAllLinks();
                string sErrPath = "";
                URLTagsDataTable = Common.GetFromDB(Common.sEnvNetwork, "Select * from URLTags", ref sErrPath);
                if (sErrPath != "")
                {
                    Common.ShowUserMessage("Error reading from URLTags " + sErrPath);
                }

                bDataChanged = false;
                // On the first call there is no previous snapshot, so nothing is compared and only
                // the baseline is stored below.
                if(LastURLTagsDataTable != null || LastAllLinks != null)
                {
                    // A change is detected from column 2 of URLTags or from a different number of
                    // links, not from link contents.
                    if ((!CompareDataTables(LastURLTagsDataTable, URLTagsDataTable, 2))|| alllinks.Count != LastAllLinks.Count)
                    {
                        bDataChanged = true;
                        RefreshGrid();
                    }
                }
                // The current data becomes the baseline for the next poll, whether or not a
                // refresh happened.
                LastURLTagsDataTable = URLTagsDataTable;
                LastAllLinks = alllinks;
            }
            catch (Exception ex)
            {
                Common.LogError("UpdateDGTagged Error", ex, "", "Error", false, -1, null, null);
                // After an error, polling slows to every ten seconds until the next call resets
                // the interval.
                tmrTaggedUpdate.Interval = 10000;
            }
        }

    }
}
