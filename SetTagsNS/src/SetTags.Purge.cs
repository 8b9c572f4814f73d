using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Global;
using Microsoft.Office.Interop.Outlook;
using VistaDB.Provider;
using static Global.Common;

namespace SetTagsNS
{
    public partial class SetTags : Form
    {
        #region Enum
        [Flags]
        enum SLR_FLAGS
        {
            /// <summary>
            /// Do not display a dialog box if the link cannot be resolved. When SLR_NO_UI is set,
            /// the high-order word of fFlags can be set to a time-out value that specifies the
            /// maximum amount of time to be spent resolving the link. The function returns if the
            /// link cannot be resolved within the time-out duration. If the high-order word is set
            /// to zero, the time-out duration will be set to the default value of 3,000 milliseconds
            /// (3 seconds). To specify a value, set the high word of fFlags to the desired time-out
            /// duration, in milliseconds.
            /// </summary>
            SLR_NO_UI = 0x00000001,
            /// <summary>Obsolete and no longer used</summary>
            SLR_ANY_MATCH = 0x00000002,
            /// <summary>If the link object has changed, update its path and list of identifiers.
            /// If SLR_UPDATE is set, you do not need to call IPersistFile::IsDirty to determine
            /// whether or not the link object has changed.</summary>
            SLR_UPDATE = 0x00000004,
            /// <summary>Do not update the link information</summary>
            SLR_NOUPDATE = 0x00000008,
            /// <summary>Do not execute the search heuristics</summary>
            SLR_NOSEARCH = 0x00000010,
            /// <summary>Do not use distributed link tracking</summary>
            SLR_NOTRACK = 0x00000020,
            /// <summary>Disable distributed link tracking. By default, distributed link tracking tracks
            /// removable media across multiple devices based on the volume name. It also uses the
            /// Universal Naming Convention (UNC) path to track remote file systems whose drive letter
            /// has changed. Setting SLR_NOLINKINFO disables both types of tracking.</summary>
            SLR_NOLINKINFO = 0x00000040,
            /// <summary>Call the Microsoft Windows Installer</summary>
            SLR_INVOKE_MSI = 0x00000080
        }
        #endregion

