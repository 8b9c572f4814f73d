#pragma warning disable 414
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using AxWMPLib;
using Global;
using ListBoxWithToolTip;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.FileSystem;
using MetadataExtractor.Formats.Jpeg;
using MetadataExtractor.Formats.Png;
using Microsoft.Win32;
using Newtonsoft.Json;
using PreviewHandlers;
using VistaDB.DDA;

namespace SetTagsNS
{
    public partial class SetTags : Form
    {
        /// <summary>
        /// Rebuilds the grid from FileArray. When bShowNoTag is false, URL and mail entries that
        /// already carry tags are left out, and only untagged ones get rows. File and folder
        /// entries are always added if they exist. A null array clears the grid and preview and
        /// returns.
        /// </summary>
        public void SetDGTagged(string[] FileArray, bool bShowNoTag = true, bool bTagsChanged = false)
        {
            try
            {
                // Both dgTaggedFiles and FilesInGrid (below) are set before the null check, so a
                // null array also clears them.
                dgTaggedFiles = FileArray;
                // Writes a usage entry with the current user and machine name.
                Common.WriteUserLog("", "", "DisplayFile8s", Environment.UserName, Environment.MachineName, 0);
                
                //clear preview before any return if FileArray = null
                pbShow.Visible = false;
                // Every preview control is hidden first, so a preview of an earlier selection
                // never stays on screen over a rebuilt grid.
                pvShow.Visible = false;
                axShow.Visible = false;
                txtShow.Visible = false;

                // The columns are created once, on the first call. Each Rows.Add below passes
                // eight values in the column order set up there.
                if (dgTagged.Columns.Count == 0)
                    InitDGTagged();

                FilesInGrid = FileArray;
                // The display mode's enum name becomes the label, with underscores turned into
                // spaces, so Input_Data shows as "Input Data". The item count is appended after
                // the loop.
                lblGrid.Text = gDisplay.ToString().Replace("_", " ");
                // Rows are cleared before the null return, so a null array leaves an empty grid
                // rather than the previous contents.
                dgTagged.Rows.Clear();

                if (FileArray == null)
                    return;

                string sDesc = "";
                Cursor.Current = Cursors.WaitCursor;
                bool bShow = false;
                string[] sTagArray = null;
                string sTags = "";
                string sort = "";

                // Each entry is classified in order: an existing file, then an existing folder,
                // then a URL (text starting with "http"), and anything else is looked up as a mail
                // entry ID. An entry that fails any step raises an exception, which the inner
                // catch absorbs, so that entry simply gets no row and the loop goes on.
                foreach (string sFile in FileArray)
                {
                    // Only the first two bytes are read. Opening the file for reading is what
                    // matters here: a file that cannot be opened throws and is skipped.
                    Byte[] data = new Byte[2];

                    try
                    {
                        if (System.IO.File.Exists(sFile))
                        {
                            using (FileStream fs = System.IO.File.Open(@sFile, FileMode.Open, FileAccess.Read))
                            {
                                fs.Read(data, 0, data.Length);
                                fs.Close();
                                // File and folder descriptions are keyed on the MD5 hash of the
                                // full path, not the path itself.
                                sDesc = GetItemDesc("FileIcon", Common.CalculateMD5Hash(sFile));
                                // For a file, the path is split into folder, name without
                                // extension and extension. Cells 5 and 6 stay null, which later
                                // marks the row as a file-system item.
                                dgTagged.Rows.Add(SetTagsNS.Properties.Resources.FileIcon, Path.GetDirectoryName(sFile), Path.GetFileNameWithoutExtension(sFile), Path.GetExtension(sFile), System.IO.File.GetLastWriteTime(sFile), null, null, sDesc);
                                // The Tag of cell 0 stores the row kind as text, and
                                // PreviewSelectedItem reads it when the path no longer exists.
                                dgTagged.Rows[dgTagged.Rows.Count - 1].Cells[0].Tag = "FileIcon";
                            }
                        }
                        else
                        {
                            string sFolder = sFile;
                            if (System.IO.Directory.Exists(sFolder))
                            {
                                sDesc = GetItemDesc("FolderIcon", Common.CalculateMD5Hash(sFolder));
                                // A folder row keeps the whole path in the folder column, with
                                // empty name and extension. Rebuilding the path later therefore
                                // gives the folder path plus a trailing separator.
                                dgTagged.Rows.Add(SetTagsNS.Properties.Resources.FolderIcon, sFolder, "", "", System.IO.Directory.GetLastWriteTime(sFolder), null, null, sDesc);
                                dgTagged.Rows[dgTagged.Rows.Count - 1].Cells[0].Tag = "FolderIcon";
                            }
                            else
                            {
                                string sURL = "";

                                if (IsURL(sFile))
                                {
                                    string sErr = "";
                                    // The left join returns one row per tag, or a single row with
                                    // a null tag when the URL has none. A URL not stored in the
                                    // table returns no rows at all.
                                    DataTable dtURL = Common.GetFromDB(Common.sEnvNetwork, "Select URL,DateLoaded,Tag from URL Left Join URLTags on URL.URLID = URLTags.URLID where URL = '" + sFile.Replace("'", "''") + "'", ref sErr);
                                    if (sErr != "")
                                        throw new ArgumentException("Exception in SetDGTagged getting URL - " + sErr, "");

                                    // A URL missing from the table throws here and is skipped by
                                    // the inner catch.
                                    if (dtURL.Rows.Count == 0)
                                        throw new ArgumentException("Exception in SetDGTagged getting URL - no  rows returned", "");

                                    sTags = "";
                                    // Null or empty tag cells are skipped, so an untagged URL
                                    // leaves sTags empty.
                                    foreach (DataRow dr in dtURL.Rows)
                                    {
                                        if (!Common.IsObjNullOrEmpty(dr.Field<string>(2)))
                                            sTags += dr.Field<string>(2) + ",";
                                    }

                                    if (sTags != "")
                                    {
                                        // The trailing comma is removed. For tags "a" and "b",
                                        // sURL becomes "a,b" for display and sTags becomes
                                        // "[!TS!,a,b]", which is only used for the show test
                                        // below.
                                        sTags = sTags.Substring(0, sTags.Length - 1);
                                        sURL = sTags;
                                        sTags = "[!TS!," + sTags + "]";
                                    }

                                    // bShow is declared outside the loop, so it must be reset for
                                    // every entry.
                                    bShow = false;

                                    if (sTags != "" && !bShowNoTag)
                                        bShow = true;

                                    if (!bShow)
                                    {
                                        // Description, URL and load date come from the first
                                        // joined row, since every joined row repeats the same URL
                                        // columns.
                                        sDesc = GetItemDesc("WebIcon", dtURL.Rows[0].Field<string>(0));
                                        // The fetched page text goes into cell 6, which the
                                        // preview shows for web rows. Cell 5 gets an empty string,
                                        // not null, so the open and tag code treat the row as a
                                        // non-file item.
                                        string sCont = GetURLContent(sFile, 8000);
                                        dgTagged.Rows.Add(SetTagsNS.Properties.Resources.WebIcon, dtURL.Rows[0].Field<string>(0), "", sURL, dtURL.Rows[0].Field<DateTime>(1), "", sCont, sDesc);
                                        dgTagged.Rows[dgTagged.Rows.Count - 1].Cells[0].Tag = "WebIcon";
                                    }
                                }
                                else
                                {
                                    string sErr = "";
                                    // Mail rows are read from the sEnv connection, while URLs and
                                    // path descriptions use sEnvNetwork.
                                    DataTable dtMail = Common.GetFromDB(Common.sEnv, "Select MailFolder,MailSubject,[Date],OutlookEntryID,BodyText,Tag from Mail Left Join MailTags on Mail.MailID = MailTags.MailID where OutlookEntryID = '" + sFile.Replace("'", "''") + "'", ref sErr);
                                    if (sErr != "")
                                        throw new ArgumentException("Exception in SetDGTagged getting mails - " + sErr, "");

                                    // An entry ID with no matching mail row throws here. This
                                    // includes any path that is neither an existing file nor an
                                    // existing folder, and the entry is then skipped.
                                    if (dtMail.Rows.Count == 0)
                                        throw new ArgumentException("Exception in SetDGTagged getting mails - no  rows returned", "");

                                    sTags = "";
                                    foreach (DataRow dr in dtMail.Rows)
                                    {
                                        if (!Common.IsObjNullOrEmpty(dr.Field<string>(5)))
                                            sTags += dr.Field<string>(5) + ",";
                                    }

                                    if (sTags != "")
                                    {
                                        sTags = sTags.Substring(0, sTags.Length - 1);
                                        sURL = sTags;
                                        sTags = "[!TS!," + sTags + "]";
                                    }

                                    bShow = false;

                                    if (sTags != "" && !bShowNoTag)
                                        bShow = true;

                                    if (!bShow)
                                    {
                                        sDesc = GetItemDesc("MailIcon", dtMail.Rows[0].Field<string>(3));
                                        // A mail row holds the mail folder, subject, joined tags,
                                        // date, entry ID and body text. The entry ID in cell 5 is
                                        // what ShowEmail and GetMailTags later use.
                                        dgTagged.Rows.Add(SetTagsNS.Properties.Resources.MailIcon, dtMail.Rows[0].Field<string>(0), dtMail.Rows[0].Field<string>(1), sURL, dtMail.Rows[0].Field<DateTime>(2), dtMail.Rows[0].Field<string>(3), dtMail.Rows[0].Field<string>(4), sDesc);
                                        dgTagged.Rows[dgTagged.Rows.Count - 1].Cells[0].Tag = "MailIcon";
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {

                    }

                }

                // Rows added by Rows.Add may come in selected. Clearing the selection means no
                // preview or tag action runs until the user picks a row.
                for (int i = 0; i < dgTagged.Rows.Count; i++)
                {
                    dgTagged.Rows[i].Selected = false;
                }

                // For example, three rows in Input_Data mode give "Input Data (3 items)".
                lblGrid.Text += " (" + dgTagged.Rows.Count.ToString() + " items)";

                // Refresh is only useful when there are rows to refresh.
                if (dgTagged.Rows.Count > 0)
                    cmdRefreshGrid.Enabled = true;
                else
                    cmdRefreshGrid.Enabled = false;

                // The drag hint gets a white, bordered look only when tags are checked and the
                // grid has rows to drop them on.
                if (chkListTags.CheckedItems.Count > 0)
                {
                    if (dgTagged.Rows.Count == 0)
                        lblDragTag.Text = chkListTags.CheckedItems.Count.ToString() + " tag(s) selected.";
                    else
                    {
                        lblDragTag.Text = chkListTags.CheckedItems.Count.ToString() + " tag(s) selected. Drag to grid to apply.";
                        lblDragTag.BorderStyle = BorderStyle.FixedSingle;
                        lblDragTag.BackColor = Color.White;
                    }
                }
                else
                {
                    lblDragTag.Text = "No tags selected.";
                    lblDragTag.BorderStyle = BorderStyle.None;
                    lblDragTag.BackColor = SystemColors.Control;
                    // The search box is cleared whenever no tags are checked.
                    txtSearch.Text = "";
                }

                Cursor.Current = Cursors.Default;
            }
            catch (System.Exception ex)
            {
                // On any unhandled failure the wait cursor is reset before logging, and the grid
                // keeps whatever rows were added before the failure.
                Cursor.Current = Cursors.Default;
                Common.LogError("SetDGTagged Error", ex);
            }
        }

        /// <summary>
        /// Returns the stored description for an item, or "" when there is none. sType chooses the
        /// table and key: "FileIcon" and "FolderIcon" look up a path hash in PathDesc, "MailIcon"
        /// looks up a mail entry ID, and "WebIcon" looks up a URL. Any other sType leaves dt null,
        /// so the result is "".
        /// </summary>
        private string GetItemDesc(string sType, string sItem)
        {
            try
            {
                DataTable dt = null;
                string sErr = "";

                switch (sType)
                {
                    case "FileIcon":
                    case "FolderIcon":
                        dt = Common.GetFromDB(Common.sEnvNetwork, "Select [Desc] from PathDesc where PathHash = '" + sItem.Replace("'", "''") + "'", ref sErr);
                        break;
                    case "MailIcon":
                        dt = Common.GetFromDB(Common.sEnv, "Select [Desc] from Mail where OutlookEntryID = '" + sItem.Replace("'", "''") + "'", ref sErr);
                        break;
                    case "WebIcon":
                        dt = Common.GetFromDB(Common.sEnvNetwork, "Select [Desc] from URL where URL = '" + sItem.Replace("'", "''") + "'", ref sErr);
                        break;
                }

                // A database error is shown to the user, but the method still continues. A null or
                // empty table then gives "".
                if (sErr != "")
                    Common.ShowUserError("Error in GetItemDesc - " + sErr, "");

                if (dt == null)
                    return "";

                if (dt.Rows.Count == 0)
                    return "";

                // Only the first row's description is used. A null description cell comes back as
                // null, not "".
                return dt.Rows[0].Field<string>(0);
            }
            catch (System.Exception Ex)
            {
                Common.LogError("GetItemDesc Error", Ex);
                return "";
            }
        }


        private bool IsURL(string sURL)
        {
            if (sURL.Substring(0, 4).ToLower() == "http")
                return true;
            else
                return false;
        }

        private void cmdLoadSelected_Click(object sender, EventArgs e)
        {
        }

        #region grid codes - sgTaggedItems
        /// <summary>
        /// Changes made while the form is loading are not saved, so restoring the layout does not
        /// write the value straight back.
        /// </summary>
        private void splitShow_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (bLoading) return;

            // The splitter distance is saved to the registry except right after a minimized state.
            // In that case only the current window state is recorded, so the layout of a minimized
            // window is not persisted.
            if (previousWindowState != FormWindowState.Minimized)
                Common.AppNameKey.SetValue("SplitterDistance", splitShow.SplitterDistance.ToString());
            else
                previousWindowState = this.WindowState;

            // The dependent controls are repositioned after every move, including moves that are
            // not saved.
            MoveControls();
        }

        private void dgTagged_Click(object sender, EventArgs e)
        {
            try
            {
                // No preview is shown while sFolderToTag holds a folder, which AddTagToSelected
                // sets when it tags a folder.
                if (sFolderToTag == "")
                {
                    if (dgTagged.SelectedRows.Count > 0)
                    {
                        PreviewSelectedItem();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.ShowUserMessage("dgTagged_Click Error " + ex.Message, "");
            }

        }

        /// <summary>
        /// Opens the first selected row with the shell. Rows with a null cell 5 are files or
        /// folders, whose path is rebuilt as folder + "\" + name + extension; for example
        /// "C:\Docs", "a" and ".txt" give "C:\Docs\a.txt". Other rows are opened as a URL or handed
        /// to ShowEmail with the entry ID and mail folder.
        /// </summary>
        private void OpenSelectedItem()
        {
            string filepath = "";
            try
            {
                if (dgTagged.SelectedRows.Count == 0)
                    return;

                DataGridViewRow dr = dgTagged.SelectedRows[0];

                if (dgTagged.SelectedRows[0].Cells[5].Value == null)
                {
                    string sDir = dr.Cells[1].Value.ToString();
                    string sFile = dr.Cells[2].Value.ToString();
                    string sExt = dr.Cells[3].Value.ToString();

                    filepath = sDir + "\\" + sFile + sExt;

                    if (!System.IO.File.Exists(filepath))
                    {
                        // Folder rows rebuild to the folder path plus a trailing backslash, which
                        // Directory.Exists accepts, so they open the folder.
                        if (System.IO.Directory.Exists(filepath))
                        {
                            System.Diagnostics.Process.Start(filepath);
                            return;
                        }
                        else
                        {
                            string sShow = "File " + filepath + " not found to open.";
                            // In Input_Data mode the path came from loaded input, so the hint is
                            // to reload it. In other modes it points at Refresh.
                            if (gDisplay == GridDisplay.Input_Data)
                            {
                                sShow += " Reload input data.";
                            }
                            else
                            {
                                sShow += " File may have moved - click Refresh button to refresh shortcut targets.";
                            }

                            MessageBox.Show(sShow);
                            return;
                        }
                    }
                    // The wait cursor covers only the shell launch. On an exception it is not
                    // reset here.
                    Cursor.Current = Cursors.WaitCursor;
                    System.Diagnostics.Process.Start(filepath);
                    Cursor.Current = Cursors.Default;
                }
                else
                {
                    // URL rows put the URL in cell 1. Mail rows put the mail folder there and the
                    // entry ID in cell 5.
                    if (!IsURL(dgTagged.SelectedRows[0].Cells[1].Value.ToString()))
                        ShowEmail(dgTagged.SelectedRows[0].Cells[5].Value.ToString(), dgTagged.SelectedRows[0].Cells[1].Value.ToString());
                    else
                        System.Diagnostics.Process.Start(dgTagged.SelectedRows[0].Cells[1].Value.ToString());
                }

            }
            catch (System.Exception ex)
            {
                Common.ShowUserError("Error " + ex.Message + " opening file " + filepath, "");
            }

        }

        /// <summary>
        /// Shows the first selected row in whichever preview control suits it. Missing paths get a
        /// message, or the stored text for web and mail rows. A folder gets a listing of its
        /// subfolders and files. A picture-box extension, or a PDF rendered to a JPEG, goes to the
        /// picture box. A media extension plays in the player. A text file goes to the text box.
        /// Anything else goes to the preview handler. Each branch hides the controls it does not
        /// use.
        /// </summary>
        private void PreviewSelectedItem()
        {
            try
            {
                // Both status labels are cleared up front, so they only show what this call sets.
                lblNoPreview.Visible = false;
                lblPreviewError.Visible = false;

                if (dgTagged.SelectedRows.Count == 0)
                    return;

                DataGridViewRow dr = dgTagged.SelectedRows[0];
                // The cast throws if cell 0 holds something other than a Bitmap, and the catch
                // below then shows the preview error label.
                Bitmap b = (Bitmap)dr.Cells[0].Value;
                string sDir = dr.Cells[1].Value.ToString();
                string sFile = dr.Cells[2].Value.ToString();
                string sExt = dr.Cells[3].Value.ToString();

                // This uses the same path rebuild as OpenSelectedItem. For web and mail rows the
                // result is never an existing file or folder, so they always take the not-found
                // branch.
                string filepath = sDir + "\\" + sFile + sExt;

                if (!System.IO.File.Exists(filepath))
                {
                    string sMsg = "";
                    if (!System.IO.Directory.Exists(filepath))
                    {
                        // The item kind is read from the same row as the path, SelectedRows[0].
                        if ((string)dr.Cells[0].Tag == "FileIcon")
                        {
                            sMsg = "File " + filepath + " not found to preview.";
                            if (gDisplay == GridDisplay.Input_Data)
                            {
                                sMsg += " Reload input data.";
                            }
                            else
                            {
                                sMsg += " File may have moved - click Refresh button to refresh shortcut targets.";
                            }
                        }
                        else
                        {
                            if ((string)dr.Cells[0].Tag == "FolderIcon")
                            {
                                {
                                    sMsg = "Folder " + filepath + " not found to preview.";
                                    if (gDisplay == GridDisplay.Input_Data)
                                    {
                                        sMsg += " Reload input data.";
                                    }
                                    else
                                    {
                                        sMsg += " Folder may have moved - click Refresh button to refresh shortcut targets.";
                                    }
                                }
                            }
                            else
                            {
                                // Rows that are neither file nor folder are web or mail rows. A
                                // URL in cell 1 means a web page. Either way, the content stored
                                // in cell 6 is shown instead of a file.
                                string sItem = "mail message";
                                if (IsURL(sDir)) sItem = "web page";

                                // The player is stopped, not just hidden, so audio from an earlier
                                // preview does not keep playing.
                                axShow.Ctlcontrols.stop();
                                axShow.Visible = false;
                                pvShow.Visible = false;
                                pbShow.Visible = false;
                                txtShow.Visible = false;
                                if (Common.IsObjNullOrEmpty(dgTagged.SelectedRows[0].Cells[6].Value?.ToString()))
                                    MessageBox.Show("No text content from " + sItem + " stored");
                                else
                                {
                                    this.txtShow.Text = dgTagged.SelectedRows[0].Cells[6].Value.ToString();
                                    txtShow.Visible = true;
                                }
                                return;
                            }
                        }
                        // The message is shown before the controls are hidden, and sMsg is always
                        // set on this path because only file and folder rows reach it.
                        MessageBox.Show(sMsg);
                        axShow.Visible = false;
                        pvShow.Visible = false;
                        pbShow.Visible = false;
                        txtShow.Visible = false;
                        return;
                    }
                    else
                    {
                        // The folder path is in sDir, because folder rows keep the whole path in
                        // cell 1. Subfolders are listed first with a "Sub-folder: " prefix, then
                        // plain file names, one per line.
                        string sFolderContent = "";
                        try
                        {
                            string[] sSubFolder = System.IO.Directory.GetDirectories(sDir);
                            foreach (string s in sSubFolder)
                                sFolderContent += "Sub-folder: " + Path.GetFileName(s) + Environment.NewLine;

                            string[] sFiles = System.IO.Directory.GetFiles(sDir);
                            foreach (string f in sFiles)
                                sFolderContent += Path.GetFileName(f) + Environment.NewLine;
                        }
                        catch
                        { }
                        axShow.Ctlcontrols.stop();
                        axShow.Visible = false;
                        pvShow.Visible = false;
                        pbShow.Visible = false;
                        txtShow.Text = sFolderContent;
                        txtShow.Visible = true;
                        return;
                    }
                }

                Cursor.Current = Cursors.WaitCursor;

                if (Common.CheckFileExtPictureBox(sExt))
                {
                    txtShow.Visible = false;
                    axShow.Visible = false;
                    pvShow.Visible = false;
                    // The picture box is given the preview handler's bounds, so every preview kind
                    // occupies the same area.
                    this.pbShow.Top = pvShow.Top;
                    this.pbShow.Left = pvShow.Left;
                    this.pbShow.Width = pvShow.Width;
                    this.pbShow.Height = pvShow.Height;
                    this.pbShow.Visible = true;

                    // Only the first page is rendered, scaled to 800, into a fixed temp file that
                    // each PDF preview overwrites. filepath is then pointed at that JPEG, so the
                    // loading code below treats it like any image.
                    if (sExt == ".pdf")
                    {
                        string sDataFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PDFThumbnail.jpg");
                        var pdfConverter = new NReco.PdfRenderer.PdfToImageConverter();
                        NReco.PdfRenderer.License.SetLicenseKey("YOUR_LICENSE_OWNER", "YOUR_LICENSE_KEY");
                        pdfConverter.ScaleTo = 800;
                        pdfConverter.GenerateImage(filepath, 1, NReco.PdfRenderer.ImageFormat.Jpeg, sDataFile);
                        filepath = sDataFile;
                    }

                    //11/09/2021 changed to use FileStream to avoid exception "Access denied" when performing copy file operation

                    using (FileStream fsFile = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    {
                        Image img;
                        // The image is copied into a new Bitmap while the stream is still open.
                        // Once the using blocks end, the file is no longer held by the picture
                        // box.
                        using (Image imgStream = System.Drawing.Image.FromStream(fsFile))
                            img = new Bitmap(imgStream);
                        // The old image is swapped out first and disposed after, so the control
                        // never shows a disposed image.
                        Image imgOld = this.pbShow.Image;
                        this.pbShow.Image = img;
                        if (imgOld != null) imgOld.Dispose();
                    }
                    Cursor.Current = Cursors.Default;
                    return;
                }
                else
            if (Common.CheckFileExtMediaPlayer(sExt))
                {
                    txtShow.Visible = false;
                    pbShow.Visible = false;
                    pvShow.Visible = false;
                    txtShow.Visible = false;
                    this.axShow.Top = pvShow.Top;
                    this.axShow.Left = pvShow.Left;
                    this.axShow.Width = pvShow.Width;
                    this.axShow.Height = pvShow.Height;
                    axShow.Visible = true;

                    // Each preview replaces the playlist with a fresh one holding only this file,
                    // so earlier selections are not queued behind it.
                    axShow.currentPlaylist = axShow.newPlaylist("aa", "");
                    axShow.currentPlaylist.appendItem(axShow.newMedia(filepath));
                    axShow.Ctlcontrols.play();
                    //File size blocks playback without error message if user quickly clicks on another file in grid without letting playback commence.
                    //For small files this wouyld not be a problem but will keep check as it protects against for very large files taking
                    //a long time to stream / start
                    tmrVideo.Enabled = true;

                    Cursor.Current = Cursors.Default;
                    return;
                }
                else
                {
                    // The check receives 4096 as its second argument. A file that passes is read
                    // in full, not only that much.
                    if (Common.IsValidTextFile(filepath,4*1024))
                    {
                        axShow.Ctlcontrols.stop();
                        axShow.Visible = false;
                        pvShow.Visible = false;
                        pbShow.Visible = false;
                        this.txtShow.Text = System.IO.File.ReadAllText(filepath);
                        txtShow.Visible = true;
                        return;
                    }

                    txtShow.Visible = false;
                    this.pbShow.Visible = false;
                    axShow.Visible = false;
                    this.pvShow.Visible = true;
                    //otherwise (if not media player exemption) pv shows unhandled exception message in control which prevents closing the form

                    if (sExt != ".msg" && !sExt.StartsWith(".xls", StringComparison.Ordinal))
                    {
                        pvShow.Visible = true;
                        pvShow.Open(filepath);
                    }
                    else
                    {
                        lblNoPreview.Visible = true;
                        pvShow.Visible = false;
                    }

                    Cursor.Current = Cursors.Default;
                    return;
                }
            }
            catch (System.Exception ex)
            {
                // Any preview failure hides all four controls and shows the error label, so a
                // half-loaded preview is not left visible.
                pbShow.Visible = false;
                pvShow.Visible = false;
                axShow.Visible = false;
                txtShow.Visible = false;
                Common.LogError("PreviewSelectedItem Error", ex, "", "Error", false);
                lblPreviewError.Visible = true;
            }
        }

        /// <summary>
        /// Saves the widths of the folder, name, extension, date and description columns to the
        /// registry. Columns 0, 5 and 6 are not saved. Nothing is written while the form is
        /// loading, so restoring the saved widths does not write them back.
        /// </summary>
        private void dgTagged_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                if (bLoading)
                    return;

                Common.AppNameKey.SetValue("dgTaggedFolderWidth", dgTagged.Columns[1].Width.ToString());
                Common.AppNameKey.SetValue("dgTaggedFileWidth", dgTagged.Columns[2].Width.ToString());
                Common.AppNameKey.SetValue("dgTaggedExtWidth", dgTagged.Columns[3].Width.ToString());
                Common.AppNameKey.SetValue("dgTaggedDateWidth", dgTagged.Columns[4].Width.ToString());
                Common.AppNameKey.SetValue("dgTaggedDescWidth", dgTagged.Columns[7].Width.ToString());
            }
            catch (System.Exception ex)
            {

            }

        }

        private void dgTagged_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                cmdDeleteSelectedTags.Enabled = true;

                // The buttons need both a highlighted item in the tag list (SelectedItems, not
                // CheckedItems) and at least one selected grid row.
                if (chkListTags.SelectedItems.Count > 0 && dgTagged.SelectedRows.Count > 0)
                {
                    cmdAddSelectedTags.Enabled = true;
                    cmdDeleteSelectedTags.Enabled = true;
                }
                else
                {
                    cmdAddSelectedTags.Enabled = false;
                    cmdDeleteSelectedTags.Enabled = false;
                }
            }
            catch (System.Exception ex)
            {

            }
        }

        private void cmdAddSelectedTags_Click(object sender, EventArgs e)
        {
            AddTagToSelected();
        }

        /// <summary>
        /// Applies the checked tags to the selected rows after the user confirms. One row goes
        /// through AddTagSingle and several through AddTagsMultiple. The form's bReplace and
        /// bAppend fields are set first to carry the replace-or-append choice. The grid is then
        /// rebuilt for the current display mode.
        /// </summary>
        private void AddTagToSelected()
        {
            try
            {
                string sAddTag = "";

                if (chkListTags.CheckedItems.Count == 0)
                {
                    MessageBox.Show("No tags selected to add");
                    return;
                }

                if (dgTagged.SelectedRows.Count == 0)
                {
                    MessageBox.Show("No items selected for tags to be added to");
                    return;
                }

                foreach (ListBoxItem lib in chkListTags.CheckedItems)
                {
                    sAddTag += lib.DisplayText + ",";
                }

                // This is safe because at least one tag is checked. For example, tags "red" and
                // "blue" give "red,blue".
                sAddTag = sAddTag.Substring(0, sAddTag.Length - 1);

                if (dgTagged.SelectedRows.Count == 1)
                {
                    // This path is only used to word the confirmation and to set sFolderToTag. The
                    // path actually tagged is built again below.
                    string sFilePath = dgTagged.SelectedRows[0].Cells[1].Value?.ToString() + "//" + dgTagged.SelectedRows[0].Cells[2].Value?.ToString();
                    sFilePath = sFilePath.TrimEnd('\\');
                    if (System.IO.Directory.Exists(sFilePath))
                        sFolderToTag = sFilePath;
                    else
                        sFolderToTag = "";

                    // A null cell 5 marks a file or folder row. Otherwise a URL in cell 1 means a
                    // web row, and anything else is a mail row.
                    if (dgTagged.SelectedRows[0].Cells[5].Value == null)
                    {
                        if (sFolderToTag == "")
                        {
                            if (MessageBox.Show("Add tag(s) " + sAddTag + " to file " + sFilePath + " ?", "Add tags to single file", MessageBoxButtons.YesNo) == DialogResult.No)
                                return;
                        }
                        else
                        {
                            if (MessageBox.Show("Add tag(s) " + sAddTag + " to folder " + dgTagged.SelectedRows[0].Cells[1].Value?.ToString() + " ?", "Add tags to single folder", MessageBoxButtons.YesNo) == DialogResult.No)
                                return;
                        }
                    }
                    else
                    {
                        if (IsURL(dgTagged.SelectedRows[0].Cells[1].Value.ToString()))
                        {
                            if (MessageBox.Show("Add tag(s) " + sAddTag + " to URL " + dgTagged.SelectedRows[0].Cells[1].Value?.ToString() + " ?", "Add tags to URL", MessageBoxButtons.YesNo) == DialogResult.No)
                                return;
                        }
                        else
                        {
                            if (MessageBox.Show("Add tag(s) " + sAddTag + " to mail message " + dgTagged.SelectedRows[0].Cells[1].Value?.ToString() + "//" + dgTagged.SelectedRows[0].Cells[2].Value?.ToString() + " ?", "Add tags to single mail message", MessageBoxButtons.YesNo) == DialogResult.No)
                                return;
                        }
                    }
                }
                else
                {
                    // With several rows, a single confirmation covers them all.
                    if (MessageBox.Show("Add tag(s) " + sAddTag + " to " + (dgTagged.SelectedRows.Count).ToString() + " items selected from grid?", "Add tags to items", MessageBoxButtons.YesNo) == DialogResult.No)
                        return;
                }

                if (dgTagged.SelectedRows.Count == 1)
                {
                    DataGridViewRow dr = dgTagged.SelectedRows[0];
                    string sURL = "";
                    string sExistingTags = "";

                    // The key passed on depends on the row kind: the full path for a file, the
                    // folder column for a folder, the URL for a web row, and the entry ID for a
                    // mail row. The existing tags are read for the same key.
                    if (dgTagged.SelectedRows[0].Cells[5].Value == null)
                    {
                        sURL = dr.Cells[1].Value.ToString() + Path.DirectorySeparatorChar + dr.Cells[2].Value.ToString() + dr.Cells[3].Value.ToString();
                        // A trailing separator left by folder rows is trimmed so Directory.Exists
                        // matches. For a folder, the folder column itself becomes the path to tag.
                        sURL = sURL.TrimEnd(Path.DirectorySeparatorChar);
                        if (System.IO.Directory.Exists(sURL))
                            sFolderToTag = sURL;

                        if (sFolderToTag != "")
                            sURL = dr.Cells[1].Value.ToString();
                        // sURL is passed by reference, so any path written back by the helper is
                        // the one AddTagSingle receives.
                        sExistingTags = Common.GetDocTagsFromName(ref sURL, false, true);
                    }
                    else
                    {
                        if (IsURL(dgTagged.SelectedRows[0].Cells[1].Value.ToString()))
                        {
                            sURL = dgTagged.SelectedRows[0].Cells[1].Value.ToString();
                            sExistingTags = GetURLTags(sURL);
                        }
                        else
                        {
                            sURL = dr.Cells[5].Value.ToString();
                            sExistingTags = GetMailTags(sURL);
                        }
                    }

                    string sWho;

                    // With no existing tags there is nothing to merge, so the code uses replace
                    // mode without asking.
                    if (sExistingTags == "")
                    {
                        bReplace = true;
                        bAppend = false;
                    }
                    else
                    {
                        // MessageBoxManager relabels the buttons of the next message boxes while
                        // it is registered. Yes, No and Cancel become Replace, Append and Don't
                        // apply, so the DialogResult cases below map Yes to replace and No to
                        // append. The default button, Button2, is Append.
                        MessageBoxManager.Unregister();
                        if (MessageBoxManager.Yes != "Replace")
                        {
                            MessageBoxManager.Yes = "Replace";
                            MessageBoxManager.No = "Append";
                            MessageBoxManager.Cancel = "Don't apply";
                        }
                        MessageBoxManager.Register();
                        string sMsg = "Item already has tag string.";
                        string sCap = "Tags Already Present";
                        sMsg += " Replace, Append or Don't Apply tags?";
                        switch (MessageBox.Show(sMsg, sCap, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                        {
                            case DialogResult.No:
                                bAppend = true;
                                bReplace = false;
                                break;
                            case DialogResult.Yes:
                                bReplace = true;
                                bAppend = false;
                                break;
                            case DialogResult.Cancel:
                                // Unregistering before the early return restores the standard
                                // button labels for every later message box.
                                MessageBoxManager.Unregister();
                                Cursor.Current = Cursors.Default;
                                return;
                        }

                        MessageBoxManager.Unregister();
                    }

                    // Extra logging happens only when the registry value Debug holds exactly
                    // "True".
                    if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True")
                        Common.LogMessageToFile("Calling AddTagSingle sPath =  " + sURL);

                    sWho = "";
                    // sWho is filled by AddTagSingle, and it is only shown when the grid has a
                    // single row.
                    AddTagSingle(sURL, ref sWho, true);
                    if (dgTagged.Rows.Count == 1)
                        lblFile.Text = sWho;
                }
                else
                {
                    // sFolderToTag is reset and ends up holding the last folder found in the
                    // selection. bAnyNotFolder records whether any selected row is not a folder.
                    bool bAnyExisting = false;
                    sFolderToTag = "";
                    bool bAnyNotFolder = false;
                    var pathArray = new System.Collections.Generic.List<string>();

                    // As in the single-row branch, a URL row is its URL and a mail row its EntryID;
                    // other rows are file system paths.
                    foreach (DataGridViewRow dr in dgTagged.SelectedRows)
                    {
                        string sPath = dr.Cells[1].Value.ToString() + Path.DirectorySeparatorChar + dr.Cells[2].Value.ToString() + dr.Cells[3].Value.ToString();
                        sPath = sPath.TrimEnd(Path.DirectorySeparatorChar);
                        // Web and mail rows replace the rebuilt path with their URL or entry ID,
                        // which is the same key the single-row branch uses.
                        if (dr.Cells[5].Value != null) sPath = IsURL(dr.Cells[1].Value.ToString()) ? dr.Cells[1].Value.ToString() : dr.Cells[5].Value.ToString();
                        if (System.IO.Directory.Exists(sPath))
                            sFolderToTag = sPath;
                        else
                            bAnyNotFolder = true;

                        // The path is added before the tags lookup, so anything GetDocTagsFromName
                        // writes back through ref does not change the list entry.
                        pathArray.Add(sPath);

                        // The row kind is tested on cell 5, as in the single-row branch, and then
                        // IsURL picks between URL tags and mail tags.
                        string sExistingTags = dr.Cells[5].Value == null ? Common.GetDocTagsFromName(ref sPath, false, true) : IsURL(sPath) ? GetURLTags(sPath) : GetMailTags(sPath);
                        if (sExistingTags != "")
                            bAnyExisting = true;
                    }

                    // For example, two folders, or a file and a URL, are allowed, but a folder
                    // together with a file stops here before anything is written.
                    if (bAnyNotFolder && sFolderToTag != "")
                    {
                        MessageBox.Show("Adding tags to selection containing folder and other item  types not supported. Ensure selection only contains folders or only contains other item types");
                        return;
                    }

                    // One tagged item in the selection is enough to prompt, and the answer applies
                    // to every selected item.
                    if (!bAnyExisting)
                    {
                        bReplace = true;
                        bAppend = false;
                    }
                    else
                    {
                        //Unregister and Register are used to prevent setting text with every run
                        MessageBoxManager.Unregister();
                        if (MessageBoxManager.Yes != "Replace")
                        {
                            MessageBoxManager.Yes = "Replace";
                            MessageBoxManager.No = "Append";
                            MessageBoxManager.Cancel = "Don't apply";
                        }
                        MessageBoxManager.Register();
                        string sMsg = "At least one document in selection already has tag string.";
                        string sCap = "Tags Already Present";
                        sMsg += " Replace, Append or Don't Apply tags to all?";
                        switch (MessageBox.Show(sMsg, sCap, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                        {
                            case DialogResult.No:
                                bAppend = true;
                                bReplace = false;
                                break;
                            case DialogResult.Yes:
                                bReplace = true;
                                bAppend = false;
                                break;
                            case DialogResult.Cancel:
                                MessageBoxManager.Unregister();
                                Cursor.Current = Cursors.Default;
                                return;
                        }
                        MessageBoxManager.Unregister();
                    }
                    // The whole list is passed by reference to the batch method.
                    AddTagsMultiple(ref pathArray);
                }

                // The grid is rebuilt so new tags show. In Input_Data mode it reloads either the
                // folder in FilesInFolder[0] or the file list itself, depending on bFolder. Other
                // modes use ShowTaggedInGrid.
                if (gDisplay == GridDisplay.Input_Data)
                {
                    if (bFolder)
                        AddFolderContentToGrid(SetTags.FilesInFolder[0]);                  
                    else
                        SetDGTagged(SetTags.FilesInFolder);
                }
                else
                {
                    ShowTaggedInGrid();
                }

                Common.AddExpiryDate(this.lblStatus);
            }
            catch (System.Exception ex)
            {
                Common.LogError("Error in AddTagToSelected", ex);
            }
        }

        /// <summary>
        /// Returns the URL's tags as "!TS!," followed by a comma-separated list, for example
        /// "!TS!,a,b", or "" when it has none. The inner join leaves untagged URLs with no rows.
        /// Unlike the "[!TS!,…]" string built in SetDGTagged, this one has no brackets.
        /// </summary>
        private string GetURLTags(string sURL)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string sTagStr = "";
                string sErr = "";

                DataTable dt = Common.GetFromDB(Common.sEnvNetwork, "Select Tag from URL Inner Join URLTags On URL.URLID = URLTags.URLID Where URL.URL = '" + sURL.Replace("'", "''") + "'", ref sErr);
                // A database error is logged by the catch below, and the method returns "", so
                // callers treat it as "no existing tags".
                if (sErr != "")
                    throw new ArgumentException("Error " + sErr + " in GetURLTags when extracting tags from database");

                if (dt == null)
                {
                    Cursor.Current = Cursors.Default;
                    return "";
                }

                foreach (DataRow dr in dt.Rows)
                {
                    // A null tag would add an empty entry between commas. The inner join on the
                    // tag table normally returns only real tags.
                    sTagStr += dr.Field<string>(0) + ",";
                }

                //if sTagStr = "" there will be no comma hence not necessary to remove  which would result in -1 being sent as avalue below
                if (!(sTagStr.IndexOf(',') == -1))
                {
                    sTagStr = "!TS!," + sTagStr.Substring(0, sTagStr.Length - 1);
                }

                Cursor.Current = Cursors.Default;
                return sTagStr;
            }
            catch (System.Exception ex)
            {
                Common.LogError("GetURLTags Error", ex);
                return "";
            }
        }

        /// <summary>
        /// This mirrors GetURLTags for mail: it looks up tags by entry ID on the sEnv connection,
        /// returns "!TS!,tag1,tag2" or "", and leaves the cursor unchanged.
        /// </summary>
        private string GetMailTags(string sEntryID)
        {
            try
            {
                string sTagStr = "";
                string sErr = "";

                DataTable dt = Common.GetFromDB(Common.sEnv, "Select Tag from Mail Inner Join MailTags On Mail.MailID = MailTags.MailID Where Mail.OutlookEntryID = '" + sEntryID.Replace("'", "''") + "'", ref sErr);
                if (sErr != "")
                    throw new ArgumentException("Error " + sErr + " in GetMailTags when extracting tags from database");

                if (dt == null)
                    return "";

                foreach (DataRow dr in dt.Rows)
                {
                    sTagStr += dr.Field<string>(0) + ",";
                }

                //if sTagStr = "" there will be no comma hence not necessary to remove  which would result in -1 being sent as avalue below
                if (!(sTagStr.IndexOf(',') == -1))
                {
                    // For example, rows "x" and "y" give "x,y," and then "!TS!,x,y".
                    sTagStr = "!TS!," + sTagStr.Substring(0, sTagStr.Length - 1);
                }

                return sTagStr;
            }
            catch (System.Exception ex)
            {
                Common.LogError("GetMailTags Error", ex);
                return "";
            }
        }
        #endregion
    }
}
