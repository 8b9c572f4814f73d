/*
 * Helpers for a Windows Forms program that export Outlook folder trees to .msg files, extract
 * chosen entries from zip archives, build legal and unique file names, test whether files look
 * like text, and open a file, folder or mail item that a user clicks in a grid. Settings are read
 * through GetConfig with sEnv or sEnvNetwork, and several methods catch exceptions and pass them
 * to LogError instead of throwing. ProcessFolder recurses through subfolders and uses
 * MakeLegalFileName to turn mail subjects into file names. ExtractZipFile checks each output path
 * with IsPathInsideFolder before writing. ShowFileFolder tries GetExecutableFile first and falls
 * back to opening the file by its shell association. The rest are small predicates on shared
 * static state (sEnv, LicenseCode, AppNameKey) and string utilities.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using Microsoft.Win32;
using Microsoft.Office.Interop;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using log4net;
using System.Security.Cryptography;
using System.IO;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using VistaDB.Provider;
using ICSharpCode.SharpZipLib.Core;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Data;
using System.Runtime;


namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Saves each mail item in an Outlook folder as a .msg file under strPath, then recurses so
        /// that each subfolder becomes a subdirectory. The exclusion test returns before any
        /// recursion, so an excluded folder skips its whole subtree. Each call has its own try, so
        /// an exception stops only the rest of that folder; it is logged, and the parent's loop
        /// goes on with the next sibling.
        /// </summary>
        private static void ProcessFolder(Outlook.MAPIFolder StartFolder, string strPath)
        {
            try
            {
                if (Boolean.Parse(GetConfig(sEnv, "chkMailExcludeRegex")))
                    if (RegexMatch(StartFolder.Name, GetConfig(sEnv, "txtMailExcludeRegex"), RegexOptions.IgnoreCase))
                        return;
                Directory.CreateDirectory(strPath);
                // Outlook collections are 1-based, so the loop runs from 1 through Count
                // inclusive.
                for (int MailItem = 1; MailItem <= StartFolder.Items.Count; MailItem++)
                {
                    if (StartFolder.Name == "Inbox")
                    {
                        Console.WriteLine(MailItem + " " + StartFolder.Items[MailItem].Subject);

                    }
                    // With a debugger attached, this breaks on any item whose subject contains
                    // "Special" (case-sensitive), so a single message can be stepped through.
                    if (Debugger.IsAttached && (StartFolder.Items[MailItem].Subject ?? "").IndexOf("Special") != -1)
                        Debugger.Break();
                    if (StartFolder.Items[MailItem] is Outlook.MailItem)
                    {
                        Outlook.MailItem Temp = (Outlook.MailItem)StartFolder.Items[MailItem];
                        // The subject's length budget is 250 minus the folder path length. For
                        // example, a 60-character path leaves MaxLen 190 for the subject, before
                        // ".msg" or any suffix is added.
                        string sMsg = MakeLegalFileName(Temp.Subject ?? "", 250 - strPath.Length);
                        String emailFilepath = strPath + "\\" + sMsg + ".msg";
                        // When a name is already taken, for example by two mails with the same
                        // subject, the 1-based item index is appended: "Hello.msg" and then
                        // "Hello_7.msg". Indexes are unique within one folder pass.
                        if (File.Exists(emailFilepath)) emailFilepath = strPath + "\\" + sMsg + "_" + MailItem + ".msg";
                        Temp.SaveAs(emailFilepath);
                        // Setting the file's write time to the mail's last modification time lets
                        // exported files sort by mail date, not by export time.
                        File.SetLastWriteTime(emailFilepath, Temp.LastModificationTime);
                    }
                }
                for (int FolderCounter = 1; FolderCounter <= StartFolder.Folders.Count; FolderCounter++)
                {
                    Outlook.MAPIFolder temp = (Outlook.MAPIFolder)StartFolder.Folders[FolderCounter];
                    //get folder name.
                    String FolderName = strPath + "\\" + temp.Name;
                    ProcessFolder(temp, FolderName);
                }
            }
            catch (System.Exception e)
            {
                // The error is logged under the tag "ExtractFolder".
                LogError("ExtractFolder", e, "", "Error", false);
            }

        }
        /// <summary>
        /// Extracts only chosen file entries of a zip into outFolder. An entry is chosen when its
        /// name matches the sTextExts regex, or when it is a .msg, .zip or .pst entry and the
        /// matching unpack setting is "True". Directory entries are skipped. An entry whose
        /// resolved path falls outside outFolder is skipped without logging. An exception ends the
        /// rest of the extraction and is logged. The finally block closes the archive whenever it
        /// was opened.
        /// </summary>
        public static void ExtractZipFile(string archiveFilenameIn, string outFolder, string password = "", string sTextExts = "")
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                if (!String.IsNullOrEmpty(password))
                {
                    zf.Password = password;          // AES encrypted entries are handled automatically
                }
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    String entryFileName = zipEntry.Name;
                    string sExt = Path.GetExtension(zipEntry.Name).ToLowerInvariant();
                    // Only the last three characters of the lowercased extension are kept, so
                    // ".MSG" becomes "msg" and ".xzip" becomes "zip". A two-character extension
                    // such as ".gz" stays ".gz" and matches none of the three tests below.
                    if (sExt.Length >= 3) sExt = sExt.Substring(sExt.Length - 3);
                    Boolean bUnpack = false;
                    if (RegexMatch(zipEntry.Name, sTextExts, RegexOptions.IgnoreCase)) bUnpack = true;

                    // The setting is compared with the exact string "True", so "true" or "1" does
                    // not enable it.
                    if (GetConfig(sEnv, "chkUnpackMsg") == "True" && sExt == "msg")
                        bUnpack = true;

                    if (GetConfig(sEnv, "chkUnpackZip") == "True" && sExt == "zip")
                        bUnpack = true;

                    if (GetConfig(sEnv, "chkUnpackPst") == "True" && sExt == "pst")
                        bUnpack = true;

                    if (bUnpack)
                    {


                        byte[] buffer = new byte[4096];     // 4K is optimum

                        // Path.Combine returns the entry name alone when the name is rooted, and
                        // ".." segments can climb above outFolder. The check below rejects both
                        // cases before anything is written.
                        String fullZipToPath = Path.Combine(outFolder, entryFileName);
                        if (!IsPathInsideFolder(fullZipToPath, outFolder))
                        {
                            continue;
                        }
                        Stream zipStream = zf.GetInputStream(zipEntry);
                        string directoryName = Path.GetDirectoryName(fullZipToPath);
                        // Creates the intermediate folders for nested entries such as
                        // "sub\\a.txt". File.Create below overwrites any existing file with the
                        // same name.
                        if (directoryName.Length > 0) Directory.CreateDirectory(directoryName);
                        using (FileStream streamWriter = File.Create(fullZipToPath))
                        {
                            StreamUtils.Copy(zipStream, streamWriter, buffer);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                LogError("ExtractZipFile", e, "", "Error", false);
            }
            finally
            {
                if (zf != null)
                {
                    // IsStreamOwner makes Close also close the FileStream opened above. That
                    // stream has no using block of its own, so this line is what releases it.
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }

        /// <summary>
        /// Both paths are resolved to absolute form, and an empty folder means the current
        /// directory. A separator is appended to the base so that "C:\\out" does not accept
        /// "C:\\output\\a.txt". The prefix test ignores case, as Windows paths do. A path equal to
        /// the folder itself lacks the trailing separator and returns false.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            string baseFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uses .NET balancing groups: Open pushes on each inner '(' and Close-Open pops on ')',
        /// and (?(Open)(?!)) fails any match that still has unclosed inner opens. The outer closing
        /// ')' is not part of the pattern, and Substring(1) drops the leading '('. For example, "x
        /// (a(b)c) y" matches "(a(b)c" and adds ("a(b)c", "a(b)c"). L must already be a list.
        /// </summary>
        public static void ExtractBetweenParentheses(ref List<Tuple<string, string>> L, string sIn)
        {
            Regex regex1 = new Regex(@"\([^()]*(((?<Open>\()[^()]*)+((?<Close-Open>\))[^()]*)+)*(?(Open)(?!))");
            MatchCollection results = regex1.Matches(sIn);
            foreach (Match mat in results)
            {
                (L).Add(new Tuple<string, string>(mat.Value.Substring(1), mat.Value.Substring(1)));
            }

        }


        /// <summary>
        /// Returns the text between the first occurrence of start and the last occurrence of end. A
        /// missing start means index 0, and a missing end means the end of text. Example: text
        /// "a[b]c]d", start "[", end "]" gives start_index 2 and end_index 5, which returns "b]c".
        /// If the last end occurs before the end of the first start, length is negative and
        /// Substring throws ArgumentOutOfRangeException to the caller.
        /// </summary>
        public static string ExtractBetween(string text, string start, string end)
        {

            var start_index = text.IndexOf(start);
            start_index = start_index == -1 ? 0 : start_index + start.Length;
            var end_index = text.LastIndexOf(end);
            // if end not found, grab all remaining text
            if (end_index == -1)
            {
                end_index = text.Length; // custom
            }
            var length = end_index - start_index;
            return text.Substring(start_index, length);
        }




        /// <summary>
        /// Passes the file name and its directory separately to FindExecutable, with a
        /// 260-character buffer for the result. Return values 2 and 3 are logged and yield "", 31
        /// yields "" without logging, 32 or more yields the path in the buffer, and any other value
        /// yields "". Callers treat "" as "no program found".
        /// </summary>
        public static string GetExecutableFile(string filePath)
        {
            StringBuilder buffer = new StringBuilder(260);
            int retVal = FindExecutable(Path.GetFileName(filePath), Path.GetDirectoryName(filePath), buffer);
            if (retVal == 2 || retVal == 3)
            {
                Exception se = new Exception();
                LogError("Executable file  not found.", se, filePath, "Error", true);
                return "";
            }
            else
            if (retVal == 31)
            {
                return "";
            }
            else
            if (retVal >= 32)
                return buffer.ToString();
            else
                return "";

        }

        /// <summary>
        /// Decodes up to scanLength characters (4096 by default) as UTF-8 and rejects the file if
        /// any control character other than tab, CR or LF appears; a NUL typical of binary files,
        /// for example, gives false. An empty file reads 0 characters and returns true. Bytes that
        /// are not valid UTF-8 decode to the replacement character, which is not a control
        /// character, so they do not cause rejection. A missing or locked file is logged and
        /// returns false.
        /// </summary>
        public static bool IsValidTextFile(string path, int scanLength = 4096)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // stream.Length counts bytes. UTF-8 never yields more characters than bytes,
                    // so this cap never cuts off characters that the file could supply.
                    var bufferLength = (int)Math.Min(scanLength, stream.Length);
                    var buffer = new char[bufferLength];

                    int readCount = reader.ReadBlock(buffer, 0, bufferLength);
                    reader.Close();
                    for (int i = 0; i < readCount; i++)
                    {
                        var c = buffer[i];
                        if (Char.IsControl(c))
                        {
                            if (c != '\t' && c != '\r' && c != '\n') return false;
                        }
                    }
                    return true;
                }
            }
            catch (System.Exception e)
            {
                LogError("IsValidTextFile", e);
                return false;
            }
        }

        /// <summary>
        /// The network environment's setting wins. The local sEnv setting is used only when the
        /// network value is the empty string.
        /// </summary>
        public static string GetFacetFolder()
        {
            string sFacetFolder = GetConfig(sEnvNetwork, "txtFacetFolder");
            if (sFacetFolder != "") return sFacetFolder;
            return GetConfig(sEnv, "txtFacetFolder");
        }
        /// <summary>
        /// Always sets ToleranceValue under AppNameKey to "Tolerance4". Each of the subkeys
        /// Tolerance1 to Tolerance4 is created with its default values only when it is missing, so
        /// values in existing subkeys are left as they are. All values are stored as strings, and
        /// the keyword ranges grow with the level: Tolerance1 uses 2 to 5 keywords and Tolerance4
        /// uses 4 to 10.
        /// </summary>
        public static void SetRegistryToleranceLevels()
        {

            RegistryKey basekey = Registry.CurrentUser.OpenSubKey("Software", true);
            var SubKey = basekey.CreateSubKey("FindAlike");

            AppNameKey.SetValue("ToleranceValue", "Tolerance4");

            RegistryKey tolkey = AppNameKey.OpenSubKey("Tolerance4");
            if (tolkey == null)
            {
                var tKey = AppNameKey.CreateSubKey("Tolerance4");
                tKey.SetValue("KeywordsPercent", "1.5");
                tKey.SetValue("MinKeywords", "4");
                tKey.SetValue("MaxKeywords", "10");
                tKey.SetValue("Mismatches", "0");
                tKey.SetValue("UseFirst", "True");
                tKey.Close();
            }
            // The null-conditional closes the key only when it was found, because the create
            // branch already closed its own handle.
            tolkey?.Close();
            tolkey = AppNameKey.OpenSubKey("Tolerance3");
            if (tolkey == null)
            {
                var tKey = AppNameKey.CreateSubKey("Tolerance3");
                tKey.SetValue("KeywordsPercent", "1.5");
                tKey.SetValue("MinKeywords", "3");
                tKey.SetValue("MaxKeywords", "8");
                tKey.SetValue("Mismatches", "0");
                tKey.SetValue("UseFirst", "True");
                tKey.Close();
            }
            tolkey?.Close();
            tolkey = AppNameKey.OpenSubKey("Tolerance2");
            if (tolkey == null)
            {
                var tKey = AppNameKey.CreateSubKey("Tolerance2");
                tKey.SetValue("KeywordsPercent", "1.5");
                tKey.SetValue("MinKeywords", "3");
                tKey.SetValue("MaxKeywords", "7");
                tKey.SetValue("Mismatches", "1");
                tKey.SetValue("UseFirst", "False");
                tKey.Close();
            }
            tolkey?.Close();
            tolkey = AppNameKey.OpenSubKey("Tolerance1");
            if (tolkey == null)
            {
                var tKey = AppNameKey.CreateSubKey("Tolerance1");
                tKey.SetValue("KeywordsPercent", "1.0");
                tKey.SetValue("MinKeywords", "2");
                tKey.SetValue("MaxKeywords", "5");
                tKey.SetValue("Mismatches", "1");
                tKey.SetValue("UseFirst", "False");
                tKey.Close();
            }
            tolkey?.Close();
        }

        /// <summary>
        /// With no FormName, a form matches when its caption contains FormText (case-sensitive).
        /// With a FormName, only an exact Name match counts and FormText is ignored. Visibility is
        /// not checked; any form in Application.OpenForms counts.
        /// </summary>
        public static Boolean IsFormLoadedAlready(string FormText, string FormName = "")
        {
            foreach (Form frm in Application.OpenForms)
            {

                // if form already loaded and visible - return
                if (FormName == "")
                {
                    if (frm.Text.IndexOf(FormText) >= 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (frm.Name == FormName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }



        public static string MakeLegalFileName(string sIn, int MaxLen = 5000)
        {
            //We need to save each message file in a name matching the subject. The subject could
            //contain characters that are not legal as part of a file name and must be removed (messages
            //containing records like subject, Re: and to be used as a file name would raise an exception,
            //for example
            // Get a list of invalid characters
            char[] invalids = System.IO.Path.GetInvalidFileNameChars();
            // Replace each invalid character with an underscore
            foreach (char invalid in invalids)
            {
                // Replaces each character from Path.GetInvalidFileNameChars, for example ':' and
                // '?', with '_'.
                sIn = sIn.Replace(invalid, '_');
            }
            // Because the test is >=, a result is at most MaxLen characters long. Example with
            // MaxLen 8: "Re: Meeting?" becomes "Re_ Meeting_" (12 characters), vowel removal gives
            // "R_ Mtng_" (8 characters, still >= 8), so a warning is logged and the string is cut
            // to 8 characters, which is unchanged.
            if (sIn.Length >= MaxLen)
            {
                var pattern = @"[aeiou]";
                // Removes a, e, i, o and u in either case, before resorting to truncation.
                if (sIn.Length >= MaxLen) sIn = Regex.Replace(sIn, pattern, "", RegexOptions.IgnoreCase);
                if (sIn.Length >= MaxLen)
                {
                    Exception e = new Exception();
                    LogError("MakeLegalFileName", e, "String length " + sIn + " still exceeds " + MaxLen.ToString() + " after vowel removal. Truncating", "Warning", false);
                    sIn = sIn.Substring(0, MaxLen);
                }
            }
            return sIn;

        }




        public static string NullToEmpty(string sIn)
        {
            if (String.IsNullOrEmpty(sIn)) return "";
            else return sIn;
        }

        public static Boolean IsCaptionableVideo(string sExt)
        {
            // Accepts either an extension that starts with '.' or a full path. For example,
            // "C:\\v\\Clip.MP4" becomes ".mp4" and returns true. An empty string makes Substring
            // throw.
            if (sExt.Substring(0, 1) != ".") sExt = Path.GetExtension(sExt);
            sExt = sExt.ToLower();
            switch (sExt)
            {
                case ".mov":
                case ".mp4":
                case ".3gp":
                    return true;
            }
            return false;
        }
        public static Boolean IsTextFile(string sFile)
        {
            // Matches the whole file name against the shared sTextFileRegex, ignoring case.
            if (RegexMatch(sFile, sTextFileRegex, RegexOptions.IgnoreCase))
                return true;
            return false;
        }

        public static bool IsObjNullOrEmpty(object Data)
        {
            if (Data == null)
            {
                return true;
            }
            else
            {
                // An object whose ToString is empty also counts as empty; DBNull.Value is one such
                // case.
                if (String.IsNullOrEmpty(Data.ToString())) return true;
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// IsNetworkMaster and IsNetworkClient both need LicenseCode above 2 and differ only in
        /// whether sEnv equals sEnvNetwork, so at most one of them is true. Both are false when
        /// LicenseCode is 2 or less.
        /// </summary>
        public static Boolean IsNetworkMaster()
        {
            // NETWORK Database with network connections
            if (sEnv == sEnvNetwork && LicenseCode > 2) return true;
            return false;
        }
        public static Boolean IsVistaConnection(string sConnection)
        {
            // An empty connection string counts as VistaDB. Otherwise any case-sensitive ".vdb"
            // substring qualifies.
            if (sConnection.IndexOf(".vdb") != -1 || sConnection == "") return true;
            return false;
        }
        public static Boolean IsNetworkClient()
        {
            // NETWORK Client with local SQL connections and network database connection
            if (sEnv != sEnvNetwork && LicenseCode > 2) return true;
            return false;
        }


        public static Boolean IsFileID(string sID)
        {   // This table implies local or browser typically
            // Only the first two characters are tested, so the unanchored pattern still has to
            // cover them completely: "C:\\x" gives "C:" and returns true, "\\\\srv\\share" returns
            // true, and "ab12" returns false. An ID shorter than two characters makes Substring
            // throw.
            if (RegexMatch(sID.Substring(0, 2), @"[A-Z]:|[a-z]:|\\\\", RegexOptions.IgnoreCase))
                return true;
            return false;
        }

        public static void SetDBType()
        {
            // Needs the LocalConnection value to exist under AppNameKey. dbLogin is appended
            // directly to it to form the connection string.
            VistaDBConnection connection = new VistaDBConnection(AppNameKey.GetValue("LocalConnection").ToString() + dbLogin);
            // Sets the shared flag bDADatabase to true when the Files table has no AutoSummary
            // column, and to false otherwise.
            if (!FieldExists(connection, "Files", "AutoSummary"))
            {
                bDADatabase = true;
            }
            else
            {
                bDADatabase = false;
            }

        }

        /// <summary>
        /// Writes a header with the local time and date, then the message, then a separator line.
        /// The caller owns the writer and must flush or close it.
        /// </summary>
        public static void Log(string logMessage, TextWriter w)
        {
            w.Write("\r\nLog Entry : ");
            w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                DateTime.Now.ToLongDateString());
            w.WriteLine("  :");
            w.WriteLine("  :{0}", logMessage);
            w.WriteLine("-------------------------------");
        }
        /// <summary>
        /// Appends sEnd unless sIn already ends with it: ("C:\\dir", "\\") gives "C:\\dir\\", and
        /// "C:\\dir\\" is returned unchanged. sIn must be empty or at least as long as sEnd, or the
        /// Substring call throws.
        /// </summary>
        public static string MakeStringEndWith(string sIn, string sEnd)
        {
            int EndLen = sEnd.Length;
            if (EndLen == 0) return sIn;
            if (sIn.Length == 0) return sEnd;
            if (sIn.Substring(sIn.Length - EndLen, EndLen) != sEnd)
            {
                sIn = sIn + sEnd;
            }
            return sIn;
        }
        /// <summary>
        /// Handles a click on a grid cell. Header rows and columns other than FileCol and FolderCol
        /// are ignored. A non-empty Outlook entry ID marks a mail row: a folder click starts
        /// Outlook with /select on that folder, and a file click displays the mail. For other rows,
        /// a folder click opens the folder through the shell, and a file click opens the file
        /// either with the program from GetExecutableFile or by association. Any exception resets
        /// the cursor and is logged.
        /// </summary>
        public static void ShowFileFolder(DataGridView dg, DataGridViewCellEventArgs e, int FileCol, int FolderCol, int OutlookEntryIDCol, int ExtCol)
        {

            if (e.RowIndex < 0) return;
            if (e.ColumnIndex != FileCol && e.ColumnIndex != FolderCol) return;

            // The return paths and the catch block below set the cursor back to Default.
            Cursor.Current = Cursors.WaitCursor;


            try
            {
                string sEntryID = (string)dg[OutlookEntryIDCol, e.RowIndex].Value;
                string sFile = (string)dg[FileCol, e.RowIndex].Value;
                string sFolder = (string)dg[FolderCol, e.RowIndex].Value;

                if (e.ColumnIndex == FolderCol)
                {
                    if (sEntryID != "")
                    {
                        // Reads Outlook's install folder from the App Paths entry in HKLM. The
                        // program is then started from that folder.
                        string sPath = Registry.LocalMachine.OpenSubKey(
                            @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE").GetValue("Path").ToString();

                        if (sPath == "")
                        {
                            Exception Err = new Exception("Could not locate Outlook.exe.");
                            LogError("dg_CellClick Error", Err);
                            Cursor.Current = Cursors.Default;
                            return;
                        }
                        var start = new System.Diagnostics.ProcessStartInfo();
                        start.Verb = "Open";
                        start.FileName = sPath + "\\Outlook.exe";
                        var sParentFolder = sFolder.Substring(0, sFolder.LastIndexOf(@"\"));
                        var sFolderName = sFolder.Substring(sFolder.LastIndexOf(@"\") + 1);
                        var sOutlookPath = sFolder.Replace("/", "%2F");
                        start.Arguments = "/select \"outlook:\\\\" + sOutlookPath;

                        // Without shell execution, FileName must be a real executable path, which
                        // is why the full path to Outlook.exe is built.
                        start.UseShellExecute = false;
                        var process = Process.Start(start);
                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    else
                        System.Diagnostics.Process.Start(sFolder);
                }

                if (e.ColumnIndex == FileCol)
                {
                    if (sEntryID != "")
                    {
                        Outlook.Application Outlook = new Outlook.Application();
                        Outlook.NameSpace NameSpace = Outlook.GetNamespace("MAPI");
                        // Looks up the store of the folder named in the row. Passing its StoreID
                        // to GetItemFromID limits the search for the entry ID to that store.
                        object StoreID = GetFolder(Outlook, sFolder).StoreID;

                        try
                        {
                            object dmail = NameSpace.GetItemFromID(sEntryID, StoreID);
                            if (dmail is Outlook.MailItem)
                            {
                                Outlook._MailItem MailItem = (Outlook.MailItem)NameSpace.GetItemFromID(sEntryID, StoreID);
                                MailItem.Display();
                            }
                        }
                        catch (System.Exception e1)
                        {
                            LogError("Error accessing MailItem", e1, "EntryID " + sEntryID + " not found in " + sFolder, "Warning");
                        }

                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    else
                    {
                        // Start the file into its association for what kind of file it is.

                        string ff = sFolder + "\\" + sFile;
                        string sExt = (string)dg[ExtCol, e.RowIndex].Value;
                        // The extension column holds the extension without a dot, for example
                        // "msg". Such files open by association, with no existence check.
                        if (sExt.ToLower() == "msg")
                        {
                            System.Diagnostics.Process.Start(ff);

                        }
                        else
                        {
                            if (!File.Exists(ff))
                            {
                                MessageBox.Show("File " + ff + " not found. Folder or file may have been renamed or removed");
                                Cursor.Current = Cursors.Default;
                                return;
                            }
                            string Exe = GetExecutableFile(ff);
                            // When no program is found, a message is shown and the file is still
                            // started through its shell association.
                            if (Exe == "") {
                                MessageBox.Show("GetExecutableFile error - starting file by association");
                                System.Diagnostics.Process.Start(ff);
                            }
                            else
                            {
                                var start = new System.Diagnostics.ProcessStartInfo();
                                start.Verb = "Open";
                                // Both the program and the file path are quoted so that paths with
                                // spaces stay single arguments.
                                start.FileName =  "\"" + Exe + "\"";
                                start.Arguments = "\"" + ff + "\"";
                                start.UseShellExecute = false;
                                var process = Process.Start(start);
                            }
                        }

                        Cursor.Current = Cursors.Default;
                    }
                }
            }
            catch (System.Exception e1)
            {
                Cursor.Current = Cursors.Default;
                LogError("Error in ShowFileFolder ", e1);
            }

        }

        /// <summary>
        /// Searches the default MAPI session without a StoreID. Returns null when the item is not a
        /// MailItem or the lookup throws; only a thrown lookup is logged.
        /// </summary>
        public static Outlook.MailItem GetMailItemfromEntryID(string sEntryID)
        {
            Outlook.Application Outlook = new Outlook.Application();
            Outlook.NameSpace NameSpace = Outlook.GetNamespace("MAPI");
            try
            {
                object dmail = NameSpace.GetItemFromID(sEntryID);
                if (dmail is Outlook.MailItem)
                {
                    Outlook.MailItem MailItem = (Outlook.MailItem)NameSpace.GetItemFromID(sEntryID);
                    return MailItem;
                }
            }
            catch (System.Exception e)
            {
                LogError("Error accessing Outlook MailItem", e, "EntryID " + sEntryID + " not found");
            }
            return null;
        }

        public static string GetApplicationName()
        {
            // Keeps the text before the first '.', so "App.exe" gives "App" and "My.App.exe" gives
            // "My".
            return AppDomain.CurrentDomain.FriendlyName.Split('.')[0];
        }
        /// <summary>
        /// Builds a copy of sCaption by appending its characters in order, so surrogate pairs stay
        /// intact. A null sCaption throws inside the loop, which is logged, and null is returned.
        /// </summary>
        public static string UnicodeDisplay(string sCaption)
        {
            try
            {
                string sNew = "";
                foreach (char c in sCaption)
                {
                    sNew = sNew + c;
                }
                return sNew;
            }

            catch (System.Exception e)
            {
                LogError("UnicodeDisplay Error", e);
                return sCaption;
            }
        }

        /// <summary>
        /// Returns the first path that does not exist, inserting "(n)" before the extension. For
        /// example, if "C:\\d\\a.txt" exists it tries "a(1).txt", then "a(2).txt". A non-empty
        /// sExt, including its dot, first replaces the extension, so ("C:\\d\\a.txt", ".pdf")
        /// starts from "C:\\d\\a.pdf". A name without an extension gets "(n)" appended at the end.
        /// </summary>
        public static string getNextFileName(string fileName, string sExt = "")
        {
            //used to add a terminating (x) to filenames in a folder prior to the extension to make them unique.
            //Works off the file extender or supplied extention which can be set and reset if it changes to a new type
            //Otherwise it winds up acounting for existing x's in the middle of file names
            string extension = Path.GetExtension(fileName);

            if (sExt != "")
            {
                fileName = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileNameWithoutExtension(fileName) + sExt;
                extension = sExt;
            }

            // Get the base of the file and the extension
            string rawName = fileName;

            // If name with extension is not in use return it
            int i = 0;
            // Otherwise generate new names by appending (x) and checking if that is in use
            while (File.Exists(fileName))
            {
                if (i == 0)
                {
                    // The counter is pre-incremented inside the expression, so the first candidate
                    // uses (1).
                    fileName = extension == "" ? fileName + "(" + ++i + ")" : fileName.Replace(extension, "(" + ++i + ")" + extension);
                }
                else
                {
                    // Try another file name
                    fileName = fileName.Replace("(" + i + ")" + extension, "(" + ++i + ")" + extension);
                }
                // If there was no replacement stop
                if (fileName == rawName) break;
            }

            return fileName;
        }


        public static bool IsFileReadOnly(string FileName)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(FileName);
                // An exception, such as one from an invalid path, is logged and read as not
                // read-only.
                return fileInfo.IsReadOnly;
            }
            catch (System.Exception e)
            {
                LogError("IsFileReadOnly Error", e);
                return false;
            }
        }
        public static void ShowUserError(String sMsg,String sCaption = "")
        {
            // With no arguments array, the program is interactive and a message box is used.
            if (CallingArgs == null)
                MessageBox.Show(sMsg, sCaption);
            else
            if (CallingArgs.GetUpperBound(0) != -1 && IsWebApp())
            {
                LogMessageToFile("sErrFile "+ sErrFile+" contains "+sMsg);
                if (sErrFile != "")
                {
                    var Outfile = new StreamWriter(sErrFile, append: true);
                    Console.SetError(Outfile);
                    Console.Error.Write(sMsg);
                    Outfile.Close();
                }
                else
                    Console.Error.Write(sMsg);
                System.Environment.Exit(0);
            }
            else
                MessageBox.Show(sMsg, sCaption);
        }
    }
}