        #region Methods : Form
        public static void PurgeShortcuts(Label lblMsg, bool bRemoveUnusedTags = true)//Remove shortcuts with invalid targets from the facet folder
        {
            // Shortcuts and tag records are both changed here, so the local and network
            // environments must match before anything is touched.
            if (sEnv != sEnvNetwork)
            {
                MessageBox.Show("This operation can only be performed when " +
                                "the network and local connections are the same.");
                return;
            }
            // ReSharper disable once RedundantAssignment
            dynamic Shell = null;
            int intRecs;
            try
            {           
                // The shortcut count is taken once, for the prompt and progress text; the folder
                // is enumerated again for the update loop, so deletions during the loop do not
                // change the total shown.
                intRecs = Directory.EnumerateFiles(GetFacetFolder(), "*.lnk", SearchOption.AllDirectories).Count();
                int intCount = 0;          
                if (MessageBox.Show("Do you really want to update targets for " + intRecs.ToString()
                   + " shortcuts and remove emails which are inaccessible or have no tags?", "Confirm tag/mail update ",
                   MessageBoxButtons.YesNo)
                   == DialogResult.No)
                    return;
                if (bRemoveUnusedTags)
                    if (MessageBox.Show("Do you  want to remove any tags which have not been applied?", "Remove unused tags",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        RemoveUnusedTags();                      
                    }

                Cursor.Current = Cursors.WaitCursor;
                Shell = new Shell32.Shell();
                foreach (string sFile in Directory.EnumerateFiles(GetFacetFolder(), "*.lnk", SearchOption.AllDirectories))
                {
                    var folder = Shell.NameSpace(Path.GetDirectoryName(sFile));
                    dynamic link = folder.ParseName(Path.GetFileName(sFile));
                    string strPath = "";
                    if (link != null)
                    {
                        try
                        {
                            dynamic linkObject = link.GetLink;
                            // Shortcuts that launch explorer.exe hold a relative target in their
                            // Description, so Resolve is skipped for them and the path is rebuilt
                            // from the description text.
                            if (!TargetsExplorer((string)linkObject.Path))
                            {
                                // SLR_UPDATE lets the shell rewrite the stored path when the
                                // target has moved, so the Path read next is the refreshed one.
                                string sOldDesc = linkObject.Description;
                                linkObject.Resolve(SLR_FLAGS.SLR_UPDATE);
                                strPath = linkObject.Path;//update the link path
                                linkObject.Description = "Target: " + strPath;
                                if (linkObject.Description != sOldDesc) linkObject.Save();
                            }
                            else //handle relative paths
                            {
                                strPath = linkObject.Description;
                                // Substring(8) drops the "Target: " prefix (eight characters)
                                // written to Description in the branch above, leaving the relative
                                // path.
                                strPath = Common.GetAbsolutePath(strPath.Substring(8), Path.GetDirectoryName(sFile));
                                //Clean up if file link target invalid
                                if (!File.Exists(strPath))
                                    if (MessageBox.Show("Target file " + strPath + " specified by relative shortcut path not found. Delete shortcut?",
                                            "Relative Path target not found ",
                                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                                        File.Delete(sFile);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A link whose target Resolve cannot find (COMException) is deleted as
                            // having an invalid target; any other failure, such as a relative
                            // description shorter than eight characters, is logged and the link kept.
                            if (ex is COMException) File.Delete(sFile);
                            else LogError("PurgeShortcuts " + sFile, ex, "", "Error", false);
                        }
                    }
                    // The counter advances for every file, including those that ParseName could
                    // not find or that were deleted, so the progress always reaches the total.
                    intCount++;
                    lblMsg.Text = "Updating shortcut " + strPath + " " +
                                intCount.ToString() + " of " + intRecs.ToString() + ".";
                        lblMsg.Refresh();
                }
                lblMsg.Text = "Purging mail messages.";
                int intMessageRemove = PurgeMails();
                Cursor.Current = Cursors.Default;
                lblMsg.Text = intRecs.ToString() + " shortcuts in facet folder updated, " +
                              intMessageRemove.ToString() + " mail records with no tags or inaccessible message removed";

            }
            catch (System.Exception ex)
            {
                LogError("PurgeShortcuts", ex);
            }
        }
       
        static int PurgeMails() //Remove items that can't be got via the MAPI id and have no tags.
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The MAPI namespace obtained from Outlook looks up
                // each stored OutlookEntryID.
                var oApp = new Microsoft.Office.Interop.Outlook.Application();  //Class type
                NameSpace outlookNs = oApp.GetNamespace("MAPI");
                var lstMailIDtoDelete = new List<int>();
                string strError = "";
                // An error string is reported to the user, but processing stops only when the
                // table itself is null.
                DataTable dt = GetFromDB(sEnv, "Select MailID,OutlookEntryID from Mail", ref strError);
                if (strError != "") ShowUserMessage("Error getting mail records in  PurgeMails" + strError, "");
                if (dt == null)
                {
                    Cursor.Current = Cursors.Default;
                    return 0;
                }
                foreach (DataRow row in dt.Rows)
                {
                    // Untagged records are queued without asking Outlook for the message, which
                    // saves a MAPI lookup for rows that will be deleted anyway.
                    if (!RecordExists(sEnv, "MailTags", "MailID", row.Field<int>(0)))
                    {
                        // A negative ID marks a record with no MailTags rows, so the delete loop
                        // removes only the Mail row; a positive ID also removes its MailTags rows
                        // first.
                        lstMailIDtoDelete.Add(-row.Field<int>(0));//Mail items having no tags - delete the record
                        continue;
                    }
                    try
                    {
                        // The cast result is not used; the call serves only as an accessibility
                        // test, and any exception marks the record for deletion.
                        MailItem oMsg = (MailItem)outlookNs.GetItemFromID(row.Field<string>(1));
                    }
                    catch
                    {
                        lstMailIDtoDelete.Add(row.Field<int>(0));//Mail record having no message - delete the record
                    }
                }
                if (lstMailIDtoDelete.Count != 0)
                {
                    foreach (int mailID in lstMailIDtoDelete)
                    {
                        // Only positive IDs have MailTags rows to remove; Math.Abs then restores
                        // the real MailID for the Mail delete, so -42 deletes Mail row 42 alone.
                        if (mailID > 0)
                            RecordDelete(sEnv, "MailTags", "MailID", mailID);
                        RecordDelete(sEnv, "Mail", "MailID", Math.Abs(mailID));                        
                    }
                }
                Cursor.Current = Cursors.Default;
                // The count covers both untagged records and records whose message could not be
                // found.
                return lstMailIDtoDelete.Count;
            }
            catch (System.Exception ex)
            {
                Cursor.Current = Cursors.Default;
                LogError("PurgeMails Error", ex);
                return 0;
            }
        }

        /// <summary>
        /// A tag counts as unused when no subfolder of the same name exists in the facet folder,
        /// since tags are applied as shortcuts inside such folders.
        /// </summary>
        public static void RemoveUnusedTags()//Remove tags not applied to anything
        {
            DataSet dataSet = new DataSet();
            {
                VistaDBDataAdapter da;
                SqlDataAdapter da2;

                // System tags are excluded, so they are never offered for removal.
                string sSQL = "SELECT ConceptNamesDisplay as [User Tags], Description FROM TagNames  " +
                               "Where [User] <> 'System'";

                dataSet.Clear();
                // The query runs against the network database, either VistaDB or SQL Server, and
                // the deletes below always target the network environment.
                if (bNetworkVista)
                {
                        da = new VistaDBDataAdapter(sSQL, NetworkConnectionVDB);
                        da.Fill(dataSet, "TagNames");
                }
                else
                {
                    da2 = new SqlDataAdapter(sSQL, NetworkConnection);
                    da2.Fill(dataSet, "TagNames");
                }

                List<string> lstRemove = new List<string>();
                foreach (DataTable table in dataSet.Tables)
                    foreach (DataRow row in table.Rows)
                        if (!Directory.Exists(GetFacetFolder() + "\\" + row["User Tags"].ToString()))
                            lstRemove.Add(row["User Tags"].ToString());

                // The user can still cancel after seeing the count, even when the count is zero.
                if (MessageBox.Show("Remove " + lstRemove.Count.ToString() + " unused tags?", "Remove Unused Tags ",
                        MessageBoxButtons.YesNo) == DialogResult.No) return;
                foreach (string strTag in lstRemove)
                {
                     RecordDelete(sEnvNetwork, "TagNames", "ConceptNamesDisplay", strTag);
                }
            }
        }

        /// <summary>
        /// Returns true when there is nothing to show and the caller should stop; false means
        /// FilesToShow is populated.
        /// </summary>
        private bool GetFilesToShow()//Creates a list of locations to display by combining input file list and currently selected tags.
        {
            //Get file locations associated with the tag or tags selected
            if (chkListTags.CheckedItems.Count == 0)
            {
                if (FilesInFolder.GetUpperBound(0) == -1)
                {
                    MessageBox.Show("No tags selected or input items selected to define files to view. " +
                                    "Select one of more tags or input file(s) or folder(s).");
                    return true;
                }
                Cursor.Current = Cursors.WaitCursor;
                FilesToShow = GetSelectedPaths();//no tags selected, show all files in current folder or selects
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                FilesToShow = GetTaggedFilePathsSel2();   
            }


            //   Don't show files previously displayed from the current folder that are no longer tagged
            foreach (string sFile in FilesToShow)
            {
                    // The foreach walks the original array; reassigning FilesToShow builds a new
                    // array and leaves the one being enumerated unchanged, so removals do not
                    // disturb the loop.
                    if (IsFileOrFolder(sFile))
                        if (!ProcessFile(sFile, true))//remove mail file records or web files no longer valid/accessible
                            FilesToShow = (
                                from val in FilesToShow
                                where val != sFile
                                select val).ToArray();
            }

            // An upper bound of -1 means the array is empty, either because nothing matched or
            // because every entry was filtered out above.
            if (FilesToShow.GetUpperBound(0) == -1)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("No files,URLs or mail messages with selected tag(s) or no input " +
                                " files, URLs  or mail messages loaded");
                dgTagged.Rows.Clear();                
                return true;
            }

            return false;
        }
        #endregion Methods
        #region Event
        #region Click     

       private void cmdAddfromSlideshowInfo_Click(object sender, EventArgs e)
        {
            ShowHelpTopic(this, "Adding-Tags-to-Single__File-Selection-from-Slideshow.html");
        }
        #endregion
        #endregion Events
        #region Menu
        private void exportToolStripMenuItem_Click(object sender, EventArgs e)//Export files that have the selected tags
        {
            MessageBoxManager.Unregister();
            var saveFileDialog1 = new SaveFileDialog();
            var lastZip = (string)AppNameKey.GetValue("LastExportZip");
            // A remembered archive path is reused as the default file name; the initial directory
            // is set only when the file still exists.
            if (NullToEmpty(lastZip) != "")
            {
                if (File.Exists(lastZip))
                    saveFileDialog1.InitialDirectory = Path.GetDirectoryName(lastZip);
                saveFileDialog1.FileName = lastZip;
            }
            else
            {
                saveFileDialog1.InitialDirectory = @"C:\";
                saveFileDialog1.FileName = "";
            }

            saveFileDialog1.Filter = ".zip|*.zip";
            saveFileDialog1.Title = "Select Zip export archive for files sharing tags";

            Cursor.Current = Cursors.Default;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                ExportTaggedFiles(saveFileDialog1.FileName);
                // The path is stored only after a confirmed save, so cancelling keeps the previous
                // default.
                AppNameKey.SetValue("LastExportZip", saveFileDialog1.FileName);
                WriteUserLog("", "", "Select Archive File", "", "");
            }
        }
        #endregion Menu

