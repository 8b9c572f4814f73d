/*
 * Helpers on the shared static Common class for text extraction, deletion, licensing, network
 * shares, path display, DPI scaling, mail folder lookup and database schema steps. Text extraction
 * and file deletion run an external executable from a folder found in the registry, unless a
 * folder is passed in. They then read Out.txt or Err.txt that the helper writes in that folder.
 * Most methods catch their own exceptions, report them through LogError and return an empty or
 * failure value. Several methods read or set static state shared across the class, such as
 * DPIScale, Shares, EDRMSview and the license counters, so call order between them matters.
 */
using Microsoft.Win32;
using System.IO;
using VistaDB;
using VistaDB.Provider;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using System.Windows.Forms;
using log4net;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Returns the text of a file by running an external extractor and reading the Out.txt it
        /// writes. A .pdf in a 64-bit process uses pdftotext.exe; every other extension, and PDFs
        /// in a 32-bit process, use IFilterTextExtractor.exe. ExePath, when not empty, replaces the
        /// registry lookup of the helper folder and also skips the config-based CPU limit. On any
        /// failure it returns "" after logging. bShowError is passed on to LogError.
        /// </summary>
        public static string GetFileContent2(string sFilePath, bool bShowError = false, string ExePath = "")
        {
            string sContent;
            string sExt;
            sContent = "";
            sExt = "";
            try
            {
                FileInfo FI = new System.IO.FileInfo(sFilePath);
                // Extension includes the dot, so ".pdf" or ".docx" continue, while ".c", ".py" or
                // a file with no extension return "" without starting any helper.
                if (FI.Extension.Length < 4)
                    return "";
                sExt = FI.Extension;
                FI = null;

                Exception er = new Exception();
                float fDurationSecs = 0;
                int sleeptime = 200;
                // Default CPU budget in milliseconds for the helper; twice this value is also the
                // cap on polled time.
                double dMaxCpuMs = 5000;

                // The single & evaluates both sides, but both are plain bools, so this is the same
                // test the catch block repeats with && to name the tool.
                if (sExt == ".pdf" & System.Environment.Is64BitProcess)
                {
                    string[] p = new string[1];
                    string sexepath = ExePath;
                    if (ExePath == "")
                        sexepath = Common.ToStringArray(RegistryTools.GetSetting("FindAlike", "ExeDir", p))[0];
                    string sExtractorExe = sexepath + @"\pdftotext.exe";
                    if (!File.Exists(sExtractorExe))
                    {
                        Exception ie = new Exception();
                        string sm = "pdftotext.exe executable not found in " + sexepath + " .";
                        // The installation hint is appended only when the folder came from the
                        // registry, not from a caller-supplied path.
                        if (ExePath == "")
                            sm += @"Ensure that FindAlike is installed before FindAlike Office";
                        // The message box appears whatever bShowError is, and the method returns
                        // "" without logging.
                        MessageBox.Show(sm, "Error Extracting Text");
                        return sContent;
                    }
                    System.Diagnostics.ProcessStartInfo pr = new System.Diagnostics.ProcessStartInfo();

                    pr.Verb = "OpenAsReadOnly";
                    pr.CreateNoWindow = true;


                    pr.FileName = sExtractorExe;      // started as given: Process quotes it where needed
                    // The helper gets two quoted arguments: the input file and the Out.txt path it
                    // must write the text to.
                    pr.Arguments = "\"" + sFilePath + "\" \"" + sexepath + @"\Out.txt" + "\"";
                    pr.UseShellExecute = false;
                    File.Delete(sexepath + @"\Out.txt");   // no text left over from the file before
                    System.Diagnostics.Process extractProc = System.Diagnostics.Process.Start(pr);
                    while (!extractProc.HasExited)
                    {
                        // fDurationSecs grows by 0.2 per poll, so after 50 polls (about 10 s)
                        // fDurationSecs * 1000 passes dMaxCpuMs * 2 = 10000 and the helper is
                        // killed.
                        fDurationSecs = fDurationSecs + (float)(sleeptime / 1000.0);
                        // Kill process if CPU Time exceeds 5 seconds or duration exceeds twice maxCPU
                        if (extractProc.TotalProcessorTime.TotalMilliseconds > dMaxCpuMs || (fDurationSecs * 1000) > (dMaxCpuMs * 2))
                        {
                            // Killing does not leave the loop; polling goes on until HasExited is
                            // true, and the timeout is logged on each poll where the limit is
                            // still exceeded.
                            extractProc.Kill();
                            Exception et = new Exception();
                            LogError("IfilterTextExtractor timeout", et, " processing " + sFilePath, "Error", bShowError);
                        }
                        System.Threading.Thread.Sleep(sleeptime);
                    }
                    // The recorded duration is poll count times 0.2 s, not wall-clock time: a
                    // helper that exits after three polls records 0.6 whatever the real elapsed
                    // time was.
                    TextExtractDuration = fDurationSecs;
                    // For PDFs, success is judged only by Out.txt existing; this helper gets no
                    // error-file argument.
                    if (File.Exists(sexepath + @"\Out.txt"))
                    {
                        sContent = File.ReadAllText(sexepath + @"\Out.txt");
                    }
                    else
                    {
                        LogError("GetFileContent2 - error getting PDF file text", er, " from " + sFilePath, "Error", bShowError, -1, Path.GetFileName(sFilePath), Path.GetDirectoryName(sFilePath));
                        sContent = "";
                    }
                    return sContent;
                }
                else
                {
                    string[] p = new string[1];
                    string sexepath = ExePath;
                    if (ExePath == "")
                        sexepath = Common.ToStringArray(RegistryTools.GetSetting("FindAlike", "ExeDir", p))[0];
                    string sExtractorExe = sexepath + @"\IFilterTextExtractor.exe";
                    if (!File.Exists(sExtractorExe))
                    {
                        Exception ie = new Exception();
                        string sm = "Ifilter Text Extractor executable not found in " + sexepath + " .";
                        if (ExePath == "")
                            sm += @"Ensure that FindAlike is installed before FindAlike Office";
                        MessageBox.Show(sm, "Error Extracting Text");
                        return sContent;
                    }
                    System.Diagnostics.ProcessStartInfo pr = new System.Diagnostics.ProcessStartInfo();

                    pr.Verb = "OpenAsReadOnly";
                    pr.CreateNoWindow = true;


                    pr.FileName = sExtractorExe;      // started as given: Process quotes it where needed
                    // The third quoted argument gives IFilterTextExtractor an Err.txt path to
                    // write any error text to.
                    pr.Arguments = "\"" + sFilePath + "\" \"" + sexepath + @"\Out.txt" + "\" \"" + sexepath + @"\Err.txt" + "\"";
                    pr.UseShellExecute = false;
                    File.Delete(sexepath + @"\Out.txt");   // no text left over from the file before
                    System.Diagnostics.Process extractProc = System.Diagnostics.Process.Start(pr);
                    if (ExePath == "")
                        dMaxCpuMs = Convert.ToDouble(GetConfig(sEnv, "IfilterTextExtractorMaxCPU", false));
                    while (!extractProc.HasExited)
                    {
                        fDurationSecs = fDurationSecs + (float)(sleeptime / 1000.0);
                        // Kill process if CPU Time exceeds 5 seconds or duration exceeds twice maxCPU
                        if (extractProc.TotalProcessorTime.TotalMilliseconds > dMaxCpuMs || (fDurationSecs * 1000) > (dMaxCpuMs * 2))
                        {
                            extractProc.Kill();
                            Exception et = new Exception();
                            LogError("IfilterTextExtractor timeout", et, " processing " + sFilePath, "Error", bShowError);
                        }
                        System.Threading.Thread.Sleep(sleeptime);
                    }
                    TextExtractDuration = fDurationSecs;
                    // An absent Err.txt counts as success. If Out.txt is also absent, ReadAllText
                    // throws and the catch below returns "".
                    if (!File.Exists(sexepath + @"\Err.txt"))
                    {
                        sContent = File.ReadAllText(sexepath + @"\Out.txt");
                    }
                    else
                    {
                        string sError = File.ReadAllText(sexepath + @"\Err.txt");
                        // Err.txt is deleted after reading so its text is not reported again on
                        // the next extraction from the same folder.
                        File.Delete(sexepath + @"\Err.txt");
                        LogError("GetFileContent2 - error getting text", er, " from " + sFilePath + " " + sError, "Error", bShowError, -1, Path.GetFileName(sFilePath), Path.GetDirectoryName(sFilePath));
                        // Even after an error the text in Out.txt is still returned, so partly
                        // extracted content is kept.
                        sContent = File.ReadAllText(sexepath + @"\Out.txt");
                    }
                    extractProc.Close();
                    return sContent;
                }
            }
            catch (Exception eg1)
            {
                // The catch names the tool with the same branch test as above, so the log shows
                // which helper was in use when the exception happened.
                string sTool = "IfilterTextExtractor";
                if (sExt == ".pdf" && System.Environment.Is64BitProcess)
                    sTool = "PdftoText";
                LogError("GetFileContent2 - Error getting text with " + sTool + ":", eg1, " from " + sFilePath, "Error", bShowError, -1, Path.GetFileName(sFilePath), Path.GetDirectoryName(sFilePath));
                return sContent;
            }
        }

        /// <summary>
        /// Deletes a directory tree, going depth-first into each subdirectory before deleting the
        /// directory itself recursively. Each level catches and logs its own failure, so a
        /// subdirectory that cannot be removed does not stop its siblings. The parent's recursive
        /// delete may then fail and be logged too.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            try
            {
                // Children are handled first so that, by the time the parent is deleted, as much
                // of the tree as possible is already gone.
                foreach (string directory in Directory.GetDirectories(path))
                {
                    DeleteDirectory(directory);
                }

                try
                {
                    // An IOException or UnauthorizedAccessException gets exactly one more attempt.
                    // A second failure from the retry goes to the outer catch and is logged.
                    Directory.Delete(path, true);
                }
                catch (IOException)
                {
                   Directory.Delete(path, true);
                }
                catch (UnauthorizedAccessException)
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex1)
            {
                LogError("Delete Directory", ex1);
            }
        }

        /// <summary>
        /// Returns false when the file was deleted and true on any failure: helper not found,
        /// helper wrote an error, or an exception. The helper folder always comes from the registry
        /// ExeDir setting. The helper's reported error text is logged with the file path.
        /// </summary>
        public static bool DeleteFile(string sFilePath, bool bShowError = false)
        {
            // Delete the file with the DeleteFile executable, logging any error it reports.
            try
            {
                string[] p = new string[1];
                string sexepath = Common.ToStringArray(RegistryTools.GetSetting("FindAlike", "ExeDir", p))[0];
                string sDeleteFileEXE = sexepath + @"\DeleteFile.exe";
                if (!File.Exists(sDeleteFileEXE))
                {
                    Exception ie = new Exception();
                    MessageBox.Show("DeleteFile executable not found in " + sexepath + ". Ensure that FindAlike Desktop is installed before installing FindAlike Office", "Error Deleting File");
                    // A missing helper is reported to the user and counted as a failure (true).
                    return true;
                }
                System.Diagnostics.ProcessStartInfo pr = new System.Diagnostics.ProcessStartInfo();

                pr.Verb = "OpenAsReadOnly";
                pr.CreateNoWindow = true;
                pr.FileName = "\"" + sDeleteFileEXE + "\"";
                string sCmdLine = "\"" + sFilePath + "\" \"" + sexepath + @"\Err.txt";
                pr.Arguments = sCmdLine;
                pr.UseShellExecute = false;
                System.Diagnostics.Process deleteProc = System.Diagnostics.Process.Start(pr);
                // Waits for the helper with no time limit, so a helper that hangs also blocks this
                // call.
                deleteProc.WaitForExit();                
                // The helper signals an error only by creating Err.txt; no file means success.
                if (!File.Exists(sexepath + @"\Err.txt"))
                {
                    return false;
                }
                // An error occured
                string sError = File.ReadAllText(sexepath + @"\Err.txt");
                File.Delete(sexepath + @"\Err.txt");   // so the next delete does not report this error
                Exception er1 = new Exception();
                LogError("Error deleting file", er1, sError + " deleting " + sFilePath, "Error", bShowError);
                return true;
            }
            catch (Exception ex)
            {
                LogError("Error deleting file", ex,sFilePath, "Error", bShowError);
                return true;
            }
        }

        /// <summary>
        /// Loads the rows of the named SQL Server view into the shared EDRMSview table and, when
        /// the document folder exists, opens the shared EDRMSconn connection. An empty connection
        /// string does nothing. The label text and EDRMSDAConnectionOK are set whenever a
        /// connection string is given, including after the view error message.
        /// </summary>
        public static void SetEDRMS(string EDRMSConnection, string EDRMSView, string EDRMSDocumentFolder, ref Label lblEDRMSConnection)
        {
            try
            {
                if (EDRMSConnection != "")
                {
                    string sEr = "";
                    EDRMSview = GetFromSqlServerDB(EDRMSConnection, "Select * from " + EDRMSView, ref sEr);
                    // Keying the table on FullPath lets a row be looked up by its full path
                    // through the DataTable's primary-key find.
                    EDRMSview.PrimaryKey = new DataColumn[] { EDRMSview.Columns["FullPath"] };
                    if (sEr != "")
                    {
                        MessageBox.Show("Error getting records from view: " + sEr);
                    }
                    else
                    {
                        // The SQL connection is opened only when the document folder is reachable;
                        // otherwise EDRMSconn keeps its previous value.
                        if (Directory.Exists(EDRMSDocumentFolder))
                        {
                            EDRMSconn = new SqlConnection(EDRMSConnection);
                            EDRMSconn.Open();
                        }
                    }
                    lblEDRMSConnection.Text = "Saved EDRMS Connection, View and Document Folder OK";                    
                    EDRMSDAConnectionOK = true;                    
                }
            }
            catch (Exception ex)
            {
                    LogError("Error restoring EDRMS connection and data view from saved data", ex);
            }
        }


        /// <summary>
        /// Works out days left on the license and usage against its limit, warns through the buy
        /// dialog when either is close, and appends "N days to expiry" and demo tag counts to the
        /// status label. The license key is decrypted from config and split on ';'. A
        /// LicenseExpiryDate config entry, when present, overrides the date inside the key.
        /// </summary>
        public static void AddExpiryDate(Label lblStatus)
        {
            try
            {
                string[] LicData = null;
                DateTime dExpiryDate = DateTime.Now;
                SimplerAES sAES = new SimplerAES();
                string L = sAES.DecryptFromUrl(GetConfig(sEnvNetwork, "SetTagsLicenseKey"));
                // A demo key written by SetDemoLic has five fields, so its upper bound is 4 and it
                // takes the default branch below.
                LicData = L.Split(';');
                // Normal Lic LicData(0) = Normal,MM-dd-yyyy,maximum users, maximum tags per minute
                // Demo Lic LicDate(0) = Demo,mm-dd-yyyy,Max tags/captions
                string sLevel="";
                sLevel = LicData[0];
                string sExpiryDate = "";
                string sDateformat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                // A pattern such as "yyyy-MM-dd" fails this test, and the method stops after
                // writing the message to the status label.
                if (!sDateformat.StartsWith("m") && !sDateformat.StartsWith("M") && !sDateformat.StartsWith("d") && !sDateformat.StartsWith("D"))
                {
                    lblStatus.Text = "System short date format must start with eithe m, M, d or D. Change Date format via control Panel-> Region";
                    return;
                }
                if (GetConfig(sEnvNetwork, "LicenseExpiryDate") == "")
                {
                    // No expiry date, use date from Demo or Regular license key
                    switch (LicData.GetUpperBound(0))
                    {
                        case 0:
                            // Illegal license key. No expiry date or key
                            return;
                        case 2:
                            // Normal LicData(0) = Normal,maximum users, maximum tags per minute
                            // Demo LicDate(0) = Demo,Max tags/captions
                            return;
                        // An upper bound of 1 also lands here, since LicData[1] exists; only
                        // bounds 0 and 2 return early.
                        default:
                            // Normal LicData(0) = Normal,MM-dd-yyyy,maximum users, maximum tags per minute
                            // Demo LicDate(0) = Demo,mm-dd-yyyy,Max tags/captions
                            dExpiryDate = Convert.ToDateTime(LicData[1], new CultureInfo("en-GB"));//Assume date format is always British for license date
                            sExpiryDate = LicData[1];
                            break;
                    }
                }
                else
                {
                    // Expiry date has already been set and called by SetUpDB's refreshconfig
                    sExpiryDate = GetConfig(sEnvNetwork, "LicenseExpiryDate");
                    // Both the config date and the key date are read as en-GB (day first),
                    // matching how SetDemoLic writes the demo expiry.
                    dExpiryDate = DateTime.Parse(sExpiryDate, new CultureInfo("en-GB"),DateTimeStyles.None);
                }
                TimeSpan sp = dExpiryDate - DateTime.Now;
                // Convert.ToInt32 rounds to the nearest whole day, so 4.6 days left gives 5 and
                // does not trigger the under-5 warning, while 4.4 gives 4.
                int iDaysRem = Convert.ToInt32(sp.TotalDays);
                int iMax = iMaxUsers;
                int iCurgt = iUserCount;
                // In the tagging mode the count is the number of "Add Selected" rows in UserLog.
                // The limit is the demo maximum for demo keys and 10,000,000 otherwise.
                if (IsSetTags())
                {
                    iCurgt = RecordsInTable(sEnv, "UserLog", " where TagAction = 'Add Selected'");
                    if (sLevel == "Demo")
                        iMax = iDemoMaxTagsOrCaptions;
                    else
                        iMax = 10000000;
                }
                // The warning fires under five days left or within five of the limit. For example,
                // a limit of 25 warns from a count of 20.
                if ((iDaysRem < 5 || (iCurgt >= iMax - 5)))
                {
                    string s="Caption Pro ";
                    if (IsSetTags())
                        s="SetTags ";
                    bool bareCapsOrTags=false;
                    if (iCurgt>=iMax - 5)
                    {
                        // In the tagging mode with a non-demo key, the near-limit text is not
                        // added, so only the expiry part of the message appears.
                        if (IsSetTags() == false)
                        {
                            if (iCurgt == iMax)
                                s = s + "caption count of " + iUserCount.ToString() + "  has reached license limit of " + iMaxUsers.ToString();
                            else
                                s = s + "caption count of " + iCurgt.ToString() + " is about to exceed license limit of " + iMax.ToString();
                            bareCapsOrTags = true;
                        }
                        else
                        {
                            if (sLevel=="Demo")
                            {
                                if (iCurgt == iMax)
                                    s = s + "files tagged count of " + iCurgt  + "  has reached Demo license limit of " + iMax.ToString();
                                else
                                    s = s + "files tagged count of " + iCurgt.ToString() + "  is about to reach Demo license limit of " + iMax.ToString();
                                bareCapsOrTags = true;
                            }
                        }
                    }
                    if (iDaysRem <= 0)
                    {
                        if (bareCapsOrTags)
                            s = s + " and ";
                        s = s + "License  has expired!";
                    }
                    else
                    {
                        if (bareCapsOrTags)
                            s = s + " and ";
                        s = s + "License expires in " + iDaysRem.ToString() + " days!";
                    }
                    s = s + ". Click Buy License to obtain a new license.";
                    // The buy dialog is shown only when neither bBuyLicenseShown nor bCommandLine
                    // is set; the message is built either way.
                    if (bBuyLicenseShown==false && bCommandLine==false)
                    { 
                        BuyLicense B = new BuyLicense(s);
                        B.ShowDialog();
                    }
                }
                // The check on "days to expiry" keeps repeated calls from appending the count
                // twice. Values of 100000 days or more are not shown.
                if (lblStatus.Text.IndexOf("days to expiry") == -1 && iDaysRem < 100000)
                    lblStatus.Text = lblStatus.Text + " " + (iDaysRem).ToString() + " days to expiry";
                 int iDemoTagsOrCaps = RecordsInTable(sEnv, "UserLog", " where TagAction = 'Add Selected'");
                if (LicData[0] == "Demo")
                {
                    if (CallingProgram == "SetTags" && IsSetTags())
                    {

                        // Text from ". Demo license" onwards is replaced rather than appended, so
                        // repeated calls keep a single up-to-date demo count; if it is absent, the
                        // demo text goes at the end.
                        int iDemoStart = lblStatus.Text.IndexOf(". Demo license");
                        if (iDemoStart == -1)
                            iDemoStart = lblStatus.Text.Length;
                        if (iDemoTagsOrCaps > iDemoMaxTagsOrCaptions)
                        { 
                            lblStatus.Text = lblStatus.Text.Substring(0, iDemoStart) + ". Demo license limit of " + iDemoMaxTagsOrCaptions.ToString() + " tags applied exceeded.";
                        }
                        else
                        {
                            lblStatus.Text = lblStatus.Text.Substring(0,iDemoStart) + ". Demo license limit = " + iDemoMaxTagsOrCaptions.ToString() + " tags applied. " + iDemoTagsOrCaps.ToString() + " tags applied.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {                
                LogError("AddExpiryDate", ex);
            }
        }
        /// <summary>
        /// Issues a 30-day demo license once per user and marker. If the marker key under
        /// HKCU\Software\Classes is missing, it is created, and a new encrypted demo key is stored
        /// in configuration and returned. If the marker already exists, the user is told and "" is
        /// returned, so a second demo cannot be issued while the marker remains.
        /// </summary>
        public static string SetDemoLic(ref VistaDBConnection VDBConnection, ref SqlConnection SQLConnection, ref Label lblStatus)
        {
            string DemoLicEntry = ".kkkkkk";
            // Check HKCU\Software\Classes for the demo marker key of the calling program
            // Ok to be cleared as we always show the same key (unlike LicenseKey which is different for each installation)
            switch (CallingProgram)
            {
                case "SetTags":
                    if (IsSetTags())
                    {
                        DemoLicEntry = ".jjjjjj";
                        break;
                    }
                    DemoLicEntry = ".llllll";                    
                    break;
            }
            RegistryKey r = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + DemoLicEntry);
            if (r == null)
            {
                // No installation found
                if (!CallingArgsPresent())
                {
                    // No args into program, used for licence
                }
                    // Creating the marker before storing the license means that any later call for
                    // the same marker takes the refusal path.
                    RegistryKey rsw = Registry.CurrentUser.CreateSubKey(@"Software\Classes");
                RegistryKey rk = rsw.CreateSubKey(DemoLicEntry);

                SimplerAES sAES = new SimplerAES();
                string sprogram = CallingProgram;
                if (bCaptionPro)
                    sprogram = "CaptionPro";
                string smaxusers = "2";
                if (bCaptionPro)
                    smaxusers = "25";
                string smaxrate = "2";
                if (IsSetTags())
                    smaxrate = "8";
                // The decrypted layout is Demo;expiry;max users;max rate;program. The expiry is
                // formatted with en-GB so that AddExpiryDate, which parses it as en-GB, reads the
                // day and month correctly. Max users is 25 for the bCaptionPro case, otherwise 2;
                // the rate is 8 in the tagging mode, otherwise 2.
                string sLic = sAES.EncryptToUrl("Demo;" + DateTime.Now.AddDays(30.0).ToString(CultureInfo.CreateSpecificCulture("en-GB")) + ";" + smaxusers + ";" + smaxrate  + ";" + sprogram );
                // An empty SQL Server connection string selects the local VistaDB connection as
                // the store for the key.
                if (SQLConnection.ConnectionString == "")
                {
                    SetConfig(ref VDBConnection, CallingProgram + "LicenseKey", sLic);
                }
                else
                {
                    SetConfig(ref SQLConnection, CallingProgram + "LicenseKey", sLic);
                }
                return sLic;
            }
            string sErr = "Demo period expired or 2nd demo license requested. Obtain and install license key to use " + CallingProgram;
            ShowUserError(sErr, "License Not Valid");
            lblStatus.Text = sErr;
            return "";
        }

        /// <summary>
        /// Returns the file size in MiB with at most one decimal: 1,572,864 bytes gives "1.5" and
        /// 1,000,000 bytes gives "1". Any error, including a missing file, gives "".
        /// </summary>
        public static string GetFileSizeMBytes(string sPath)
        {
            try
            {
                FileInfo FI = new FileInfo(sPath);
                double dFileSizeMB = FI.Length / 1048576.0;
                return dFileSizeMB.ToString("0.#"); ;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Reports the local database file size when the LocalConnection value in AppNameKey is a
        /// VistaDB connection. The file path is taken from between "Data Source='" and the next
        /// "'". Any other connection or any error gives "".
        /// </summary>
        public static string GetVistaDBSize()
        {
            try
            {
                string sconnection;
                sconnection = AppNameKey.GetValue("LocalConnection").ToString();
                if (IsVistaConnection(sconnection))
                {
                    string sDBFile = TextBetween(sconnection, "Data Source='", "'");
                    if (sDBFile != null)
                        return "Local DB Size = " + GetFileSizeMBytes(sDBFile) + " MBytes";
                    return "";
                }
                return "";
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Rebuilds the LocalShares table from the shares that WMI reports for a machine (the local
        /// one by default) and returns them as a list. The Use flag of each path is carried over
        /// from the old rows by exact, case-sensitive path match. On error, the shares gathered so
        /// far are returned and the failure is logged with any database error text.
        /// </summary>
        public static List<ShareDetails> ListShares(ref VistaDBConnection connection, string ipaddress = "", string username = "", string password = "")
        {
            // Run from setup form which may not have getconfig loaded

            List<ShareDetails> AllShares = new List<ShareDetails>();
            string sEr = "";
            try
            {
                if (connection.State == System.Data.ConnectionState.Closed)
                    connection.Open();

                ConnectionOptions opts = new ConnectionOptions();
                // Credentials and impersonation are set only when a username or password is given;
                // otherwise the current identity is used.
                if (username + password != "")
                {
                    opts.Impersonation = ImpersonationLevel.Impersonate;
                    opts.Username = username;
                    opts.Password = password;
                }
                if (ipaddress == "")
                    ipaddress = Environment.MachineName;
                ManagementScope scope = new ManagementScope(@"\\" + ipaddress + @"\root\cimv2");
                scope.Options = opts;
                // Paths marked in use are read before the table is cleared so their flag can be
                // restored on reinsert; the table is cleared only once the machine has answered.
                scope.Connect();
                // Used paths are read before the delete below, since they are the only record of
                // which shares were marked for use.
                DataTable dtShares = GetFromDB(ref connection, "Select LocalPath from LocalShares where [Use] = 1",ref sEr);
                List<string> lShares = new List<string>();
                foreach (DataRow drs in dtShares.Rows)
                {
                    lShares.Add(drs[0].ToString());
                }
                VistaDBCommand cmd = new VistaDBCommand();
                cmd.CommandText = "Delete from LocalShares";
                cmd.Connection = connection;
                cmd.ExecuteNonQuery();

                VistaDBCommand cmd1 = new VistaDBCommand("Insert Into LocalShares (ShareName,LocalPath,[Use]) Values (@ShareName,@LocalPath,@Use)");
                cmd1.Connection = connection;
                cmd1.Parameters.Add("@ShareName", VistaDBType.NVarChar, 500);
                cmd1.Parameters.Add("@LocalPath", VistaDBType.NVarChar, 500);
                cmd1.Parameters.Add("@Use", VistaDBType.Bit);

                // Every row of win32_share is listed, including administrative and system shares,
                // as they have Name and Path too.
                SelectQuery sq = new SelectQuery("select * from win32_share");
                using (ManagementObjectSearcher search = new ManagementObjectSearcher(scope, sq))
                {
                    ManagementObjectCollection sharecol = search.Get();
                    foreach (ManagementObject managementObject in sharecol)
                    {
                        Console.WriteLine("{0}", (managementObject["Name"]?.ToString() + " " + managementObject["Path"]?.ToString()));
                        AllShares.Add(new ShareDetails { ShareName = managementObject["Name"].ToString(), LocalPath = managementObject["Path"].ToString() });

                        cmd1.Parameters["@ShareName"].Value = managementObject["Name"].ToString();
                        cmd1.Parameters["@LocalPath"].Value = managementObject["Path"].ToString();
                        // A share keeps Use = 1 only if its path exactly matches one that was
                        // marked before; new paths start at 0.
                        if (lShares.Contains(managementObject["Path"].ToString()))
                            cmd1.Parameters["@Use"].Value = 1;
                        else
                            cmd1.Parameters["@Use"].Value = 0;
                        cmd1.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ListShares", ex,sEr);
            }
            return AllShares;
        }
        /// <summary>
        /// Same rebuild of LocalShares as the VistaDB overload, against SQL Server. Here the used
        /// paths are read before the WMI connection is made, and the table is cleared only after
        /// the connection succeeds.
        /// </summary>
        public static List<ShareDetails> ListShares(ref SqlConnection connection, string ipaddress = "", string username = "", string password = "")
        {
            // Run from setup form which may not have getconfig loaded

            List<ShareDetails> AllShares = new List<ShareDetails>();
            string sEr = "";
            try
            {
                if (connection.State == System.Data.ConnectionState.Closed)
                    connection.Open();

                ConnectionOptions opts = new ConnectionOptions();
                if (username + password != "")
                {
                    opts.Impersonation = ImpersonationLevel.Impersonate;
                    opts.Username = username;
                    opts.Password = password;
                }
                if (ipaddress == "")
                    ipaddress = Environment.MachineName;
                DataTable dtShares = GetFromDB(ref connection, "Select LocalPath from LocalShares where [Use] = 1", ref sEr);
                List<string> lShares = new List<string>();
                foreach (DataRow drs in dtShares.Rows)
                {
                    // The column is read by name as a string, so a null LocalPath in a used row
                    // throws here and goes to the catch before any rows are deleted.
                    lShares.Add(drs.Field<string>("LocalPath").ToString());
                }
                ManagementScope scope = new ManagementScope(@"\\" + ipaddress + @"\root\cimv2");
                scope.Options = opts;
                scope.Connect();   // the table is cleared only once the machine has answered
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Delete from LocalShares";
                cmd.Connection = connection;
                cmd.ExecuteNonQuery();

                SqlCommand cmd1 = new SqlCommand("Insert Into LocalShares (ShareName,LocalPath,[Use]) Values (@ShareName,@LocalPath,@Use)");
                cmd1.Connection = connection;
                cmd1.Parameters.Add("@ShareName", SqlDbType.NVarChar, 500);
                cmd1.Parameters.Add("@LocalPath", SqlDbType.NVarChar, 500);
                cmd1.Parameters.Add("@Use", SqlDbType.Bit);

                SelectQuery sq = new SelectQuery("select * from win32_share");
                using (ManagementObjectSearcher search = new ManagementObjectSearcher(scope, sq))
                {
                    ManagementObjectCollection sharecol = search.Get();
                    foreach (ManagementObject managementObject in sharecol)
                    {
                        Console.WriteLine("{0}", (managementObject["Name"]?.ToString() + " " + managementObject["Path"]?.ToString()));
                        AllShares.Add(new ShareDetails { ShareName = managementObject["Name"].ToString(), LocalPath = managementObject["Path"].ToString() });

                        cmd1.Parameters["@ShareName"].Value = managementObject["Name"].ToString();
                        cmd1.Parameters["@LocalPath"].Value = managementObject["Path"].ToString();
                        if (lShares.Contains(managementObject["Path"].ToString()))
                            cmd1.Parameters["@Use"].Value = 1;
                        else
                            cmd1.Parameters["@Use"].Value = 0;
                        cmd1.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ListShares", ex,sEr);
            }
            return AllShares;
        }




        /// <summary>
        /// Scales every column width by DPIScale, so SetDPIScale must run first. Each call
        /// multiplies again: with a scale of 0.8, a 100-pixel column becomes 80, and then 64 on a
        /// second call.
        /// </summary>
        public static void SetDGColwidths(DataGridView dg)
        {
            foreach (DataGridViewColumn c in dg.Columns)
            {
                c.Width = Convert.ToInt32(c.Width * DPIScale);
            }
        }

        public static void SetDPIScale()
        {
            try
            {
                RegistryKey r = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop\WindowMetrics", false);
                int DPIval = Convert.ToInt32(r?.GetValue("AppliedDPI") ?? 96);    // 96: the Windows default where the key is absent
                // The ratio is taken against 120, not 96: 96 gives 0.8, 120 gives 1.0 and 144
                // gives 1.2. DPIScale keeps its previous value if anything above throws.
                DPIScale = DPIval / 120d;
            }
            catch (Exception ex)
            {
                LogError("Failed to scale DPI value to current display value", ex);
            }
        }

        /// <summary>
        /// Resolves a backslash path to an Outlook folder by walking the session's folder tree one
        /// name at a time. The first element names a top-level store and each later element names a
        /// subfolder of the previous one. Any lookup that fails logs the error and returns null.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.Folder GetFolder(Microsoft.Office.Interop.Outlook.Application App,string folderPath)
        {
            Microsoft.Office.Interop.Outlook.Folder folder;
            string backslash = @"\";
            try
            {
                // A leading "\\" is removed so the first element is a store name. For example,
                // "\\Mailbox\Inbox\Reports" splits into Mailbox, Inbox and Reports.
                if (folderPath.StartsWith(@"\\"))
                {
                    folderPath = folderPath.Remove(0, 2);
                }
                String[] folders = folderPath.Split(backslash.ToCharArray());
                folder = App.Session.Folders[folders[0]]
                    as Microsoft.Office.Interop.Outlook.Folder;
                // A null top-level store skips the walk and returns null without logging.
                if (folder != null)
                {
                    for (int i = 1; i <= folders.GetUpperBound(0); i++)
                    {
                        logger.Debug("Folderpath element "+i.ToString() + "  = " + folders[i]);
                        Microsoft.Office.Interop.Outlook.Folders subFolders = folder.Folders;
                        // A step that is not found (null or a throw) ends the walk with null.
                        try
                        {
                            folder = subFolders[folders[i]]
                              as Microsoft.Office.Interop.Outlook.Folder;
                            if (folder == null)
                            {
                                Exception er = new Exception();
                                LogError("Error Getting Email folder", er, "Subfolders session :" + subFolders.Session.ToString() + " i = " + i.ToString(), "Error", false);
                                return null;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("Error Getting Email folder", ex, "FolderPath = " + folderPath, "Error", false);
                            return null;
                        }
                    }
                }
                return folder;
            }
            catch(Exception ex)
            {
                LogError("Error Getting Email folder", ex, "FolderPath = " + folderPath, "Error", false);
                return null;
            }
        }

        /// <summary>
        /// Turns a local folder into a UNC path through the first row of the shared Shares table
        /// whose LocalPath is the folder or an ancestor of it. Machine names come from
        /// NetworkMachineName. A folder under no share is returned unchanged.
        /// </summary>
        public static string ShowAsShare(string sFolder)
        {
            string sUncPath = sFolder;
            foreach (DataRow dr in Shares.Rows)
            {
                // Trimming the trailing backslash lets a drive-root share such as C:\ (trimmed to
                // C:) still match C:\Data through the "C:\" prefix test.
                string sPath = dr.Field<string>("LocalPath").TrimEnd('\\');
                // Match is the share root itself or a folder below it, case-sensitive, and the
                // first matching row wins.
                if (sFolder == sPath || sFolder.StartsWith(sPath + @"\"))
                {
                    // The rest after the share root keeps its separator: C:\Data\Docs with share
                    // Data at C:\Data becomes \\machine\Data\Docs, and C:\Data itself \\machine\Data.
                    sUncPath = @"\\" + NetworkMachineName + @"\" + dr.Field<string>("ShareName") + sFolder.Substring(sPath.Length);
                    return sUncPath;
                }
            }
            return sUncPath;
        }

        /// <summary>
        /// Returns true only for a non-empty value whose text is "true" in any letter case. "True"
        /// and "TRUE" pass, while "1", "yes", null or an empty value give false.
        /// </summary>
        public static bool TestRegKeyValTrue(object RegKeyVal)
        {
            if (IsObjNullOrEmpty(RegKeyVal))
            {
                return false;
            }
            else
            {
                if (RegKeyVal.ToString().ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Adds and rebuilds indexes on Files for the 10-to-11 schema step. sFile is a VistaDB file
        /// path when IsVistaConnection accepts it, otherwise a SQL Server connection string.
        /// </summary>
        private static void ChangeDB10to11(string sFile,string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBCommand cmd = new VistaDBCommand())
                    {
                        VistaDBConnection connection = new VistaDBConnection("Data Source='" + sFile + "'");
                        connection.Open();
                        cmd.Connection = connection;
                        // On VistaDB the statements run in sequence with no inner catch, so the
                        // first failure skips the remaining statements and is logged by the outer
                        // catch.
                        cmd.CommandText = "CREATE INDEX IX_Files_Modified ON Files (Modified Desc)";
                        cmd.ExecuteNonQuery();
                        // Dropping and recreating GatherTime_Index rebuilds it with a descending
                        // GatherTime key.
                        cmd.CommandText = "DROP INDEX GatherTime_Index ON Files";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "CREATE INDEX GatherTime_Index ON Files (GatherTime Desc)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "CREATE INDEX IX_Files_GatherTime_Modified ON Files (GatherTime Desc, Modified Desc)";
                        cmd.ExecuteNonQuery();
                        connection.Dispose();
                    }
                }
                else
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        SqlConnection connection = new SqlConnection(sFile);
                        connection.Open();
                        cmd.Connection = connection;
                        // On SQL Server each statement has its own empty catch, so an index that
                        // already exists, or is absent for the drop, does not stop the others.
                        try
                        {
                            cmd.CommandText = "CREATE INDEX IX_Files_Modified ON dbo.Files (Modified Desc)";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            cmd.CommandText = "DROP INDEX GatherTime_Index ON dbo.Files";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            cmd.CommandText = "CREATE INDEX GatherTime_Index ON dbo.Files (GatherTime Desc)";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            cmd.CommandText = "CREATE INDEX IX_Files_GatherTime_Modified ON dbo.Files (GatherTime Desc, Modified Desc)";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        connection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB10to11", ex);
            }
        }
        /// <summary>
        /// Widens the FIND and REPLACE columns of TEXTREGEX to NVARCHAR(500) and then stores NewVer
        /// as the DBVersion configuration value. sFile is a VistaDB file path or a SQL Server
        /// connection string, as for the earlier step.
        /// </summary>
        private static void ChangeDB11to12(string sFile,string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBCommand cmd = new VistaDBCommand())
                    {
                        VistaDBConnection connection = new VistaDBConnection("Data Source='" + sFile + "'");
                        connection.Open();
                        cmd.Connection = connection;
                        cmd.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [FIND] NVARCHAR(500)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [REPLACE] NVARCHAR(500)";
                        cmd.ExecuteNonQuery();
                        // The version is written last, so if either column change throws, the step
                        // is logged and the stored version stays at its old value.
                        cmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmd.Parameters.AddWithValue("@NewVer", NewVer);
                        cmd.ExecuteNonQuery();
                        connection.Dispose();
                    }
                }
                else
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        SqlConnection connection = new SqlConnection(sFile);
                        connection.Open();
                        cmd.Connection = connection;
                        cmd.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [FIND] NVARCHAR(500)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [REPLACE] NVARCHAR(500)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmd.Parameters.AddWithValue("@NewVer", NewVer);
                        cmd.ExecuteNonQuery();
                        connection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ChangeDB11to12", ex);
            }
        }
    }
}
