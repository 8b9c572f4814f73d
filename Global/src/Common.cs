using System;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Cryptography;
using VistaDB;
using System.Configuration;
using log4net;
using VistaDB.DDA;
using VistaDB.Provider;
using System.Net;
using SearchAPILib;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Security.Principal;

namespace Global
{
    public static partial class Common
    {
        private static ISearchQueryHelper cHelper;
        public static VistaDBDataAdapter adTextRegexVDB;
        public static VistaDBDataAdapter adSourceIndexesVDB;
        public static SqlDataAdapter adTextRegex;
        public static SqlDataAdapter adSourceIndexes;
        public static int MinKeywords;
        public static int MaxKeywords;
        public static int Mismatches;
        public static double KeywordsPercent;
        public static bool UseFirst;
        public static int MaxWords;
        public static string UnpackDataStore;
        public static string FileOpened;
        public static bool bDebug;
        public static bool bEmailTo;
        public static bool bStop;
        public static string sMatchClusterVector;
        public static string sShareSearch;
        public static string AdvancedSearchQuery;
        public static string UserQuery;
        public static int ResultCount;
        public static int QueryMode;
        public static object properties;
        public static Outlook.MailItem mailItem;
        public static string LaunchApp;
        public static int MailItemCount;
        public static string ClassifierLocation;
        public static double KlarityThreshold;
        public static int giFileID;
        public static int giIndexID;
        public static bool bDADatabase;
        public static IEnumerable<int> lst1;
        public static IEnumerable<int> lst2;
        public static IEnumerable<int> pId;
        public static Process proc;
        public static int iMaxUsers;
        public static int iUserCount;

        [DllImport("shell32.dll")]
        public static extern int FindExecutable(string fileName, string fileDir, StringBuilder buffer);

        [DllImport("mpr.dll", PreserveSig = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length
        );
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern uint AssocQueryString(
            AssocF flags, 
            AssocStr str, 
            string pszAssoc, 
            string pszExtra,
            [Out] StringBuilder pszOut, 
            ref uint pcchOut);

        private static string ReadStrFromHKLM(string key)
        {
            return ReadStrFromHKLM(key, null);
        }
        private static string ReadStrFromHKLM(string key, string value)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);
            if (rk == null) {
                // Didn't find the key in the default view, so try the 64-bit registry view.
                RegistryKey lm64bit = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                rk = lm64bit.OpenSubKey(key);
                if (rk == null) {
                    // key was not found
                    return null;
                }
            }
            using(rk) {
               return (string)rk.GetValue(value);
            }
        }
        