        #region Helpers
        /// <summary>
        /// Each entry is the user name and time, encrypted, and added to the top of Actions.txt in
        /// the shared facet folder, newest first.
        /// </summary>
        private void LogAction()
        {
            string strFFPath = GetFacetFolder();
            if (strFFPath == "")
            {
                MessageBox.Show("Facet folder is not defined. Set Facet folder before proceeding");
                return;
            }

            if (!Directory.Exists(strFFPath))
            {
                MessageBox.Show("Facet folder " + strFFPath + " is not present. Define  accessible facet folder before proceeding");
                return;
            }
                
            string strLog = strFFPath + "\\Actions.txt";
            string strLine = Environment.UserName + "\t" + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss");
            var aes = new SimplerAES();
            strLine = aes.Encrypt(strLine);
            if (!File.Exists(strLog))
            {
                // File.Create returns an open stream; it is disposed before the StreamWriter opens
                // the same file, otherwise the second open would fail.
                File.Create(strLog).Dispose();
                using (TextWriter tw = new StreamWriter(strLog))
                {
                    tw.WriteLine(strLine);
                }
            }

            else
            {
                int ictr = 0;            
                string cnt = null;
                // A failed read or write, for example while another user holds the shared log, is
                // retried once a second, up to eleven attempts with ictr 0 to 10.
                while (ictr <= 10)
                {
                    try
                    {
                        if (cnt == null)
                        using (StreamReader sr = new StreamReader(strLog)) //read in existing entries
                        {
                            cnt = sr.ReadToEnd();
                        }
                        // The whole file is read and then rewritten with the new line in front,
                        // because appending would put the newest entry at the end.
                        File.Delete(strLog);
                        using (StreamWriter sw = new StreamWriter(strLog, false))
                        {
                            sw.Write(strLine + Environment.NewLine + cnt);
                        }
                    }
                    catch
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        Thread.Sleep(1000);
                        ictr += 1;
                        continue;
                    }
                    break;
                }

                Cursor.Current = Cursors.Default;
                // ictr exceeds 10 only when every attempt failed, so this message appears only
                // when the write did not succeed.
                if (ictr > 10)
                {
                    MessageBox.Show("Failed to write to action log after 10 tries");
                }
            }
        }
        #endregion
    }
}
