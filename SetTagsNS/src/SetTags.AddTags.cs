/*
 * Applies tags to the current selection in FilesInFolder and works out path sets for that
 * selection. AddTagsMaster checks settings and asks whether existing tags are replaced or
 * appended, storing the answer in the shared bReplace and bAppend fields. It then expands a
 * selected folder or a mixed selection into a list and hands that list to AddTagsMultiple.
 * AddTagsMultiple filters file and folder items through ProcessFile, tags each with AddTagSingle
 * and swaps the list for the paths actually tagged. GetSelectedPaths builds a similar list sorted
 * by last write time, and FindCommonFolder, GetCommonPath and GetCommonPath2 reduce a selection to
 * shared parent folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using Global;
using VistaDB;

namespace SetTagsNS
{
    public partial class SetTags : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs the whole tagging flow for FilesInFolder. Up to three Replace, Append or Don't
        /// apply prompts can be shown in one run, and the last answer wins because each one
        /// overwrites bReplace and bAppend. A run that reaches the end resets both fields to false.
        /// </summary>
        private void AddTagsMaster()
        {  // Add, then maybe replace existing tags
            try
            {
                // The warning dialog is skipped only when the stored setting reads exactly "True";
                // after it closes, the run goes on only if bApplyTags is true at that point.
                if (Common.GetConfig(Common.sEnv, "chkDontShowAgain", false) != "True")
                {
                    Form f = new OverwriteWarning();
                    f.ShowDialog(this);
                    if (bApplyTags == false) return;
                }

                // This check comes before anything is deleted or tagged, so a missing facet folder
                // stops the run with only a message.
                if (!System.IO.Directory.Exists(Common.GetFacetFolder()))
                {
                    MessageBox.Show("Facet folder '" + Common.GetFacetFolder() + " not found. It may be on a network drive which has had its drive mapping letter changed. If so, set Facet Folder location to use current drive letter");
                    return;

                }

                // With LicenseCode 8 the facet folder must also pass Common.IsCloudPath, otherwise
                // the run stops here.
                if (Common.LicenseCode == 8)
                {
                    if (Common.IsCloudPath(Common.GetFacetFolder()) == false)
                    {
                        MessageBox.Show("Facet folder '" + Common.GetFacetFolder() + " is not in a cloud folder. Set Facet folder location to a sub-folder of cloud folder (eg Onedrive, GDrive");
                        return;
                    }
                }

                // The file named by sLocData is removed whenever it exists, so each run starts
                // without it.
                if (File.Exists(sLocData)) File.Delete(sLocData);

                bool bSubFolderContent = false; // Default to single folder for dropped folder, folder selected by load folder button, and initially for multiple selection

                // A non-empty txtTags triggers the first choice; an empty one has nothing to keep,
                // so replace mode is set without asking.
                if (txtTags.Text != "")
                {
                    // MessageBoxManager is unregistered before its labels change, registered again
                    // just before Show, and unregistered on every way out, so the relabelling is
                    // active only around this one Show call. The labels map Yes to Replace, No to
                    // Append and Cancel to Don't apply, which is why DialogResult.No sets append
                    // mode below.
                    MessageBoxManager.Unregister();
                    if (MessageBoxManager.Yes != "Replace")
                    {
                        MessageBoxManager.Yes = "Replace";
                        MessageBoxManager.No = "Append";
                        MessageBoxManager.Cancel = "Don't apply";
                    }

                    MessageBoxManager.Register();

                    string sMessage = "Document already has tag string.";
                    string sCaption = "Tags Already Present";

                    sMessage += " Replace, Append or Don't Apply tags?";

                    // Button2 is the default, so pressing Enter picks Append.
                    DialogResult dr = MessageBox.Show(sMessage, sCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                    switch (dr)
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
                else
                {
                    bReplace = true;
                }

                Cursor.Current = Cursors.WaitCursor;
                // l collects the items to tag; after AddTagsMultiple it holds the items actually
                // tagged and is later handed to SetDGTagged.
                List<string> l = new List<string>();

                // One selected item is either a folder, flagged by bFolder, or a single file, URL
                // or similar entry; two or more items go to the multiple-item branch.
                if (FilesInFolder.Count() == 1)
                {
                    if (bFolder)
                    {
                        sFolder = FilesInFolder[0];

                        // A folder inside the facet folder is refused in the three shortcut modes
                        // and in Move mode; Copy mode lets it through, and so does a ShortcutMode
                        // value not listed, because the switch has no default.
                        if (sFolder.IsSubPathOf(Common.GetFacetFolder()))
                        {
                            switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                            {
                                case "rbDriveLetter":
                                case "rbMappedDrive":
                                case "rbRelativePath":
                                    MessageBox.Show("Input folder cannot be sub-folder of facet folder");
                                    return;
                                case "rbMove":
                                    MessageBox.Show("Applying tag in Move operation mode to file(s) in Facet Folder already tagged will remove tag. Select Copy operation mode  from Options Screen");
                                    return;
                                case "rbCopy":
                                    break;
                            }
                        }

                        Cursor.Current = Cursors.WaitCursor;

                        // The sub-folder question is asked only while bSearchOptionSet is false;
                        // once it is set, later runs reuse the SearchOption field so chosen
                        // earlier.
                        if (bSearchOptionSet == false)
                        {
                            // The same figure becomes iTotFiles for the progress label.
                            int iAllFolderFiles = Directory.GetFiles(sFolder, "*.*", SearchOption.AllDirectories).Length;
                            int iTopFolderFiles = Directory.GetFiles(sFolder, "*.*", SearchOption.TopDirectoryOnly).Length;

                            Cursor.Current = Cursors.Default;

                            // Example: a folder with 3 files of its own and 7 more in sub-folders
                            // offers 10 for Yes and 3 for No.
                            DialogResult result = MessageBox.Show("Tag " + iAllFolderFiles + " files in selected folder and sub-folders (Yes) or " + iTopFolderFiles + " in selected folder only (No) or Cancel?", "Tag sub-folder content?", MessageBoxButtons.YesNoCancel);
                            if (result == DialogResult.Cancel)

                                return;

                            if (result == DialogResult.Yes)
                                bSubFolderContent = true;

                            // The stop buttons are enabled before the long tagging loop;
                            // AddTagsMultiple disables cmdStop again when it finishes.
                            cmdStop.Enabled = true;
                            cmdStop2.Enabled = true;

                            bSearchOptionSet = true;

                            if (bSubFolderContent == true)
                            {
                                so = SearchOption.AllDirectories;
                                iTotFiles = iAllFolderFiles;
                            }
                            else
                            {
                                so = SearchOption.TopDirectoryOnly;
                                iTotFiles = iTopFolderFiles;
                            }
                        }

                        bool bWarnTagInName = false;
                        // Only files passing ProcessFile are listed. TagInName is called only
                        // until the first hit, since one tagged name is enough to trigger the
                        // prompt.
                        foreach (string sFile in Directory.EnumerateFiles(sFolder, "*.*", so))
                        {
                            if (ProcessFile(sFile))
                            {
                                if (bWarnTagInName == false) bWarnTagInName = TagInName(sFile);
                                l.Add(sFile);
                            }
                        }

                        // When any listed file already carries the tag marker, the user is asked
                        // again, and this answer overrides the one given for txtTags.
                        if (bWarnTagInName == true)
                        {
                            MessageBoxManager.Unregister();
                            if (MessageBoxManager.Yes != "Replace")
                            {
                                MessageBoxManager.Yes = "Replace";
                                MessageBoxManager.No = "Append";
                                MessageBoxManager.Cancel = "Don't apply";
                            }

                            MessageBoxManager.Register();

                            string sMessage = "Folder selected contains at least one tagged file. For all files in folder ";
                            string sCaption = "Folder contains at least one tagged file.";

                            sMessage += " Replace, Append or Don't Apply tags?";

                            DialogResult dr = MessageBox.Show(sMessage, sCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                            switch (dr)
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


                        // AddTagsMultiple writes each file path into lblFile, so the label is
                        // saved and put back afterwards; l comes back holding only the tagged
                        // paths.
                        string sFileLabel = lblFile.Text;
                        AddTagsMultiple(ref l);
                        lblFile.Text = sFileLabel;
                    }
                    else
                    {
                        // Here lblFile.Text is taken as the single item's path, and it gets the
                        // same facet-folder checks as a folder does.
                        if (lblFile.Text.IsSubPathOf(Common.GetFacetFolder()))
                        {
                            switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                            {
                                case "rbDriveLetter":
                                case "rbMappedDrive":
                                case "rbRelativePath":
                                    MessageBox.Show("Input file cannot be in  facet folder or sub-folder");
                                    return;
                                case "rbMove":
                                    MessageBox.Show("Applying tag in Move operation mode to file(s) in Facet Folder already tagged will remove tag. Select Copy operation mode  from Options Screen");
                                    return;
                                case "rbCopy":
                                    break;
                            }
                        }

                        // Counters are set for a total of one. Example: if ProcessFile rejects the
                        // file, the label reads "0 of 1 processed, 1 skipped."
                        iTotFiles = 1;
                        iFileCount = 0;
                        iSkipCount = 0;
                        bool bProcess = true;
                        // Only an existing file is filtered by ProcessFile; a folder or an entry
                        // that is neither file nor folder is always processed.
                        if (File.Exists(lblFile.Text)) bProcess = ProcessFile(lblFile.Text);
                        if (bProcess)
                        {
                            string sNew = "";

                            // sNew is the label path when it exists on disk, with sErrFile and
                            // sErrFolder taken from it. Otherwise the raw first entry of
                            // FilesInFolder is used, which covers entries that lie in no folder.
                            if (File.Exists(lblFile.Text))
                            {
                                sErrFile = Path.GetFileName(lblFile.Text);
                                sErrFolder = Path.GetDirectoryName(lblFile.Text);
                                sNew = lblFile.Text;
                            }
                            else
                            {
                                if (Directory.Exists(lblFile.Text))
                                {
                                    sErrFolder = lblFile.Text;

                                    sNew = lblFile.Text;
                                }
                                else
                                {
                                    sNew = FilesInFolder[0];
                                }
                            }

                            iFileCount += 1;
                            string s = "";
                            // AddTagSingle may fill s with a path. For a file or folder, only a
                            // non-empty s is shown in lblFile and added to l, while an entry that
                            // is neither is added as given.
                            AddTagSingle(sNew, ref s);

                            if (!IsFileOrFolder(sNew))
                            {
                                l.Add(sNew);
                            }
                            else
                            {
                                if (s != "")
                                {
                                    if (IsFileOrFolder(sNew)) lblFile.Text = s;
                                    l.Add(s);
                                }
                            }
                        }
                        else iSkipCount += 1;
                        lblTagProgress.Text = "Added tag(s) to file " + iFileCount + " of " + iTotFiles + " processed, " + iSkipCount + " skipped.";
                    }
                }
                else
                {   // Multiple items

                    // b records whether any item's path has the tag marker, and is checked only
                    // until the first hit. The local so shadows the field of the same name and
                    // starts at top level only.
                    bool b = false;
                    SearchOption so = SearchOption.TopDirectoryOnly;

                    // bFile is true when at least one item is an existing file. It decides below
                    // whether a selected folder is expanded into its files or tagged as one item.
                    bool bFile = false;
                    foreach (string sIn in FilesInFolder)
                    {
                        if (File.Exists(sIn))
                        {
                            bFile = true;
                            break;
                        }
                    }

                    foreach (string sIn in FilesInFolder)
                    {
                        if (File.Exists(sIn))
                        {
                            // In a shortcut mode, a file inside the facet folder prompts: Yes
                            // skips to the next item through continue, and No abandons the run
                            // before anything is tagged.
                            if (sIn.IsSubPathOf(Common.GetFacetFolder()))
                            {
                                switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                                {
                                    case "rbDriveLetter":
                                    case "rbMappedDrive":
                                    case "rbRelativePath":

                                        DialogResult dr = MessageBox.Show("Input item in facet folder or sub-folder. Skip (Yes) or abandon processing of multiple items (No) ?", "Illegal input item.", MessageBoxButtons.YesNo);
                                        if (dr == DialogResult.Yes)
                                        {
                                            continue;
                                        }
                                        if (dr == DialogResult.No)
                                        {
                                            return;
                                        }

                                        break;
                                    case "rbMove":
                                        MessageBox.Show("Applying tag in Move operation mode to file(s) in Facet Folder already tagged will remove tag. Select Copy operation mode  from Options Screen");
                                        return;
                                    case "rbCopy":
                                        // Copy mode tags a file in the facet folder as any other.
                                        if (!b) b = TagInName(sIn);
                                        l.Add(sIn);
                                        break;
                                }
                            }
                            else
                            {
                                if (!b) b = TagInName(sIn);
                                l.Add(sIn);
                            }
                        }

                        if (Directory.Exists(sIn))
                        {
                            // The sub-folder question is asked only for the first folder of a
                            // selection that also holds files. Enabling cmdStop afterwards makes
                            // the test false for later folders, so one answer applies to all of
                            // them. Since == binds tighter than &, this reads !cmdStop.Enabled &
                            // (bFile == true).
                            if (!cmdStop.Enabled & bFile == true)
                            {
                                Cursor.Current = Cursors.Default;

                                DialogResult result = MessageBox.Show("Folder found in multiple selection - tag files in selected folder and sub-folder from " + sIn + " (Yes), or in selected folder only (No) or Cancel?", "Include files in sub-folders -  applies to all folders in multiple selection", MessageBoxButtons.YesNoCancel);
                                if (result == DialogResult.Cancel) return;
                                if (result == DialogResult.Yes)
                                    bSubFolderContent = true;

                                cmdStop.Enabled = true;
                                cmdStop2.Enabled = true;

                                if (bSubFolderContent == true) so = SearchOption.AllDirectories; else so = SearchOption.TopDirectoryOnly;
                            }

                            // When the selection has files, each folder is expanded into its files
                            // using so; in a selection of folders only, each folder is added as
                            // one item. Expanded files are not filtered here, because
                            // AddTagsMultiple applies ProcessFile later.
                            if (bFile == true)
                            {
                                foreach (string sFile in Directory.EnumerateFiles(sIn, "*.*", so))
                                {
                                    if (!b) b = TagInName(sFile);

                                    l.Add(sFile);
                                }
                            }
                            else
                            {
                                if (!b) b = TagInName(sIn);
                                l.Add(sIn);
                            }
                        }

                        // A URL or mail EntryID is tagged in the database, as a single item is.
                        if (!IsFileOrFolder(sIn)) l.Add(sIn);
                    }


                    // One prompt covers the whole selection if any collected path has the marker.
                    if (b == true)
                    {
                        MessageBoxManager.Unregister();
                        if (MessageBoxManager.Yes != "Replace")
                        {
                            MessageBoxManager.Yes = "Replace";
                            MessageBoxManager.No = "Append";
                            MessageBoxManager.Cancel = "Don't apply";
                        }

                        MessageBoxManager.Register();

                        string sMessage = "Multiple documents selected at least one of which has a tag.";
                        string sCaption = "Multiple documents some of which have tags";

                        sMessage += " Replace, Append or Don't Apply tags?";

                        DialogResult dr = MessageBox.Show(sMessage, sCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                        switch (dr)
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

                    // l is replaced by the list of items actually tagged.
                    AddTagsMultiple(ref l);
                }

                ShowTags();

                // The grid marks l as tagged only while it shows input data; l by now holds the
                // tagged paths, not the raw selection.
                if (gDisplay == GridDisplay.Input_Data) SetDGTagged(l.ToArray(), true, true);

                bReplace = false;
                bAppend = false;

                // GetUpperBound(0) above 0 means two or more items were selected, so the label is
                // replaced and txtTags cleared, since no single tag string applies.
                if (FilesInFolder.GetUpperBound(0) > 0) //Mulitple
                {
                    lblFile.Text = "Multiple Items Selected";
                    txtTags.Text = "";
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged and the method returns.
                Common.LogError("AddTagsMaster Error", ex);
            }

        }

        /// <summary>
        /// Returns the paths for the current selection without tagging them. A single folder goes
        /// to Common.GetFilesOrdered and returns directly, while any other selection is collected
        /// and sorted oldest first by last write time. Cancel in a prompt returns what was
        /// collected so far, which is empty in the single-folder case. Errors are logged and the
        /// partial list is returned.
        /// </summary>
        public string[] GetSelectedPaths()
        {
            List<string> l = new List<string>();

            try
            {
                bool bSubFolders = false;

                Cursor.Current = Cursors.WaitCursor;

                if (FilesInFolder.Count() == 1)
                {
                    if (bFolder)
                    {

                        sFolder = FilesInFolder[0];

                       Cursor.Current = Cursors.WaitCursor;

                        int iAllFolderFiles = Math.Max(Directory.GetFiles(sFolder, "*.*", SearchOption.AllDirectories).Length, 0);
                        int iTopFolderFiles = Math.Max(Directory.GetFiles(sFolder, "*.*", SearchOption.TopDirectoryOnly).Length, 0);

                        Cursor.Current = Cursors.Default;

                         DialogResult result = MessageBox.Show("Get up to " + iAllFolderFiles + " files in selected folder and sub-folders (Yes) or " + iTopFolderFiles + " in selected folder only (No)  or Cancel?", "Tag files in sub-folders?", MessageBoxButtons.YesNoCancel);
                         if (result == DialogResult.Cancel)

                             return l.ToArray();

                         if (result == DialogResult.Yes)
                             bSubFolders = true;

                         // Unlike AddTagsMaster, this choice is kept in a local SearchOption; only
                         // iTotFiles is updated on the form.
                         SearchOption so = SearchOption.TopDirectoryOnly;

                         if (bSubFolders == true)
                         {
                             so = SearchOption.AllDirectories;
                             iTotFiles = iAllFolderFiles;
                         }
                         else
                         {
                             so = SearchOption.TopDirectoryOnly;
                             iTotFiles = iTopFolderFiles;
                         }
                       // The method returns here, so the date sort further down is not applied to
                       // a single folder.
                       return Common.GetFilesOrdered(sFolder, ".*", so);
                    }
                    else l.Add(FilesInFolder[0]);
                }
                else
                {

                   // Multiple items

                    SearchOption so = SearchOption.TopDirectoryOnly;

                    foreach (string sIn in FilesInFolder)
                    {
                        if (File.Exists(sIn))
                        {
                            l.Add(sIn);
                        }

                        if (Directory.Exists(sIn))
                        {
                            // As in AddTagsMaster, cmdStop.Enabled marks that the sub-folder
                            // question has been answered. Here, though, it is asked even in a
                            // folders-only selection, and every folder is expanded into its files.
                            if (!cmdStop.Enabled)
                            {
                                Cursor.Current = Cursors.Default;

                                DialogResult result = MessageBox.Show("Folder found in multiple selection - get files in selected folder " + sIn + " and sub-folders  (Yes), in top folder only (No) or Cancel?", "Include sub-folders -  applies to all folders in multiple selection", MessageBoxButtons.YesNoCancel);
                                if (result == DialogResult.Cancel) return l.ToArray();

                                if (result == DialogResult.Yes)
                                    bSubFolders = true;

                                cmdStop.Enabled = true;
                                cmdStop2.Enabled = true;

                                if (bSubFolders == true) so = SearchOption.AllDirectories; else so = SearchOption.TopDirectoryOnly;
                            }

                            foreach (string sFile in Directory.EnumerateFiles(sIn, "*.*", so))
                            {
                                l.Add(sFile);
                            }
                        }
                    }

                }

                // Pairs each path with its last write time and sorts ascending, so the oldest
                // comes first. OrderBy is stable, so equal times keep selection order. Example:
                // times 5, 3 and 5 give the time-3 path first, then the two time-5 paths in their
                // original order.
                List<Common.FileDateTime> FileData = new List<Common.FileDateTime>();

                foreach (string s in l)
                {
                    DateTime d = File.GetLastWriteTime(s);
                    FileData.Add(new Common.FileDateTime(s, d));
                }

                var sortedList = FileData.OrderBy(x => x.DateData).ToList();

                l.Clear();

                foreach (Common.FileDateTime f in sortedList)
                {
                    l.Add(f.StringData);
                }

                return l.ToArray();
            }
            catch (Exception ex)
            {
                Common.LogError("GetSelectedPaths Error",ex);
                return l.ToArray();
            }
        }

        /// <summary>
        /// Splits each path on backslashes into a 40-slot array, then walks the segment positions
        /// of the first path, appending each segment that every path shares. At the first mismatch
        /// it returns the folder built so far without its trailing backslash, or null if the paths
        /// already differ in the first segment, as with different drives. Example: C:\a\b\x.txt and
        /// C:\a\c\y.txt agree on C: and a, differ at b, and give C:\a. With no mismatch, the built
        /// path is returned if it is a directory, otherwise its parent.
        /// </summary>
        private string FindCommonFolder(string[] Selection)
        {
            string[] VSplit;
            List<string[]> VList = new List<string[]>();

            foreach (string VL in Selection)
            {
                string[] VArray = new string[40];
                VSplit = VL.Split('\\');
                int VCount = 0;

                foreach (string VS in VSplit)
                {
                    VArray[VCount] = VS;
                    VCount++;
                }
                VList.Add(VArray);
            }

            string VFolder = "";

            // Null slots of the first path are skipped, so positions past its last segment add
            // nothing; positions 0 to 38 are compared.
            for (int i = 0; i < 39; i++)
            {
                string Compare = VList[0][i];
                if (Compare != null)
                {
                    foreach (string[] parts in VList)
                    {
                        if (parts[i] != Compare)
                        {
                            if (i == 0) return null;
                            return VFolder.Substring(0,VFolder.Length - 1);
                        }
                    }
                    VFolder += Compare + "\\";
                }
            }

            string P = VFolder.Substring(0,VFolder.Length - 1);
            if (Directory.Exists(P)) return P;
            else return Path.GetDirectoryName(P);
        }

        /// <summary>
        /// Groups the sorted paths into runs that share their first character and returns one
        /// GetCommonPath result per run, in sorted order. Null or empty input gives null, and one
        /// path gives that folder or its parent. Example: C:\a\x, C:\a\y and D:\b\z give C:\a for
        /// the C run; the lone D entry gives D:\b\z if it is a folder, else D:\b.
        /// </summary>
        public List<string> GetCommonPath2(string[] paths)
        {
            // File highlighted selection contains subfolders but could be directories also..
            // Find the common paths e.g. a selection of d\ c:\ e\ would cause multiple dialogues for each disk
            // Return a list so that the facet and tag dialogues can go through a run for each return item

            List<string> l = new List<string>();

            if (paths == null || !paths.Any())
                return null;

            if (paths.GetUpperBound(0) == 0)  // single file/folder selected
            {
                string[] arr = new string[1];
                if (Directory.Exists(paths[0])) arr[0] = paths[0];
                else arr[0] = Path.GetDirectoryName(paths[0]);

                l.Add(arr[0]);

                return l;
            }

            var sortedPaths = paths.OrderBy(o => o).ToArray();

            // Only the first character is compared, which for drive paths is the drive letter.
            string comChar = sortedPaths[0].Substring(0, 1);
            int iStart = 0;

            // Whenever the first character changes, the run from iStart to x - 1 is closed and
            // passed to GetCommonPath; the final run is added after the loop.
            for (int x = 0; x < sortedPaths.Count(); x++)
            {
                if (sortedPaths[x].Substring(0, 1) != comChar)
                {
                    string[] arr = sortedPaths.Skip(iStart).Take(x - iStart).ToArray(); ;
                    string p = GetCommonPath(arr);
                    l.Add(p);
                    iStart = x;
                    comChar = sortedPaths[x].Substring(0, 1);
                }
            }

            string[] arr2 = sortedPaths.Skip(iStart).Take(sortedPaths.Count() - iStart).ToArray();

            l.Add(GetCommonPath(arr2));

            return l;

        }

        /// <summary>
        /// Finds the longest prefix shared by all paths, measured against the shortest one, then
        /// cuts it back to its last backslash so a partly matching segment is dropped. Example:
        /// C:\data\report.txt and C:\data\reports\q1.txt share C:\data\report, which is trimmed to
        /// C:\data. Null or empty input returns an empty string.
        /// </summary>
        public string GetCommonPath(string[] paths)
        {

            // File highlighted selection contains subfolders but could be directories also..
            // Find the common paths e.g. a selection of d\ c:\ e\ would cause multiple dialogues for each disk

            if (paths == null || !paths.Any())
                return string.Empty;

            if (paths.GetUpperBound(0) == 0)  // single file/folder selected
            {
                if (Directory.Exists(paths[0])) return paths[0];
                else return Path.GetDirectoryName(paths[0]);
            }

                var first = paths.OrderBy(x => x.Length).First();

            // Candidate lengths x run from first.Length - 1 down to 0, and the first x is taken
            // for which every path is longer than x and starts with that many characters of first.
            // x = 0 always passes for non-empty paths, and the prefix never spans the whole of
            // first.
            string result = first
            .Substring(
            0
            , Enumerable
            .Range(0, first.Length)
            .Reverse()
            .FirstOrDefault(
                x => paths.All(line =>
                    line.Length > x && line.StartsWith(first.Substring(0, x)))));

            // If the prefix has no backslash, as for paths on different drives, it is returned as
            // matched, possibly empty.
            int iLastSlash = result.LastIndexOf("\\");

            if (iLastSlash > -1) result = result.Substring(0, iLastSlash);

            return result;
        }

        /// <summary>
        /// Reports whether the full path, folder names included, contains the literal marker
        /// "[!TS!,"; one hit anywhere in the path counts.
        /// </summary>
        private bool TagInName(string sFile)
        {
            //Do not check for Tag in attribute. When Set Attributes is used attributes may be copied from source files
            // and do not always  represent actual tags on the file

            if (sFile.IndexOf("[!TS!,") != -1) return true;

            return false;

        }

        /// <summary>
        /// Decides whether a path is eligible for tagging. Hidden or system items and names
        /// starting with ~ or . are rejected, then the optional name filter applies. Any exception,
        /// such as from File.GetAttributes on a path that does not exist, is passed to
        /// Common.LogError along with bShowErrors, and the result is false.
        /// </summary>
        public static bool ProcessFile(string sPath, bool bShowErrors = true)
        {
            try
            {
                // Trailing backslashes are removed so that a folder path such as C:\docs\ gives
                // the name docs below rather than an empty name.
                sPath = sPath.TrimEnd(new[] { '\\' });
                FileAttributes f = File.GetAttributes(sPath);
                if ((f & FileAttributes.Hidden) == FileAttributes.Hidden || (f & FileAttributes.System) == FileAttributes.System)
                    return false;

                string p = Path.GetFileName(sPath);

                if (p.Substring(0, 1) == "~" || p.Substring(0, 1) == ".")
                    return false;

                // Filter at tag selection
                // Implementing Ignore Filter setting for facet


                if (Common.GetConfig(Common.sEnv, "chkSetTagFilter", false) == "True")
                {
                    // Filter patterns come from the local environment key when radioButtonLocal is
                    // True and from the network key otherwise, but the filter switch and its mode
                    // are always read from the local key.
                    string sSubKey = "";
                    if (Common.GetConfig(Common.sEnv, "radioButtonLocal", false) == "True") sSubKey = Common.sEnv;
                     else sSubKey = Common.sEnvNetwork;

                    // In Exclude mode a matching name is rejected, and in Include mode only a
                    // matching name is accepted; any other mode value lets every name through.
                    // Only the file name is matched, ignoring case.
                    if (Common.GetConfig(Common.sEnv, "TagFilterMode", false) == "Exclude")
                        if (Common.RegexMatch(Path.GetFileName(sPath), Common.GetConfig(sSubKey, "txtSetTagFilterExclude", false), RegexOptions.IgnoreCase)) return false;

                    if (Common.GetConfig(Common.sEnv, "TagFilterMode", false) == "Include")
                    {
                        if (Common.RegexMatch(Path.GetFileName(sPath), Common.GetConfig(sSubKey, "txtSetTagFilterInclude", false), RegexOptions.IgnoreCase)) return true;
                        else return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // When the path is non-empty, the log entry also records its name and folder.
                if(sPath != "") Common.LogError("ProcessFile Error", ex, "", "Error", bShowErrors, -1, Path.GetFileName(sPath), Path.GetDirectoryName(sPath));
                else Common.LogError("ProcessFile Error", ex, "", "Error", bShowErrors);
                return false;
            }
        }
  
        /// <summary>
        /// Tags each entry of FileList in order. When the loop finishes or is stopped through
        /// bStop, FileList is replaced through ref by the paths recorded as tagged. The highest
        /// Errors ID taken at the start lets the label report errors logged during the run.
        /// Example: highest ID 50 at the start and 53 at the end adds " 3 errors." to the label.
        /// </summary>
        private void AddTagsMultiple(ref List<string> FileList)
        {
            // Set after the first not-cloud prompt, so later entries skip the cloud check
            // altogether.
            bool bFinishWithoutCloudFolderProceed = false;

            cmdStop.Visible = true;
            cmdStop2.Visible = true;

            iFileCount = 0;
            iSkipCount = 0;
            iTotFiles = FileList.Count();

            int iErrorStart = Convert.ToInt32(Common.MaxIDFromTable(Common.sEnv, "Errors", "ID"));

            List<string> lProcessedFiles = new List<string>();

            foreach (string file in FileList)
            {
                // Code to meter licenses

                // Files and folders eligible for cloud
                // Folders are tagged also, but first case probably won't occur
                // because folders will have been selected from folder select
                // folders which are cloud eligible will be selected, 
                // Should never get here with a non-cloud eligible folder,
                // because filter out or error handling prior to this |point.
                // For files along with a folder to be tagged ask if only files
                // to be tagged 

                // URLs and mail EntryIDs are neither, and lie in no folder.
                bool bFileOrFolder = IsFileOrFolder(file);
                // Under LicenseCode 8 only files and folders are checked, and the dialog appears
                // only when the path is not a cloud path and the network setting chkNotCloudFolder
                // is not True.
                if (Common.LicenseCode == 8 && !bFinishWithoutCloudFolderProceed && bFileOrFolder)
                {
                    if (Common.LicenseCode == 8)
                    {
                        if (Common.IsCloudPath(file) == false && Common.GetConfig(Common.sEnvNetwork, "chkNotCloudFolder", false) != "True")
                        {
                            // If File is an unsynchronised location ask if proceed 'accept'
                            // Dont have accept at folder stage 
                            // When only folder selected have an accept but not application amended
                            // Could have mixed cloud eligible and not before this point, subfile should have been culled

                            string sMessage = "File to tag " + file + " is not in a folder synchronised with cloud storage and will not be accessible to other users or from other devices. Proceed?";
                            NotCloudFolder f = new NotCloudFolder(sMessage);
                            f.ShowDialog();
                            bFinishWithoutCloudFolderProceed = true;

                        }

                        // The run continues only while bNoCloudFolderProceed is true; returning
                        // here leaves FileList as it was passed in.
                        if (bNoCloudFolderProceed == false) return;
                    }
                }


                // Pumps pending window messages between items so the form stays responsive and
                // clicks, such as on the stop buttons, are handled before bStop is read.
                System.Windows.Forms.Application.DoEvents();

                if (bStop == true)
                {
                    // bStop is reset so the next run does not stop straight away; FileList gets
                    // only the items tagged before the stop, as at the end.
                    bStop = false;
                    FileList = lProcessedFiles;

                    // Errors logged up to the stop are counted the same way as at the normal end.
                    int iErrorStop = Convert.ToInt32(Common.MaxIDFromTable(Common.sEnv, "Errors", "ID"));

                    if (iErrorStop > iErrorStart) lblTagProgress.Text += " " + (iErrorStop - iErrorStart).ToString() + " errors.";
                    
                    cmdStop.Enabled = false;
                    cmdStop2.Enabled = false;

                    if (bMultiFiles) lblFile.Text = "Multiple files selected";

                    return;
                }

                // The attribute and name filters apply to files and folders only.
                bool bProcess = !bFileOrFolder || ProcessFile(file, false);
                // ProcessFile is called with bShowErrors false, and an item it rejects only
                // increments iSkipCount.
                if (bProcess)
                {
                    lblFile.Text = file;
                    sErrFile = Path.GetFileName(lblFile.Text);
                    sErrFolder = Path.GetDirectoryName(lblFile.Text);

                    iFileCount += 1;
                    string s = "";
                    // A non-empty s is recorded as the tagged path, and an entry that is neither
                    // file nor folder is recorded as itself when s stays empty. A file or folder
                    // with an empty s is counted as processed but not recorded.
                    AddTagSingle(file, ref s, false);
                    if (s != "") lProcessedFiles.Add(s);
                    else if (!bFileOrFolder) lProcessedFiles.Add(file);
                }
                else iSkipCount += 1;

                string sTemp = iFileCount.ToString() + " of " + iTotFiles.ToString() + " processed, " + iSkipCount.ToString() + " skipped.";

                // bCreate changes only the wording of the progress label.
                if (bCreate == false) lblTagProgress.Text = "Added tag(s) to file " + sTemp;
                else lblTagProgress.Text = "Created facet folder entries for file " + sTemp;

                
                // With LicenseCode 2, each time iFileCount reaches a multiple of 20, the UserLog
                // rows with TagAction 'Add Selected' are counted against
                // Common.iDemoMaxTagsOrCaptions. Exceeding the limit sets bStop, so the next
                // iteration takes the stop branch and ends the run; otherwise the count is
                // appended to the label.
                if (iFileCount % 20 == 0 && Common.LicenseCode == 2)
                {
                    int k = Common.RecordsInTable(Common.sEnv, "UserLog", " where TagAction = 'Add Selected'", "",true,false );

                    if (k > Common.iDemoMaxTagsOrCaptions)
                    {
                        bStop = true;
                        SetLicense(false);
                        lblStatus.Text = "License invalid";
                        lblTagProgress.Text = "Demo license limit of " + Common.iDemoMaxTagsOrCaptions + " files tagged exceeded.";
                    }
                    else
                    lblTagProgress.Text += " " + k + " of Demo license limit of " + Common.iDemoMaxTagsOrCaptions +" files tagged.";

                }
            }

            if (bMultiFiles) lblFile.Text = "Multiple files selected";

            int iErrorEnd = Convert.ToInt32(Common.MaxIDFromTable(Common.sEnv, "Errors", "ID"));

            if (iErrorEnd > iErrorStart) lblTagProgress.Text += " " + (iErrorEnd - iErrorStart).ToString() + " errors.";

            cmdStop.Enabled = false;

            FileList = lProcessedFiles; // So that tagged files returned to interface method to copy move etc...
        }
    }
}
