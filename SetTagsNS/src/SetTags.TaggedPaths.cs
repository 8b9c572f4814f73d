/*
 * Collects the items carrying the tags checked in chkListTags. These are files in per-tag folders
 * under the facet folder, plus mail entry IDs and URLs read from databases. GetTaggedFilePathsSel2
 * walks each checked tag's folder and resolves .lnk shortcuts to their targets. It then calls
 * AddTaggedMails2, which adds matching mail IDs from the sEnv database and, through
 * AddTaggedURLs2, URLs from the sEnvNetwork database, all into one list shared by ref. With
 * several tags checked, the list is either kept whole (OR) or filtered to entries carrying every
 * tag (AND), then repeats are removed. Errors are logged rather than thrown, so callers get
 * whatever was gathered before a failure.
 */
namespace SetTagsNS
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Windows.Forms;
    using ListBoxWithToolTip;

    public partial class SetTags : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns file paths, mail entry IDs and URLs for the checked tags. As side effects it
        /// sets SelectedTags to the checked names joined by commas and updates lblTagProgress while
        /// listing. Entries come in tag order, and within one folder the oldest LastWriteTime comes
        /// first.
        /// </summary>
        private string[] GetTaggedFilePathsSel2()
        {
            // MailTags grows by one tag per pass, so each AddTaggedMails2 call below sees every
            // tag checked so far, not only the current one.
            List<string> MailTags = new List<string>();
            SelectedTags = "";
            // iFile counts across all tags for the progress label and is not reset per tag.
            int iFile = 0;

            List<string> paths = new List<string>();
            try
            {
                foreach (ListBoxItem li in chkListTags.CheckedItems)
                {
                    MailTags.Add(li.DisplayText);
                    string tag = li.DisplayText;
                    SelectedTags += tag + ",";
                    // A tag whose folder is missing or unreadable adds no files, but its mails and
                    // URLs are still fetched below.
                    string TaggedFilesFolder = Global.Common.GetFacetFolder() + @"\" + tag;
                    if (Directory.Exists(TaggedFilesFolder))
                    {
                        if (HasReadPermissionOnDir(TaggedFilesFolder))
                        {
                            DirectoryInfo di = new DirectoryInfo(TaggedFilesFolder);
                            FileInfo[] files = di.GetFiles().OrderBy(p => p.LastWriteTime).ToArray();
                            foreach (FileInfo f in files)
                            {
                                // countFile is cleared only for a shortcut with an empty target
                                // path. Every other file is counted, including shortcuts whose
                                // target is missing, that the shell cannot find, or that throw.
                                bool countFile = true;
                                if (Path.GetExtension(f.FullName) == ".lnk")
                                {
                                    string path = f.DirectoryName;
                                    string file = f.Name;
                                    // NameSpace and ParseName run outside the inner try, so a
                                    // failure here reaches the outer catch and ends the whole
                                    // listing with the paths gathered so far.
                                    dynamic folder = new Shell32.Shell();
                                    dynamic folderitem = folder.NameSpace(path).ParseName(file);
                                    // A null item adds no path, but the file still counts toward
                                    // the progress label.
                                    if (folderitem != null)
                                    {
                                        // Get shortcut target path
                                        try
                                        {
                                            dynamic link = folderitem.GetLink;
                                            // Only the target file name is compared, ignoring case,
                                            // so casing or drive differences still reach the
                                            // relative path branch.
                                            if (!TargetsExplorer((string)link.Path))  // Folder shortcuts target explorer.exe
                                            {
                                                // A shortcut with an empty target adds nothing and
                                                // is left out of the progress count.
                                                if (link.Path == "")
                                                {
                                                    countFile = false;
                                                }
                                                else
                                                {
                                                    // Try to resolve to a real file path
                                                    // Resolve may update link.Path, which is why the
                                                    // path is read again after it rather than reused
                                                    // from the check above.
                                                    link.Resolve((int)SLR_FLAGS.SLR_UPDATE);
                                                    // The resolved target is added without checking that
                                                    // it exists, unlike the relative branch below.
                                                    paths.Add(link.Path);
                                                }
                                            }
                                            else
                                            {
                                                // A relative path shortcut. The target is taken from the shortcut description
                                                string sPath = link.Description;
                                                // Substring(8) drops the first eight characters of
                                                // the description. A description shorter than eight
                                                // characters throws, and the catch below logs it and
                                                // skips this shortcut.
                                                string lnkTarget = Global.Common.GetAbsolutePath(sPath.Substring(8), path);
                                                // The user is asked whether to delete a shortcut
                                                // whose target is missing; either way nothing is
                                                // added to paths.
                                                if (!File.Exists(lnkTarget))
                                                {
                                                    {
                                                        if (System.Windows.Forms.MessageBox.Show("Target file " + lnkTarget + " specified by relative shortcut " + f.FullName + " path not found. Delete shortcut?", "Relative Path target not found ", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                                            File.Delete(f.FullName);
                                                    }
                                                }
                                                else
                                                {
                                                    paths.Add(lnkTarget);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure on one shortcut is logged and only that
                                            // shortcut is skipped, so listing continues with the
                                            // next file.
                                            Global.Common.LogError("GetTaggedFilePathsSel2 shortcut Error " + f.FullName, ex);
                                        }
                                    }
                                }
                                else
                                {
                                    paths.Add(f.FullName);
                                }
                                if (countFile) iFile++;
                                // The label is rewritten for every file, shortcut or not.
                                lblTagProgress.Text = "Listing File " + iFile.ToString() + " in facet folder " + tag + ".";
                            }
                        }
                    }
                    // Runs once per checked tag with the tags collected so far. With A then B
                    // checked, the first call queries A and the second queries A and B, so A's
                    // mails and URLs are added twice. The Distinct calls below drop those repeats
                    // when more than one tag is checked.
                    AddTaggedMails2(ref paths, MailTags.ToArray(), MailTag.Tag);
                }
                // Remove trailing comma
                SelectedTags = SelectedTags.Substring(0, SelectedTags.Length - 1);

                // Filter out any paths that do not match selected tags when in AND mode
                if (chkListTags.CheckedItems.Count > 1)
                {
                    // AND keeps a path only if every checked tag occurs in its tag text; OR keeps
                    // every collected path.
                    if (radioAnd.Checked)
                    {
                        List<string> filteredPaths = new List<string>();
                        foreach (string path in paths)
                        {
                            bool valid = true;
                            // A file's tags are in its path; a URL's or mail's are in the database.
                            string sTagText = IsFileOrFolder(path) ? path : IsURL(path) ? GetURLTags(path) : GetMailTags(path);
                            foreach (ListBoxItem chkListItem in chkListTags.CheckedItems)
                            {
                                // For each selected tag, check if checkbox item is in path. If not, it does not meet selection criteria
                                if (sTagText.IndexOf(chkListItem.DisplayText) == -1)
                                {
                                    // The test is a case-sensitive substring search, so tag Tax is
                                    // found in a path containing Taxes. One missing tag rejects
                                    // the path and stops checking the rest.
                                    valid = false;
                                    break;
                                }
                            }
                            if (valid) filteredPaths.Add(path);
                        }
                        // Repeats from the per-tag mail and URL calls, or one target reached
                        // through shortcuts in two tag folders, appear only once.
                        return filteredPaths.Distinct().ToList().ToArray();

                    }
                    else
                    {
                        return paths.Distinct().ToList().ToArray();
                    }
                }
                else
                {
                    // A single tag is returned without Distinct, in collection order: folder files
                    // first, then mails, then URLs.
                    return (paths).ToArray();
                }


            }
            catch (Exception ex)
            {
                // This is also reached when no tag is checked. SelectedTags is then empty,
                // removing its trailing comma throws, and the empty list is returned.
                Global.Common.LogError("GetTaggedFilePathsSel2 Error", ex);
                return (paths).ToArray();
            }
        }

        /// <summary>
        /// Adds URLs from the sEnv database for one tag (Tag), any tag (AnyTag) or no tag (NoTag),
        /// skipping URLs already in paths. The tag is put into the SQL text with single quotes
        /// doubled, so it's becomes 'it''s'; a null tag becomes an empty string.
        /// </summary>
        private void AddTaggedURLs(ref List<string> paths, string sTag, MailTag mTag = MailTag.Tag)
        {
            try
            {
                string sSQL = "Select URL from URL Inner Join URLTags On URL.URLID = URLTags.URLID where URLTags.Tag = '" + (sTag ?? "").Replace("'", "''") + "';";
                // AnyTag and NoTag replace the tag query entirely, so sTag is ignored in those
                // modes.
                if (mTag == MailTag.AnyTag) sSQL = "Select URL from URL Inner Join URLTags On URL.URLID = URLTags.URLID;"; // Get any tagged item
                // The left outer join gives an untagged URL one row with a null Tag, while a
                // tagged URL gives one row per tag. Only rows whose Tag is null or empty are kept
                // below.
                if (mTag == MailTag.NoTag) sSQL = "Select URL, Tag from URL Left Outer Join URLTags On URL.URLID = URLTags.URLID;"; // Get untagged URLs
                string sErr = "";
                DataTable dt = Global.Common.GetFromDB(Global.Common.sEnv, sSQL, ref sErr);
                // A database error is turned into an exception so the catch logs it, and nothing
                // is added.
                if (sErr != "") throw new ArgumentException("Exception in AddTaggedURLs getting URLs - " + sErr);
                if (dt == null) return;
                foreach (DataRow row in dt.Rows)
                {
                    string URL = row.Field<string>(0);
                    if (mTag == MailTag.NoTag)
                    {
                        if (Global.Common.IsObjNullOrEmpty(row.Field<string>(1)))
                        {
                            // Tag is null or empty
                            if (!paths.Contains(URL)) paths.Add(URL);
                        }
                    }
                    else
                    {
                        // The Contains check keeps each URL once even when it has several tags or
                        // was listed earlier.
                        if (!paths.Contains(URL)) paths.Add(URL);
                    }
                }

            }
            catch (Exception ex)
            {
                Global.Common.LogError("AddTaggedURLss Error", ex);
            }
        }

        /// <summary>
        /// Mail counterpart of AddTaggedURLs with the same modes, quoting and duplicate check. It
        /// adds OutlookEntryID values instead of URLs.
        /// </summary>
        private void AddTaggedMails(ref List<string> paths, string sTag, MailTag mTag = MailTag.Tag)
        {
            try
            {
                string sSQL = "Select OutlookEntryID from Mail Inner Join MailTags On Mail.MailID = MailTags.MailID where MailTags.Tag = '" + (sTag ?? "").Replace("'", "''") + "';";
                if (mTag == MailTag.AnyTag) sSQL = "Select OutlookEntryID from Mail Inner Join MailTags On Mail.MailID = MailTags.MailID;"; // Get any tagged mail
                if (mTag == MailTag.NoTag) sSQL = "Select OutlookEntryID, Tag from Mail Left Outer  Join MailTags On Mail.MailID = MailTags.MailID;"; // Get untagged mails
                string sErr = "";
                DataTable dt = Global.Common.GetFromDB(Global.Common.sEnv, sSQL, ref sErr);
                if (sErr != "") throw new ArgumentException("Exception in AddTaggedMails getting mails - " + sErr);
                if (dt == null) return;
                foreach (DataRow row in dt.Rows)
                {
                    string entryID = row.Field<string>(0);
                    if (mTag == MailTag.NoTag)
                    {
                        if (Global.Common.IsObjNullOrEmpty(row.Field<string>(1)))
                        {
                            // Tag is null or empty
                            if (!paths.Contains(entryID))
                                paths.Add(entryID);
                        }
                    }
                    else
                    {
                        if (!paths.Contains(entryID))
                            paths.Add(entryID);
                    }
                }

            }
            catch (Exception ex)
            {
                Global.Common.LogError("AddTaggedMails Error", ex);
            }
        }

        /// <summary>
        /// Adds URLs for several tags from the sEnvNetwork database. Unlike AddTaggedURLs it does
        /// not check paths for entries already there; it relies on Distinct in the query.
        /// </summary>
        private void AddTaggedURLs2(ref List<string> paths, string[] sTags, MailTag mTag = MailTag.Tag)
        {
            try
            {
                // ************************************ Get Network URLs *****************

                string orList = "";
                string sSQL = "";
                if (sTags != null)
                {
                    for (int i = 0; i < sTags.Length; i++)
                        orList += "URLTags.Tag = @p" + i + " or ";
                    // With tags A and B the loop builds "URLTags.Tag = @p0 or URLTags.Tag = @p1 or
                    // ", and dropping the last four characters removes the trailing " or ". An
                    // empty array leaves nothing to drop, so Substring throws and the catch logs
                    // it.
                    orList = orList.Substring(0, orList.Length - 4);
                    // orList holds one Tag comparison per tag joined by or, so two tags A and B
                    // match URLs tagged with either.
                    sSQL = "Select Distinct URL.URL from URL Inner Join URLTags On URL.URLID = URLTags.URLID where " + orList + ";";
                }
                if (mTag == MailTag.AnyTag) sSQL = "Select Distinct URL.URL from URL Inner Join URLTags On URL.URLID = URLTags.URLID;"; // Get any tagged item
                if (mTag == MailTag.NoTag) sSQL = "Select Distinct URL.URL, URLTags.Tag from URL Left Outer  Join URLTags On URL.URLID = URLTags.URLID;"; // Get untagged URLs
                string sErr = "";
                // The tag values go with the query only in Tag mode, since the AnyTag and NoTag
                // queries have no placeholders.
                DataTable dt = Global.Common.GetFromDB(Global.Common.sEnvNetwork, sSQL, ref sErr, mTag == MailTag.Tag ? sTags : null);
                if (sErr != "") throw new ArgumentException("Exception in AddTaggedURLs getting URLs - " + sErr);
                if (dt == null) return;
                foreach (DataRow row in dt.Rows)
                {
                    string URL = row.Field<string>(0);
                    if (mTag == MailTag.NoTag)
                    {
                        // In NoTag mode Distinct applies to URL and Tag pairs, and only pairs with
                        // a null or empty Tag are added.
                        if (Global.Common.IsObjNullOrEmpty(row.Field<string>(1))) paths.Add(URL);
                    }
                    else paths.Add(URL);
                }


            }
            catch (Exception ex)
            {
                Global.Common.LogError("AddTaggedURLs2 Error", ex);
            }
        }

        /// <summary>
        /// Whether a shortcut targets explorer.exe, as folder and relative-path shortcuts do,
        /// whatever the case or drive of the stored path.
        /// </summary>
        internal static bool TargetsExplorer(string sTarget) =>
            string.Equals(System.IO.Path.GetFileName(sTarget), "explorer.exe", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Adds mail entry IDs from the sEnv database for the given tags, then calls AddTaggedURLs2
        /// with the same tags and mode. One call therefore fills paths with both mails and network
        /// URLs, without checking for entries already present.
        /// </summary>
        private void AddTaggedMails2(ref List<string> paths, string[] sTags, MailTag mTag = MailTag.Tag)
        {
            try
            {
                // ****************************** Get mails *********************
                string sSQL = "";
                if (mTag == MailTag.Tag)
                {
                    string orList = "";
                    // The placeholders are built the same way as in AddTaggedURLs2. A null or
                    // empty sTags in Tag mode throws here, so neither mails nor URLs are added.
                    for (int i = 0; i < sTags.Length; i++)
                        orList += "MailTags.Tag = @p" + i + " or ";
                    orList = orList.Substring(0, orList.Length - 4);
                    sSQL = "Select Distinct OutlookEntryID from Mail Inner Join MailTags On Mail.MailID = MailTags.MailID where " + orList + ";";
                }
                if (mTag == MailTag.AnyTag) sSQL = "Select Distinct OutlookEntryID from Mail Inner Join MailTags On Mail.MailID = MailTags.MailID;"; // Get any tagged mail
                // The untagged-mail filter works as in AddTaggedURLs2: the left join yields a null
                // Tag for mails with no tags.
                if (mTag == MailTag.NoTag) sSQL = "Select Distinct OutlookEntryID, Tag from Mail Left Outer  Join MailTags On Mail.MailID = MailTags.MailID;"; // Get untagged mails
                string sErr = "";
                DataTable dt = Global.Common.GetFromDB(Global.Common.sEnv, sSQL, ref sErr, mTag == MailTag.Tag ? sTags : null);
                if (sErr != "") throw new ArgumentException("Exception in AddTaggedMails getting mails - " + sErr);
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        string entryID = row.Field<string>(0);
                        if (mTag == MailTag.NoTag)
                        {
                            if (Global.Common.IsObjNullOrEmpty(row.Field<string>(1))) paths.Add(entryID);
                        }
                        else paths.Add(entryID);
                    }
                }

                // This call sits inside the try, so a failed mail query or database error also
                // skips the URL lookup.
                AddTaggedURLs2(ref paths, sTags, mTag);
            }
            catch (Exception ex)
            {
                Global.Common.LogError("AddTaggedMails2 Error", ex);
            }
        }

        /// <summary>
        /// Counts files under the facet folder in a way chosen by the ShortcutMode setting. It
        /// returns 0 for a missing folder, an unknown mode or any error, so a 0 does not tell these
        /// cases apart.
        /// </summary>
        private int GetTaggedFilePathsCount()
        {
            try
            {
                string TaggedFilesFolder = Global.Common.GetFacetFolder();
                if (Directory.Exists(TaggedFilesFolder))
                {
                    // If reading or converting the setting throws, the catch logs it and returns
                    // 0.
                    switch (Global.Common.AppNameKey.GetValue("ShortcutMode").ToString())
                    {

                        case "rbDriveLetter":
                        case "rbMappedDrive":
                        case "rbRelativePath":
                            var paths = new List<string>();


                            // In the shortcut modes the count is the number of entries
                            // ShowAllFilesUnder puts into the list.
                            ShowAllFilesUnder(TaggedFilesFolder, 1, ref paths);
                            return paths.Count();
                        case "rbMove":
                        case "rbCopy":
                            // In the move and copy modes, every file in the facet folder and all
                            // its subfolders is counted.
                            IEnumerable<string> files = System.IO.Directory.EnumerateFiles(TaggedFilesFolder, "*.*", SearchOption.AllDirectories);
                            return files.Count();
                    }

                    // Any other ShortcutMode value counts as zero files.
                    return 0;
                }
                // A missing facet folder is reported to the user before returning 0.
                MessageBox.Show("Tag folder " + TaggedFilesFolder + " does not exist. Choose a different tag folder");
                return 0;
            }
            catch (Exception ex)
            {
                Global.Common.LogError("GetTaggedFilePathsCount Error", ex);
                return 0;
            }
        }



    }
}
