/*
 * Removes tags that are stored in item names as a bracketed group starting with "!TS!," and keeps
 * the tag folders under the facet folder in step with the names. The form's two delete paths
 * handle all tags of one file, or the checked tags of one or many items. Each first clears the
 * matching shortcuts or copies under the facet folder, then renames the item through
 * AddFileNameTags or File.Move and passes the old and new names to UpdateArgs.
 * DeleteSelectedTagsMultiple calls DeleteSelectedTagsSingle for each item and shares iFileCount,
 * iSkipCount, iTotFiles, sErrFile and sErrFolder with it for progress text and error logging. Mail
 * items and URLs are retagged through their own calls instead of being renamed, while the OLE
 * summary and shortcut helpers read or write document fields and resolve .lnk targets for these
 * paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    public partial class SetTags : Form
    {
        // Add or remove tags from file name
        // Input  sFileToTag   - file to tag
        //        sTag         - tag to add with ','
        // Return bErr - False successful, True unsuccessful
       
        public static bool AddFileNameTags(string sFileToTag, string sTag, bool bShowErrors, ref string txtOut, ref string lblOut, ref string sNewFileName)
        {
            // Every exception below, including the 255-character check, lands in the outer catch,
            // which logs it, moves one count from iFileCount to iSkipCount and returns true; the
            // two MessageBox branches return true without touching the counters, and they show
            // even when bShowErrors is false.
            try
            {
                // sFolderToTag is static state shared with the rest of the form and sets the mode:
                // empty means sFileToTag is a file, anything else means it is a folder, and the
                // folder branches below write the renamed path back into it.
                if (sFolderToTag == "")
                {
                    if (!File.Exists(sFileToTag))
                    { 
                        MessageBox.Show("File to tag by name " + sFileToTag + " does not exist. If tag has been applied, reload Apply Tags with tag in file name included");
                        return true;
                    }
                }  else
                {
                    if (!Directory.Exists(sFileToTag))
                    { 
                        MessageBox.Show("Folder to tag by name " + sFileToTag + " does not exist. If tag has been applied, reload Apply Tags with tag in folder name included");
                        return true;
                    }
                }

                // Check if tags have actually changed
                if (Common.GetDocTagsFromName(ref sFileToTag, false, true) == sTag)
                {
                    if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True")
                        Common.LogMessageToFile("Tag for file  " + sFileToTag + " unchanged. Tag = " + sTag);
                    // With no change the item is not touched, but the outputs are still filled as
                    // for a successful add, and sNewFileName is the unchanged path, so a caller
                    // reading it after false gets a valid name either way.
                    txtOut = sTag;
                    lblOut = "Added selected tag(s) to file name of " + sFileToTag;
                    sNewFileName = sFileToTag;
                    return false;
                }

                // A group holding only the "!TS!" marker counts as no tags: with sTag emptied, the
                // branch below renames the item to its bare name instead of writing "[!TS!,]".
                if (sTag == "!TS!,") sTag = ""; // because it is added later

                // Remove all tags first
                string sFileNameWOutTags = RemoveTagsFromFileName(sFileToTag, true, true);
                // Only the last "[!TS!,...]" group is stripped, so "x[!TS!,a].docx" becomes
                // "x.docx" before the new group is inserted.
                string sNewNameWOutExt = sFileNameWOutTags;
                string sExt = "";
                // Only files with an extension are split at the last '.'; a folder or a name
                // without one keeps its whole name, so the tag group goes at the end. For example
                // "report.docx" with sTag "!TS!,a,c" gives "report[!TS!,a,c].docx".
                if (sFolderToTag == "" && Path.HasExtension(sFileNameWOutTags))
                {
                    sNewNameWOutExt = sFileNameWOutTags.Substring(0, sFileNameWOutTags.LastIndexOf('.'));
                    sExt = sFileNameWOutTags.Substring(sFileNameWOutTags.LastIndexOf('.'));
                }
                string sNewFileName2 = sNewNameWOutExt + "[" + sTag + "]" + sExt;
                // Keeps the original path for the label in the clearing branch; the tagging branch
                // replaces it with the new tagged path.
                string sFileToTag2 = sFileToTag;
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True")
                    Common.LogMessageToFile("Tag for file  " + sFileToTag + " = " + sTag );
                if (sTag == "")
                {
                    // Delete all the tags
                    sNewFileName = sNewNameWOutExt + "" + sExt;
                    // Read before the move and written back after it, so clearing tags from a file
                    // leaves its modified date as it was; folders do not get it back.
                    DateTime dt = File.GetLastWriteTime(sFileToTag);

                    if (sFolderToTag == "")
                    {
                        File.Move(sFileToTag, sNewFileName);     // Rename the file
                        File.SetLastWriteTime(sNewFileName, dt); // preserve date
                    }
                    else
                    {
                        Directory.Move(sFileToTag, sNewFileName);     // Rename the folder
                        // Later calls in folder mode must see the new path, so the shared field
                        // follows the rename.
                        sFolderToTag = sNewFileName;
                    }
                    UpdateArgs(sFileToTag, sNewFileName);
                    txtOut = sTag;
                    lblOut = "Tag(s) cleared from item name of " + sFileToTag2;
                }
                else
                {
                    sFileToTag2 = sNewFileName2;
                    // The limit applies to the whole path, not just the name: a 250-character path
                    // with a 10-character tag group gives 260, and the message reports 5 over.
                    if (sFileToTag2.Length > 255) throw new Exception("File or folder  path " + sFileToTag2 + " with added tags exceeds 255 chars in length by " + (sFileToTag2.Length - 255) + " chars. Change file name or path to reduce path length to < 255 chars");
                    DateTime dt = File.GetLastWriteTime(sFileToTag);
                    if (sFolderToTag == "")
                    {
                        // File.Move throws when the destination exists, so an existing file with
                        // the tagged name is deleted first and the move then takes its name.
                        if (!File.Exists(sFileToTag2)) File.Move(sFileToTag, sFileToTag2); else {
                            File.Delete(sFileToTag2); // overwrite existing file
                            File.Move(sFileToTag, sFileToTag2);
                        }
                        // Exceptions in this block are swallowed, so a failure while restoring the
                        // date does not turn a completed rename into a reported failure.
                        try
                        {
                            FileAttributes myAttributes = File.GetAttributes(sFileToTag2);
                            // Only an item without the ReadOnly attribute gets its saved write
                            // time back.
                            if ((myAttributes & FileAttributes.ReadOnly) == 0) Directory.SetLastWriteTime(sFileToTag2, dt); else
                            {
                                Directory.Delete(sFileToTag2);
                                Directory.Move(sFileToTag, sFileToTag2);
                                sFolderToTag = sFileToTag2;
                            }
                        } catch {} // if force rename needed above
                    } else // move the folder

                    {
                        // If a folder with the tagged name already exists, no move is attempted.
                        if (!Directory.Exists(sFileToTag2))
                        {
                            // Each failed Directory.Move waits 500 ms and tries again; the counter
                            // goes from 1 to 4 with a retry each time, and the fifth failure gives
                            // up, so there are at most five attempts and about 2.5 s of waiting.
                            int iFileErrCount = 0;
                            while (true)
                            {
                                try
                                {
                                    Directory.Move(sFileToTag, sFileToTag2);                       
                                    break;
                                }
                                catch (Exception fileRenameEx)
                                {
                                    iFileErrCount++;
                                    System.Threading.Thread.Sleep(500);
                                    if (iFileErrCount < 5)
                                    {
                                        continue;
                                    }
                                        // Giving up matches the outer catch: one count moves from
                                        // iFileCount to iSkipCount, the last exception is logged
                                        // and true is returned.
                                        iFileCount--;
                                        iSkipCount++;
                                        Common.LogError("AddFileNameTags Error", fileRenameEx, "", "Error", bShowErrors, -1,sErrFile,sErrFolder);
                                        return true;
                                }
                            }
                            sFolderToTag = sFileToTag2;
                        }
                    }
                    UpdateArgs(sFileToTag, sFileToTag2);
                    // On this path the outputs hold the tagged path and the tag text as passed in,
                    // "!TS!," prefix included.
                    sNewFileName = sFileToTag2;
                    txtOut = sTag;
                    lblOut = "Added selected tag(s) to file name of " + sFileToTag2;
                }
                return false;
            }
            catch (Exception ex)
            {
                iFileCount--;
                iSkipCount++;
                Common.LogError("AddFileNameTags Error", ex, "", "Error", bShowErrors, -1, sErrFile, sErrFolder);
                return true;
            }
        }

        /// <summary>
        /// Removes every tag of one file: its entries in each tag folder are deleted first, then
        /// the file is renamed to its name without the tag group. bShowErrors also acts as the
        /// interactive flag, controlling the confirmation prompt, the cursor reset and the wording
        /// of the progress label.
        /// </summary>
        private void DeleteAllTagsSingle(string sFile, bool bShowErrors)
        {
            try
            {
                if (bShowErrors) if (MessageBox.Show("Do you really want to delete all tags from selected file?", "Confirm tag deletion", MessageBoxButtons.YesNo) ==
                DialogResult.No) return;
                if (bShowErrors) Cursor.Current = Cursors.WaitCursor;

                Cursor.Current = Cursors.WaitCursor;

                // s and sExt are the tagless name and the extension used to find the file's
                // entries in tag folders; "C:\d\x[!TS!,a].docx" gives "x" and ".docx".
                string sTest = RemoveTagsFromFileName(sFile, bShowErrors, true);
                string s = Path.GetFileNameWithoutExtension(sTest);
                string sExt = Path.GetExtension(sTest);

                string sFacetsFolder = Common.GetFacetFolder();
                string sListTags = Common.GetDocTagsFromName(ref sFile, false, true);
                // With nothing to remove, the method returns before any tag folder or file name is
                // changed.
                if (sListTags == "")
                {
                    lblTagProgress.Text = "No tags present to remove in " + sFile;
                    return;
                }
                // The markers "!TS!" and "!AT!" have no tag folders, so they are dropped:
                // "!TS!,a,b" leaves a and b.
                string[] arrListTags = sListTags.Split(',');
                arrListTags = arrListTags.Where(w => w != "!TS!").ToArray(); 
                arrListTags = arrListTags.Where(w => w != "!AT!").ToArray();

                // Delete tagged files or shorthcuts from the tags facets
                if (Common.AppNameKey.GetValue("IgnoreFacetOnDelete") == null)
                {
                    // Cleanup runs only when IgnoreFacetOnDelete is absent. Any tag folder that
                    // fails its mode check ends the whole method with a message before the rename,
                    // so the file keeps all its tags while folders handled earlier in the loop
                    // stay changed.
                    foreach (string sTag in arrListTags)
                    {
                        // ShortcutMode is read for each tag; if GetValue returns null, ToString
                        // throws and the outer catch logs it, so the file is not renamed.
                        string sMode = Common.AppNameKey.GetValue("ShortcutMode").ToString();
                        switch (sMode)
                        {
                            case "rbDriveLetter": // Need to delete the right shortcut
                            case "rbMappedDrive":
                            case "rbRelativePath":
                                if (FolderFileTypeCount(sFacetsFolder + "\\" + sTag, "*.lnk") <= 0)
                                {
                                    MessageBox.Show("Folder " + sFacetsFolder + "\\" + sTag + " does not contain any shortcuts. Try changing  to Move or Copy mode");
                                    return;
                                }
                                // Only shortcuts whose names start with the tagless file name and
                                // whose resolved target equals the full tagged path sFile are
                                // deleted.
                                if (sTag != "!TS!" && sTag != "!AT!") DeleteShortcutsWithTarget(sFacetsFolder + "\\" + sTag, s + sExt + "*.lnk", sFile);
                                break;
                            case "rbMove":
                            case "rbCopy":
                                string sSubFolder = sFacetsFolder + "\\" + sTag;
                                // A folder holding only copies (no .lnk files) is handled as copy
                                // mode: matching copies are deleted, then the folder is deleted if
                                // it is left empty.
                                if (FolderFileTypeCount(sSubFolder, "*.lnk") == 0 && FolderFileTypeCount(sSubFolder, "*.*") != 0) // Get rid of it
                                {
                                    // Copies are matched by their exact tagless name in the tag
                                    // folder and all its subfolders, and each match is deleted.
                                    IEnumerable<string> fileList = Directory.EnumerateFiles(sSubFolder, s + sExt, SearchOption.AllDirectories);
                                    foreach (string file in fileList)
                                    {
                                        File.Delete(file);
                                    }
                                    // GetFileSystemEntries counts subfolders too, so a tag folder
                                    // that still holds an empty child folder is kept.
                                    if (Directory.GetFileSystemEntries(sSubFolder).Length == 0) Directory.Delete(sSubFolder);
                                }
                                else
                                {
                                    MessageBox.Show("Folder " + sFacetsFolder + "\\" + sTag + " does not contain any non-shortcuts. Try changing operation to a Shortcut mode to delete.");
                                    return;
                                }
                                break;
                        }
                    }
                }

                string OldFile = sFile; // Rename takes care of old file
                // The tagless name is computed from the old path before the move, and the user log
                // records it with an empty tag list.
                sFile = RemoveTagsFromFileName(sFile, bShowErrors, true);
                txtTags.Text = "";
                Common.WriteUserLog(sFile, "", "Remove All", "", "", 0);
                // File.Move throws if a file with the tagless name already exists; the catch then
                // logs it after the tag-folder entries were already removed, and the file keeps
                // its tagged name.
                File.Move(OldFile, sFile);
                UpdateArgs(OldFile, sFile);
                if (bShowErrors)  lblTagProgress.Text = "Removed all tag(s) from " + sFile; else
                    lblTagProgress.Text = "Removed  all tag(s) from file " + iFileCount + " of " + iTotFiles + ". " + iSkipCount + " skipped.";
                if (bShowErrors) Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                // sFile may already hold the tagless name here, so the error is logged against
                // that name and folder.
                Common.LogError("DeleteAllTagsSingle Error", ex, "", "Error", bShowErrors,-1, Path.GetFileName(sFile),Path.GetDirectoryName(sFile));
            }
        }

        /// <summary>
        /// Removes the checked tags from each path in FileList and returns the resulting paths in
        /// order. Skipped items add nothing, and an item whose single call returns before setting a
        /// name adds an empty string.
        /// </summary>
        public List<string> DeleteSelectedTagsMultiple(List<string> FileList)
        {
            NotCloudFolder dlg;
            bool bAllSelectedOutsideCloud = false;
            cmdStop.Visible = true;
            cmdStop2.Visible = true;
            iFileCount = 0;
            iSkipCount = 0;

            // Errors are counted as the rise in the highest ID of the Errors table between start
            // and end: 120 at the start and 123 later gives " 3 errors."
            int iErrCountStart = Common.MaxIDFromTable(Common.sEnv, "Errors", "ID");
            
            List<string> OutFileList = new List<string>();
            foreach (string file in FileList)
            {
                // Once the NotCloudFolder dialog has been shown, bAllSelectedOutsideCloud skips
                // this whole block, including the proceed check, for the remaining files.
                if (Common.LicenseCode == 8 && !bAllSelectedOutsideCloud)
                {
                    if (Common.LicenseCode == 8)
                    {
                        if (!Common.IsCloudPath(file) && Common.GetConfig(Common.sEnvNetwork, "chkNotCloudFolder", false) != "True")
                        {
                            string sMsg = "File to tag " + file + " is not in a folder synchronised with cloud storage and will not be accessible to other users or from other devices. Proceed?";
                            dlg = new NotCloudFolder(sMsg);
                            dlg.ShowDialog();
                            bAllSelectedOutsideCloud = true;
                        }
                        // Until then bNoCloudFolderProceed is tested for every file, cloud paths
                        // included, and false ends the run with the paths gathered so far.
                        if (!bNoCloudFolderProceed) return OutFileList;
                    }
                }

                // Lets queued UI messages, such as a click on a stop button, be handled before
                // bStop is read, so a run can be stopped between files.
                Application.DoEvents();
                if (bStop)
                {
                    // The flag is reset so a later run does not stop at once; the error count and
                    // labels are then updated as at the normal end.
                    bStop = false;
                    int iErrCount = Common.MaxIDFromTable(Common.sEnv, "Errors", "ID");
                    if (iErrCount > iErrCountStart) lblTagProgress.Text += " " + (iErrCount - iErrCountStart) + " errors."; 
                    cmdStop.Enabled = false;
                    cmdStop2.Enabled = false;
                    if (bMultiFiles) // Some files will have been deleted
                        lblFile.Text = "Multiple files selected";
                    return OutFileList;
                }
                // The path goes in without a trailing backslash, and ProcessFile's result decides
                // whether the item is handled or counted as skipped.
                bool bProc = ProcessFile(file.TrimEnd('\\'),false);
                if (bProc)
                {
                    // sErrFile and sErrFolder are shared with the static helpers, which log their
                    // errors against them.
                    sErrFile = Path.GetFileName(file);
                    sErrFolder = Path.GetDirectoryName(file);
                    string sF = "";
                    DeleteSelectedTagsSingle(file.TrimEnd('\\'), ref sF, false); 
                    OutFileList.Add(sF);
                } else iSkipCount++; 
                
                // iFileCount also rises for items ProcessFile rejected, so those count in both
                // totals. A failed rename inside AddFileNameTags lowers it first, so such an item
                // ends with a net 0 in iFileCount and 1 in iSkipCount.
                iFileCount++;
            }
            lblTagProgress.Text = "Deleted selected tags from " + iFileCount + " files, skipped " + iSkipCount + ". ";
            int iErrCountEnd = Common.MaxIDFromTable(Common.sEnv, "Errors", "ID");
            if (iErrCountEnd > iErrCountStart) lblTagProgress.Text += " " + (iErrCountEnd - iErrCountStart) + " errors.";
            cmdStop.Enabled = false;
            cmdStop2.Enabled = false;
            if (bMultiFiles) // Some files will have been deleted
                lblFile.Text = "Multiple files selected";
            return OutFileList;
        }

        /// <summary>
        /// Removes the tags checked in chkListTags from one file, folder, mail item or URL and sets
        /// sFileOut to its resulting path; several early returns leave sFileOut as the caller
        /// passed it.
        /// </summary>
        private void DeleteSelectedTagsSingle(string sFile, ref string sFileOut, bool bShowErrors = true)
        {
            try
            {
                NotCloudFolder dlg;
               
                // An empty selection shows this message even when bShowErrors is false, so in a
                // batch run it appears once per item.
                if (chkListTags.CheckedItems.Count == 0)
                {
                    MessageBox.Show("No tags selected to remove");
                    return;
                }

                // File is outside a folder synchronised to cloud storage
                if (Common.LicenseCode == 8 && IsFileOrFolder(sFile))
                {
                    // The dialog appears only for paths outside cloud storage unless
                    // chkNotCloudFolder is "True", but bNoCloudFolderProceed is tested in both
                    // cases.
                    if (!Common.IsCloudPath(sFile) && Common.GetConfig(Common.sEnvNetwork, "chkNotCloudFolder", false) != "True")
                    {
                        string sMsg = "File from which to remove tag(s) " + sFile + " is not in a folder synchronised with cloud storage and will not be accessible to other users or from other devices. Proceed?";
                        dlg = new NotCloudFolder(sMsg);
                        dlg.ShowDialog();
                    }
                    if (!bNoCloudFolderProceed) return;
                }

                if (bShowErrors)
                {
                    if (MessageBox.Show("Do you really want to delete selected tags from  item?", "Confirm selected tag deletion", MessageBoxButtons.YesNo) ==
                    DialogResult.No) return;
                }
                Cursor.Current = Cursors.WaitCursor;
                // sSelected lists the checked tags without the auto location and time tags, such
                // as "a,b", and is used only for the user log below.
                string sSelected = "";
                foreach (ListBoxWithToolTip.ListBoxItem itemChecked in chkListTags.CheckedItems)
                {
                    if (itemChecked.DisplayText != Common.AutoLocationTag && itemChecked.DisplayText != Common.AutoTimeTag)
                    {
                        string s = itemChecked.DisplayText;
                        sSelected = sSelected + s + ",";
                    }
                }
                if (sSelected != "") sSelected = sSelected.Substring(0, sSelected.Length - 1);
                if (bShowErrors) Cursor.Current = Cursors.WaitCursor;

                bool b = true;
                if (sFolderToTag == "" && IsFileOrFolder(sFile)) ProcessFile(sFile, true); // This causes error on OLE document if type changed
                if (b)
                {
                    string sFacetsFolder = Common.GetFacetFolder();
                    string sPath = RemoveTagsFromFileName(sFile, bShowErrors, true);
                    // sFileNoExt and sExt form the tagless name used to find entries in tag
                    // folders.
                    string sFileNoExt = Path.GetFileNameWithoutExtension(sPath);
                    string sExt = Path.GetExtension(sPath);
                    // If folder 
                    if (Directory.Exists(sFile))
                    {
                        // For a folder, sFileNoExt holds the whole original path and sExt is
                        // empty; the shortcut search below detects this case through
                        // Directory.Exists(sFileNoExt).
                        sFileNoExt = sFile;
                        sExt = "";
                    }

                    string sFacets = "";
                    // Files and folders carry their tags in the name; other items are mail entries
                    // or URLs whose tags come from GetMailTags or GetURLTags.
                    if (IsFileOrFolder(sFile)) sFacets = Common.GetDocTagsFromName(ref sFile, false, true); else
                    {
                        if (!IsURL(sFile)) sFacets = GetMailTags(sFile); else sFacets = GetURLTags(sFile);
                    }
                    string[] arrFacets = sFacets.Split(',');
                    bool bFound = false;

                    // Test to see if any items selected to be removed match tags in the item
                    foreach (string ts in arrFacets)
                    {
                        foreach (ListBoxWithToolTip.ListBoxItem itemChecked in chkListTags.CheckedItems) // One item might be removed at a time
                        {
                            if (itemChecked.DisplayText != Common.AutoLocationTag && itemChecked.DisplayText != Common.AutoTimeTag)
                            {
                                if (ts == itemChecked.DisplayText) // Some tags might be applied but might be  removed in this operation
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Checked auto location and time tags never count as a match, so selecting
                    // only those, or only tags the item lacks, returns here with sFileOut set to
                    // the unchanged path.
                    if (!bFound)
                    {
                        sFileOut = sFile;
                        return;
                    }

                    // user may actually select tags for removing which are not applied to a file, or attempt to remove a file which has no  are applied
                    // Delete the facets (symbolic lnk shortcuts usually or sometimes actual files)
                    // Delete the selected tags from the item file

                    string sTags = "";

                    // User may be deleting the lnk file in the tag folder and then re-loading the folder in Apply tags 
                    // or user may restore from recylce bin
                    // This code attempts to delete the shortcut to the file in the facet folder
                   
                    if (IsFileOrFolder(sFile))
                    {
                        string sFileNameWoutTags = Path.GetFileName(RemoveTagsFromFileName(sFile, bShowErrors, true));
                        string[] arrTags = Common.GetDocTagsFromName(ref sFile, false, true).Split(',');

                        // Entries are removed for each checked tag, whether or not the item
                        // carries it; a message-and-return in this loop stops before the rename,
                        // so the item keeps all its tags.
                        foreach (ListBoxWithToolTip.ListBoxItem itemChecked in chkListTags.CheckedItems)
                        {
                            if (itemChecked.DisplayText != Common.AutoLocationTag && itemChecked.DisplayText != Common.AutoTimeTag)
                            {
                                string sTag = itemChecked.DisplayText;
                                string sMode = Common.AppNameKey.GetValue("ShortcutMode").ToString();
                                switch (sMode)
                                {
                                    case "rbDriveLetter": // Need to delete the right shortcut
                                    case "rbMappedDrive":
                                    case "rbRelativePath":
                                        if (FolderFileTypeCount(sFacetsFolder + "\\" + sTag, "*.lnk") > 0)
                                        {
                                            // Get lnk name to delete
                                            // First see if we can delete the right lnk - fails with facet children 
                                            string sSearch = sFileNoExt + sExt + "*.lnk";
                                            // For a file the pattern is the tagless name with its
                                            // extension, such as "x.docx*.lnk"; for a folder it is
                                            // the tagless folder name followed by "*.lnk".
                                            if (Directory.Exists(sFileNoExt))
                                            {
                                                sSearch = RemoveTagsFromFileName(Path.GetFileName(sFileNoExt), false, true) + "*.lnk";
                                            }
                                                                                                                                   
                                            // The first shortcut whose target is sFile wins; when
                                            // none matches, the document's OLE Keywords text is
                                            // tried as the target instead.
                                            string sTest = GetShortcutWithTarget(sFacetsFolder + "\\" + sTag, sSearch, sFile);

                                            // if file is an ole doc, get the Keywords set on summary
                                            if (sTest == "")
                                            {
                                                string sKeywords = GetOleSummaryData(sFile,SummaryKeywords.Keywords);
                                                sTest = GetShortcutWithTarget(sFacetsFolder + "\\" + sTag, sFileNoExt + sExt + "*.lnk",sKeywords);
                                            }
                                            
                                            // An empty result fails File.Exists, so when no
                                            // shortcut is found nothing is deleted and no message
                                            // appears.
                                            if (File.Exists(sTest))
                                            {
                                                File.Delete(sTest);

                                                string sLnkFolder = Path.GetDirectoryName(sTest);
                                                int iFCount = Directory.GetFiles(sLnkFolder, "*.*", System.IO.SearchOption.AllDirectories).Length;
                                            }
                                        }
                                        else
                                        {
                                            MessageBox.Show("Folder " + sFacetsFolder + "\\" + sTag + " does not contain any shortcuts.");
                                            return;
                                        }
                                        break;
                                    case "rbMove":
                                    case "rbCopy":
                                        string sSubFolder = sFacetsFolder + "\\" + sTag;
                                        // The copy is looked for only at the top level of the tag
                                        // folder, under its tagless name, and a missing copy is
                                        // not an error.
                                        if (FolderFileTypeCount(sSubFolder, "*.lnk") == 0 && FolderFileTypeCount(sSubFolder, "*.*") != 0) // Get rid of it
                                        {
                                            try
                                            {
                                                string sDeleteFile = sFacetsFolder + "\\" + sTag + "\\" + sFileNoExt + sExt;
                                                if (File.Exists(sDeleteFile)) File.Delete(sDeleteFile);
                                                string sDeleteFolder = sFacetsFolder + "\\" + sTag;
                                                // The tag folder is deleted once nothing remains
                                                // directly inside it. Failures in this step are
                                                // logged, and the next tag is still processed.
                                                if (Directory.GetFileSystemEntries(sDeleteFolder).Length == 0) Directory.Delete(sDeleteFolder); //Delete the facet folder if empty
                                            }
                                            catch (Exception ex)
                                            {
                                                Common.LogError("DeleteSelectedTagsSingle Error", ex, "", "Error", bShowErrors, -1, Path.GetFileName(sPath) ,Path.GetDirectoryName(sPath));
                                            }
                                        }
                                        else
                                        {
                                            // A missing tag folder is passed over; an existing one
                                            // that failed the test above ends the method before
                                            // the rename.
                                            if (Directory.Exists(sSubFolder))
                                            {
                                                MessageBox.Show("Folder " + sFacetsFolder + "\\" + sTag + " does not contain any non-shortcuts. Try changing operation to a Shortcut mode to delete.");
                                                return;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // Create new sTags - first by parsing out all the tags 
                    List<string> myFacets = arrFacets.ToList<string>();
                    // The remaining tags are the item's tags minus the markers and every checked
                    // text, with empty entries dropped: with "!TS!,a,b" and a checked this gives
                    // "b", and with a and b checked it gives "".
                    myFacets.RemoveAll(x => x == "!TS!");
                    myFacets.RemoveAll(x => x == "!AT!");
                    // Unlike the earlier loops, this removes every checked text, auto location and
                    // time tags included.
                    foreach (ListBoxWithToolTip.ListBoxItem itemChecked1 in chkListTags.CheckedItems)
                        myFacets.RemoveAll(x => x == itemChecked1.DisplayText); // Parse out all the tags which match the display text
                    foreach (string s in myFacets)
                    {
                        if (s != "") sTags += s + ",";
                    }
                    sTags = sTags.TrimEnd(',');  // Tags now associated with the file
                    // When the rebuilt list with "!TS!," in front equals the original tag text,
                    // nothing would change, so no rename or retag is done.
                    if (string.Concat("!TS!", ",", sTags) == sFacets)  // Auto-tags remain
                    {
                        if (bShowErrors) Cursor.Current = Cursors.Default;
                        return;
                    }

                    // Log it
                    Common.WriteUserLog(sFile, sSelected, "Remove Selected", "", "", 0);

                    // A Mail record keyed by OutlookEntryID marks sFile as a mail item; it is
                    // retagged and categorised with the new list and keeps its name.
                    if (Common.RecordExists(Common.sEnv, "Mail", "OutlookEntryID", sFile, "", true))
                    {
                        TagMailItem(sFile, sTags);
                        txtTags.Text = sTags.Replace("!TS!" + ",", "");
                         CategoriseMailItem(sFile, sTags);
                        if(bShowErrors)  lblTagProgress.Text = "Removed  selected tag(s) from Mail Message"; else
                            lblTagProgress.Text = "Removed  selected tag(s) from item " + iFileCount + " of " + iTotFiles + ". " + iSkipCount + " skipped.";
                        return;
                    }
                    else
                    {
                        // A URL record in the network environment marks sFile as a URL, which is
                        // retagged through TagURL instead of being renamed.
                        if (Common.RecordExists(Common.sEnvNetwork, "URL", "URL", sFile, "", true))
                        {
                            TagURL(sFile, sTags);
                            txtTags.Text = sTags.Replace("!TS!" + ",", "");
                            if (bShowErrors) lblTagProgress.Text = "Removed  selected tag(s) from URL"; else
                                lblTagProgress.Text = "Removed  selected tag(s) from item " + iFileCount + " of " + iTotFiles + ". " + iSkipCount + " skipped.";
                            return;
                        }
                        else
                        {
                            // Apply the new tags to the file - add tags moved into AddFileNameTags
                            string sTxtOut = "";
                            string sLblOut = "";
                            string sNewFileName = "";

                            // "!TS!," is put back in front. An empty list gives "!TS!,", which
                            // AddFileNameTags turns into a rename to the bare name, so
                            // "x[!TS!,a].docx" becomes "x.docx".
                            bool bNameTags = AddFileNameTags(sFile, "!TS!" + "," + sTags, false, ref sTxtOut, ref sLblOut, ref sNewFileName);
                            // A failed rename is already logged and counted as skipped; the item
                            // keeps its name everywhere.
                            if (bNameTags)
                            {
                                if (bShowErrors) Cursor.Current = Cursors.Default;
                                return;
                            }

                            // Entries of the shared InputFiles array that hold the old path are
                            // replaced, so later steps work on the renamed item.
                            for (int i = 0; i < SetTags.InputFiles.Length; i++)
                            {
                                if (SetTags.InputFiles[i] == sFile) SetTags.InputFiles[i] = sNewFileName;
                            }

                            // Update the sFile for remainder of processing
                            UpdateArgs(sFile, sNewFileName);

                            sFileOut = sNewFileName;
                            txtTags.Text = sTxtOut;
                            lblTagProgress.Text = sLblOut;
                            if (bShowErrors) lblTagProgress.Text = sLblOut; else                            
                                lblTagProgress.Text = "Removed  selected tag(s) from file " + iFileCount + " of " + iTotFiles + ". " + iSkipCount + " skipped.";
                        }
                    }
                    lblTagProgress.Text = "Removed  selected tag(s) from file " + iFileCount + " of " + iTotFiles + ". " + iSkipCount + " skipped.";
                }
                if (bShowErrors) Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                // Errors here are logged with display on, whatever bShowErrors says.
                Common.LogError("Error in DEleteSelectedTagSingle", ex, "", "Error", true);
            }
        }

        
        /// <summary>
        /// Strips a "[!TS!,...]" group from a path or name. The text inside the group comes from
        /// Common.betweenStrings, and an empty result returns the input unchanged.
        /// </summary>
        public static string RemoveTagsFromFileName(string sStringIn,bool bShowErrors = true, bool bLastOnly = true)
        {
            try
            {
                string sReplacement = "";
                string output = Common.betweenStrings(sStringIn, "[!TS!,", "]");
                if (output == "") return sStringIn;
                // Only the last copy of that exact group is removed: "a[!TS!,x]b[!TS!,x].txt"
                // gives "a[!TS!,x]b.txt", while the Replace branch would remove both.
                if (bLastOnly) sReplacement = ReplaceLastOccurrence(sStringIn, "[!TS!,"+ output + "]", ""); // Common Case
                else sReplacement = sStringIn.Replace("[!TS!,"+output + "]", ""); // Replace all occurrences
                return (sReplacement);
            }
            catch (Exception ex)
            { Common.LogError("RemoveTagsfromFileName", ex, "", "Error", bShowErrors, -1, sErrFile, sErrFolder);
                // On any error the result is "" rather than the input, and the error is logged
                // against the shared sErrFile and sErrFolder.
                return "";  }
        }

        /// <summary>
        /// Replaces only the last occurrence: "ab-ab" with Find "ab" and Replace "" gives "ab-".
        /// Find must be present, because a -1 from LastIndexOf makes Remove throw.
        /// </summary>
        public static string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            int place = Source.LastIndexOf(Find);
            return Source.Remove(place, Find.Length).Insert(place, Replace);
        }

        // OLE Summary methods
        
        public static string GetOleSummaryData(string sFile, SummaryKeywords MetaField)
        {
            try
            {
                // The document is opened through DSOFile and one summary field is read; Tags and
                // Keywords both read Keywords, any other MetaField value leaves "", and
                // Close(false) discards changes.
                DSOFile.OleDocumentProperties p = new DSOFile.OleDocumentPropertiesClass();
                p.Open(sFile, false, DSOFile.dsoFileOpenOptions.dsoOptionDefault);
                string sVal = "";
                switch (MetaField)
                {
                    case SummaryKeywords.Tags:
                    case SummaryKeywords.Keywords:
                        sVal = p.SummaryProperties.Keywords; break;
                    case SummaryKeywords.Subject:
                        sVal = p.SummaryProperties.Subject; break;
                    case SummaryKeywords.Title:
                        sVal = p.SummaryProperties.Title; break;
                    case SummaryKeywords.Comments:
                        sVal = p.SummaryProperties.Comments; break;
                    case SummaryKeywords.Author:
                        sVal = p.SummaryProperties.Author; break;
                }
                p.Close(false);
                return sVal;
            }
            catch (Exception ex)
            {
                // Errors are logged with display on and give "", which the shortcut search in
                // DeleteSelectedTagsSingle then uses as its target text.
                Common.LogError("GetOleKeywords", ex, "", "Error", true);
                return "";
            }
        }

        public static void SetOleSummaryData(string sFile, string sValue,bool bShowErrors, SummaryKeywords MetaField)
        {
            try
            {
               // The write time is saved first and restored after Save, so writing metadata leaves
               // the modified date unchanged.
               DateTime dt = File.GetLastWriteTime(sFile);
                DSOFile.OleDocumentPropertiesClass p = new DSOFile.OleDocumentPropertiesClass();
                p.Open(sFile, false, DSOFile.dsoFileOpenOptions.dsoOptionUseMBCStringsForNewSets);
                switch (MetaField)
                {
                    // Tags and Keywords both write the Keywords field.
                    case SummaryKeywords.Tags:
                    case SummaryKeywords.Keywords:
                        p.SummaryProperties.Keywords = sValue; break;
                    case SummaryKeywords.Subject:
                        p.SummaryProperties.Subject = sValue; break;
                    case SummaryKeywords.Title:
                        p.SummaryProperties.Title = sValue; break;
                    case SummaryKeywords.Comments:
                        p.SummaryProperties.Comments = sValue; break;
                    case SummaryKeywords.Author:
                        p.SummaryProperties.Author = sValue; break;
                }
                p.Save();
                p.Close(false);
                File.SetLastWriteTime(sFile,dt);
            }
            catch (Exception ex)
            {
                string sMsg = "";
                // The FAT32 hint is added only when the message contains both texts, because the
                // two checks are nested.
                if(ex.Message.IndexOf("The path could not be found")!=-1) if (ex.Message.IndexOf("The process cannot access the file") != -1) sMsg = "File may be on FAT32 formatted device. Device must be NTFS format to store metadata.";  
                Common.LogError("SetOleSummaryData", ex, sMsg, "Error", bShowErrors, -1,Path.GetFileName(sFile),Path.GetDirectoryName(sFile));
            }
        }
        
        public static string GetShortcutWithTarget(string Path, string SearchPattern, string sTarget)
        {
            try
            {
                // A missing tag folder returns "" without logging.
                if (!Directory.Exists(Path)) return ""; // Ex if all lnks deleted
                string[] fileNames = Directory.GetFiles(Path, SearchPattern);
                foreach (var file in fileNames)
                {
                    // CreateShortcut on an existing .lnk path loads that shortcut, so TargetPath
                    // and Description hold the stored values; nothing is saved.
                    IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(file);
                    // An exact, case-sensitive match on the target path wins first.
                    if (shortcut.TargetPath == sTarget) return file;
                     if (TargetsExplorer(shortcut.TargetPath)) // for folders
                    {
                        // For shortcuts TargetsExplorer accepts, the item is matched by its last
                        // path segment appearing in the Description: sTarget "C:\Docs\Projects"
                        // matches any description containing "Projects".
                        string sBaseDir = System.IO.Path.GetFileName(sTarget);
                        if (shortcut.Description.IndexOf(sBaseDir) != -1) return file;
                    }
                }
                // Only the first matching shortcut is returned; "" means none matched.
                return "";
            }
            catch (Exception ex)
            {
                Common.LogError("GetShortcutWithTarget error ", ex,"","Error",true, -1,null,null);
                return "";
            }
        }

        public static bool DeleteShortcutsWithTarget(string Path, string SearchPattern, string sTarget)
        {
            try
            {
                // Directory.GetFiles throws on a missing folder, so that case lands in the catch
                // and returns true.
                string[] fileNames = Directory.GetFiles(Path, SearchPattern);
                foreach (var file in fileNames)
                {
                    IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(file);
                    string sFolder = "";
                    // Direct shortcuts are compared by TargetPath. Those for which TargetsExplorer
                    // is true are resolved from their Description, using the text after its first
                    // eight characters made absolute against the shortcut's own folder.
                    if (!TargetsExplorer(shortcut.TargetPath)) sFolder = shortcut.TargetPath; else
                    {
                        string sD = shortcut.Description; // It's a quoted absolute folder path
                        sFolder = Common.GetAbsolutePath(sD.Substring(8), System.IO.Path.GetDirectoryName(file));
                    }
                    // Every matching shortcut is deleted, not only the first, and the comparison
                    // is exact and case-sensitive.
                    if (sFolder == sTarget) File.Delete(file);

                    string sSubFolder = System.IO.Path.GetDirectoryName(file) + "";
                    int iFCount = Directory.GetFiles(sSubFolder, "*.*", System.IO.SearchOption.AllDirectories).Length;
                }
                // false means all shortcuts were checked; any exception stops the loop, is logged
                // and returns true, leaving the later shortcuts untouched.
                return false;
            } catch (Exception ex)
            {
                Common.LogError("DeleteShortcutsWithTarget", ex, "", "Error", true);
                return true;
            }
        }


    }
}
