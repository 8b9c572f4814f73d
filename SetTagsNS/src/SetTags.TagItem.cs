using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using VistaDB.Provider;
using Global;
using Exception = System.Exception;

/// <summary>
/// Runs when Send to item clicked. I added SetTags to SendTo folder for each user when installing. 
/// Code accepts argument which can be folder, file or email or group of them in a folder path
/// Argument originaly consisted of array of file paths or enclosing folder or folders
/// Replaced this with array of EntryIDs and StoreIDs for email. If any folder arguments due to a group of objects being sent to SetTags then
/// there will be only one argument and it does not have to be enclosed in quotes
/// </summary>

namespace SetTagsNS
{
    public partial class SetTags : Form
    {
        /// <summary>
        /// Tags one file, folder, URL or mail EntryID using the checked tags and the mode flags
        /// (bAppend, bCreate, bReplace, bAutoTag). sFileOut is set only when the item is renamed or
        /// skipped in autotag mode; otherwise the caller's value stays as it was.
        /// </summary>
        private void AddTagSingle(string sFile, ref string sFileOut, bool bShowErrors = true)
        {                                                                                               
            try
            {
            if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle entered");
            if (Common.LicenseCode == 8 && IsFileOrFolder(sFile))

            { //Cloud
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")).ToString() == "True") Common.LogMessageToFile("AddTagSingle - Cloud License and file or folder selected");
                if (!Common.IsCloudPath(sFile) && !(Common.GetConfig(Common.sEnvNetwork, "chkNotCloudFolder", false) == "True"))
                {
                    string sCloudMessage = "File of folder to tag " + sFile + " is not in a folder synchronised with cloud storage and will not be accessible to other users or from other devices";
                    var oForm = new NotCloudFolder(sCloudMessage);
                    oForm.ShowDialog();
                }
            }

            if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle sPath setting ModDate");
            DateTime modDate = DateTime.Now;
            Cursor.Current = Cursors.WaitCursor;

            //If file or folder selected, get its tags and date.
            //If file not exists, may be URL or mail item, in which case get tags from database
            if (IsFileOrFolder(sFile))
            {
                txtTags.Text = Common.GetDocTagsFromName(ref sFile, false, true);  //Must be done here, as need to know date to safe as well  
                modDate = File.GetLastWriteTime(sFile);
            }
            else
            {
                if (IsURL(sFile))
                    txtTags.Text = GetURLTags(sFile);
                else
                    txtTags.Text = GetMailTags(sFile);
            }

            if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle TxtTags.Text = " + txtTags.Text);
            if (!IsURL(sFile))
            {
                try
                {
                    switch (Path.GetExtension(sFile).ToLower())
                    {
                        case ".jpg":
                        case ".jpeg":
                            using (ExifLib.ExifReader exifReader = new ExifLib.ExifReader(sFile))
                            {
                                DateTime dtTaken;
                                if (exifReader.GetTagValue<System.DateTime>(ExifLib.ExifTags.DateTimeOriginal, out dtTaken))
                                    modDate = dtTaken;
                                File.SetLastWriteTime(sFile, modDate);
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }

            if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle Before List Existing Tags");
            List<string> ExistingTags = new List<string>();
            // ExistingTags holds the tags the item already carries, without the system markers
            // !TS! and !AT! and without empty entries. Later steps use it so they don't add a tag
            // twice.
            if (bAppend || bCreate)
            {                
                // txtTags.Text can start with a comma (",a,b"), so splitting gives an empty first
                // entry, which the check below drops.
                String[] sTagArray = txtTags.Text.Split(',');
                foreach (String sTag in sTagArray)
                {
                    if (sTag != "!TS!" && sTag != "!AT!" && sTag != "")   //Don't count system tags as existing tags
                    {                       
                        ExistingTags.Add(sTag);
                    }
                }
            }

            //Create new tag date
            if (bCreate)
            {
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle sPath setting ModDate");
                foreach (string del in ExistingTags)
                {
                    if (Common.RecordExists(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", del, "", false))
                    {
                        SetTagDate(del, modDate, false);                       
                    }
                    else
                    {
                        // Single quotes are doubled so a tag such as O'Neil does not end the SQL
                        // string literal early. modDate.ToString() uses the current culture's date
                        // format.
                        string sSQLInsert = "Insert into TagNames(ConceptNamesDisplay,[Description],DateAdded,[User],FileCount) Values ('" + del.Replace("'", "''") + "','" +
                        del.Replace("'", "''") + "','" + modDate.ToString() + "','" + Environment.UserName.Replace("'", "''") + "',0)";
                        //If using database for tagnames called VistaDB, use Vista SQL and add repeatedly as Addnewtag functions are complicated
                        if (Common.bNetworkVista)
                        {
                            VistaDBCommand vdbCmd = new VistaDBCommand();
                            vdbCmd.CommandText = sSQLInsert;
                            vdbCmd.CommandType = CommandType.Text;
                            vdbCmd.Connection = Common.NetworkConnectionVDB;
                            int TagNameID2 = Convert.ToInt32(vdbCmd.ExecuteScalar());
                            if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle Vista option Create " + sSQLInsert);
                        }
                        //Else use SQL Server
                        else
                        {
                            SqlCommand sqlCmd = new SqlCommand();
                            sqlCmd.CommandText = sSQLInsert;
                            sqlCmd.CommandType = CommandType.Text;
                            sqlCmd.Connection = Common.NetworkConnection;
                            int TagNameID = Convert.ToInt32(sqlCmd.ExecuteScalar());
                        }
                    }
                }
            }

            //Run checklist if in autotag mode and no folder selected to be tagged.
            //Uncheck everything, then check each tag whose text is contained in (or, for a regular expression, matches) the text being checked.
            //If nothing matches don't tag.
            //Operator bit 1: file name of selected file. If mail, get subject from Mail table.
            //Operator bit 2: full path of selected file or folder.
            //Operator bit 4: text of text file, cached URL content or mail body text.
            if (bAutoTag && sFolderToTag == "")
            {
                foreach (int Index in chkListTags.CheckedIndices.Cast<int>().ToList())
                {
                    chkListTags.SetItemCheckState(Index, CheckState.Unchecked);
                }

                // Each dtAuto row holds operator bits, tag, match text and a regex flag. The text
                // source is chosen by the bits in the order 1, 2, 4, and each later bit overwrites
                // sTextToMatch. For example, operator 3 on a file compares against the full path,
                // not the file name.
                foreach (DataRow dr in dtAuto.Rows)
                {
                    int operatorByte = dr.Field<Int32>(0);
                    string sTag = dr.Field<string>(1);
                    string sText = dr.Field<string>(2);
                    bool bRegex = dr.Field<bool>(3);

                    //sFile is fully qualified path. Check that one. Should always be.
                    string sTextToMatch = "";
                    if ((operatorByte & 1) != 0)
                    {
                        //FileSubject. Get filename or mail subject.
                        if (IsFileOrFolder(sFile))
                            sTextToMatch = Path.GetFileName(sFile);
                        else
                        {
                            if (!IsURL(sFile))
                            {
                                string sSQL = "Select MailSubject from Mail where OutlookEntryID = '" + sFile.Replace("'", "''") + "'";
                                string sErrText = "";
                                DataTable dt = Common.GetFromDB(Common.sEnv, sSQL, ref sErrText);
                                if (sErrText != "") Common.ShowUserError("Error getting MailSubject from Mail with EntryID = " + sFile, "");
                                if (dt.Rows.Count == 0) Common.ShowUserMessage("No record with EntryID " + sFile + " found in Mail table", "");
                                if (dt.Rows.Count > 1) Common.ShowUserMessage("Multiple records with EntryID " + sFile + " found in Mail table", "");
                                // This line runs even when no Mail row was found. In that case
                                // Rows[0] throws, and the outer catch logs the error and abandons
                                // this item.
                                sTextToMatch = dt.Rows[0].Field<string>(0);
                                dt.Dispose();
                            }
                        }
                    }
                    if ((operatorByte & 2) != 0)
                    {
                        //FilePath
                        if (IsFileOrFolder(sFile))
                            sTextToMatch = sFile;
                    }
                    //Get other text
                    if ((operatorByte & 4) != 0)
                    {
                        // Of the files, only text files have content text.
                        if (File.Exists(sFile))
                        {
                            if (Common.IsTextFile(sFile))
                                sTextToMatch = Common.GetFileContent2(sFile, false, Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\SetTags\\");
                        }
                        else
                        {
                            // A folder has no content text, so sTextToMatch stays "" and a
                            // plain-text rule only matches if its text is "".
                            if (Directory.Exists(sFile))
                            {
                            }
                            else if (IsURL(sFile))
                            {
                                //Text already cached in URL table
                                sTextToMatch = GetUrlContentFromDb(sFile);
                            }
                            else
                            { 
                                //BodyText
                                string sSQL = "Select BodyText from Mail where OutlookEntryID = '" + sFile.Replace("'", "''") + "'";
                                string sErrText = "";
                                DataTable dt = Common.GetFromDB(Common.sEnv, sSQL, ref sErrText);
                                if (sErrText != "") Common.ShowUserError("Error getting Bodytext from Mail with EntryID = " + sFile, "");
                                if (dt.Rows.Count == 0) Common.ShowUserMessage("No record with EntryID " + sFile + " found in Mail table", "");
                                if (dt.Rows.Count > 1) Common.ShowUserMessage("Multiple records with EntryID " + sFile + " found in Mail table", "");
                                sTextToMatch = dt.Rows[0].Field<string>(0);
                                dt.Dispose();                                
                            }
                        }
                    }

                    if (!bRegex)
                    {
                        // IndexOf(string) is culture-sensitive and case-sensitive. An empty sText
                        // matches every item.
                        if (!(sTextToMatch.IndexOf(sText) == -1))
                        {
                            //Tag found
                            SelectTagInList(sTag);                            
                        }
                    }
                    else
                    {
                        // sText is used as a regex pattern. A malformed pattern throws, and the
                        // outer catch then abandons the whole item.
                        MatchCollection m = Regex.Matches((sTextToMatch), sText);

                        if (m.Count > 0)
                        {
                            //Tag found
                            SelectTagInList(sTag);                            
                        }
                    }
                }
                // If no autotag rule matched, the item keeps its name and tags and processing
                // moves on to the next one.
                if (chkListTags.CheckedItems.Count == 0)
                {
                    sFileOut = sFile;
                    return;  //Not tag is found just go onto next file
                }
            }

            //Go through checkboxes ticked and get tags.
            if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle Checking list of selected tags");
            // !TS! always leads the tag string. In replace mode this gives "!TS!,a,b," with a
            // trailing comma that is removed later.
            string sTags = "!TS!,";
            // In non-replace mode the new tags go after the item's current ones, taken once here
            // so that auto location and time values added on the way are kept.
            if (!bReplace && txtTags.Text != "") sTags = txtTags.Text.TrimEnd(',') + ",";
            foreach (ListBoxWithToolTip.ListBoxItem tagInCheckList in chkListTags.CheckedItems)
            {
                string sTag = tagInCheckList.DisplayText; 
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagSingle Checking Tag Name " + sTag);
                if (sTag != Common.AutoLocationTag && sTag != Common.AutoTimeTag)
                {
                    if (bReplace) // Replace all tags test system tags and add all ticked ones
                        sTags += sTag + ",";
                    else
                    {
                        // Each new tag goes after the others with one comma between.
                        if (!ExistingTags.Contains(sTag))
                        {
                            sTags = sTags.TrimEnd(',') + "," + sTag + ",";
                            txtTags.Text = sTags;
                        }
                    }
                }
                else
                {
                    // The auto location and time tags are pseudo-tags. Their real values are
                    // worked out from photo data or modDate, and they change modDate and sTags
                    // through ref.
                    if (sTag == Common.AutoLocationTag)
                        SetAutoLocation(ref modDate, ref sTags, ExistingTags, bShowErrors);
                    if (sTag == Common.AutoTimeTag)
                        SetAutoTime(ref modDate, ref sTags, ExistingTags, bShowErrors);
                }                
            }

            txtTags.Text = sTags;

            // The comma is trimmed only from the displayed text; sTags keeps its trailing comma
            // until the mode-specific steps below.
            txtTags.Text = txtTags.Text.TrimEnd(',');
            if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("AddTagsSingle - Tag string =  " + txtTags.Text);

            //Identify file without tags, if no tags then pass filename
            string sFileNoTags = Path.GetFileName(RemoveTagsFromFileName(sFile, bShowErrors, true));


            //Get rid of deselected tags if in replace modality
            if (bReplace)
            {
                // This guards against a trailing comma so the string stays comparable. It assumes
                // sTags is not empty, which holds because it starts with "!TS!,".
                if (sTags.Substring(sTags.Length - 1) == ",") sTags = sTags.Substring(0, sTags.Length - 1);
                string[] sExistingTags = null;
                if (IsFileOrFolder(sFile))
                {
                    sExistingTags = Common.GetDocTagsFromName(ref sFile, false, true).Split(new char[] { ',' });
                    foreach (string sTag in sExistingTags)
                    {
                        if (sTag != "!TS!" && sTag != "!AT!" && sTag != "")   //Don't count system tags as existing tags
                        {
                            string sShortTargFile;
                            // In replace mode the item's entry is removed from the folder of every
                            // tag it currently has. The checked tags are then added back afresh
                            // further on.
                            switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                            {
                                case "rbDriveLetter":
                                case "rbMappedDrive":
                                case "rbRelativePath":
                                    // Get rid of shortcut for this file which will be replaced.
                                    sShortTargFile = Common.GetFacetFolder() + "\\" + sTag + "\\" + sFileNoTags + ".lnk";
                                    if (!File.Exists(sShortTargFile))
                                    {
                                        continue;
                                    }
                                    IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
                                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(sShortTargFile);
                                    // Shortcuts that open explorer.exe with /select keep the
                                    // target in Description. The first 8 characters are a fixed
                                    // prefix before the path, which may be relative to the
                                    // shortcut's folder.
                                    if (TargetsExplorer(shortcut.TargetPath))
                                    {
                                        string sPath = shortcut.Description.Substring(8);    // "/select , for Windows 7
                                        string sFullFile = Common.GetAbsolutePath(sPath, Path.GetDirectoryName(sShortTargFile));
                                        // A shortcut is deleted only when its target is the same
                                        // file once tags are ignored. Another file with the same
                                        // untagged name keeps its shortcut.
                                        if (RemoveTagsFromFileName(sFullFile, bShowErrors, true) ==
                                            RemoveTagsFromFileName(sFile, bShowErrors, true))
                                            File.Delete(sShortTargFile);
                                    }
                                    else
                                    {
                                        if (RemoveTagsFromFileName(shortcut.TargetPath, bShowErrors, true) ==
                                            RemoveTagsFromFileName(sFile, bShowErrors, true))
                                            File.Delete(sShortTargFile);
                                    }
                                    break;
                                case "rbMove":
                                case "rbCopy":
                                    sShortTargFile = Common.GetFacetFolder() + "\\" + sTag + "\\" + sFileNoTags;
                                    if (File.Exists(sShortTargFile)) File.Delete(sShortTargFile);
                                    break;
                            }
                        }
                    }
                }
            }

            if (bAppend)
            {
                // Substring(1) is the whole string after its first character, so this condition is
                // true whenever sTags is longer than one character.
                if (sTags.Substring(1) != ",")
                {
                    if (txtTags.Text != "")
                    {
                        //Remove , from end of sTags set out above if created since txtTags is set to be ,entry,entry (with starting ,)
                        if (sTags.Substring(sTags.Length - 1) == ",") sTags = sTags.Substring(0, sTags.Length - 1);
                    }
                    else
                    {
                        //No existing tags, but txttags may be prefixed already with !TS!,!AT! if system tags ticked
                        sTags = sTags.Replace("!TS!", "");
                        sTags = sTags.Replace("!AT!", "");
                        // When the item had no tags, any system markers are taken out and one !TS!
                        // is put back at the front, so the marker appears exactly once.
                        sTags = "!TS!" + sTags;
                    }
                }
                else sTags = txtTags.Text;
            }

            //If create mode (add tags to file) get tags from file as already tagged
            if (bCreate)
            {
                // Create mode has already recorded the tags in TagNames. Here the tag string is
                // reread from the item so the item itself is not changed by the selection.
                if (IsFileOrFolder(sFile))
                    sTags = Common.GetDocTagsFromName(ref sFile, false, true);
                else
                {
                    if (IsURL(sFile))
                        sTags = GetURLTags(sFile);
                    else
                        sTags = GetMailTags(sFile);
                }
            }

            // An empty tag string means nothing to record or rename, so the item is left
            // untouched.
            if (sTags == "") return;

            //Record tagging unless just system tags used
            if (sTags != "!TS!,")
                Common.WriteUserLog(sFile, sTags, "Add Selected", "", "", 0);

            // The final tag string has no trailing comma. A ",," here means an earlier step
            // produced an empty tag, and an attached debugger stops on it.
            if (sTags[sTags.Length - 1] == ',') sTags = sTags.Remove(sTags.Length - 1);
            if (sTags.IndexOf(",,")!= -1 && Debugger.IsAttached) Debugger.Break();

            // Mail and URL items exist only as database rows. They are tagged in the database
            // (mail also gets Outlook categories) and return before any file renaming or
            // tag-folder work.
            if (Common.RecordExists(Common.sEnv, "Mail", "OutlookEntryID", sFile, "", true))
            {
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("Tagging MailItem " + sFile + " with " +sTags);
                //Just update tag record for email, change text on form and categorise mail item. Don't move file or shortcuts.
                TagMailItem(sFile, sTags);
                txtTags.Text = sTags.Replace("!TS!,", ""); 
                CategoriseMailItem(sFile, sTags);
                return;
            }

            if (Common.RecordExists(Common.sEnvNetwork, "URL", "URL", sFile, "", true))
            {
                if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("Tagging URL " + sFile + " with " + sTags);
                //Just update tag record for Url and change text on form. Don't move file or shortcuts.
                TagURL(sFile, sTags);
                txtTags.Text = sTags.Replace("!TS!,", "");
                return;
            }

            if (Common.NullToEmpty(    Common.AppNameKey.GetValue("Debug")) == "True") Common.LogMessageToFile("About to call AddFileNameTags with sTags = " + sTags);
            string sTags2 = "";
            string sMessage="";

            string sNewFileName = "";

            // AddFileNameTags returns false on success, and sNewFileName is then the renamed path.
            // Both InputFiles and FilesInFolder must follow the rename so later passes don't look
            // for the old name.
            if (!AddFileNameTags(sFile, sTags, bShowErrors, ref sTags2, ref sMessage, ref sNewFileName))
            {
                //If an input file, swap it as that was renamed. Replace old file name with new tagged one.
                for (int i = 0; InputFiles != null && i < InputFiles.Length; i++)
                {
                    if (InputFiles[i] == sFile) InputFiles[i] = sNewFileName;
                }

                //If copy or shortcut mode, the old shortcut will still be pointing to original file and be empty. Shortcut mode can use lots of other facet folders.
                //Move mode will have taken care of this already.
                switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                {
                    case "rbDriveLetter":
                    case "rbMappedDrive":
                    case "rbRelativePath":
                    case "rbCopy":
                        // Shortcut and copy modes keep the renamed file in place, so the folder
                        // list gets the new name. In move mode the list is updated where the file
                        // is moved.
                        UpdateArgs(sFile, sNewFileName);
                        break;
                    case "rbMove":
                        break;
                }

                txtTags.Text = sTags2;
                if (bShowErrors) lblTagProgress.Text = sMessage;

                if (sNewFileName != "") sFileOut = sNewFileName;
                //Then update facet folders for the renamed file.
                string[] Tags;
                switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                {
                    case "rbDriveLetter":
                    case "rbMappedDrive":
                    case "rbRelativePath":
                        // Shortcut modes hand all tag folders to CreateShortcut at once, keyed by
                        // the untagged name, with modDate as the date.
                        CreateShortcut(Common.GetFacetFolder(), sTags, sFileNoTags, sNewFileName, modDate, bShowErrors, true, bAppend);
                        break;
                    case "rbMove":
                    case "rbCopy":
                        // The count from GetUpperBound sets whether the file is moved once or
                        // copied and then deleted.
                        Tags = sTags.Split(new char[] { ',' });
                        foreach (String sTag in Tags)
                        {
                            if (sTag != "!TS!" && sTag != "!AT!" && sTag != "")  
                            {
                                DateTime d = System.IO.File.GetLastWriteTime(sNewFileName);
                                SetTagDate(sTag, d, bShowErrors);

                                string sTagFolder = Common.GetFacetFolder() + "\\" + sTag;
                                string sMovedFileName = sTagFolder + "\\" + sFileNoTags;
                                if (!Directory.Exists(sTagFolder)) Directory.CreateDirectory(sTagFolder);
                                
                                //If a file with the same name and length is already in the facet folder, leave it as it must be the same file
                                //as at most one version of a file can be in a facet folder
                                //If file with same name in facet folder different length drop in with number one higher
                                if (File.Exists(sMovedFileName))
                                {
                                    FileInfo f1 = new FileInfo(sMovedFileName);
                                    FileInfo f2 = new FileInfo(sNewFileName);
                                    if (f1.Length != f2.Length)
                                    {
                                            // If a different file already uses the name, a
                                            // sequence suffix is added. For example, if the
                                            // highest existing number is 2, "a.txt" becomes
                                            // "a(3).txt". If even that exists, getNextFileName
                                            // picks a free name.
                                            int iSeqNo = Common.GetMaxFileSequenceNumber(sTagFolder, sFileNoTags);
                                            sMovedFileName = sTagFolder + "\\" + Path.GetFileNameWithoutExtension(sMovedFileName) + "(" + (iSeqNo + 1) + ")" + Path.GetExtension(sMovedFileName);
                                            if (Common.AppNameKey.GetValue("ShortcutMode").ToString() == "rbCopy")
                                            {
                                                if (File.Exists(sMovedFileName))
                                                {
                                                    sMovedFileName = Common.getNextFileName(sMovedFileName);
                                                }
                                                File.Copy(sNewFileName, sMovedFileName);
                                            }
                                            else
                                            {
                                                if (File.Exists(sMovedFileName))
                                                {
                                                    sMovedFileName = Common.getNextFileName(sMovedFileName);
                                                }
                                                if (Tags.GetUpperBound(0) == 1)
                                                {
                                                File.Move(sNewFileName, sMovedFileName);
                                                //Remove new file if being tagged more than once
                                                FilesInFolder = FilesInFolder.Where(w => w != (sNewFileName)).ToArray();
                                                }
                                                else File.Copy(sNewFileName, sMovedFileName);
                                            }
                                    }
                                }
                                else
                                {
                                    if (Common.AppNameKey.GetValue("ShortcutMode").ToString() == "rbCopy")
                                    {
                                        File.Copy(sNewFileName, sMovedFileName);
                                        //If the new file is in a facet folder, rename it to the untagged equivalent
                                        if (sNewFileName.IsSubPathOf(Common.GetFacetFolder()))
                                        {
                                            string sUntagged = RemoveTagsFromFileName(sNewFileName, false, true);
                                            sFileOut = sUntagged;
                                            File.Move(sNewFileName, sUntagged);
                                            UpdateArgs(sNewFileName, sUntagged);
                                        }
                                    }
                                    else
                                    {
                                        // GetUpperBound 1 means two entries, such as "!TS!" and
                                        // one tag, so the file has exactly one folder and can be
                                        // moved. With more tags it is copied into each folder and
                                        // deleted at the end.
                                        if (Tags.GetUpperBound(0) == 1)
                                        {
                                            File.Move(sNewFileName, sMovedFileName);
                                            FilesInFolder = FilesInFolder.Where(w => w != (sNewFileName)).ToArray();
                                        }
                                        else File.Copy(sNewFileName, sMovedFileName);
                                    }    
                                }

                                //Update new OLE properties for file
                                SetOleSummaryData(sMovedFileName, sFile, bShowErrors, SummaryKeywords.Keywords);
                            }
                        }
                        //Physically delete the intermediate version of the file where it has  been updated once for each tag.
                        if (Tags.GetUpperBound(0) > 1 && Common.AppNameKey.GetValue("ShortcutMode").ToString() == "rbMove")
                        {
                            File.Delete(sNewFileName);
                            FilesInFolder = FilesInFolder.Where(w => w != sNewFileName).ToArray();
                        }
                        break;
                }
            }
            else
            {
                Common.ShowUserError("Error creating  new tagged file from " + sFile, "");
            }

        Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                Common.LogError("AddTagSingle", ex, "", "Error", bShowErrors, -1, sErrFile, sErrFolder);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Mail EntryIDs and URLs are neither files nor folders, so this is how those items are
        /// told apart from files and folders.
        /// </summary>
        private bool IsFileOrFolder(string sFile)
        {
            if (File.Exists(sFile) || Directory.Exists(sFile))
                return true;
            else
                return false;
        }


        /// <summary>
        /// The comparison is exact and case-sensitive against each item's ToString, and only the
        /// first match is checked. Unknown tags are ignored.
        /// </summary>
        private void SelectTagInList(string sTag)
        {
            //Find in list                            
            for (int i = 0; i < this.chkListTags.Items.Count; i++)
            {
                string ss = chkListTags.Items[i].ToString();
                if (ss == sTag)
                {
                    chkListTags.SetItemChecked(i, true);
                    return;
                }
            }
        }

        /// <summary>
        /// The photo's location is read from lblFile.Text, not from the item being tagged. The
        /// location is looked up only when DateTimeOriginal exists, and that date also replaces
        /// modDate.
        /// </summary>
        private void SetAutoLocation(ref DateTime modDate, ref string sTags, List<string> ExistingTags, bool bShowErrors)
        {
            string sLocName = "";
            switch (Path.GetExtension(lblFile.Text).ToLower())
            {
                case ".jpg":
                case ".jpeg":
                case ".mov":
                    using (ExifLib.ExifReader exifReader = new ExifLib.ExifReader(lblFile.Text))
                    {
                    DateTime dtTaken;
                    if (exifReader.GetTagValue<System.DateTime>(ExifLib.ExifTags.DateTimeOriginal, out dtTaken))
                    {
                        modDate = dtTaken;

                        //Determine GPS Location
                        double[] latitudes;
                        double[] longitudes;
                        String latitudeRef = string.Empty;
                        String longitudeRef = string.Empty;

                        if (exifReader.GetTagValue(ExifLib.ExifTags.GPSLatitude, out latitudes) &&
                            exifReader.GetTagValue(ExifLib.ExifTags.GPSLongitude, out longitudes) &&
                            exifReader.GetTagValue(ExifLib.ExifTags.GPSLongitudeRef, out longitudeRef) &&
                            exifReader.GetTagValue(ExifLib.ExifTags.GPSLatitudeRef, out latitudeRef))
                        {
                            // This converts degrees, minutes and seconds to decimal degrees. For
                            // example, 51°30'36" gives 51 + 30/60 + 36/3600 = 51.51.
                            double latitude = (double)latitudes[0] + ((double)latitudes[1] / 60) + ((double)latitudes[2] / 3600);
                            double longitude = (double)longitudes[0] + ((double)longitudes[1] / 60) + ((double)longitudes[2] / 3600);
                            
                            // EXIF stores positive values; the reference letters give the sign,
                            // with south and west negative.
                            if (latitudeRef == "S")
                                latitude = 0 - latitude;
                            if (longitudeRef == "W")
                                longitude = 0 - longitude;

                            // latitude.ToString() follows the current culture. Where the decimal
                            // separator is a comma, the "lat,long" pair becomes ambiguous.
                            string sLatLong = latitude.ToString() + "," + longitude.ToString();

                            //Determine location
                            lblStatus.Text = "Getting location " + sLocName + " for " + lblFile.Text;
                            sLocName = GetLocationFromLatLong(sLatLong, lblFile.Text, bShowErrors, false);
                        }
                        else
                        { //Nolocation
                            Common.AddNewTag("No Location", "No Location - automatically added", false, "TagNames");
                            sLocName = "No Location";
                        }
                        
                        if (sLocName != "")
                            Common.AddNewTag(sLocName, sLocName + " - automatically added", false, "TagNames");
                    }
                    }
                    break;
                default:
                    break;

            }
            // A name found is added, with its comma as every tag, only if no existing tag is a
            // substring of it.
            if (sLocName != "" && !ExistingTags.Any(sLocName.Contains)) sTags += sLocName + ",";
        }

        private void SetAutoTime(ref DateTime modDate, ref string sTags, List<string> ExistingTags, bool bShowErrors)
        {
            string sTime;
            // This gives the month tag. For March 2024 the result is "2024-03 (Mar)", with the
            // abbreviation in the current culture. It is never empty, so the first branch does not
            // run.
            sTime = modDate.ToString("yyyy'-'MM '('MMM')'");
            if (sTime == "")
            {
                if (sTags != "!TS!," && sTags.Substring(sTags.Length - 1) == ",") sTags = sTags.Substring(0, sTags.Length - 1);  //Get rid of last comma
            }
            else
            {
                if (!ExistingTags.Any(sTime.Contains)) sTags += sTime + ",";
            }
            Common.AddNewTag(sTime, sTime + " - automatically added", false, "TagNames");    //Always add new tag
        }

        /// <summary>
        /// Works on the shared FilesInFolder array. Only the first matching entry is replaced, and
        /// names not found are ignored.
        /// </summary>
        public static void UpdateArgs(string oldName, string newName)
        {
            // Attempt to get the index of the input file that matches source
            int index = Array.IndexOf(FilesInFolder, oldName);

            // If we found a match, replace it with our processed filename
            if (index != -1)
            {
                FilesInFolder[index] = newName;
            }
        }


        private static void SetOutlookMailItemCategoryValue(MailItem document, string propertyValue)
        {
            document.Categories = propertyValue;
            // Save writes the categories to the store. Without it the change stays only on the
            // in-memory item.
            document.Save();
        }

        private static string GetOutlookMailItemCategories(MailItem document)
        {
            return document.Categories;
        }

        private static void AddToOutlookMasterCategories(Microsoft.Office.Interop.Outlook.Application myApp, string sTags)
        {
            try
            {
                NameSpace ns = myApp.GetNamespace("MAPI");
                int itemCount = ns.Categories.Count;
                List<string> newTags = sTags.Split(',').ToList();
                foreach (string newTag in newTags)
                {
                    // Test in case already added (Hopefully order not correlated with colour, always at end, which would mean this needs to be repeated
                    // for each of first 10 catgegories).
                    bool found = false;
                    // Outlook collections are indexed from 1, and Count is read again each pass.
                    for (int i = 1; i <= ns.Categories.Count; i++)
                    {
                        if (ns.Categories[i].Name == newTag)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // Colours cycle through 1 to 12 in order of category count. For example,
                        // with 25 existing categories the next one gets colour 2.
                        int colorIndex = (itemCount % 12) + 1;
                        itemCount += 1;    // Categories collection may not automatically update in this function
                        ns.Categories.Add(newTag, (OlCategoryColor)colorIndex, OlCategoryShortcutKey.olCategoryShortcutKeyNone);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError("AddToOutlookMasterCategories error", ex, "Problem adding tag from " + sTags, "Error", false, -1);
            }
        }

        /// <summary>
        /// Returns false on success and true on error, the reverse of the usual convention. Callers
        /// here ignore the result.
        /// </summary>
        private static bool TagURL (string sURL, string sTagString)
        {           
            try
            {
                string sErrText = "";

                //If URL not in DB, cache its content with it
                if (!Common.RecordExists(Common.sEnvNetwork, "URL", "URL", sURL, "", true))
                {
                    // A URL seen for the first time has up to 8000 units of its content cached, so
                    // later autotag text rules can match it without fetching it again.
                    string sContent = GetURLContent(sURL, 8000);
                    Common.RecordInsert3(Common.sEnvNetwork, "URL", "URL", sURL, "DateLoaded", DateTime.Now, "Text",sContent);
                }

                // A URL must map to exactly one row. Zero or several rows is an error, and the
                // tags are left unchanged.
                DataTable dt = Common.GetFromDB(Common.sEnvNetwork, "Select URLID,DateLoaded from URL where URL = '" + sURL.Replace("'", "''") + "'", ref sErrText);
                if (sErrText != "") throw new Exception("Error " + sErrText + " getting URLID from URL table for URL " + sURL);
                if (dt.Rows.Count != 1) throw new Exception("No of records in URL table with  URL " + sURL + " = " + dt.Rows.Count.ToString() + " rather than 1");
                int iURLID = dt.Rows[0].Field<int>(0);
                Common.RecordUpdate(Common.sEnvNetwork, "URL", "URLID", iURLID, "DateLoaded", DateTime.Now, true);

                //Update tags for this file
                Common.RecordDelete(Common.sEnvNetwork, "URLTags", "URLID", iURLID, false);

                //Update tags for this file. Tags derived from checklist, not derived some other way
                var sTags = sTagString.Split(',');
                foreach (string sTag in sTags)
                {
                    if (sTag != "!TS!" && sTag != "!AT!" && sTag != "")
                    {
                        Common.RecordInsert3(Common.sEnvNetwork, "URLTags", "URLID", iURLID, "Tag", sTag);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Common.LogError("TagURL Error", ex, "", "Error", true);
                return true;
            }

        }

        /// <summary>
        /// Uses the same inverted result as TagURL. The EntryID must match exactly one Mail row,
        /// and the MailTags rows are replaced rather than merged.
        /// </summary>
        private static bool TagMailItem(string sEntryID, string sTagString)
        {
            try
            {
                string sErrText = "";
                DataTable dt = Common.GetFromDB(Common.sEnv, "Select MailID from Mail where OutlookEntryID = '" + sEntryID.Replace("'", "''") + "'", ref sErrText);
                if (sErrText != "") throw new Exception("Error " + sErrText + " getting MailID from Mail table for EntryID " + sEntryID);
                if (dt.Rows.Count != 1) throw new Exception("No of records in Mail table with  EntryID " + sEntryID + " = " + dt.Rows.Count.ToString() + " rather than 1");
                int iMailID = dt.Rows[0].Field<int>(0);
                if (!Common.RecordDelete(Common.sEnv, "MailTags", "MailID", iMailID, false)) throw new Exception ("Error " + sErrText + " deleting records with MailID " + iMailID + " from MailTags");

                //Update tags for this file. Tags derived from checklist, not derived some other way
                var sTags = sTagString.Split(',');
                foreach (string sTag in sTags)
                {
                    if (sTag != "!TS!" && sTag != "!AT!" && sTag != "")
                    {
                        Common.RecordInsert3(Common.sEnv, "MailTags", "MailID", iMailID, "Tag", sTag);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Common.LogError("TagMailItem Error", ex, "", "Error", true);
                return true;
            }
        }
    }
}
