using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Global;
using HtmlAgilityPack;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.QuickTime;
using Directory = System.IO.Directory;

namespace SetTagsNS
{
    public partial class SetTags : System.Windows.Forms.Form
    {
        /// <summary>
        /// Enables or disables what a licence allows: tagging, viewing, the tag list and the menu
        /// items that load input or change settings. Buttons inside the groups keep their own
        /// state, so a licence granted again does not enable a button that has nothing to act on.
        /// </summary>
        private void SetLicense(bool bLicensed)
        {
            gpTags.Enabled = bLicensed;
            gpView.Enabled = bLicensed;
            gpActions.Enabled = bLicensed;
            cmdShowAll.Enabled = bLicensed;
            cmdShowNone.Enabled = bLicensed;
            cmdAddEditTags.Enabled = bLicensed;
            if (!bLicensed)
            {
                cmdAddSelectedTags.Enabled = false;
                cmdDeleteSelectedTags.Enabled = false;
            }
            foreach (ToolStripMenuItem mi in new ToolStripMenuItem[] { fileOpenToolStripMenuItem, folderOpenToolStripMenuItem, tagFolderToolStripMenuItem,
                tagWebPageToolStripMenuItem, optionsToolStripMenuItem, exportToolStripMenuItem, editToolStripMenuItem, autoRuleToolStripMenuItem })
                mi.Enabled = bLicensed;
        }

        /// <summary>
        /// Runs once the licence passes. Settings that only the Options and Facet Folder dialogs
        /// write get their plainest working values on a first run: shortcuts by drive letter,
        /// folders listed by modified date, and (for the master user, whose local and network
        /// databases are the same) a facet folder in the user's OneDrive folder.
        /// </summary>
        private void InitConfig()
        {
            if (Common.AppNameKey.GetValue("ShortcutMode") == null) Common.AppNameKey.SetValue("ShortcutMode", "rbDriveLetter");

            if (Common.GetConfig(Common.sEnv, "cboFolderOrder", false) == "") Common.SetConfig(Common.sEnv, "cboFolderOrder", "Modified Date");

            if (Common.GetFacetFolder() == "" && Common.sEnv == Common.sEnvNetwork)
            {
                string sCloud = Environment.GetEnvironmentVariable("OneDrive");
                if (string.IsNullOrEmpty(sCloud)) sCloud = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\OneDrive";
                string sFacet = sCloud + @"\Facets";
                Directory.CreateDirectory(sFacet);
                Common.SetConfig(Common.sEnvNetwork, "txtFacetFolder", sFacet, true);
            }
        }

        /// <summary>
        /// Shows the files of a folder as the input data. The folder itself stays the item to tag
        /// (FilesInFolder[0] with bFolder); InputFiles holds its files, oldest first, and the
        /// folder is remembered for RefreshGrid.
        /// </summary>
        private void AddFolderContentToGrid(string sFolderIn)
        {
            try
            {
                Common.AppNameKey.SetValue("LastTagFolder", sFolderIn);
                InputFiles = new DirectoryInfo(sFolderIn).GetFiles().OrderBy(f => f.LastWriteTime)
                    .Select(f => f.FullName).Where(f => ProcessFile(f, false)).ToArray();
                cmdShowInput.Enabled = true;
                gDisplay = GridDisplay.Input_Data;
                SetDGTagged(InputFiles, true);
            }
            catch (Exception ex)
            {
                Common.LogError("AddFolderContentToGrid Error", ex);
            }
        }

        /// <summary>
        /// Shows mail items passed in by EntryID. Their rows come from the Mail table, which the
        /// mail client's add-in fills before it starts SetTags.
        /// </summary>
        private void AddMailMessagesToGrid(string[] sEntryIDs)
        {
            InputFiles = sEntryIDs;
            cmdShowInput.Enabled = true;
            gDisplay = GridDisplay.Input_Data;
            SetDGTagged(sEntryIDs, true);
        }

