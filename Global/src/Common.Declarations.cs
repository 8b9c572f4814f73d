/*
 * Holds the program-wide shared state and a set of file and system helpers, all as static members
 * of one partial class. The public static fields are mutable and visible to every part of the
 * class: datasets and provider-specific database connections, registry keys, run counters and UI
 * flags. The registry keys are opened or created under the current user's Software key when the
 * type first loads. The helpers cover several jobs: restarting the running executable through a
 * generated batch file, and reading share permissions over WMI. They also extract plain text by
 * file extension, parse and number bracketed suffixes in file names, and show a folder dialog that
 * scrolls its preselected folder into view.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VistaDB.Provider;

namespace Global
{
    public static partial class Common
    {
        public static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Common));

        /// <summary>
        /// Pairs a date with its text form; both values are set only through the constructor. The
        /// `: this()` call zero-initialises the struct so its auto-properties can be assigned in
        /// the constructor body.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FileDateTime
        {
            public DateTime DateData { get; private set; }
            public string StringData { get; private set; }

            public FileDateTime(string strValue, DateTime DateValue) : this()
            {
                DateData = DateValue;
                StringData = strValue;
            }
        }

        /// <summary>
        /// Bit flags, so members may be OR-ed together and None (0) means no flag. Open_ByExeName
        /// has the same value, 0x2, as Init_ByExeName, so a test for either flag matches both.
        /// </summary>
        [Flags]
        public enum AssocF
        {
            None = 0,
            Init_NoRemapCLSID = 0x1,
            Init_ByExeName = 0x2,
            Open_ByExeName = 2,
            Init_DefaultToStar = 0x4,
            Init_DefaultToFolder = 0x8,
            NoUserSettings = 0x10,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200,
            Init_IgnoreUnknown = 0x400,
            Init_Fixed_ProgId = 0x800,
            Is_Protocol = 0x1000,
            Init_For_File = 0x2000
        }

        /// <summary>
        /// The names follow the Windows shell ASSOCSTR list. Command is fixed at 1 and each later
        /// member counts up by one, so Executable is 2, AppIconReference is 23 and Max is 24.
        /// </summary>
        public enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DDECommand,
            DDEIfExec,
            DDEApplication,
            DDETopic,
            InfoTip,
            QuickTip,
            TileInfo,
            ContentType,
            DefaultIcon,
            ShellExtension,
            DropTarget,
            DelegateExecute,
            Supported_Uri_Protocols,
            ProgID,
            AppID,
            AppPublisher,
            AppIconReference,
            Max
        }

        /// <summary>
        /// Members are numbered from 0 in declaration order, so default(EDRMSType) is DriveAnalyser
        /// rather than None. The shared EDRMS field starts as SharePoint.
        /// </summary>
        public enum EDRMSType
        {
            DriveAnalyser,
            TRIM,
            Objective,
            SharePoint,
            None
        }

        /// <summary>
        /// A plain enum rather than flags: FileStatus values 0 to 13 name single states and are not
        /// meant to be combined.
        /// </summary>
        public enum FileStatus
        {
            InternalViewable,
            Captionable,
            CaptionableAndSearchable,
            CaptionInImage,
            MediaPlayer,
            PictureBox,
            PhotosApp,
            Checked,
            Tagged,
            Image,
            Video,
            ImageFile,
            VideoFile,
            FileSharingError
        }

        public enum FolderOrder
        {
            ModifiedDate,
            Name,
            CreatedDate
        }

        /// <summary>
        /// The explicit numbers keep each license's integer value fixed even if members are
        /// reordered, which matters wherever the value is cast to or from int.
        /// </summary>
        public enum LicenseType
        {
            Command_Line = 0,
            Desktop = 1,
            Desktop_Demo = 2,
            Workgroup = 3,
            Workgroup_Pro = 4,
            Workgroup_Pro_EDRMS = 5,
            Workgroup_EDRMS = 6,
            Workgroup_Master = 7,
            Cloud = 8
        }

        /// <summary>
        /// The current mode is kept in the Mode field, which starts as SimilarFiles.
        /// </summary>
        public enum OpMode
        {
            SimilarFiles,
            Containers,
            WindowsSearch,
            Tag
        }

        /// <summary>
        /// Each dataset starts empty at type load, so code that reads it before it is filled gets
        /// empty tables rather than null. Names ending in Network hold the network-side copy of the
        /// same kind of data.
        /// </summary>
        public static DataSet Stopwords = new DataSet();
        public static DataSet KeywordList = new DataSet();
        public static DataSet KeywordListNetwork = new DataSet();
        public static DataSet Classifications = new DataSet();
        public static DataSet ClassificationsNetwork = new DataSet();
        public static DataSet Configuration = new DataSet();
        public static DataSet ConfigurationNetwork = new DataSet();
        /// <summary>
        /// The two string maps are kept apart by provider: one for VistaDB and one for SQL Server.
        /// </summary>
        public static Dictionary<String, String> ConfigVDB = new Dictionary<string, string>();
        public static Dictionary<String, String> ConfigSQL = new Dictionary<string, string>();
        public static DataSet TextRegex = new DataSet();
        public static DataSet TextClusters = new DataSet();
        public static DataSet UserLog = new DataSet();
        public static DataSet SourceIndexes = new DataSet();
        /// <summary>
        /// The user log has one adapter per database provider, VistaDB and SqlClient, matching the
        /// paired connections below.
        /// </summary>
        public static VistaDBDataAdapter UserLogAdapterVDB = new VistaDBDataAdapter();
        public static System.Data.SqlClient.SqlDataAdapter UserLogAdapter = new System.Data.SqlClient.SqlDataAdapter();
        public static DataTable Shares = new DataTable();
        public static DataTable vwFilesNetwork = new DataTable();

        /// <summary>
        /// bLoading begins true, so code that checks it sees the loading state until something
        /// clears it.
        /// </summary>
        public static bool bLoading = true;
        public static string dbLogin = "";
        public static string SearchQuery = "";
        public static bool WordDoc = false;
        public static bool ExcelDoc = false;
        public static bool PowerPointDoc = false;
        public static string sOutlookEntryID = "";
        public static bool bStopIndexing = false;
        /// <summary>
        /// CreateSubKey opens the key if it exists and creates it if not, returning it writable.
        /// This runs in the static initializer, so the first touch of Common already touches the
        /// registry. AppNameKey is read by ReadFileContent for "OfficeText" and written by
        /// StoreUserTagsRegistry for "UserTags".
        /// </summary>
        public static Microsoft.Win32.RegistryKey SoftwareKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software");
        public static Microsoft.Win32.RegistryKey AppNameKey = SoftwareKey.CreateSubKey("FindAlike");
        public static string sEnv = "";
        public static string sEnvNetwork = "";
        public static int LicenseCode = 0;
        public static string LicenseName = "";
        public static int iSPCount = 0;
        public static int iSPFilesPerHr = 0;
        public static float TextExtractDuration = 0;

        public static bool bDataSetCreated = false;
        public static string sOutFile = "";
        public static string sErrFile = "";
        public static string ProcessedText = "";
        public static string Keywords = "";
        /// <summary>
        /// EDRMSconn and EDRMSview start null, unlike the other connections, which exist from type
        /// load.
        /// </summary>
        public static System.Data.SqlClient.SqlConnection EDRMSconn = null;
        /// <summary>
        /// These connections are constructed with no connection string and are not opened here.
        /// Each provider has a local and a network instance.
        /// </summary>
        public static VistaDBConnection LocalConnectionVDB = new VistaDBConnection();
        public static VistaDBConnection NetworkConnectionVDB = new VistaDBConnection();
        public static System.Data.SqlClient.SqlConnection LocalConnection = new System.Data.SqlClient.SqlConnection();
        public static System.Data.SqlClient.SqlConnection NetworkConnection = new System.Data.SqlClient.SqlConnection();
        public static DataTable EDRMSview = null;

        public static int RunID = 0;
        public static int RunID2 = 0;
        public static bool bLicenseOK = false;
        public static double DPIScale = 1.0; // scale applied in form resize in CommonForm
        public static string NetworkMachineName = "";
        public static bool EDRMSDAConnectionOK = false;
        public static bool EDRMSTRIMConnectionOK = false;
        public static bool EDRMSObjectiveConnectionOK = false;
        public static bool EDRMSSharePointConnectionOK = false;
        public static bool bLocalVista = false;
        public static bool bNetworkVista = false;

        public static int LastFileID = 0;
        public static int LastFolderID = 0;
        public static int KeywordIDMax = 0;
        public static bool bCrawlRunning = false;
        /// <summary>
        /// Accepts a file name only if three tests pass. It must not start with "._" and must not
        /// start with "~", and it must end in one of the listed document extensions, optionally
        /// followed by one more character. For example "report.docx" passes through `.do[ct].$`,
        /// while "~report.doc" and "._report.pdf" fail.
        /// </summary>
        public static string sTextRegex = @"^(?!\._)(?=^([^~]))(?=.*\.do[ct]$|.*\.do[ct].$|.*\.xl[st]$|.*\.xl[st].$|.*\.p[po]t$|.*\.p[po]t.$|.*\.pdf$|.*\.msg$|.*\.rtf$|.*\.vsd$|.*\.one$)";
        /// <summary>
        /// Same tests as sTextRegex, with .txt, .log and .csv added to the accepted extensions.
        /// </summary>
        public static string sTextFileRegex = @"^(?!\._)(?=^([^~]))(?=.*\.do[ct]$|.*\.do[ct].$|.*\.xl[st]$|.*\.xl[st].$|.*\.p[po]t$|.*\.p[po]t.$|.*\.pdf$|.*\.msg$|.*\.rtf$|.*\.vsd$|.*\.txt$|.*\.log$|.*\.csv$|.*\.one$)";

        public static string DBVersion = "3.7";
        public static long RunCount = 0;

        public static bool DemoLicEmailSent = false;

        public static string CallingProgram = "";
        public static bool bCaptionPro = false;
        public static int iMaxErrorID = 0;
        public static int iDemoMaxTagsOrCaptions = 100;
        /// <summary>
        /// The two tag names begin with an underscore and are kept here so every caller uses the
        /// same strings.
        /// </summary>
        public static string AutoLocationTag = "_Auto-Location";
        public static string AutoTimeTag = "_Auto-Time";
        public static string[] CallingArgs = null;
        public static bool bOptionsSet = false;
        public static string[] SetTagsArgs = null;

        public static bool bMultiLineCaption = false;
        public static string sMultiLineCaption = "";
        public static string sTitle = "";
        public static bool bCaptionFormOpened = false;
        public static bool bMultiLineAlignLeft = false;
        public static double dMultiLineProportion = 10;
        public static double dTitleProportion = 15;
        public static bool bCommandLine = false;
        public static bool bAutoCaptionFinished = false;
        public static string sAutoCaptionErrMessage = "";
        public static double dAspectRatio = 0;
        public static int BuildVersion = 0;
        public static double ScaleHideControls = 3.8;
        public static double ScaleShowControls = 9;
        public static double LargeSmallRatio = 0.5;
        public static string sMultiLineLoaded = "";
        public static string sTitleLoaded = "";
        public static int MinHeight = 200;
        public static bool BadImageSize = false;

        public static int iMultiCount = 0;

        public static int iResamplePercent = 100;
        public static string sComment = "";
        public static bool bWriteToDropboxFolder = false;
        public static double dRescaleFactor = 1;

        public static bool bBuyLicenseShown = false;
        /// <summary>
        /// Created with default settings and shared by any code that formats or parses numbers
        /// through it.
        /// </summary>
        public static System.Globalization.NumberFormatInfo NumberFormat = new System.Globalization.NumberFormatInfo();
        public static int SetTagsAction = 0;
        public static OpMode Mode = OpMode.SimilarFiles;
        public static EDRMSType EDRMS = EDRMSType.SharePoint;

        /// <summary>
        /// Pairs a share's name with its local path.
        /// </summary>
        public class ShareDetails
        {
            public String ShareName { get; set; }
            public String LocalPath { get; set; }
        }

        /// <summary>
        /// Builds a restart batch file in the folder read from the "ExeDir" registry setting. The
        /// file first force-kills the launcher process and then starts it again from that folder.
        /// An existing batch file is reused as it is, so a later change to ExeDir does not reach
        /// it. Any failure, including a missing setting, goes to LogError with the show flag set.
        /// </summary>
        public static void CloseAndRestartFindAlike()
        {
            try
            {
                // shut down and restart via batch file created in batch file in user/ApplicationData
                string[] sDir = new string[1];
                // GetSetting is given a one-element array as its default, and element 0 of the
                // converted result is taken as the folder.
                object o = RegistryTools.GetSetting("FindAlike", "ExeDir", sDir);
                string[] sArray = ToStringArray(o);
                string sOptionsDir = sArray[0];
                string sFile = sOptionsDir + "\\RestartLaunchFindAlike.bat"; ;

                if (!File.Exists(sFile))
                {
                    // In `start "" "path"` the empty quotes are the window title. Without them,
                    // start would treat the quoted executable path as the title and run nothing.
                    string[] lines = { "taskkill /F /im LaunchFindAlike.exe", @"start """" """ + sOptionsDir + @"\LaunchFindAlike.exe""" };
                    File.WriteAllLines(sFile, lines);
                }
                // This check also covers a write that silently produced no file; in that case a
                // message gives the expected path instead of starting anything.
                if (File.Exists(sFile))
                {
                    Process.Start(sFile);
                }
                else
                    MessageBox.Show("Batch file to close and restart LaunchFindAlike.exe not found at " + sFile);
            }
            catch (Exception ex)
            {
                LogError("CloseAndRestartFindAlike", ex, "", "Error", true);
            }
        }

        /// <summary>
        /// Finds the folder that holds the restartable executable. It tries the ApplicationData
        /// subfolder first and then a fixed Program Files (x86) folder, with bCaptionPro choosing
        /// which pair. If neither holds the executable, it shows a message and returns before any
        /// batch file is written. Otherwise it writes a fresh batch file that kills the process and
        /// starts it again, then runs that file.
        /// </summary>
        public static void CloseAndRestart()
        {
            try
            {
                string[] sDir = new string[1];
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); // only used to check if this is install in Program Files(x86) otherwise the FindAlike updater wont run.
                string sOptionsDir = appData + "\\" + CallingProgram;
                if (bCaptionPro)
                {
                    sOptionsDir = appData + "\\CaptionPro";
                    if (!File.Exists(sOptionsDir + "\\SetTags.exe"))
                    {
                        sOptionsDir = @"C:\Program Files (x86)\Aleka Consulting\Caption Pro";
                        if (!File.Exists(sOptionsDir + @"\SetTags.exe"))
                        {
                            MessageBox.Show(@"SetTags.exe not found in '" + appData + "\\CaptionPro'" + " or in '" + sOptionsDir + @"'. Restart Caption Pro from Icon");
                            return;
                        }
                    }
                }
                else
                {
                    sOptionsDir = appData + "\\SetTags";
                    if (!File.Exists(sOptionsDir + "\\SetTags.exe"))
                    {
                        sOptionsDir = @"C:\Program Files (x86)\Aleka Consulting\SetTags";
                        if (!File.Exists(sOptionsDir + @"\SetTags.exe"))
                        {
                            MessageBox.Show(@"SetTags.exe not found in '" + appData + "\\SetTags'" + " or in '" + sOptionsDir + @"'. Restart SetTags from Icon");
                            return;
                        }
                    }
                }
                // shut down and restart via batch file created in batch file in user/ApplicationData               
                string sFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The batch file's folder is chosen by IsSetTags(), separately from the
                // bCaptionPro test used for the executable folder above.
                if (IsSetTags())
                    sFile += "\\SetTags\\Restart.bat";
                else
                    sFile += "\\CaptionPro\\Restart.bat";

                // The batch file is rewritten on every call, so the path written into it always
                // follows the folder chosen above (for FindAlike, the launcher's own ExeDir).
                if (File.Exists(sFile))
                    File.Delete(sFile);

                // For this calling program the batch file restarts the launcher from the
                // registry's ExeDir, not from the folder found above.
                if (CallingProgram == "FindAlike")
                {
                    string[] lines = { "taskkill /F /im LaunchFindAlike.exe", @"start """" """ + ToStringArray(RegistryTools.GetSetting("FindAlike", "ExeDir", sDir))[0] + @"\LaunchFindAlike.exe""" };
                    File.WriteAllLines(sFile, lines);
                }
                else
                {
                    // Here the restart target is the executable in the folder found above; the
                    // same `start ""` title rule applies.
                    string[] lines = { "taskkill /F /im SetTags.exe", @"start """" """ + sOptionsDir + @"\SetTags.exe""" };
                    File.WriteAllLines(sFile, lines);
                }

                // Running the batch file is the final step, and its taskkill line force-ends the
                // named executable.
                Process.Start(sFile);
            }
            catch (Exception ex)
            {
                LogError("CloseAndRestart", ex, "", "Error", true);
            }
        }

        /// <summary>
        /// Returns one row for each access-control entry of each share on the machine. Each row
        /// carries the share name, caption and local path, the trustee's domain and user, and the
        /// entry's access mask and type. An empty machine name means the local machine (".").
        /// Credentials are applied only when username or password is non-empty.
        /// </summary>
        public static System.Data.DataTable GetSharedFolderAccessRule(string sMachine = "", string username = "", string password = "")
        {
            // via https://www.vbforums.com/showthread.php?897595-RESOLVED-Getting-Network-Share-Permissions
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                // Columns added by name only take the default string type, so the numeric mask and
                // type values are stored as text.
                dt.Columns.Add("ShareName");
                dt.Columns.Add("Caption");
                dt.Columns.Add("Path");
                dt.Columns.Add("Domain");
                dt.Columns.Add("User");
                dt.Columns.Add("AccessMask");
                dt.Columns.Add("AceType");
                if (sMachine == "")
                    sMachine = ".";

                System.Management.ConnectionOptions options = new System.Management.ConnectionOptions();
                if (username + password != "")
                {
                    options.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                    options.Username = username;
                    options.Password = password;
                }

                // Both WMI queries below reuse this scope, so they run on the same machine with
                // the same options.
                var scope = new System.Management.ManagementScope("\\\\" + sMachine + "\\root\\cimv2");
                scope.Options = options;
                System.Management.ObjectQuery query = new System.Management.ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting");
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, query);

                System.Management.ManagementObjectCollection shares = searcher.Get();
                foreach (System.Management.ManagementObject share in shares)
                {
                    var shareName = (string)share["Name"];
                    var caption = (string)share["Caption"];

                    string path = string.Empty;
                    // Backslashes and single quotes are escaped for the WQL string literal. For
                    // example the share name a'b is sent as a\'b. If several Win32_Share rows
                    // matched, the loop keeps the last path.
                    string shareNameEscaped = (shareName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                    // The path is looked up on the same machine, with the same credentials, as the
                    // share.
                    System.Management.ManagementObjectSearcher oshare = new System.Management.ManagementObjectSearcher(scope, new System.Management.ObjectQuery("SELECT Path FROM Win32_share WHERE Name = '" + shareNameEscaped + "'"));
                    foreach (var o in oshare.Get())
                    {
                        path = (string)o["Path"];
                    }

                    // GetSecurityDescriptor returns the descriptor as its "Descriptor" output. Its
                    // DACL is an array of ACE objects, each with a Trustee object that holds
                    // Domain and Name.
                    System.Management.ManagementBaseObject resultOfGetSd = share.InvokeMethod("GetSecurityDescriptor", null, new System.Management.InvokeMethodOptions());
                    System.Management.ManagementBaseObject sd = (System.Management.ManagementBaseObject)resultOfGetSd["Descriptor"];
                    System.Management.ManagementBaseObject[] daclList = (System.Management.ManagementBaseObject[])sd["DACL"];
                    foreach (System.Management.ManagementBaseObject acl in daclList)
                    {
                        System.Management.ManagementBaseObject trustee = (System.Management.ManagementBaseObject)acl["Trustee"];
                        DataRow dr = dt.NewRow();
                        dr["ShareName"] = (object)shareName;
                        dr["Caption"] = (object)caption;
                        dr["Path"] = (object)path;
                        dr["Domain"] = (object)(string)trustee["Domain"];
                        dr["User"] = (object)(string)trustee["Name"];
                        dr["AccessMask"] = (object)(uint)acl["AccessMask"];
                        dr["AceType"] = (object)(uint)acl["AceType"];
                        dt.Rows.Add(dr);
                        // AcceptChanges after each row leaves every row in the Unchanged state, so
                        // the table reports no pending changes.
                        dt.AcceptChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is shown as the message and the exception text as the caption.
                // The table is still returned with whatever rows were added before the failure.
                MessageBox.Show(ex.StackTrace, ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Example: "a.b.TXT" gives "txt". A name with no dot, or one that ends in a dot, gives "".
        /// </summary>
        public static string GetAfterLastDot(string sIn)
        {
            //  take everything after the last . in a string. If there is no . return ""
            string sOut = "";
            int iPos = sIn.LastIndexOf('.');
            if (iPos != -1)
                sOut = sIn.Substring(iPos + 1).ToLower();

            return sOut;
        }

        /// <summary>
        /// Chooses an extractor by the first four characters of the extension, so .docx, .xlsx and
        /// .pptx are handled as .doc, .xls and .ppt. Office files use OfficeDoc only when the
        /// registry value OfficeText is "True", and GetFileContent2 otherwise. Unknown extensions
        /// return "" without logging. Every other empty result is logged as a warning, with
        /// bShowErrors deciding whether it is shown.
        /// </summary>
        public static string ReadFileContent(string sdoc, bool bShowErrors)
        {
            // now show textextractor failure messages as this is the only way to find out what ifilters are missing on clean machine logCommon.logger.Error(ex.Message);
            string sParsedContent = "";
            // PadRight(4) keeps Substring from throwing on short extensions. For example ".md"
            // becomes ".md " and falls to default, while ".docm" becomes ".doc".
            string sExt = Path.GetExtension(sdoc).PadRight(4).Substring(0, 4).ToLower();
            System.Exception ex = new System.Exception();
            switch (sExt)
            {
                case ".dot":
                case ".doc":
                case ".xls":
                case ".ppt":
                    if (NullToEmpty(AppNameKey.GetValue("OfficeText")) == "True")
                    {
                        // OfficeDoc is used in the order Open, GetContent, Close.
                        OfficeDoc oDoc = new OfficeDoc();
                        oDoc.Open(sdoc);
                        sParsedContent = oDoc.GetContent();
                        oDoc.Close();
                    }
                    else
                    {
                        sParsedContent = GetFileContent2(sdoc, false, ""); // trying this just in case no references to Office
                    }
                    if (sParsedContent == "")
                    {
                        LogError("ReadFileContent", ex, "No text extracted from  file " + sdoc, "Warning", bShowErrors);
                        return "";
                    }
                    break;
                case ".rtf":
                    sParsedContent = ReadRTF(sdoc); // for latest version of RTF try reading directly using richtextbox
                    break;
                case ".pdf":
                    sParsedContent = ReadPdfFile(sdoc);
                    break;
                case ".msg":
                    sParsedContent = GetFileContent2(sdoc, false, "");
                    break;
                default:
                    return "";
            }

            if (sParsedContent == "")
            {
                LogError("ReadFileContent", ex, "No text extracted from  file " + sdoc, "Warning", bShowErrors);
                return "";
            }
            return sParsedContent;
        }

        /// <summary>
        /// Converts RTF to plain text. It reads the whole file, gives it to a RichTextBox's Rtf
        /// property to parse, and reads back the Text. It returns "" when the file is missing, when
        /// FileReadAccess fails, or when parsing throws; a thrown error is logged but not shown.
        /// </summary>
        public static string ReadRTF(string sFile)
        {
            // Use System.Windows.Forms amd System.Drawing 18/6/20 not Microsoft.Office.Interop.Excel to avoid running Excel instance on server. 
            // tables etc. http://stackoverflow.com/questions/139652/extract-rich-text-from-an-rtf-file-using-microsoft-interop-office-word-in-c-sha
            if (!File.Exists(sFile))
                return "";

            if (!FileReadAccess(sFile, true))
                return "";

            string sParsedContent = "";
            try
            {
                string fileContents = System.IO.File.ReadAllText(sFile);
                System.Windows.Forms.RichTextBox rtb = new System.Windows.Forms.RichTextBox();
                rtb.Rtf = fileContents;
                sParsedContent = rtb.Text;
            }
            catch (Exception ex)
            {
                LogError("ReadRTF Error", ex, "", "Error", false);
            }

            return sParsedContent;
        }

        /// <summary>
        /// Returns the path unchanged if it is free. Otherwise it tries stem(1), stem(2) and so on,
        /// always building from the original stem, so "a.txt" leads to "a(1).txt" and never
        /// "a(1)(1).txt". Each candidate is built with iMax before it is incremented. When
        /// "a(1000)" is built, iMax becomes 1001, so the message appears and "" is returned without
        /// testing that name.
        /// </summary>
        public static string IncrementFileName(string sPath)
        {
            // if file with same name exists in dir then increment filename by (1) () etc
            string sDir = Path.GetDirectoryName(sPath);
            string sFilename = Path.GetFileName(sPath);
            string sFilenameNoExt = Path.GetFileNameWithoutExtension(sPath);
            string sExt = Path.GetExtension(sPath);

            int iMax = 1;
            while (true)
            {
                if (!File.Exists(sPath))
                {
                    break;
                }
                else
                {
                    sPath = sDir + @"\" + sFilenameNoExt + "(" + iMax.ToString() + ")" + sExt;

                    iMax += 1;

                    if (iMax > 1000)
                    {
                        MessageBox.Show("More than 1000 files with same name!");
                        return "";
                    }
                }
            }
            return sPath;
        }

        /// <summary>
        /// Tries a read-only open of an existing file and closes it at once. Any IOException counts
        /// as locked, including FileNotFoundException, so a missing file also returns true.
        /// Exceptions outside IOException, such as UnauthorizedAccessException, reach the caller.
        /// </summary>
        public static bool IsFileLocked(string filePath, bool bShowErrors)
        {
            FileInfo file = new FileInfo(filePath);
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read);
            }
            catch (IOException ex)
            {
                // LogError gets a new empty exception, and the actual IO message is passed as its
                // text.
                Exception ex2 = new Exception();
                LogError("File locked", ex2, ex.Message, "Error", bShowErrors);
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Copies every tag name not owned by the 'System' user, sorted, into the "UserTags"
        /// multi-string registry value. The return value is inverted: true means the database read
        /// failed and nothing was written, false means success. An empty result writes an empty
        /// multi-string.
        /// </summary>
        public static bool StoreUserTagsRegistry()
        {
            string sErr = "";
            DataTable dt = GetFromDB(sEnvNetwork, "Select ConceptNamesDisplay from ConceptNames where User <> 'System' Order By ConceptNamesDisplay", ref sErr);
            if (sErr != "")
            {
                Exception ex = new Exception();
                LogError("Error in StoreUserTagsRegistry getting tags from ConceptNames", ex, sErr);
                return true;
            }

            List<String> list1 = new List<String>();
            foreach (DataRow dr in dt.Rows)
            {
                list1.Add(dr.Field<String>("ConceptNamesDisplay").ToString());
            }

            string[] arrayRetagTags = list1.ToArray();
            AppNameKey.SetValue("UserTags", arrayRetagTags, RegistryValueKind.MultiString);

            return false;
        }

        /// <summary>
        /// A tag is rejected if it holds any character invalid in a file name, a comma, or a tab
        /// (Convert.ToChar(9)). The reported character is the first one found in that combined
        /// array's order, not the first in the tag. IllegalCharFound is left untouched when true is
        /// returned.
        /// </summary>
        public static bool CheckLegalTag(string sTag, ref char IllegalCharFound)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            char[] invalidChars = { ',', Convert.ToChar(9) };
            var invalidCharsOut = invalidFileNameChars.Concat(invalidChars).ToArray();
            foreach (char c in invalidCharsOut)
            {
                if (sTag.IndexOf(c) != -1)
                {
                    IllegalCharFound = c;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans the file name from right to left. A '.' just after a ']' marks the end, and the
        /// first '[' found to its left marks the start. Example: "x[a,b].jpg" gives iPos 5 and
        /// iPos2 1, so Substring(2, 3) returns "a,b". Index 0 doubles as "not found", so a name
        /// starting with '[' returns "". A name starting with '.' makes Substring(i - 1) throw,
        /// which is logged and gives "".
        /// </summary>
        public static string GetDocTagsName(string sDoc, bool bShowMessage = true)
        {
            // return the tags in the bracketed list at the end of the filename preceding the extension which is the last.
            try
            {
                string sTags = "";
                string sFilename = Path.GetFileName(sDoc);
                int iPos = 0;
                int iPos2 = 0;
                int iLen = sFilename.Length;
                for (int i = (iLen - 1); i >= 0; i--)
                {
                    if (sFilename.Substring(i, 1) == ".")
                    {
                        if (sFilename.Substring(i - 1, 1) == "]")
                            iPos = i - 1;
                    }
                    if (iPos != 0 && iPos2 == 0)
                        if ((sFilename.Substring(i, 1) == "["))
                            iPos2 = i;
                }
                if (iPos != 0 && iPos2 != 0)
                    sTags = sFilename.Substring(iPos2 + 1, iPos - iPos2 - 1);

                return sTags;
            }
            catch (Exception ex)
            {
                LogError("GetDocTagsName error", ex, "", "Error", bShowMessage);
                return "";
            }
        }
        public static string GetDocTagsFromName(ref string sDoc, bool bChangeName = false, bool bShowMessage = true)
        {
            // return the tags in the bracketed list at the end of the filename preceding the extension which is the last. 
            try
            {
                // The tag text runs from just after the first "[!TS!," to the next "]"; without
                // that marker the method returns "" and sDoc is untouched.
                string sTags = betweenStrings(sDoc, "[!TS!,", "]");
                if (sTags == "")
                    return "";

                int iLen = 0;
                int iPos = 0;

                // The position comes from the first occurrence of the tag text anywhere in sDoc.
                // Adding the length plus 1 steps past the closing ']'. Example: for
                // "C:\p\pic[!TS!,cat,dog].jpg" the remainder is ".jpg". That is not ".", so with
                // bChangeName sDoc becomes "C:\p\pic.jpg". The return value is "!TS!,cat,dog".
                iPos = sDoc.IndexOf(sTags);
                iLen = sTags.Length;
                iPos = iPos + iLen + 1;
                // The single & evaluates both sides, so Substring runs even when bChangeName is
                // false.
                if (sDoc.Substring(iPos) != "." & bChangeName)
                {
                    sDoc = sDoc.Replace("[!TS!," + sTags + "]", "");
                }
                return "!TS!," + sTags;
            }
            catch (Exception ex)
            {
                LogError("GetDocTagsFromName error", ex, "", "Error", bShowMessage);
                return "";
            }
        }
        /// <summary>
        /// Example: ("a[x]b", "[", "]") gives "x". The search for end starts after start, so
        /// earlier end characters are ignored. An empty end returns the rest of the text. An end
        /// that is not found leaves p2 at -1; Substring then throws and "" is returned.
        /// </summary>
        public static string betweenStrings(string text, string start, string end)
        {
            if (text.IndexOf(start) == -1) return "";
            int p1 = text.IndexOf(start) + start.Length;
            int p2 = text.IndexOf(end, p1);

            try
            {
                if (end == "") return (text.Substring(p1));
                else return text.Substring(p1, p2 - p1);
            }
            catch { return ""; }
        }

        /// <summary>
        /// Removes a trailing numeric "(n)" from the stem, then scans the folder for files named
        /// stem* with any extension. It returns the stem with one more than the highest bracketed
        /// number found. Example: for "d\a(2).txt" with a.txt and a(5).doc present, the stem is "a"
        /// and iTo is 5, giving "d\a(6).txt". With no numbered files the result is stem(1). Any
        /// file whose name merely begins with the stem also counts.
        /// </summary>
        public static string AddFileNameSequenceNumber(string sPathIn)
        {
            try
            {
                string sDir = System.IO.Path.GetDirectoryName(sPathIn);
                string sFilenameNoExt = System.IO.Path.GetFileNameWithoutExtension(sPathIn);
                string sExt = System.IO.Path.GetExtension(sPathIn);
                string sNumberBrackets = "";
                int iMax = 0;
                int iTo = 0;
                int iPos = -1;
                // An empty stem makes Substring(-1, 1) throw; that is caught below and returns "".
                if ((sFilenameNoExt.Substring(sFilenameNoExt.Length - 1, 1) == ")"))
                {
                    iPos = sFilenameNoExt.LastIndexOf("(");
                    if (iPos != -1)
                    {
                        // The text between the brackets; a number there is dropped from the stem.
                        sNumberBrackets = sFilenameNoExt.Substring(iPos + 1, sFilenameNoExt.Length - iPos - 2);
                        if (int.TryParse(sNumberBrackets, out iMax))
                        {
                            sFilenameNoExt = sFilenameNoExt.Substring(0, iPos);
                        }
                    }
                }

                // The pattern is stem followed by "*" in the top folder only, so "a*" also matches
                // "ab(9).txt".
                string[] dirs = System.IO.Directory.GetFiles(sDir, sFilenameNoExt + "*",
                System.IO.SearchOption.TopDirectoryOnly);
                foreach (string sPath in dirs)
                {
                    string sFilenameNoExt2 = System.IO.Path.GetFileNameWithoutExtension(sPath);
                    if ((sFilenameNoExt2.Substring(sFilenameNoExt2.Length - 1, 1) == ")"))
                    {
                        iPos = sFilenameNoExt2.LastIndexOf("(");
                        if (iPos != -1)
                        {
                            sNumberBrackets = sFilenameNoExt2.Substring(iPos + 1, sFilenameNoExt2.Length - iPos - 2);
                            if (int.TryParse(sNumberBrackets, out iMax))
                            {
                                if (iMax > iTo)
                                    iTo = iMax;
                            }
                        }
                    }
                }

                // Joined with a backslash, so the result uses Windows separators whatever form
                // sPathIn had.
                return sDir + "\\" + sFilenameNoExt + "(" + (iTo + 1) + ")" + sExt;
            }
            catch (Exception ex)
            {
                LogError("AddFileNameSequenceNumber", ex);
                return "";
            }
        }

        /// <summary>
        /// Returns the highest number found by GetSeqFromName among files matching the pattern, or
        /// 0 when the folder is missing, no file matches, or none is numbered.
        /// </summary>
        public static int GetMaxFileSequenceNumber(string Path, string SearchPattern)
        {
            if (!Directory.Exists(Path))
                return 0;

            int iVersion1 = 0;
            string[] arrayFiles = Directory.GetFiles(Path, SearchPattern);
            foreach (string file in arrayFiles)
            {
                int iMax = GetSeqFromName(file);
                if (iMax > iVersion1)
                    iVersion1 = iMax;
            }

            return iVersion1;
        }

        /// <summary>
        /// Uses the same right-to-left scan as GetDocTagsName, but with parentheses and over the
        /// whole path. Example: "C:\d\a(12).txt" gives 12. A bracketed value that does not parse as
        /// int, or a path with no "(...)." pair, gives 0.
        /// </summary>
        public static int GetSeqFromName(string sPathIn)
        {
            // return the number in brackets before the last . preceding extension 
            int iPos = 0;
            int iPos2 = 0;
            int iLen = sPathIn.Length;
            for (int i = (iLen - 1); i >= 0; i--)
            {
                if (sPathIn.Substring(i, 1) == ".")
                {
                    if (sPathIn.Substring(i - 1, 1) == ")")
                        iPos = i - 1;
                }
                if (iPos != 0 && iPos2 == 0)
                    if (sPathIn.Substring(i, 1) == "(")
                        iPos2 = i;
            }
            string sNumber = "";
            if (iPos != 0 && iPos2 != 0)
            {
                sNumber = sPathIn.Substring(iPos2 + 1, iPos - iPos2 - 1);
                int current;
                if (int.TryParse(sNumber, out current))
                    return current;
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Shows a FolderBrowserDialog and scrolls its selected folder into view. A WinForms timer
        /// ticks on the UI thread, and ShowDialog's modal loop keeps pumping messages, so ticks run
        /// while the dialog is open. Each tick looks for the dialog window by its exact title, then
        /// finds the tree view through two GetDlgItem calls. It then asks the tree view for its
        /// caret item and sends TVM_ENSUREVISIBLE. Success stops the timer.
        /// </summary>
        public static class FolderBrowserLauncher
        {
            // via https://stackoverflow.com/questions/13550786/setting-default-folder-for-folderbrowserdialog
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
            [DllImport("user32.dll", SetLastError = true)]
            private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
            [DllImport("user32.dll")]
            private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

            //hDlg: handle to the dialog box.

            // nIDDlgItem: identifier of the control to be retrieved.

            private const string _topLevelSearchString = "Browse For Folder"; // the name of the top-level window. 
            /// <summary>
            /// The tree view is reached in two steps: the child with ID 0 inside the top window,
            /// then the child with ID 0x64 inside that.
            /// </summary>
            private const int _dlgItemBrowseControl = 0;  // Dialog element IDs
            private const int _dlgItemTreeView = 0x64;  // control identifier of the dialog’s treeview containing the folders from which the user may select a folder.

            // TreeView messages and codes
            private const int TV_FIRST = 0x1100;
            private const int TVM_SELECTITEM = TV_FIRST + 11;
            private const int TVM_GETNEXTITEM = TV_FIRST + 10;
            private const int TVM_GETITEM = TV_FIRST + 12;
            private const int TVM_ENSUREVISIBLE = TV_FIRST + 20;
            private const int TVGN_ROOT = 0x0;
            private const int TVGN_NEXT = 0x1;
            private const int TVGN_CHILD = 0x4;
            private const int TVGN_FIRSTVISIBLE = 0x5;
            private const int TVGN_NEXTVISIBLE = 0x6;
            private const int TVGN_CARET = 0x9;

            public static DialogResult ShowFolderBrowser(FolderBrowserDialog dlg, IWin32Window parent = null)
            {
                var result = DialogResult.Cancel; // value if something wrong
                // Every tick uses one retry whether or not a window was found. At a 10 ms interval
                // this gives at least about 100 ms of searching before the fallback runs.
                int retries = 10;
                using (var t = new Timer())
                {
                    t.Tick += (s, a) =>
                    {
                        {
                            if (retries > 0)
                            {
                                --retries;
                                // wait for window (from caption)
                                IntPtr hWndBrowser;
                                try { hWndBrowser = FindWindow(null, _topLevelSearchString); }
                                catch (TypeLoadException) { t.Stop(); return; }    // no Windows dialog to scroll here (no such DLL or entry point)
                                if (hWndBrowser != IntPtr.Zero)
                                {
                                    // find the tree view (if fails, enable next retry)
                                    IntPtr hWndBrowserControl = GetDlgItem(hWndBrowser, _dlgItemBrowseControl);
                                    if (hWndBrowserControl != IntPtr.Zero)
                                    {
                                        IntPtr hWndTreeView = GetDlgItem(hWndBrowserControl, _dlgItemTreeView);
                                        if (hWndTreeView != IntPtr.Zero)
                                        {
                                            // scroll the currently selected item into view
                                            IntPtr root = SendMessage(hWndTreeView, TVM_GETNEXTITEM, (IntPtr)TVGN_CARET, IntPtr.Zero);
                                            if (root != IntPtr.Zero)
                                            {
                                                SendMessage(hWndTreeView, TVM_ENSUREVISIBLE, IntPtr.Zero, root);
                                                // Zeroing retries as well as stopping the timer
                                                // makes any later tick take the else branch rather
                                                // than search again.
                                                retries = 0; // do not retry anymore
                                                t.Stop();
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the retries run out, the timer stops and the keystrokes are
                                // sent to whichever window is active. This moves focus twice and
                                // then steps the selection down and back up.
                                t.Stop();
                                SendKeys.Send("{TAB}{TAB}{DOWN}{DOWN}{UP}{UP}");
                            }
                        };
                    };
                    t.Interval = 10; // short enough for responsive dialog
                    t.Start();
                    // ShowDialog blocks until the dialog closes. The using block then disposes the
                    // timer, so no tick outlives the dialog.
                    result = dlg.ShowDialog(parent);
                }
                return result;
            }
        }
    }
}
