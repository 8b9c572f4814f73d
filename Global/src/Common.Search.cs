/*
 * Search and tag helpers of the shared static Common class. DoSearch2 turns combo box text into
 * Windows Search SQL and records it in a recent-query list. ShowFiles, SaveFiles, RemoveFile and
 * the loaders keep that list in numbered registry slots FilePath0 to FilePath(NumFiles-1), newest
 * first, each holding a text and a date. SetQuery and FillKeywords build tag queries and the tag
 * list from settings under AppNameKey and from the database. GetDocVector and FirstWords reduce
 * text to word counts using the Stopwords table, ApplyRegexes rewrites text with the TextRegex
 * rules, and CreateDataset must fill those shared data sets before any of them run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VistaDB;
using VistaDB.Provider;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using Microsoft.Win32;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Normalizes the combo box text to the store chosen by the SearchStores setting and turns
        /// it into Windows Search SQL against the SYSTEMINDEX catalog. It returns only the part
        /// from FROM onward, storing that in AdvancedSearchQuery and the raw text in UserQuery. The
        /// text is also pushed onto the front of the recent-query list, which ShowFiles then
        /// redraws and saves. Any failure after the helper is obtained is logged and yields an
        /// empty string.
        /// </summary>
        static public string DoSearch2(ComboBox cbo, List<QueryItem> FileInfos, string ApplicationName, int NumFiles, SearchAPILib.CSearchManager cManager)
        {
            string Query = "";
            // Only an exactly empty text is rejected; text made only of whitespace passes on to
            // the query helper.
            if (cbo.Text == "")
            {
                MessageBox.Show("No advanced query specified");
                return "";
            }
            string Store = cbo.Text;
            // Each branch strips a prefix of the other store and adds its own if missing. For
            // example, with Emails, "store:file invoice" loses its first 11 characters, the length
            // of "store:file ", and becomes "invoice", then "store:mapi invoice". With All, a
            // leading prefix of either kind is removed.
            if (AppNameKey.GetValue("SearchStores").ToString() == "Emails")
            {
                if (Store.IndexOf("store:file ") == 0) Store = Store.Substring(11);
                if (Store.IndexOf("store:mapi") == -1) Store = "store:mapi " + Store;

            }
            else if (AppNameKey.GetValue("SearchStores").ToString() == "Files")
            {
                if (Store.IndexOf("store:mapi ") == 0) Store = Store.Substring(11);
                if (Store.IndexOf("store:file") == -1) Store = "store:file " + Store;

            }
            else if (AppNameKey.GetValue("SearchStores").ToString() == "All")
            {
                if (Store.IndexOf("store:mapi ") == 0) Store = Store.Substring(11);
                if (Store.IndexOf("store:file ") == 0) Store = Store.Substring(11);
            }

            // The normalized text is written back so the box, the duplicate check and the saved
            // list all see the same string.
            cbo.Text = Store;
            // cHelper is shared static state, replaced on every call.
            cHelper = cManager.GetCatalog("SYSTEMINDEX").GetQueryHelper();
            cHelper.QuerySelectColumns = "\"System.ItemNameDisplay\"";
            try
            {
                // The match compares trimmed text, so "foo " and "foo" count as the same entry,
                // and the existing entry keeps its place and date.
                bool bFound = false;
                if (FileInfos != null)
                {
                    for (int i = 0; i < FileInfos.Count; i++)
                    {
                        if (cbo.Text.Trim() == FileInfos[i].Item.Trim())
                        {
                            bFound = true;
                            break;
                        }
                    }
                }

                Query = (cHelper.GenerateSQLFromUserQuery(cbo.Text));
                // Cutting at the first "FROM" keeps the FROM clause and everything after it from
                // the generated SQL. If "FROM" is not found, IndexOf gives -1, Substring throws,
                // and the catch returns an empty string.
                int fromLoc = Query.IndexOf("FROM");
                string Query2 = Query.Substring(fromLoc);
                UserQuery = cbo.Text;
                AdvancedSearchQuery = Query2;
                // When the list is already full, the oldest entry (the last one) is dropped before
                // a new one is inserted at the front, which keeps the count at NumFiles at most.
                // This is skipped when the query is already in the list.
                if (!bFound && FileInfos.Count == NumFiles && FileInfos.Count != 0)
                {
                    RemoveFile(FileInfos[FileInfos.Count - 1].Item, cbo, FileInfos, ApplicationName, NumFiles);
                }

                if (!bFound)
                {
                    // The new entry gets the current time, which SaveFiles writes and LoadFiles2
                    // later sorts on.
                    FileInfos.Insert(0, new QueryItem(cbo.Text.Trim(), DateTime.Now));
                }
                bStop = false;
                // ShowFiles rebuilds the drop-down items and rewrites the registry slots from
                // FileInfos.
                ShowFiles(cbo, FileInfos, ApplicationName, NumFiles);
                return Query2;
            }

            catch (Exception ex7)
            {
                LogError("DoSearch2 Error", ex7);
                return "";
            }
        }

        /// <summary>
        /// Appends saved queries from slots FilePath0 up to FilePath(NumFiles-1) to FileInfos in
        /// slot order, which is the newest-first order SaveFiles wrote. The list is not cleared
        /// first and the combo box is not touched. Slots whose text is empty are skipped. A slot
        /// whose date fails DateTime.Parse throws, which ends the loop so later slots are not read,
        /// and the error is logged.
        /// </summary>
        static public void LoadFiles(string ApplicationName, ComboBox cbo, List<QueryItem> FileInfos, int NumFiles)
        {
            try
            {
                for (int i = 0; i < NumFiles; i++)
                {
                    string[] RetVals = new string[2];
                    object RetObj;
                    if (i == 0)
                        RetObj = RegistryTools.GetSetting(ApplicationName, "FilePath0", RetVals);
                    RetObj = RegistryTools.GetSetting(ApplicationName, "FilePath" + i.ToString(), RetVals);
                    // Element 0 of the stored value is the query text and element 1 its date.
                    string[] s = ToStringArray(RetObj);
                    string s1 = s[0];
                    if (s1 != "")
                    {
                        string[] formats = {"MM/dd/yyyy hh:mm:ss", "MM/dd/yyyy hh:mm:ss tt",
                                  "M/d/yyyy h:mm:ss tt", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss tt",
                                  "d/M/yyyy H:mm:ss tt", "d/M/yyyy H:mm:ss", "dd/MM/yyyy hh:mm:ss", "dd/MM/yyyy hh:mm:ss tt",
                                  "d/M/yyyy h:mm:ss tt", "d/M/yyyy h:mm:ss"};
                        // DateTime.Parse uses the current culture, the same culture SaveFiles used
                        // to write the date.
                        FileInfos.Add(new QueryItem(s1, DateTime.Parse(s[1])));
                    }
                }
            }
            catch (Exception ex17)
            {
                LogError("LoadFiles Error in License Form", ex17);

            }
        }
        /// <summary>
        /// Scans the same numbered slots and returns true at the first one whose stored text equals
        /// FileName exactly, case included, with no trimming.
        /// </summary>
        static public bool IsFileInRegistry(string FileName, string ApplicationName, int NumFiles)
        {
            string[] RetVals = new string[2];
            for (int i = 0; i < NumFiles; i++)
            {
                object RetObj = RegistryTools.GetSetting(ApplicationName, "FilePath" + i.ToString(), RetVals);
                string[] s = ToStringArray(RetObj);
                string s1 = s[0];
                if (s1 == FileName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds FileInfos from the slots of up to two registry applications, keeps the NumFiles
        /// most recent entries by date, then shows and saves them under ApplicationName3. Each
        /// query text is kept once, with the date from whichever source was read first. Slots are
        /// read in pairs: slot i of the first source, then slot i of the second. An empty
        /// ApplicationName2 reads the first source only.
        /// </summary>
        static public void LoadFiles2(string ApplicationName1, string ApplicationName2, string ApplicationName3, ComboBox cbo, List<QueryItem> FileInfos, int NumFiles)
        {
            Dictionary<string, DateTime> myDic = new Dictionary<string, DateTime>();
            // Clearing first means repeated calls do not pile up entries from earlier loads.
            FileInfos.Clear();
            for (int i = 0; i < NumFiles; i++)
            {
                string[] RetVals = new string[2];
                object RetObj1 = RegistryTools.GetSetting(ApplicationName1, "FilePath" + i.ToString(), RetVals);
                string[] s1 = ToStringArray(RetObj1);
                string s2 = s1[0];
                if (s2 != "")
                {
                    // The first source's dates are read with the current culture, the same as
                    // the second source below.
                    DateTime dt1 = DateTime.Parse(s1[1]);
                    // Dictionary.Add throws on a key already present; swallowing it keeps the
                    // first date seen for that text.
                    try
                    {
                        myDic.Add(s2, dt1);
                    }
                    catch
                    {
                    }
                }
                if (ApplicationName2 != "")
                {
                    object RetObj2 = RegistryTools.GetSetting(ApplicationName2, "FilePath" + i.ToString(), RetVals);
                    string[] sa2 = ToStringArray(RetObj2);
                    string s3 = sa2[0];
                    if (s3 != "")
                    {
                        DateTime dt2 = DateTime.Parse(sa2[1]);
                        try
                        {
                            // A text already taken from either source keeps its earlier date here
                            // too.
                            myDic.Add(s3, dt2);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Newest first. Example: entries dated 1, 2 and 3 days ago with NumFiles 2 keep the
            // 1-day and 2-day entries; the third is skipped by the j < NumFiles test.
            var myList = myDic.OrderByDescending(entry => entry.Value);
            int j = 0;
            foreach (var item in myList)
            {
                if (j < NumFiles)
                {
                    try
                    {
                        // The DateTime is used as it is.
                        FileInfos.Add(new QueryItem(item.Key.ToString(), item.Value));

                    }
                    catch
                    {
                        FileInfos.Add(new QueryItem(item.Key.ToString(), DateTime.Parse(item.Value.ToString(), new CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None)));
                    }
                }
                j++;
            }

            // ShowFiles redraws the combo box and writes the merged list into ApplicationName3's
            // slots.
            ShowFiles(cbo, FileInfos, ApplicationName3, NumFiles);

        }

        /// <summary>
        /// Mirrors FileInfos into the combo box items in list order, then persists the list, so
        /// every redraw also rewrites the registry. A null list empties the box and only clears the
        /// saved slots.
        /// </summary>
        static public void ShowFiles(ComboBox cbo, List<QueryItem> FileInfos, string ApplicationName, int NumFiles)
        {
            cbo.Items.Clear();
            if (FileInfos != null)
            {
                for (int i = 0; i < FileInfos.Count; i++)
                {
                    cbo.Items.Add(FileInfos[i].Item);
                }
            }
            SaveFiles(ApplicationName, FileInfos, NumFiles);
        }
        /// <summary>
        /// Deletes slots 0 to NumFiles-1 first so a shorter list leaves no stale higher slots. It
        /// then writes each entry to consecutive slots from 0 as a text and date pair. The date is
        /// written in the current culture's default format, which the loaders read back with
        /// DateTime.Parse.
        /// </summary>
        static public void SaveFiles(string ApplicationName, List<QueryItem> FileInfos, int NumFiles)
        {
            for (int i = 0; i < NumFiles; i++)
            {
                RegistryTools.DeleteSetting(ApplicationName, "FilePath" + i.ToString());
            }
            int j = 0;
            if (FileInfos != null)
            {
                foreach (QueryItem s2 in FileInfos)
                {
                    string[] SaveVals = new string[] { s2.Item, s2.ItemDate.ToString() };
                    RegistryTools.SaveSetting(ApplicationName, "FilePath" + j.ToString(), SaveVals);
                    j++;
                }
            }
        }

        static public void RemoveFile(string file_name, ComboBox cbo, List<QueryItem> FileInfos, string ApplicationName, int NumFiles)
        {
            RemoveFileInfo(file_name, FileInfos);
            ShowFiles(cbo, FileInfos, ApplicationName, NumFiles);
            SaveFiles(ApplicationName, FileInfos, NumFiles);
        }
        static public void RemoveFileInfo(string file_name, List<QueryItem> FileInfos)
        {
            // Walking backwards means RemoveAt never shifts an index still to be visited, so every
            // entry equal to file_name is removed, not just the first. The comparison is exact and
            // untrimmed.
            for (int i = FileInfos.Count - 1; i >= 0; i--)
            {
                if (FileInfos[i].Item == file_name) FileInfos.RemoveAt(i);
            }
        }
        /// <summary>
        /// Fills the tag list view from the ConceptNames table, filtered by the TagMode setting:
        /// all tags, those whose User column is System, or all others. Each row becomes an item
        /// with its name and a ClassCount subitem. Two fixed items, "!TS!" and "!AT!", are placed
        /// before the rows, with empty counts.
        /// </summary>
        static public void FillKeywords(ListView lvTags)
        {
            string sError = "";
            string myQuery = "";
            string TagMode = AppNameKey.GetValue("TagMode").ToString();
            switch (TagMode)
            {
                case "All":
                    myQuery = "SELECT ConceptNamesDisplay, FileCount as ClassCount FROM  ConceptNames  ORDER BY ConceptNamesDisplay";
                    break;
                case "System":
                    myQuery = "SELECT ConceptNamesDisplay, FileCount as ClassCount FROM  ConceptNames  Where [User] = 'System' ORDER BY ConceptNamesDisplay";
                    break;
                case "User":
                    myQuery = "SELECT ConceptNamesDisplay, FileCount as ClassCount FROM  ConceptNames  Where [User] <> 'System' ORDER BY ConceptNamesDisplay";
                    break;
            }

            DataTable dt = GetFromDB(sEnvNetwork + Common.dbLogin, myQuery, ref sError);
            // GetFromDB reports failure through sError rather than by throwing. A non-empty value
            // is logged with a fresh Exception, and the list is left as it was.
            if (sError != "")
            {
                Exception ex = new Exception();
                LogError("FillKeywords", ex, sError);
                return;
            }

            lvTags.Items.Clear();
            // An empty result only produces the prompt in the SetTags program; elsewhere the list
            // still gets the two fixed items, with no tags after them.
            if (dt.Rows.Count == 0 && CallingProgram == "SetTags" && IsSetTags())
            {
                MessageBox.Show(@" No user tags defined. Add user tags from Manage Tags menu item, Apply Tags options on Results screen or " +
                    " change Show Tags radio buttons on Tag tab of Configuration screen to 'All' or 'System' to hide " +
                    " this message.", "No user tags defined");
                return;
            }
            ListViewItem li = lvTags.Items.Add("!TS!");
            li.SubItems.Add("");
            li = lvTags.Items.Add("!AT!");
            li.SubItems.Add("");
            foreach (DataRow row in dt.Rows)
            {
                li = lvTags.Items.Add(row[0].ToString());
                li.SubItems.Add(row[1].ToString());
            }
        }

        /// <summary>
        /// Returns the hash as 32 uppercase hex characters, two per byte. Encoding.ASCII turns any
        /// character above 127 into '?', so inputs differing only in such characters give the same
        /// hash.
        /// </summary>
        static public string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds a search query from the checked tags. With the TagStore setting Metadata, each
        /// tag matches the Keywords property; otherwise it matches file names holding the tag in
        /// square brackets through the name:~ pattern. Math.Min folds every count of two or more
        /// into case 2, so one tag gives a single clause and several are joined by AND or OR
        /// according to radioAnd.
        /// </summary>
        static public string SetQuery(ListView lvTags, RadioButton radioAnd)
        {
            string Query = "";
            switch (Math.Min(lvTags.CheckedItems.Count, 2))
            {
                case 0:
                    MessageBox.Show("No tags Checked to create query from.");
                    return "";
                case 1:
                    ListViewItem li = lvTags.CheckedItems[0];
                    if (AppNameKey.GetValue("TagStore").ToString() == "Metadata")
                    {
                        Query = "Keywords: \"" + li.SubItems[0].Text + "\"";
                    }
                    else
                    {
                        Query = "name:~ \"*[*" + li.SubItems[0].Text + "*].*\"";
                    }
                    return Query;
                case 2:
                    string Preamble = "";
                    foreach (ListViewItem li2 in lvTags.CheckedItems)
                    {
                        string sJoiner = " OR  ";
                        if (radioAnd.Checked)
                        {
                            sJoiner = " AND ";
                        }
                        if (AppNameKey.GetValue("TagStore").ToString() == "Metadata")
                        {
                            Preamble = Preamble + " Keywords: \"" + li2.SubItems[0].Text + "\"" + sJoiner;
                        }
                        else
                        {
                            Preamble = Preamble + "name:~ \"*[*" + li2.SubItems[0].Text + "*].*\"" + sJoiner;
                        }
                    }
                    // Both joiners, " OR  " and " AND ", are exactly 5 characters, so this cuts
                    // the trailing one. Example: tags a and b with AND in Metadata mode build `
                    // Keywords: "a" AND  Keywords: "b" AND `, trimmed to ` Keywords: "a" AND
                    // Keywords: "b"`.
                    Preamble = Preamble.Substring(0, Preamble.Length - 5);
                    return Preamble;
            }
            return Query;
        }
        /// <summary>
        /// Any IEnumerable yields one string per element, null yields an empty array, and anything
        /// else yields a one-element array. A string is itself enumerable, so it comes back split
        /// into one-character strings. A null element makes ToString throw, and the result is then
        /// a single empty string.
        /// </summary>
        static public string[] ToStringArray(object arg)
        {
            // Deal with something that is already a vector
            var enumerable = arg as IEnumerable;
            string[] b;
            if (enumerable != null)
            {
                try
                {
                    return enumerable.Cast<object>().Select(x => x.ToString()).ToArray();
                }
                catch
                {
                    b = new string[] { "" };
                }
            }
            // Deal with nothing
            else if (arg == null)
            {
                return new string[0];
            }
            else b = new string[] { arg.ToString() };
            // Deal with one thing
            return b;
        }

        /// <summary>
        /// Cuts the path at its last separator; for example, "C:\a\b.txt" with '\' gives "C:\a".
        /// With no separator, or only one at index 0, the path is returned unchanged because h must
        /// be greater than 0.
        /// </summary>
        static public string GetLongFolderName(string sPath, char separator)
        {
            int h = sPath.LastIndexOf(separator);
            if (h > 0)
            {
                sPath = sPath.Substring(0, h);
            }
            return sPath;
        }
        /// <summary>
        /// Returns false as soon as a character below 128 appears, so an empty string gives true.
        /// </summary>
        public static bool AllUnicode(string sIn)
        {
            string sLocal = sIn;
            for (int i = 0; i < sLocal.Length; i++)
            {
                char c = sLocal[i];
                if (c < 128)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Looks for the help manual under the roaming application data folder and picks between
        /// two manual paths by IsSetTags. A missing file only shows a message. With a topic, the
        /// help viewer opens at that topic; without one, at its default page. Errors are logged,
        /// not thrown.
        /// </summary>
        static public void ShowHelpTopic(Form f, string sTopic)
        {
            try
            {
                string AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                if (IsSetTags()) AppFolder += "\\SetTags\\SetTags User Manual.chm";
                else AppFolder += @"\CaptionPro\Caption Pro User Manual.chm";
                if (!File.Exists(AppFolder))
                {
                    MessageBox.Show("Help file " + AppFolder + " not found");
                    return;
                }
                if (sTopic != "") Help.ShowHelp(f, "file://" + AppFolder, HelpNavigator.Topic, sTopic);
                else Help.ShowHelp(f, "file://" + AppFolder);
            }
            catch (Exception ex)
            {
                LogError("ShowHelpTopic Error", ex);
            }
        }
        /// <summary>
        /// The opposite test to AllUnicode: true at the first character of 128 or above, false for
        /// an empty string.
        /// </summary>
        public static bool AnyUnicode(string sIn)
        {
            string sLocal = sIn;
            for (int i = 0; i < sLocal.Length; i++)
            {
                char c = sLocal[i];
                if (c >= 128)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes repeated tags from a comma list while keeping the first occurrence and the
        /// original order. The check looks for ",tag," in the list with a leading comma added, so
        /// only whole tags match.
        /// </summary>
        static public string RemoveDupTags(string sTags)
        {
            string sNewTags = "";
            string[] tags = sTags.Split(',');
            foreach (string sTag in tags)
            {
                // Example: "a,b,a" builds "a,b," and returns "a,b". An empty input splits into one
                // empty tag, builds "," and returns "". Spaces are not trimmed, so "a, a" keeps
                // both tags.
                if (CountStringOccurrences("," + sNewTags, "," + sTag + ",") == 0)
                    sNewTags += sTag + ",";
            }
            return sNewTags.Substring(0, sNewTags.Length - 1);

        }
        /// <summary>
        /// True when the ProductName value under the Windows NT CurrentVersion key contains
        /// "Server" anywhere; an empty value counts as not a server.
        /// </summary>
        static public bool IsServerOS()
        {
            string s = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "ProductName", "").ToString();
            if (s.IndexOf("Server") == -1) return false;
            return true;
        }
        /// <summary>
        /// Only the presence of the WebApp value matters; any stored content, even "false" or 0,
        /// gives true.
        /// </summary>
        static public bool IsWebApp()
        {
            if (AppNameKey.GetValue("WebApp") == null) return false;
            return true;
        }


        /// <summary>
        /// Counts non-overlapping matches by jumping past each one; for example, "aaaa" with "aa"
        /// gives 2, not 3. IndexOf(string, int) compares using the current culture.
        /// </summary>
        static public int CountStringOccurrences(string text, string pattern)
        {
            int count = 0;
            int i = 0;
            while ((i = text.IndexOf(pattern, i)) != -1)
            {
                i += pattern.Length;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Turns text into counts of the words that survive filtering, sorted by count, highest
        /// first. FirstWords supplies up to MaxWords times the ReadRatio setting of raw tokens.
        /// Each token must be 2 to 254 characters, not numeric, and contain a Latin letter. After
        /// cleaning it must still have more than 2 characters and be absent from the Stopwords
        /// table. At most MaxWords kept words are counted. sProc gets the kept words joined by
        /// spaces, and WordListCount gets the raw token count.
        /// </summary>
        static public Dictionary<string, int> GetDocVector(string s, ref string sProc, ref int WordListCount)
        {
            Dictionary<string, int> d = new Dictionary<string, int>();
            List<string> WordList = new List<string>();
            double dRatio = 3;
            try
            {
                // A missing or unconvertible ReadRatio leaves the default of 3. For example,
                // MaxWords 100 with ratio 2.5 asks FirstWords for 250 words.
                object oRatio = AppNameKey.GetValue("ReadRatio");
                if (oRatio != null) dRatio = Convert.ToDouble(oRatio);
            }
            catch
            {
            }
            string s1 = FirstWords(s, Convert.ToInt32(Common.MaxWords * dRatio), ref WordList);
            sProc = "";
            int NumWords = 0;
            for (int i = 0; i <= WordList.Count - 1; i++)
            {
                int j = i;
                if (WordList[i].Length > 1 && WordList[i].Length < 255)
                {
                    if (NumWords == Common.MaxWords)
                    {
                        break;
                    }
                    if (!IsNumeric(WordList[i]))
                    {
                        string strRegex = @"[A-Za-z]";
                        Regex myRegex = new Regex(strRegex, RegexOptions.IgnoreCase);

                        Match m = myRegex.Match(WordList[i]);
                        if (m.Success)
                        {
                            string strClean;
                            // Cleaning keeps only ASCII letters, spaces and hyphens, so "don't"
                            // becomes "dont" and "x-ray2" becomes "x-ray".
                            strClean = Regex.Replace(WordList[i], @"[^a-zA-Z -]", "");
                            if (strClean.Length > 2)
                            {
                                // Rows.Find needs the primary key on Stopword that CreateDataset
                                // sets, so CreateDataset must have loaded the table first.
                                DataRow foundRow = Global.Common.Stopwords.Tables["Stopwords"].Rows.Find(strClean);
                                if (foundRow == null)
                                {
                                    NumWords = NumWords + 1;
                                    if (NumWords > Common.MaxWords)
                                    {
                                        break;
                                    }
                                    sProc = sProc + strClean + " ";
                                    if (!d.ContainsKey(strClean))
                                    {
                                        d.Add(strClean, 1);
                                    }
                                    else
                                    {
                                        d[strClean] = d[strClean] + 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Entries are re-added sorted by count, highest first. OrderByDescending is a stable
            // sort, so equal counts keep the order in which they were first seen.
            d = d.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
            WordListCount = WordList.Count;
            return d;
        }


        /// <summary>
        /// Returns 1 when there is no space. Otherwise it returns the number of pieces of the
        /// split array, e.g. "a b c" gives 3.
        /// </summary>
        static public int GetWordCount(string sIn)
        {
            // Null or empty input gives 0 before the space test. Consecutive spaces count as extra
            // pieces, so "a  b" gives 3.
            if (IsObjNullOrEmpty( sIn)) return 0;
            if (sIn.IndexOf(' ') == -1)
            {
                return 1;
            }
            string[] words = sIn.Split(' ');
            return words.Length;
        }

        /// <summary>
        /// Runs each enabled row of the TextRegex table over the text in table order,
        /// case-insensitively, then normalizes whitespace and punctuation. Rows with an empty Use
        /// value are skipped before Convert.ToBoolean can throw on them. A row whose pattern fails
        /// is logged, and the remaining rows still run.
        /// </summary>
        static public string ApplyRegexes(string s)
        {
            foreach (DataRow row in TextRegex.Tables["TextRegex"].Rows)
            {
                if (row["Use"].ToString() != "")
                {
                    if (Convert.ToBoolean(row["Use"]) == true && !IsObjNullOrEmpty( row["Find"]))
                    {
                        try
                        {
                            string rep = row["Replace"].ToString();
                            // Any \s in the replacement text becomes a space.
                            rep = rep.Replace(@"\s", " ");
                            s = System.Text.RegularExpressions.Regex.Replace(s, row["Find"].ToString(), rep, RegexOptions.IgnoreCase);
                        }
                        catch (Exception ex26)
                        {
                            LogError("Apply Regexes error", ex26);
                        }
                    }
                }
            }

            s = Regex.Replace(s, @"\t|\r|\n", " ");
            // Quotes become spaces, so the returned text contains no ' or " characters.
            s = Regex.Replace(s, @"'|""", " ");
            // The range "!" to "~" covers printable ASCII except the space, so every run of spaces
            // and non-ASCII characters collapses into a single space. Example: "café\t\tbar"
            // becomes "café  bar" after the tab step, then "caf bar" here.
            s = Regex.Replace(s, @"[^!-~]+", " ");

            return s;
        }

        /// <summary>
        /// Scans the input character by character and splits on single spaces, adding each
        /// lowercased word to WordList, which is appended to and never cleared. It stops once
        /// numberWords spaces have been seen or the last character is reached, adds the pending
        /// word, and returns the scanned text lowercased. Example: "A B C" with 2 words adds "a"
        /// and "b" at the spaces, then an empty pending word, and returns "a b ".
        /// </summary>
        static public string FirstWords(string input, int numberWords, ref List<string> WordList)
        {
            try
            {
                int n = numberWords;
                string sWord = "";
                // Only the Environment.NewLine sequence is replaced, so a lone line feed stays
                // inside a word.
                input = input.Replace(Environment.NewLine, " ");
                input = input.Replace("\t", " ");
                for (int i = 0; i <= input.Length - 1; i++)
                {
                    if (input[i] == ' ')
                    {
                        WordList.Add(sWord.ToLower());
                        sWord = "";
                        n -= 1;
                    }
                    else
                    {
                        sWord += input[i].ToString();
                    }
                    if (n == 0 || i == input.Length - 1)
                    {
                        WordList.Add(sWord.ToLower());
                        // Substring(0, i + 1) includes the character at i, so the returned text is
                        // all that was scanned. Empty input skips the loop and
                        // returns an empty string.
                        return input.Substring(0, i + 1).ToLower();
                    }
                }
            }
            catch (Exception ex14)
            {
                LogError("FirstWords Error", ex14);
            }
            return string.Empty;
        }

        /// <summary>
        /// NumberStyles.Any with the invariant culture accepts signs, thousands separators, decimal
        /// points, exponents and parentheses, so "1,000", "(5)" and "1e3" all count as numbers.
        /// </summary>
        static public bool IsNumeric(string MayBeANum)
        {
            if (string.IsNullOrEmpty(MayBeANum)) return false;
            return double.TryParse(Convert.ToString(MayBeANum, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _);
        }

        /// <summary>
        /// Loads the shared data sets. Stopwords, TextRegex, UserLog and the network Configuration
        /// rows come from the network connection. KeywordList, the local Configuration rows and
        /// SourceIndexes come from the local one. When sEnv differs from sEnvNetwork, the network
        /// KeywordList and shares may also be loaded. Each pair of branches does the same work
        /// through VistaDB or SQL Server adapters, chosen by bNetworkVista and bLocalVista. It
        /// returns true when loading failed or the network is unreachable, and false on success or
        /// when the work was already done.
        /// </summary>
        static public bool CreateDataset(string LocalConnection, string NetworkConnection)
        {
            if (bDataSetCreated) return false;
            // The flag is set before any loading, so a failed attempt is not retried; a later call
            // simply returns false.
            bDataSetCreated = true;
            string sql = "SELECT * FROM dbo.Stopwords";
            try
            {
                if (bNetworkVista)
                {
                    VistaDBDataAdapter da = new VistaDBDataAdapter(sql, NetworkConnection);
                    da.Fill(Stopwords, "Stopwords");
                }
                else
                {
                    SqlDataAdapter daSql = new SqlDataAdapter(sql, NetworkConnection);
                    // A failed SQL Server fill gets one retry, and only after
                    // QuickSQLConnectionTest confirms the network server answers; otherwise the
                    // user is told and true is returned.
                    try
                    {
                        daSql.Fill(Stopwords, "Stopwords");
                    }
                    catch
                    {
                        if (!QuickSQLConnectionTest(Common.NetworkConnection, 10000))
                        {
                            MessageBox.Show("Network database inaccessible. Change Network connection string to Local connection string from License screen to continue.");
                            return true;
                        }
                        else daSql.Fill(Stopwords, "Stopwords");
                    }
                }
            }
            catch (Exception ex23)
            {
                // Timeout and transport errors count as an unreachable network. A forcibly closed
                // connection is logged only when TestSQLConnection then fails; otherwise loading
                // continues with whatever Stopwords holds.
                if (ex23.Message.IndexOf("semaphore timeout") != -1 || ex23.Message.IndexOf("transport-level error") != -1)
                {
                    MessageBox.Show("Network database inaccessible. Change Network connection string to Local connection string from License screen to continue.");
                    return true;
                }
                if (ex23.Message.IndexOf("connection was forcibly closed by the remote host") == -1 || !TestSQLConnection(ref Common.NetworkConnection))
                {
                    LogError("CreateDataSet Error", ex23);
                }
            }
            try
            {
                // Reading Tables[0] throws when the Stopwords fill added no table, so the catch
                // returns true before anything else loads.
                int test = Stopwords.Tables[0].Rows.Count;
                // This key is what lets GetDocVector look words up with Rows.Find.
                Stopwords.Tables["Stopwords"].PrimaryKey = new DataColumn[] { Stopwords.Tables["Stopwords"].Columns["Stopword"] };
                sql = "SELECT * FROM dbo.KeywordList";
                if (bLocalVista)
                {
                    VistaDBDataAdapter da = new VistaDBDataAdapter(sql, LocalConnection);
                    da.Fill(KeywordList, "KeywordList");
                }
                else
                {
                    SqlDataAdapter daSql = new SqlDataAdapter(sql, LocalConnection);
                    daSql.Fill(KeywordList, "KeywordList");
                }
                KeywordList.Tables["KeywordList"].PrimaryKey = new DataColumn[] { KeywordList.Tables["KeywordList"].Columns["Keyword"] };
                if (sEnv != sEnvNetwork && IsObjNullOrEmpty(KeywordListNetwork.Tables["KeywordList"]))
                {
                    sql = "SELECT * FROM dbo.KeywordList";
                    if (bNetworkVista)
                    {
                        VistaDBDataAdapter da = new VistaDBDataAdapter(sql, NetworkConnection);
                        da.Fill(KeywordListNetwork, "KeywordList");
                    }
                    else
                    {
                        SqlDataAdapter daSql = new SqlDataAdapter(sql, NetworkConnection);
                        daSql.Fill(KeywordListNetwork, "KeywordList");
                    }
                    KeywordListNetwork.Tables["KeywordList"].PrimaryKey = new DataColumn[] { KeywordListNetwork.Tables["KeywordList"].Columns["Keyword"] };

                    NetworkMachineName = GetConfig(NetworkConnection, "MachineName", false);

                    if (bNetworkVista)
                    {
                        // VistaDB's SQL uses True for the boolean column, where SQL Server
                        // compares the bit column with 1.
                        string sql2 = "Select * from LocalShares where [Use] = True Order by LocalPath";
                        VistaDBDataAdapter da2 = new VistaDBDataAdapter(sql2, NetworkConnection);
                        da2.Fill(Shares);
                    }
                    else
                    {
                        string sql2 = "Select * from LocalShares where [Use] = 1 Order by LocalPath";
                        SqlDataAdapter da2 = new SqlDataAdapter(sql2, NetworkConnection);
                        da2.Fill(Shares);
                    }
                }

                sql = "SELECT * FROM dbo.TextRegex";
                if (bNetworkVista)
                {
                    // The command builder attached to this stored adapter supplies its insert,
                    // update and delete commands when Update is called. AddWithKey with FillSchema
                    // brings the table's schema and key in before the rows are filled.
                    adTextRegexVDB = new VistaDBDataAdapter(sql, NetworkConnection);
                    VistaDBCommandBuilder cbTextRegexVDB = new VistaDBCommandBuilder(adTextRegexVDB);
                    VistaDBCommand cmdInsertTRVDB = cbTextRegexVDB.GetInsertCommand();
                    VistaDBCommand cmdDeleteTRVDB = cbTextRegexVDB.GetDeleteCommand();
                    ((System.Data.Common.DataAdapter)adTextRegexVDB).MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    ((System.Data.Common.DataAdapter)adTextRegexVDB).FillSchema(TextRegex, SchemaType.Mapped);
                    ((System.Data.Common.DbDataAdapter)(adTextRegexVDB)).Fill(TextRegex, "TextRegex");
                    sql = "SELECT * FROM dbo.UserLog";
                    UserLogAdapterVDB = new VistaDBDataAdapter(sql, NetworkConnection);
                    VistaDBCommandBuilder cb = new VistaDBCommandBuilder(UserLogAdapterVDB);
                    VistaDBCommand cmdInsert = cb.GetInsertCommand();
                    ((System.Data.Common.DbDataAdapter)(UserLogAdapterVDB)).Fill(UserLog, "UserLog");
                    sql = "SELECT * FROM dbo.Configuration where Network = 1";

                    VistaDBDataAdapter daConfigurationN = new VistaDBDataAdapter(sql, NetworkConnection);
                    ((System.Data.Common.DbDataAdapter)(daConfigurationN)).Fill(ConfigurationNetwork, "Configuration");
                }
                else
                {
                    adTextRegex = new SqlDataAdapter(sql, NetworkConnection);
                    SqlCommandBuilder cbTextRegex = new SqlCommandBuilder(adTextRegex);
                    SqlCommand cmdInsertTR = cbTextRegex.GetInsertCommand();
                    SqlCommand cmdDeleteTR = cbTextRegex.GetDeleteCommand();
                    adTextRegex.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    adTextRegex.FillSchema(TextRegex, SchemaType.Mapped);
                    adTextRegex.Fill(TextRegex, "TextRegex");
                    sql = "SELECT * FROM dbo.UserLog";
                    UserLogAdapter = new SqlDataAdapter(sql, NetworkConnection);
                    SqlCommandBuilder cb = new SqlCommandBuilder(UserLogAdapter);
                    SqlCommand cmdInsert = cb.GetInsertCommand();
                    UserLogAdapter.Fill(UserLog, "UserLog");
                    sql = "SELECT * FROM dbo.Configuration where Network = 1";
                    SqlDataAdapter daConfigurationN = new SqlDataAdapter(sql, NetworkConnection);
                    daConfigurationN.Fill(ConfigurationNetwork, "Configuration");
                }

                TextRegex.Tables["TextRegex"].PrimaryKey = new DataColumn[] { TextRegex.Tables["TextRegex"].Columns["ID"] };

                if (bLocalVista)
                {
                    sql = "SELECT * FROM dbo.Configuration where Network = 0";


                    VistaDBDataAdapter daConfiguration = new VistaDBDataAdapter(sql, LocalConnection);
                    ((System.Data.Common.DbDataAdapter)(daConfiguration)).Fill(Configuration, "Configuration");
                    sql = "SELECT * FROM dbo.SourceIndexes";
                    adSourceIndexesVDB = new VistaDBDataAdapter(sql, LocalConnection);
                    VistaDBCommandBuilder cbSourceIndexesVDB = new VistaDBCommandBuilder(adSourceIndexesVDB);
                    VistaDBCommand cmdInsertSourceIndexesVDB = cbSourceIndexesVDB.GetInsertCommand();
                    VistaDBCommand cmdDeleteSourceIndexesVDB = cbSourceIndexesVDB.GetDeleteCommand();
                    ((System.Data.Common.DataAdapter)adSourceIndexesVDB).MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    ((System.Data.Common.DataAdapter)adSourceIndexesVDB).FillSchema(SourceIndexes, SchemaType.Mapped);
                    ((System.Data.Common.DbDataAdapter)(adSourceIndexesVDB)).Fill(SourceIndexes, "SourceIndexes");

                }
                else
                {
                    sql = "SELECT * FROM dbo.Configuration where Network = 0";


                    SqlDataAdapter daConfiguration = new SqlDataAdapter(sql, LocalConnection);
                    daConfiguration.Fill(Configuration, "Configuration");
                    sql = "SELECT * FROM dbo.SourceIndexes";
                    adSourceIndexes = new SqlDataAdapter(sql, LocalConnection);
                    SqlCommandBuilder cbSourceIndexes = new SqlCommandBuilder(adSourceIndexes);
                    SqlCommand cmdInsertSourceIndexes = cbSourceIndexes.GetInsertCommand();
                    SqlCommand cmdDeleteSourceIndexes = cbSourceIndexes.GetDeleteCommand();
                    adSourceIndexes.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    adSourceIndexes.FillSchema(SourceIndexes, SchemaType.Mapped);
                    adSourceIndexes.Fill(SourceIndexes, "SourceIndexes");
                }
                SourceIndexes.Tables["SourceIndexes"].PrimaryKey = new DataColumn[] { SourceIndexes.Tables["SourceIndexes"].Columns["ID"] };
                // Merge adds the network rows (Network = 1) to the local rows (Network = 0) in one
                // Configuration table. The key on name is set after the merge, so names must be
                // unique across both sets; a name present in both makes the assignment throw, and
                // the method returns true.
                Configuration.Merge(ConfigurationNetwork);


                Configuration.Tables["Configuration"].PrimaryKey = new DataColumn[] { Configuration.Tables["Configuration"].Columns["name"] };

                return false;
            }
            catch (Exception ex30)
            {
                LogError("Create Dataset Error", ex30);
                return true;
            }
        }

        /// <summary>
        /// Returns true only when the text matches one of the day-first formats exactly under the
        /// en-GB culture, such as "d/M/yyyy H:mm:ss". Any other text makes ParseExact throw, which
        /// gives false.
        /// </summary>
        static public bool IsLicenseDate(string strDate)
        {
            try
            {
                string[] formats = {"dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss tt",
                                  "d/M/yyyy H:mm:ss tt", "d/M/yyyy H:mm:ss", "dd/MM/yyyy hh:mm:ss",
                                  "dd/MM/yyyy hh:mm:ss tt", "d/M/yyyy h:mm:ss tt", "d/M/yyyy h:mm:ss"};
                CultureInfo provider = new CultureInfo("en-GB");
                var dt = DateTime.ParseExact(strDate, formats, provider, System.Globalization.DateTimeStyles.None);
                if (dt >= DateTime.MinValue && dt <= DateTime.MaxValue) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