        /// <summary>
        /// Downloads a web page and returns its visible text (scripts and styles left out,
        /// white space collapsed), cut to iMaxChars. Returns "" when the page cannot be read.
        /// </summary>
        public static string GetURLContent(string sURL, int iMaxChars)
        {
            try
            {
                HtmlAgilityPack.HtmlDocument doc = new HtmlWeb().Load(sURL);
                HtmlNode root = doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode;
                foreach (HtmlNode n in root.Descendants().Where(n => n.Name == "script" || n.Name == "style").ToList())
                    n.Remove();
                string sText = Regex.Replace(HtmlEntity.DeEntitize(root.InnerText), @"\s+", " ").Trim();
                return sText.Length > iMaxChars ? sText.Substring(0, iMaxChars) : sText;
            }
            catch (Exception ex)
            {
                Common.LogError("GetURLContent Error " + sURL, ex, "", "Error", false);
                return "";
            }
        }

        /// <summary>
        /// The page text stored for a URL when it was first loaded, or "" when there is none.
        /// </summary>
        private string GetUrlContentFromDb(string sURL)
        {
            string sText;
            if (Common.bNetworkVista)
                sText = Common.LookupString(ref Common.NetworkConnectionVDB, "URL", "URL", sURL, "[Text]");
            else
                sText = Common.LookupString(ref Common.NetworkConnection, "URL", "URL", sURL, "[Text]");
            return Common.NullToEmpty(sText);
        }