        public static double ToDouble(string sIn)
        {

            double Dout = 0;
            int Per = -1;
            int Com = -1;

            try
            {
                //Clean up your number format if it has a comma in it...
                System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
                //Is there a Period in your Number?
                Per = sIn.IndexOf('.');
                if (!(Per == -1))
                {
                    nfi.NumberDecimalSeparator = ".";
                }
                //Is there a Comma in your Number?
                Com = sIn.IndexOf(',');
                if (!(Com == -1))
                {
                    nfi.NumberDecimalSeparator = ",";
                }
                //So your format has a comma in it, lets see where it is...
                if (!(Com == -1) && !(Per == -1))
                {
                    //What comes first, a comma or period/dot/decimal
                    if (Com < Per)
                    {
                        nfi.NumberGroupSeparator = ",";
                        nfi.NumberDecimalSeparator = ".";
                    }
                    else
                    {
                        nfi.NumberGroupSeparator = ".";
                        nfi.NumberDecimalSeparator = ",";
                    }
                }
                //Now transfer your string
                Dout = Convert.ToDouble(sIn, nfi);
                return Dout;
            }
            catch (Exception e1)
            {
                LogError("ToDouble Error", e1);
                return Dout;
            }
        }
        public static void CopyToClipboard(string sText, bool bShowMsg=true)
        {
            try
            {
                // Copy the text to the clipboard
                Clipboard.SetDataObject(sText,false,5,200);
                if (bShowMsg) MessageBox.Show("String " + sText + " copied to Clipboard.");
            }
            catch (Exception e1)
            {
                MessageBox.Show("Problem setting clipboard text - " + e1.Message);
            }
        }
        public static string GetFilterList()
        {
            string sFilterList = "";
            string FilterClsid;

            // Find all the file extensions by looking in the Software\Classes folder
            RegistryKey rkClasses = Registry.LocalMachine.OpenSubKey(@"Software\Classes");
            if (rkClasses == null) return null;
            using (RegistryKey rkClassesNoEvil = rkClasses) 
            {
                foreach(string strClass in rkClasses.GetSubKeyNames()) {
                    if(strClass[0] == '.')
                    { // is this a file extension?
                        // Open the PersistentHandler subkey for the file extension
                        // If the open fails, then no PersistentHandler
                        RegistryKey rkCurFilter = Registry.LocalMachine.OpenSubKey(@"Software\Classes\" + strClass + @"\PersistentHandler");
                        if(rkCurFilter == null)
                        {
                          // This file extension does not have a PersistentHandler
                          continue;
                        }
                        using (rkCurFilter) {
                            FilterClsid = (string)rkCurFilter.GetValue(null);
                        }
                        if(FilterClsid != null)
                        { // PersistentHandler found
                          string strPersistAddin = ReadStrFromHKLM(@"Software\Classes\CLSID\" + FilterClsid + 
            @"\PersistentAddinsRegistered\{89BCB740-6119-101A-BCB7-00DD010655AF}");
                          string strInproc = ReadStrFromHKLM(@"Software\Classes\CLSID\" + 
                              strPersistAddin + @"\InprocServer32");
                          if(strInproc != null && strPersistAddin != null && 
                             strInproc.IndexOf("query.dll") < 0)
                          {
                            // Any IFilter other than query.dll is recognized
                            sFilterList = sFilterList + strClass.ToLower() + ";";
                          }
                        }
                    }
                }
                return sFilterList;
            }
        }
        public static bool IsPDFIfilterInstalled()
        {
            try
            {
                string FilterClsid;

                // Find all the file extensions by looking in the Software\Classes folder
                RegistryKey rkClasses = Registry.LocalMachine.OpenSubKey(@"Software\Classes");
                using (RegistryKey rkClassesNoEvil = rkClasses)
                {
                    foreach (string strClass in rkClasses.GetSubKeyNames())
                    {
                        if (strClass[0] == '.')
                        { // is this a file extension?
                            // Open the PersistentHandler subkey for the file extension
                            // If the open fails, then no PersistentHandler
                            RegistryKey rkCurFilter = Registry.LocalMachine.OpenSubKey(@"Software\Classes\" + strClass + @"\PersistentHandler");
                            if (rkCurFilter == null)
                            {
                                // This file extension does not have a PersistentHandler
                                continue;
                            }
                            using (rkCurFilter)
                            {
                                FilterClsid = (string)rkCurFilter.GetValue(null);
                            }
                            if (FilterClsid != null)
                            { 
                                // PersistentHandler found
                                string strPersistAddin = ReadStrFromHKLM(@"Software\Classes\CLSID\" + FilterClsid +
                                    @"\PersistentAddinsRegistered\{89BCB740-6119-101A-BCB7-00DD010655AF}");
                                string strInproc = ReadStrFromHKLM(@"Software\Classes\CLSID\" +
                                    strPersistAddin + @"\InprocServer32");
                                if (strInproc != null && strPersistAddin != null &&
                                    strInproc.IndexOf("query.dll") < 0 && strClass.ToLower() == ".pdf")
                                {
                                    // Any IFilter other than query.dll for PDF is found
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }
            }
            catch(Exception e1)
            {
                ShowUserError("Error in IsPDFIfilterInstalled - " + e1.Message);
                return false;
            }
        }
        public static bool IsDoubleRealNumber(string valueToTest)
        {
            double outResult;
            if (Double.TryParse(valueToTest, out outResult))
            {
                if(!Double.IsInfinity(outResult) && !Double.IsNaN(outResult))  return true;
                else return false;
            }
            else return false;
        }
        public static string AssocQueryString(AssocStr association, string extension)
        {
            uint length = 0;
            uint ret;
            try { ret = AssocQueryString(AssocF.None, association, extension, null, null, ref length); }
            catch (TypeLoadException) { return ""; }     // no shell file associations on this platform (no such DLL or entry point)
            if (ret != 1) throw new InvalidOperationException("Could not determine associated string");
            var sb = new StringBuilder((int) length); // (length-1) will probably work too as the marshaller adds null termination
            ret = AssocQueryString(AssocF.None, association, extension, null, sb, ref length);
            if (ret != 0) throw new InvalidOperationException("Could not determine associated string");
            return sb.ToString();
        }
        public static string WindowsProductName()
        {
            // https://stackoverflow.com/questions/1209847/how-to-tell-what-version-of-windows-without-vanity-edition-name
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            return (string)regKey?.GetValue("ProductName") ?? "";
        }
        public static string GetTempPath()
        {
            string path = System.Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath();
            if (!path.EndsWith(@"\")) path += @"\";
            return path;
        }
        public static bool ArrayNotNullorEmpty(string[] sArray)
        {
            if (sArray == null) return false;
            else if (sArray.GetUpperBound(0) >= 0) return true;
            else return false;
        }
        public static void LogMessageToFile(string msg)
        {
            StreamWriter sw = System.IO.File.AppendText(GetTempPath() + "SetTags Log.txt");
            try
            {
                string logLine = System.String.Format(
                    "{0:G}: {1}.", System.DateTime.Now, msg);
                sw.WriteLine(logLine);
            }
            finally
            {
                sw.Close();
            }
        }
        public static bool IsSetTags()
        {
            return ! Common.bCaptionPro;
        }
        public static string[] GetFilesOrderByModDate(string path, string searchPattern, 
            SearchOption searchOption = SearchOption.TopDirectoryOnly, string SkipString = "")
        {
            try
            {
                Regex reSearchPattern = new Regex(searchPattern, RegexOptions.IgnoreCase);
                var directory = new DirectoryInfo(path);
                IEnumerable<string> files = (from file in directory.EnumerateFiles("*.*", searchOption)
                        where reSearchPattern.IsMatch(Path.GetExtension(file.Name))
                        orderby file.LastWriteTime
                        select file.FullName);
                if (SkipString != "")
                {
                    List<string> result = new List<string>();
                    List<string> items = files.ToList();
                    for (int i = 0; i < items.Count(); i++)
                    {
                        if (items[i].IndexOf(SkipString) == -1)
                        {
                            result.Add(items[i]);
                        }
                    }
                    string[] resultString = new string[0];
                    if (result.Count > 0) resultString = result.ToArray();
                    return resultString;
                }
                else return files.ToArray();
            }
            catch(Exception e1)
            {
                LogError("GetFilesOrderByModDate Error", e1);
                return new string[0];
            }
        }
         
        public static string[] GetFilesOrdered(string path, string searchPattern, 
            SearchOption searchOption = SearchOption.TopDirectoryOnly, string SkipString = "") 
        {
            try
            {
                Regex reSearchPattern = new Regex(searchPattern, RegexOptions.IgnoreCase);
                var directory = new DirectoryInfo(path);

                IEnumerable<string> files = null;
                switch(GetConfig(sEnv,"cboFolderOrder",false))
                {
                    case "Modified Date":
                        files = (from file in directory.EnumerateFiles("*.*", searchOption)
                                    where reSearchPattern.IsMatch(Path.GetExtension(file.Name))
                                orderby file.LastWriteTime
                                select file.FullName);
                       break;
                    case "File Name":
                        files = (from file in directory.EnumerateFiles("*.*", searchOption)
                                    where reSearchPattern.IsMatch(Path.GetExtension(file.Name))
                                orderby file.Name
                                select file.FullName);
                        break;
                    case "Created Date":
                        files = (from file in directory.EnumerateFiles("*.*", searchOption)
                                    where reSearchPattern.IsMatch(Path.GetExtension(file.Name))
                                orderby file.CreationTime
                                select file.FullName);
                        break;
                    case "Custom":
                        files = (from file in directory.EnumerateFiles("*.*", searchOption)
                                    where reSearchPattern.IsMatch(Path.GetExtension(file.Name))
                                    select file.FullName);
                        break;
                }
                if (SkipString != "")
                {
                    List<string> result = new List<string>();
                    List<string> items = files.ToList();
                    for (int i = 0; i < items.Count(); i++)
                    {
                        if (items[i].IndexOf(SkipString) == -1)
                        {
                            result.Add(items[i]);
                        }
                    }
                    string[] resultString = new string[0];
                    if (result.Count > 0) resultString = result.ToArray();
                    return resultString;
                }
                else return files.ToArray();
            }
            catch (Exception e1)
            {
                LogError("GetFilesOrderByModDate Error", e1);
                return new string[0];
            }
        }
        public static bool CheckFileStatus(string sPath, Common.FileStatus FileStatus)
        {
            if (string.IsNullOrEmpty(sPath)) return false;
            string sExt = Path.GetExtension(sPath).ToLower();
            switch (FileStatus)
            {
                case Common.FileStatus.InternalViewable:
                    if (sExt == ".pdf") return true;
                    else return CheckFileExtMediaPlayer(sExt) || CheckFileExtPictureBox(sExt);
                case Common.FileStatus.Captionable:
                    switch (sExt)
                    {
                        case ".jpg":
                        case ".jpeg":
                        case ".tif":
                        case ".tiff":
                        case ".3g2":
                        case ".3gp":
                        case ".3gp2":
                        case ".3gpp":
                        case ".aif":
                        case ".aifc":
                        case ".aiff":
                        case ".asf":
                        case ".cda":
                        case ".m1v":
                        case ".m3u":
                        case ".m4v":
                        case ".mov":
                        case ".mp2":
                        case ".mp4":
                        case ".mp4v":
                        case ".mpa":
                        case ".mpe":
                        case ".mpeg":
                        case ".wav":
                        case ".wm":
                        case ".wma":
                            return true;
                        case ".pdf":
                            return true;
                        default:
                            break;
                    }
                    return false;
                case Common.FileStatus.CaptionableAndSearchable:
                    switch (sExt)
                    {
                        case ".pdf":
                            if (checkInstalled("PDF-ShellTools")) return true;
                            break;
                        case ".jpg":
                        case ".jpeg":
                        case ".tif":
                        case ".tiff":
                            return true;
                        default:
                            break;
                    }
                    return false;
                case Common.FileStatus.CaptionInImage:
                    switch (sExt)
                    {
                    case ".jpg":
                    case ".jpeg":
                            return true;
                    }
                    return false;
                case Common.FileStatus.PhotosApp:
                            switch (sExt)
                            {
                                case ".jpg":
                                case ".jpeg":
                                case ".tif":
                                case ".tiff":
                                case ".gif":
                                case ".bmp":
                                case ".rle":
                                case ".png":
                                case ".ico":
                                    return true;
                            }
                            return false;
                case Common.FileStatus.PictureBox:
                    if (sExt == ".pdf" && Common.IsSetTags()) return true;
                    return CheckFileExtPictureBox(sExt);
                case Common.FileStatus.MediaPlayer:
                    return CheckFileExtMediaPlayer(sExt);
                case Common.FileStatus.Image:
                    return CheckFileExtPictureBox(sExt);
                case Common.FileStatus.Video:
                    return CheckFileExtMediaPlayer(sExt);
                case Common.FileStatus.ImageFile:
                    return File.Exists(sPath) && CheckFileExtPictureBox(sExt);
                case Common.FileStatus.VideoFile:
                    return File.Exists(sPath) && CheckFileExtMediaPlayer(sExt);
                case Common.FileStatus.Checked:     // an existing file whose caption can be read and edited
                    return File.Exists(sPath) && (CheckFileStatus(sPath, Common.FileStatus.CaptionInImage) || (!IsSetTags() && IsCaptionableVideo(sExt)));
                case Common.FileStatus.Tagged:      // an existing file that can take tags (SetTags) or captions
                    return File.Exists(sPath) && CheckFileStatus(sPath, IsSetTags() ? Common.FileStatus.InternalViewable : Common.FileStatus.Captionable);
                case Common.FileStatus.FileSharingError:
                    return File.Exists(sPath) && IsFileLocked(sPath, false);
            }
            return false;
        }
        public static bool CallingArgsPresent()
        {
            if (CallingArgs != null)
            {
                if (CallingArgs.GetUpperBound(0) == -1) return false;
                else return true;
            }
            else return false;
        }
        public static bool HasJpegHeader(string filename)
        {
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
            {
                UInt16 soi = br.ReadUInt16();  // Start of Image (SOI) marker (FFD8)
                UInt16 marker = br.ReadUInt16(); // Next marker 
                return ((soi == 0xd8ff) && ((marker & 0xe0ff) == 0xe0ff));
            }

        }
        public static bool CheckFileExtPictureBox(string sExt)
        {
            switch (sExt.ToLower())
            {
                case ".pdf":
                case ".bmp":
                case ".emf":
                case ".exif":
                case ".gif":
                case ".ico":
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".tif":
                case ".tiff":
                    return true;
                default:
                    return false;
            }
        }
        public static bool CheckFileExtMediaPlayer(string sExt)
        {
            switch (sExt.ToLower())
            {
                case ".3g2":
                case ".3gp":
                case ".3gp2":
                case ".3gpp":
                case ".aif":
                case ".aifc":
                case ".aiff":
                case ".asf":
                case ".avi":
                case ".cda":
                case ".m1v":
                case ".m3u":
                case ".m4v":
                case ".m4p":
                case ".mov":
                case ".mp2":
                case ".mp3":
                case ".mp4":
                case ".mp4v":
                case ".mpa":
                case ".mpe":
                case ".mpeg":
                case ".mpg":
                case ".wav":
                case ".wm":
                case ".wma":
                case ".wmv":
                    return true;
                default:
                    return false;
            }
        }
        public static bool checkInstalled(string c_name)
        {
            // Search in: LocalMachine
            string displayName;
            string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath);
            if (key != null)
            {
                foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                {
                    displayName = subkey.GetValue("DisplayName") as string;
                    if (displayName != null && displayName.Contains(c_name))
                        return true;
                }
                key.Close();
            }

            // Search in: LocalMachine\Wow6432Node
            keyPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            key = Registry.LocalMachine.OpenSubKey(keyPath);
            if (key != null)
            {
                foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                {
                    displayName = subkey.GetValue("DisplayName") as string;
                    if (displayName != null && displayName.Contains(c_name))
                        return true;
                }
                key.Close();
            }

            // NOT FOUND
            return false;
        }
        public static string GetUNC2(string path)
        {
            try
            {
                if (path == @"\\\\") return path;
                StringBuilder sb = new StringBuilder(512);
                int size = sb.Capacity;
                // look up the UNC path from the drive name
                int error = WNetGetConnection(path, sb, ref size);
                if (error != 0) return path;
                return sb.ToString();
            }
            catch (Exception e1)
            {
                LogError("GetUNC2 Error", e1, "", "Error", false);
                return path;    // no mapping known, as when the lookup finds none
            }
        }
        public static bool RemoteURLExists(string url)
        {
            try
            {
                //Creating the HttpWebRequest
                url = Uri.EscapeDataString(url);
                url = url.Replace("%2F", "/");
                url = url.Replace("%3A", ":");
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //Setting the Request method HEAD, you can also use GET too.
                request.Method = "HEAD";
                request.UseDefaultCredentials = true;
                request.PreAuthenticate = true;
                request.Credentials = CredentialCache.DefaultCredentials;
                //Getting the Web Response.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)

                // Returning true if the HTTP status code is OK (200)
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                //Any exception will returns false.
                return false;
            }
        }
        public static int IndexOfNth(string str, char c, int n)
        {
            int retVal = n;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == c)
                {
                    retVal--;
                    if (retVal == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;  // Not found n-th char
        }
        public static void ExtractPstFile(string PstFilenameIn, string outFolder, string password = "")
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application appLicationLateBinding;
                appLicationLateBinding = (Microsoft.Office.Interop.Outlook.Application)System.Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                Microsoft.Office.Interop.Outlook.Application o = appLicationLateBinding;
                Microsoft.Office.Interop.Outlook.NameSpace mapi = o.GetNamespace("MAPI");

                string StoreFilePath = "";
                for (int i = 1; i <= mapi.Stores.Count; i++)
                {
                    StoreFilePath = Path.GetDirectoryName(mapi.Stores[i].FilePath);
                    if (PstFilenameIn.IndexOf(StoreFilePath) == 0) return; // PST file is already open in Outlook
                }

                //Logon
                mapi.Session.Logon("outlook", "", false, true);
                //Add PST file (Outlook Data File)
                mapi.Session.AddStore(PstFilenameIn);
                //This line will add the PST file to the end of folders collections and we can say it will be last one
                Outlook.MAPIFolder f = mapi.Session.Folders.GetLast();

                // call function to process folder and it's sul folders
                ProcessFolder(f, outFolder);

                // Remove PST file
                mapi.Session.RemoveStore(f);
                //Log off
                mapi.Logoff();

                mapi = null;
                o.Quit();
                o = null;
                appLicationLateBinding.Quit();appLicationLateBinding = null;
            }
            catch (Exception e1)
            {
                LogError("ExtractPstFile", e1, "", "Error", false);
            }
        }
    }
}