        /// <summary>
        /// True when the folder's entries can be listed.
        /// </summary>
        private static bool HasReadPermissionOnDir(string sDir)
        {
            try
            {
                Directory.EnumerateFileSystemEntries(sDir).Any();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds to lFiles every file matching sPattern in sDir and, recursively, its sub-folders
        /// (iLevel is the depth below the first folder). A folder that cannot be read is skipped.
        /// </summary>
        private static void ShowAllFilesUnder(string sDir, int iLevel, ref List<string> lFiles, string sPattern = "*.lnk")
        {
            try
            {
                lFiles.AddRange(Directory.GetFiles(sDir, sPattern));
                foreach (string sSub in Directory.GetDirectories(sDir))
                    ShowAllFilesUnder(sSub, iLevel + 1, ref lFiles, sPattern);
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Writes TagNameDesc.txt (one "tag TAB description" line per user tag) into sDir. For the
        /// facet folder the file's time is kept in the registry, so that tmrTagNameDesc_Tick
        /// reacts only when another user changes the list; an unchanged list is not rewritten.
        /// </summary>
        private void CreateTagNameDescFile(string sDir)
        {
            try
            {
                string sErr = "";
                DataTable dt = Common.GetFromDB(Common.sEnvNetwork, "Select ConceptNamesDisplay, Description from TagNames Where [User] <> 'System' Order by ConceptNamesDisplay", ref sErr);
                if (sErr != "") throw new Exception(sErr);
                string sText = string.Join(Environment.NewLine, dt.Rows.Cast<DataRow>().Select(dr => dr[0].ToString() + "\t" + dr[1].ToString()));
                string sFile = sDir + @"\TagNameDesc.txt";
                if (!File.Exists(sFile) || File.ReadAllText(sFile) != sText) File.WriteAllText(sFile, sText);
                if (sDir == Common.GetFacetFolder())
                    Common.AppNameKey.SetValue("TagNameDescDate", File.GetLastWriteTime(sFile).ToString());
            }
            catch (Exception ex)
            {
                Common.LogError("CreateTagNameDescFile Error", ex, "", "Error", false);
            }
        }

        /// <summary>
        /// Reads a TagNameDesc.txt written by CreateTagNameDescFile: new tags are added to
        /// TagNames, known tags take the description from the file.
        /// </summary>
        private void LoadNameDescFile(string sFile, bool bShowErrors)
        {
            try
            {
                foreach (string sLine in File.ReadAllLines(sFile))
                {
                    string[] s = sLine.Split('\t');
                    if (s[0] == "") continue;
                    string sDesc = s.Length > 1 ? s[1] : "";
                    if (!Common.RecordExists(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", s[0], "", bShowErrors))
                        Common.AddNewTag(s[0], sDesc, bShowErrors, "TagNames");
                    else if (Common.bNetworkVista)
                        Common.RecordUpdate(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", s[0], "Description", sDesc);
                    else
                        Common.RecordUpdate(ref Common.NetworkConnection, "TagNames", "ConceptNamesDisplay", s[0], "Description", sDesc);
                }
            }
            catch (Exception ex)
            {
                Common.LogError("LoadNameDescFile Error", ex, "", "Error", bShowErrors);
            }
        }

        /// <summary>
        /// Removes every tag from the input items or from all tagged items, after the same checks
        /// and questions as DeleteSelectedTagsMaster, and shows the renamed items.
        /// </summary>
        private void DeleteAllTagsMaster()
        {
            if ((Common.AppNameKey.GetValue("ShortcutMode") as string) == "rbMove")
            {
                if (MessageBox.Show("Deleting tags in Move mode will result in permanent removal of what may be the only copy of files in Facet folder sub-folders. Do you want to proceed?", "Possible deletion of only copy of file", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;
            }
            if (!Directory.Exists(Common.GetFacetFolder()))
            {
                MessageBox.Show("Facet folder '" + Common.GetFacetFolder() + " not found. It may be on a network drive which has had its drive mapping letter changed. If so, set Facet Folder location to use current drive letter");
                return;
            }
            if (Common.LicenseCode == 8 && !Common.IsCloudPath(Common.GetFacetFolder()))
            {
                MessageBox.Show("Facet folder '" + Common.GetFacetFolder() + " is not in a cloud folder. Set Facet folder location to a sub-folder of cloud folder (eg Onedrive, GDrive");
                return;
            }

            List<string> files = new List<string>();
            if (FilesInFolder == null || FilesInFolder.Length == 0)
            {
                if (MessageBox.Show("Do you really want to delete all tags from all files?", "Confirm tag deletion", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;
                files = GetTaggedFilePathsAll2(true, true).ToList();
            }
            else
            {
                MessageBoxManager.Unregister();
                MessageBoxManager.Yes = "Input Data";
                MessageBoxManager.No = "All Tagged";
                MessageBoxManager.Cancel = "Cancel";
                MessageBoxManager.Register();
                DialogResult msg = MessageBox.Show("Delete all tags from input data, from all tagged files or Cancel?",
                    "Delete from Input Data or All Tagged", MessageBoxButtons.YesNoCancel);
                MessageBoxManager.Unregister();
                if (msg == DialogResult.Cancel) return;
                if (msg == DialogResult.No)
                    files = GetTaggedFilePathsAll2(true, true).ToList();
                else
                {
                    // Folders give their files; one question covers every folder in the input.
                    SearchOption soWork = SearchOption.TopDirectoryOnly;
                    bool bAsked = false;
                    foreach (string sPath in FilesInFolder)
                    {
                        if (File.Exists(sPath)) files.Add(sPath);
                        if (Directory.Exists(sPath))
                        {
                            if (!bAsked)
                            {
                                DialogResult ans = MessageBox.Show("Delete all tags from files in " + sPath + " and its sub-folders (Yes), in the folder only (No) or Cancel?",
                                    "Delete from sub-folders?", MessageBoxButtons.YesNoCancel);
                                if (ans == DialogResult.Cancel) return;
                                if (ans == DialogResult.Yes) soWork = SearchOption.AllDirectories;
                                bAsked = true;
                            }
                            files.AddRange(Directory.EnumerateFiles(sPath, "*.*", soWork));
                        }
                    }
                }
            }
            string sLabel = lblFile.Text;
            DeleteAllTagsMultiple(ref files);
            lblFile.Text = sLabel;
            SetDGTagged(files.ToArray(), true);
        }

        /// <summary>
        /// Files the input items into the facet folder under the tags their names already carry
        /// (create mode of AddTagSingle), without changing the items.
        /// </summary>
        private void CreateFacets()
        {
            if (InputFiles == null)
            {
                MessageBox.Show("No input data loaded.");
                return;
            }
            bCreate = true;
            try
            {
                AddTagsMaster();
            }
            finally
            {
                bCreate = false;
            }
        }

        /// <summary>
        /// Takes folders chosen or dropped as input, one FilesInFolder slot each from iAppendAt
        /// on (the items before it are kept). The caller may add more items after them.
        /// </summary>
        private void CheckFolders(string[] sFolders, int iAppendAt)
        {
            if (sFolders == null || sFolders.Length == 0) return;

            Array.Resize(ref FilesInFolder, iAppendAt + sFolders.Length);
            sFolders.CopyTo(FilesInFolder, iAppendAt);
            InputFiles = FilesInFolder;
            Common.AppNameKey.SetValue("LastTagFolderName", sFolders[0]);

            txtTags.Text = "";
            cmdShowInput.Enabled = true;
            cmdDeleteAll.Enabled = true;
            deleteAllToolStripMenuItem.Enabled = true;
            cmdCreateFacets.Enabled = true;
            createFacetsToolStripMenuItem.Enabled = true;
            gDisplay = GridDisplay.Input_Data;
            bSearchOptionSet = false;

            bFolder = FilesInFolder.Length == 1;
            if (bFolder)
            {
                lblFile.Text = FilesInFolder[0];
                AddFolderContentToGrid(FilesInFolder[0]);
            }
            else
            {
                bMultiFiles = true;
                lblFile.Text = "Multiple items selected";
                SetDGTagged(FilesInFolder, true);
            }
        }

        /// <summary>
        /// "Images": sets the modified date of each input picture or video to the date it was
        /// taken. "Shortcuts": sets each facet shortcut's date to its target's.
        /// </summary>
        private void SetDates(string sItems)
        {
            int iChanged = 0;
            List<string> lFiles = new List<string>();
            Cursor.Current = Cursors.WaitCursor;
            if (sItems == "Images")
            {
                lFiles = GetSelectedPaths().Where(f => File.Exists(f) && ProcessFile(f, false)).ToList();
                foreach (string sFile in lFiles)
                    if (SetModDateFromExif(sFile)) iChanged++;
            }
            else
            {
                ShowAllFilesUnder(Common.GetFacetFolder(), 0, ref lFiles, "*.lnk");
                foreach (string sLink in lFiles)
                {
                    try
                    {
                        IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)new IWshRuntimeLibrary.WshShell().CreateShortcut(sLink);
                        string sTarget = link.TargetPath;
                        // Relative shortcuts open explorer.exe and keep "Target: path" in their description.
                        if (!File.Exists(sTarget) && Common.NullToEmpty(link.Description).StartsWith("Target: "))
                            sTarget = Common.GetAbsolutePath(link.Description.Substring(8), Path.GetDirectoryName(sLink));
                        if (!File.Exists(sTarget) || File.GetLastWriteTime(sLink) == File.GetLastWriteTime(sTarget)) continue;
                        File.SetLastWriteTime(sLink, File.GetLastWriteTime(sTarget));
                        iChanged++;
                    }
                    catch (Exception ex)
                    {
                        Common.LogError("SetDates Error", ex, "", "Error", false, -1, Path.GetFileName(sLink), Path.GetDirectoryName(sLink));
                    }
                }
            }
            Cursor.Current = Cursors.Default;
            lblTagProgress.Text = "Set modified date of " + iChanged + " of " + lFiles.Count + " " + sItems.ToLower() + ".";
        }

        /// <summary>
        /// Recording date and length of a video from its movie header. Both are left unchanged
        /// when the file has none.
        /// </summary>
        public static void GetMediaData(string sFile, ref DateTime dRecorded, ref int iDurationSeconds)
        {
            try
            {
                QuickTimeMovieHeaderDirectory header = ImageMetadataReader.ReadMetadata(sFile).OfType<QuickTimeMovieHeaderDirectory>().FirstOrDefault();
                if (header == null) return;
                // Movie headers hold UTC; an unset time reads as 1904.
                if (header.TryGetDateTime(QuickTimeMovieHeaderDirectory.TagCreated, out DateTime d) && d.Year > 1970)
                    dRecorded = DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime();
                if (header.GetObject(QuickTimeMovieHeaderDirectory.TagDuration) is TimeSpan ts)
                    iDurationSeconds = (int)Math.Round(ts.TotalSeconds);
            }
            catch (Exception ex)
            {
                Common.LogError("GetMediaData Error", ex, "", "Error", false, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
            }
        }

        /// <summary>
        /// Sets a picture's modified date to its EXIF date taken, or a video's to its recording
        /// date. True when the date was changed.
        /// </summary>
        public static bool SetModDateFromExif(string sFile)
        {
            try
            {
                DateTime dTaken = DateTime.MinValue;
                int iDuration = 0;
                ExifSubIfdDirectory exif = ImageMetadataReader.ReadMetadata(sFile).OfType<ExifSubIfdDirectory>().FirstOrDefault();
                if (exif == null || !exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out dTaken))
                    GetMediaData(sFile, ref dTaken, ref iDuration);
                if (dTaken == DateTime.MinValue || File.GetLastWriteTime(sFile) == dTaken) return false;
                File.SetLastWriteTime(sFile, dTaken);
                return true;
            }
            catch (Exception ex)
            {
                Common.LogError("SetModDateFromExif Error", ex, "", "Error", false, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
                return false;
            }
        }
    }
}
