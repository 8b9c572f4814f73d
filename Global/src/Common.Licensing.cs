/*
 * Provides static helpers on the shared Common class: date and email checks, classifying paths by
 * drive type and file system, and the licensing and database start-up sequence. IsLicensed takes
 * or looks up a key and passes it to CheckLicense. CheckLicense decrypts the key into
 * semicolon-separated fields, fills the caller's LicenseDetails dictionary and counts current
 * users from drive files, an uploaded MAC list, caption counts and the UserLog table. It returns a
 * status string that IsLicensed classifies and shows on the label. SetConnections fills the shared
 * sEnv/sEnvNetwork strings, Vista flags and connection objects from the registry. SetDBConnection2
 * needs those strings already set, then recreates connections, seeds a license key and upgrades
 * both databases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using VistaDB.Provider;
using Microsoft.VisualBasic;
using System.Media;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Http;
using IOPath = System.IO.Path;

namespace Global
{
        public static partial class Common
        {
                /// <summary>
                /// Returns true only when the object's text matches one of the exact patterns below
                /// and is neither DateTime.MinValue nor DateTime.MaxValue. Any parse failure is
                /// caught and gives false. A null argument throws at the ToString call, because
                /// that call sits before the try block.
                /// </summary>
                public static bool IsDate(object obj)           // checks a date expression to see if it a valid date format
                {
                        string strDate = obj.ToString();
                        try
                        {
                                // Both month-first and day-first layouts are accepted, with
                                // 12-hour (hh, h) and 24-hour (HH, H) hours. Every pattern
                                // requires seconds, so a date and time written without seconds
                                // never matches. A day number above 12 can only match the
                                // day-first patterns.
                                string[] formats = {"MM/dd/yyyy hh:mm:ss",
                                                    "MM/dd/yyyy hh:mm:ss tt",
                                                    "M/d/yyyy h:mm:ss tt",
                                                    "dd/MM/yyyy HH:mm:ss",
                                                    "dd/MM/yyyy HH:mm:ss tt",
                                                    "d/M/yyyy H:mm:ss tt",
                                                    "d/M/yyyy H:mm:ss",
                                                    "dd/MM/yyyy hh:mm:ss",
                                                    "dd/MM/yyyy hh:mm:ss tt",
                                                    "d/M/yyyy h:mm:ss tt",
                                                    "d/M/yyyy h:mm:ss"};

                                // With an array of formats, the whole string must match at least
                                // one pattern exactly. DateTimeStyles.None rejects leading or
                                // trailing spaces. In custom formats '/' stands for the current
                                // culture's date separator and 'tt' for its AM/PM designators, so
                                // the same text can pass on one machine and fail on another.
                                DateTime myDateTime = DateTime.ParseExact(strDate, formats, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                                if (myDateTime != System.DateTime.MinValue && myDateTime != System.DateTime.MaxValue) return true;
                                else return false;
                        }
                        catch { return false; }
                }

                /// <summary>
                /// Asks WMI for every network adapter configuration and keeps the MacAddress of the
                /// first one, in enumeration order, whose IPEnabled flag is true. The result is an
                /// empty string when no adapter is IP-enabled. GetDesktopNetworkUsers compares the
                /// lines of its licence files against this exact text.
                /// </summary>
                public static string GetMACAddress()
                {
                        ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                        ManagementObjectCollection moc = mc.GetInstances();
                        string MACAddress = string.Empty;
                        foreach (ManagementObject mo in moc)
                        {
                                // Once a MAC address has been taken, later adapters are skipped
                                // but the loop keeps running so each one is still disposed below.
                                if (MACAddress == string.Empty)  // only return MAC Address from first card 
                                {
                                        if ((bool)mo["IPEnabled"] == true) MACAddress = mo["MacAddress"].ToString();
                                }
                                mo.Dispose();
                        }
                        return MACAddress;
                }

                /// <summary>
                /// Shows one message box per drive on the machine, with its name and drive type.
                /// The volume label and file system are read only when IsReady is true, because
                /// DriveInfo throws IOException for those properties on a drive with no media, such
                /// as an empty card reader.
                /// </summary>
                public static void AllDrives()
                {
                        DriveInfo[] allDrives = DriveInfo.GetDrives();

                        foreach (DriveInfo d in allDrives)
                        {
                                string sTemp = "Drive \t" + d.Name + "\r\n";
                                sTemp += "Drive \t" + d.DriveType.ToString() + "\r\n";
                                if (d.IsReady == true)
                                {
                                        sTemp += "Volume Label\t" + d.VolumeLabel + "\r\n";
                                        sTemp += "File system\t" + d.DriveFormat + "\r\n";
                                }
                                MessageBox.Show(sTemp);
                        }
                }
                // checks path to see if it is part of a cloud drive, onedrive or gdrive etc

                public static bool IsCloudPath(string sPath)
                {
                        // A case-sensitive substring test anywhere in the path. A path with a
                        // folder named OneDrive returns true, but one containing only a lower-case
                        // onedrive returns false. A null path throws at IndexOf, since nothing
                        // here catches it.
                        string[] sCloudPaths = { "OneDrive", "GDrive" };
                        foreach (string s in sCloudPaths)
                        {
                                if (sPath.IndexOf(s) != -1) return true;
                        }
                        return false;
                }


                // If it is a valid file or a valid directory check the path to see if it is a network drive

                public static bool IsNetworkPath(string sPath)
                {
                        // Only paths that exist as a file or folder are classified; a missing path
                        // returns false before any drive lookup. Paths starting with two
                        // backslashes (UNC) count as network. Otherwise the first character is
                        // taken as the drive letter and DriveInfo reports whether that drive is a
                        // network drive. An existing local path falls through to the final false.
                        // Any exception, for example from a one-character path at Substring, is
                        // logged and also ends in false.
                        try
                        {
                                if (File.Exists(sPath) || Directory.Exists(sPath))
                                {
                                        string cc2 = sPath.Substring(0, 2);
                                        if (cc2 == @"\\") return true;
                                        // Only the first character names the drive, so a path
                                        // starting with Z followed by a colon looks up drive Z and
                                        // its DriveType.
                                        DriveInfo NET = new DriveInfo(sPath.Substring(0, 1));
                                        if (NET.DriveType == DriveType.Network) return true;
                                }
                                else return false;
                        }
                        catch (Exception ex) { LogError("IsNetwork Path Error", ex); }
                        return false;
                }

                //- If the file path is not on a a windows NTFS based system. 

                public static bool IsNonNTFSPath(string sPath)
                {
                        // Unlike IsNetworkPath, no existence check is made. True is returned for a
                        // UNC prefix, for a network-type drive, and for any drive whose format
                        // text is not exactly "NTFS", such as FAT32 or exFAT. Reading DriveFormat
                        // on a drive that isn't ready throws; that exception, like one from a path
                        // shorter than two characters, is logged and the result is false.
                        try
                        {
                                string cc2 = sPath.Substring(0, 2);
                                if (cc2 == @"\\") return true;
                                DriveInfo NET = new DriveInfo(sPath.Substring(0, 1));
                                if (NET.DriveType == DriveType.Network) return true;
                                if (NET.DriveFormat != "NTFS") return true;
                        }
                        catch (Exception ex) { LogError("IsNonNTFSPath Error", ex); }
                        return false;
                }

                public static bool IsNonWindows(string sPath)
                {
                        string sFormat = "";
                        try
                        {
                                string cc2 = sPath.Substring(0, 2);
                                // For a UNC path the whole path is handed to DriveInfo; for any
                                // other path only the first character is used as the drive letter.
                                if (cc2 == @"\\")
                                {
                                        DriveInfo d = new DriveInfo(sPath);
                                        sFormat = d.DriveFormat;
                                }
                                else
                                {
                                        DriveInfo d = new DriveInfo(sPath.Substring(0, 1));
                                        sFormat = d.DriveFormat;
                                }
                                // True means the file system is neither NTFS nor FAT32 (an exFAT
                                // drive, for example). The single & evaluates both comparisons,
                                // which with two bool operands gives the same result as &&. Any
                                // exception while getting the format is logged and gives false.
                                if (sFormat != "NTFS" & sFormat != "FAT32") return true; else return false;
                        }
                        catch (Exception ex) { LogError("IsNonWindows Error", ex); }
                        return false;
                }



                // this function checks a caption to make sure it is not empty or just contains the 'new line' character - used in the word import routine

                public static string EmptyIfNewLinePresent(string sCaption)
                {
                        // Blanks the caption when it contains a line break anywhere, not just when
                        // it consists only of one. A caption made of two words separated by
                        // Environment.NewLine comes back as an empty string, while one without a
                        // break is returned unchanged.
                        if (IsNewLinePresent(sCaption)) return ""; else return sCaption;
                }

                // this function checks a caption to see if it contains a 'new line' character - used in the word import routine

                public static bool IsNewLinePresent(string sCaption)
                {
                        // Environment.NewLine is the two-character carriage return plus line feed
                        // pair on Windows, so a caption holding only a bare line feed is reported
                        // as having no new line. A null caption throws at IndexOf.
                        if (sCaption.IndexOf(Environment.NewLine) == -1) return false; else return true;
                }


                // Validate an email address

                public static bool IsValidEmailAddress(string emailaddress)
                {
                        try
                        {
                                Regex rx = new Regex(@"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");
                                return rx.IsMatch(emailaddress);
                        }
                        catch (FormatException) { return false; }
                }

                /// <summary>
                /// Checks the license key against registry or argument passed connections
                /// to see if the license key is valid, if not, displays
                /// error messages to the calling app's Label control
                /// params:
                /// lblStatus is the label control that any messages in resultant display of license key
                /// LicenseDetails (optional) is the dictionary containing information about the validity of the license key
                /// </summary>
                public static void IsLicensed(ref Label lblStatus, ref Dictionary<string, string> LicenseDetails, string sLicenseConnection, string sWebUser = "", string sLicenseKey = "")
                {
                        // Everything below runs inside one try. Any exception, such as a missing
                        // dictionary key or a non-numeric demo code, is logged as an IsLicensed
                        // error and leaves the label with whatever text it held at that point.
                        try
                        {
                                string sApp = Global.Common.CallingProgram;
                                // With no key passed in, the key is read from the licence
                                // connection's config under the calling program's name followed by
                                // "LicenseKey". An empty result there leads to the "not found"
                                // branch.
                                if (sLicenseKey == "") sLicenseKey = Global.Common.GetConfig(sLicenseConnection, sApp + "LicenseKey");
                                if (sLicenseKey != "")
                                {
                                        // CheckLicense clears and refills LicenseDetails and
                                        // returns a status sentence. The tests below classify that
                                        // sentence by its wording, so changing message texts in
                                        // CheckLicense changes the behaviour here.
                                        string retval = CheckLicense(sLicenseKey, sLicenseConnection, ref lblStatus, ref LicenseDetails, sWebUser);
                                        // Only the CPU-count branch of CheckLicense produces this
                                        // prefix. The details are discarded so the caller sees no
                                        // licence information, and the limit message is shown as
                                        // is.
                                        if (retval.StartsWith("Limit of "))
                                        {
                                                LicenseDetails = null;
                                                lblStatus.Text = retval;
                                                return;
                                        }
                                        // Both decryption failures match here: the "Invalid
                                        // license key" text from a single decrypted field, and the
                                        // "Error decoding" text from CheckLicense's catch. The
                                        // label then shows the key itself rather than
                                        // CheckLicense's message.
                                        if (retval.IndexOf("Error decoding") != -1 || retval.IndexOf("Invalid license") != -1)
                                        {
                                                lblStatus.Text = "Invalid License key '" + sLicenseKey + "'";
                                                if (Global.Common.CallingArgsPresent())
                                                {
                                                        // With calling arguments present, a desktop app
                                                        // shows an error dialog and falls through to discard
                                                        // the details. A web app only shows a message and
                                                        // instead keeps the details with a Desktop licence
                                                        // type and 5 max users, returning before they are
                                                        // nulled.
                                                        if (!IsWebApp()) ShowUserError(lblStatus.Text); else { ShowUserMessage(lblStatus.Text); LicenseDetails.Add("LicenseType", "Desktop"); LicenseDetails.Add("Max Users", "5"); return; }
                                                }
                                                LicenseDetails = null; return;
                                        }

                                        // From here on, the result is neither a limit nor a
                                        // decoding failure, so the code reads the Company and
                                        // LicenseType entries that CheckLicense added.
                                        Global.Common.LicenseName = LicenseDetails["Company"];             // retrieve the company name of the license holder and stuff it 
                                        // CheckLicense stores the LicenseTypes "License" column
                                        // looked up by ID. This call reverses that lookup, turning
                                        // the name back into its numeric ID for LicenseCode.
                                        Global.Common.LicenseCode = LookupInteger(sLicenseConnection, "LicenseTypes", "License", LicenseDetails["LicenseType"], "ID");

                                        // in case this is a demo license
                                        string sDemoLic = Global.Common.GetConfig(sLicenseConnection, "DemoLicenseCode");
                                        // A licence whose company field is literally "Demo" gets
                                        // its code replaced by the DemoLicenseCode config value
                                        // whenever that value is set. A non-numeric value makes
                                        // Convert.ToInt32 throw into the catch below.
                                        if (sDemoLic != "" && Global.Common.LicenseName == "Demo")
                                        {
                                                Global.Common.LicenseCode = System.Convert.ToInt32(sDemoLic);
                                        }
                                        lblStatus.Text = retval;
                                }
                                else
                                {
                                        // No key was passed and none is stored. The message always
                                        // goes to the label, but a dialog appears only when the
                                        // program was started with calling arguments.
                                        // LicenseDetails is left as the caller passed it.
                                        lblStatus.Text = "License key not found.";
                                        if (Global.Common.CallingArgsPresent())
                                        {
                                                ShowUserError(lblStatus.Text);
                                        }
                                }
                        }
                        catch (Exception ex) { Global.Common.LogError("IsLicensed Error", ex); }
                }

                /// <summary>
                /// This routine sets the global connection strings from the settings in the registry.
                /// The registry settings for LocalConnection and NetworkConnection are set when the licensing screen is
                /// saved, then these settings are read by the global configuration procs
                /// </summary>
                public static void SetConnections()
                {
                        // try to get the properties from the registry first, this allows it to be set in services or shared folders easily

                        object oLocal = Global.Common.AppNameKey.GetValue("LocalConnection");
                        // The ExeDir setting under FindAlike is read through GetSetting with a
                        // one-element array p. The first element of the converted result is the
                        // folder expected to hold the FindAlike.vdb5 database file.
                        string[] p = new string[1];
                        var vDirs = Global.RegistryTools.GetSetting("FindAlike", @"ExeDir", p);
                        string dbName = ToStringArray(vDirs)[0] + @"\FindAlike.vdb5";
                        // An empty LocalConnection registry value means first use. If
                        // CreateFindAlikeDB returns true, the method ends at once with nothing
                        // opened or saved. Otherwise a VistaDB string with the file path in single
                        // quotes is built, opened as the local connection and written back to the
                        // registry, so later runs take the populated branch below.
                        if (IsObjNullOrEmpty(oLocal))      // local path is empty or not set yet
                        {
                                if (CreateFindAlikeDB(dbName)) return;
                                oLocal = "Data Source='" + dbName + "'";
                                sEnv = oLocal.ToString();
                                LocalConnectionVDB.ConnectionString = sEnv;
                                // ADO.NET connections throw if Open is called while already open,
                                // so an open connection is closed before reopening with the new
                                // string. The same guard appears before every Open in this method.
                                if (LocalConnectionVDB.State == ConnectionState.Open) LocalConnectionVDB.Close();
                                LocalConnectionVDB.Open();
                                bLocalVista = true;
                                AppNameKey.SetValue("LocalConnection", oLocal);  // Set registry connection setting to local
                                                                                 //now test connection as local one was not specified

                                if (!TestConnection(oLocal.ToString() + dbLogin))
                                {
                                        string sMess = "Local database connection '" + oLocal.ToString() + "' failed. Check that the local database connection on license screen is correct and that local database is created and accessible.";
                                        MessageBox.Show(sMess, "Local database connection failed");
                                }
                                else
                                {
                                        // Set Network Connection to the Local one if it is not already set
                                        string sCaption = "License OK. Using default  local database at " + oLocal;
                                        // When no network connection is stored either, it is
                                        // pointed at the same file, saved to the registry and
                                        // opened using the local string sEnv. The caption then
                                        // says one database serves both roles. An existing value
                                        // is only copied into sEnvNetwork here, not opened.
                                        object oNetwork = AppNameKey.GetValue("NetworkConnection");
                                        if (IsObjNullOrEmpty(oNetwork))     // Set Network Connection to the Local one if it is not already set
                                        {
                                                oNetwork = "Data Source='" + dbName + "'";
                                                sEnvNetwork = oNetwork.ToString();
                                                AppNameKey.SetValue("NetworkConnection", oNetwork);
                                                NetworkConnectionVDB.ConnectionString = sEnv;
                                                if (NetworkConnectionVDB.State == ConnectionState.Open) NetworkConnectionVDB.Close();
                                                NetworkConnectionVDB.Open();
                                                sCaption = "Using default database at " + oLocal + " for local and network connections.";
                                        }
                                        else sEnvNetwork = oNetwork.ToString();
                                        // bNetworkVista is only ever set to true here; for a
                                        // non-Vista network string it keeps whatever value it
                                        // already had.
                                        if (IsVistaConnection(oNetwork.ToString())) bNetworkVista = true;
                                        MessageBox.Show(sCaption, "Using default database connection(s). ");
                                }
                        }

                        // local string is populated - not empty
                        // so is it a vista or an SQL connection string
                        else
                        {
                                if (IsVistaConnection(oLocal.ToString()))
                                {
                                        bLocalVista = true;
                                }
                                else
                                {
                                        bLocalVista = false;
                                        // MakeStringEndWith is given ";" for SQL Server strings so
                                        // the dbLogin text appended in the test loop follows a
                                        // separator.
                                        oLocal = MakeStringEndWith(oLocal.ToString(), ";");   // Add a semi-colon at end for SQL connection strings
                                }

                                // Makes up to four connection attempts. The 5-second sleep runs
                                // after every attempt, including a successful one, so even a
                                // first-try success blocks the calling thread for 5 seconds and
                                // four failures block it for 20.
                                bool bTest = false;
                                int i = 0;
                                do
                                {
                                        bTest = TestConnection(oLocal.ToString() + dbLogin);
                                        i++;
                                        Thread.Sleep(5000);
                                } while ((i < 4) && (bTest == false));


                                // When all attempts fail, only a message is shown and none of the
                                // shared connection objects or strings are changed.
                                if (bTest == false)
                                {
                                        string sMess = "Local database connection '" + oLocal.ToString() + "' failed. Check that the local database connection on license screen is correct and that local database is created and accessible.";
                                        MessageBox.Show(sMess, "Local database connection failed");

                                }
                                else    // Test connections are ok - so set strings to connect to local and network connections
                                {
                                        // sEnv is re-read from the registry rather than taken from
                                        // oLocal, so it holds the stored string without the
                                        // semicolon added above. IsVistaConnection then decides
                                        // whether the VistaDB or the SqlConnection object is
                                        // opened.
                                        sEnv = AppNameKey.GetValue("LocalConnection").ToString();
                                        if (IsVistaConnection(sEnv))
                                        {
                                                bLocalVista = true;
                                                LocalConnectionVDB.ConnectionString = sEnv;
                                                if (LocalConnectionVDB.State == ConnectionState.Open) LocalConnectionVDB.Close();
                                                LocalConnectionVDB.Open();
                                        }
                                        else
                                        {
                                                LocalConnection.ConnectionString = sEnv;
                                                if (LocalConnection.State == ConnectionState.Open) LocalConnection.Close();
                                                LocalConnection.Open();
                                        }

                                        // network connection initialize
                                        sEnvNetwork = AppNameKey.GetValue("NetworkConnection").ToString();
                                        if (IsVistaConnection(sEnvNetwork))
                                        {
                                                bNetworkVista = true;
                                                NetworkConnectionVDB.ConnectionString = sEnvNetwork;
                                                if (NetworkConnectionVDB.State == ConnectionState.Open) NetworkConnectionVDB.Close();
                                                NetworkConnectionVDB.Open();
                                        }
                                        else
                                        {
                                                NetworkConnection.ConnectionString = sEnvNetwork;
                                                if (NetworkConnection.State == ConnectionState.Open) NetworkConnection.Close();
                                                NetworkConnection.Open();
                                        }
                                }
                        }
                }

                /// <summary>
                /// This function assumes the sEnv and sEnvNetwork globals already contain
                /// the place where the database file or connection string is placed. This function
                /// provides a license key and then sets up the version of the database
                /// and the license key in the local and network database
                /// </summary>
                /// <param name="lblStatus">Label control to output the status of the update</param>
                /// <param name="bUseLocalLicenseKey">when bCaptionPro is being updated, uses
                /// A local license key rather than the calling program's key on the registry</param>
                public static void SetDBConnection2(Label lblStatus, bool bUseLocalLicenseKey = false)
                {
                        // Replaces the local connection object with a new, unopened one built from
                        // sEnv. The Vista test decides whether the VistaDB or the SqlConnection
                        // field is replaced; the other field keeps its old object.
                        if (IsVistaConnection(sEnv)) LocalConnectionVDB = new VistaDBConnection(sEnv); else LocalConnection = new SqlConnection(sEnv);
                        // By default the SetTagsLicenseKey config is checked in the network
                        // database. With bUseLocalLicenseKey it is checked in the local one
                        // instead. In both cases an empty value is replaced by the key that
                        // SetDemoLic returns, stored through SetConfig under the same connection
                        // string.
                        if (!bUseLocalLicenseKey)
                        {
                                if (IsVistaConnection(sEnvNetwork))
                                {
                                        NetworkConnectionVDB = new VistaDBConnection(sEnvNetwork);
                                        if ((GetConfig(ref NetworkConnectionVDB, "SetTagsLicenseKey")) == "")
                                        {
                                                string sLicense = SetDemoLic(ref NetworkConnectionVDB, ref NetworkConnection, ref lblStatus);
                                                SetConfig(sEnvNetwork, "SetTagsLicenseKey", sLicense);
                                        }
                                }
                                else
                                {
                                        NetworkConnection = new SqlConnection(sEnvNetwork);
                                        if ((GetConfig(ref NetworkConnection, "SetTagsLicenseKey")) == "")
                                        {
                                                string sLicense = SetDemoLic(ref NetworkConnectionVDB, ref NetworkConnection, ref lblStatus);
                                                SetConfig(sEnvNetwork, "SetTagsLicenseKey", sLicense);
                                        }
                                }
                        }
                        else
                        {
                                if (IsVistaConnection(sEnv))
                                {
                                        // In the local-key case the VistaDB local connection is
                                        // created a second time, replacing the one made at the top
                                        // of the method.
                                        LocalConnectionVDB = new VistaDBConnection(sEnv);
                                        if ((GetConfig(ref LocalConnectionVDB, "SetTagsLicenseKey")) == "")
                                        {
                                                string sLicense = SetDemoLic(ref LocalConnectionVDB, ref LocalConnection, ref lblStatus);
                                                SetConfig(sEnv, "SetTagsLicenseKey", sLicense);
                                        }
                                }
                                else
                                {
                                        LocalConnection = new SqlConnection(sEnv);
                                        if ((GetConfig(ref LocalConnection, "SetTagsLicenseKey")) == "")
                                        {
                                                string sLicense = SetDemoLic(ref LocalConnectionVDB, ref LocalConnection, ref lblStatus);
                                                SetConfig(sEnv, "SetTagsLicenseKey", sLicense);
                                        }
                                }
                        }
                        // The local database's stored DBVersion is read through whichever
                        // connection bLocalVista selects, so that flag must already match sEnv, as
                        // SetConnections leaves it. DBVersion is the version this program expects;
                        // TransformDB receives both versions.
                        string sCurDBVersion = "";
                        string sCallingVersion = DBVersion;
                        if (bLocalVista)
                                sCurDBVersion = GetConfig(ref LocalConnectionVDB, "DBVersion");
                        else
                                sCurDBVersion = GetConfig(ref LocalConnection, "DBVersion");

                        //Convert SQL connection strings to database file strings
                        string connToUse = "";
                        // For VistaDB, TransformDB is given the database file rather than the
                        // connection string. An empty extraction result is logged, but TransformDB
                        // is still called with that empty value. SQL Server strings are passed
                        // unchanged.
                        if(bLocalVista)
                        {
                                connToUse = GetDbFromConnection(sEnv);
                                if(connToUse=="")
                                {
                                        Exception ex = new Exception( "Failed to extract file from connection string "+sEnv);
                                        LogError( "SetDBConnection2", ex);
                                }
                        } else connToUse = sEnv;

                        lblStatus.Text = "Updating Local DB..";
                        TransformDB(connToUse,sCurDBVersion, sCallingVersion);
                        
                        // The network database is upgraded only when its string differs from the
                        // local one. Identical strings mean one shared database, which has already
                        // been upgraded above.
                        if (sEnv != sEnvNetwork)
                        {
                                if (bNetworkVista)
                                        sCurDBVersion = GetConfig(ref NetworkConnectionVDB, "DBVersion");
                                else
                                        sCurDBVersion = GetConfig(ref NetworkConnection, "DBVersion");

                                if (bNetworkVista)
                                {
                                        // The greedy pattern captures everything between the first
                                        // and last single quote. A string with the file path in
                                        // single quotes yields just that path. Without a match,
                                        // connToUse keeps the value from the local step.
                                        Regex r = new Regex(@"'(.*)'");
                                        Match m = r.Match(sEnvNetwork);
                                        if (m.Success) connToUse = m.Groups[1].Value;
                                }
                                else connToUse = sEnvNetwork;

                                lblStatus.Text = "Updating Network DB..";
                                TransformDB(connToUse,sCurDBVersion, sCallingVersion);
                        }
                }

                /// <summary>
                /// Checks the concurrent desktop and network users by checking the folders
                /// for any folders called 'Desktop' - each desktop installed will place an .NetworkLicense
                /// with its MAC address in and a hidden folder called 'Desktop'. Each network user who
                /// connects will update that hidden file with their mac address and that way we can establish
                /// how many  users are out there.
                /// </summary>
                /// <returns>number of concurrent users</returns>
                static int GetDesktopNetworkUsers()
                {
                        // X number of drives that are not the home directory desktop
                        // X number of possible hidden LicenseFiles on those drives
                        // Read every LicenseFile on every drive for any MAC addresses
                        // Add together permutations and return that value as int
                        int iUserCount = 0;
                        // iThisUserCount starts at 1 and is not reset per drive, so a drive that
                        // adds nothing repeats the previous drive's count. The loop keeps the
                        // maximum, which makes the result at least 1 whenever any drive exists.
                        int iThisUserCount = 1;
                        try
                        {
                                string sThisMac = GetMACAddress();
                                DriveInfo[] allDrives = DriveInfo.GetDrives();
                                foreach (System.IO.DriveInfo d in allDrives)
                                {
                                        bool bFound = false;
                                        // A drive qualifies when Windows reports it as a network
                                        // drive, or when its name, such as a letter followed by
                                        // ":\", equals the NetworkLetterDrive registry value.
                                        if (d.DriveType == System.IO.DriveType.Network || d.Name == NullToEmpty(AppNameKey.GetValue("NetworkLetterDrive")))  // then it's a network drive
                                        {
                                                // EnumerateDirectories returns full paths, so a
                                                // top-level Desktop folder appears as the drive name
                                                // followed by "Desktop". Only drives without that
                                                // folder have their .NetworkLicense file read or
                                                // created below.
                                                var folderListing = new List<string>(Directory.EnumerateDirectories(d.Name));
                                                foreach (var item in folderListing)
                                                {
                                                        if (item == d.Name + "Desktop")  // then the correct hidden folder exists to be checked for users
                                                        {
                                                                bFound = true;
                                                                break;
                                                        }
                                                }
                                                if (!bFound)
                                                {
                                                        string sLogFile = d.Name + ".NetworkLicense";
                                                        if (File.Exists(sLogFile))
                                                        {
                                                                try
                                                                {
                                                                        // Each line of the hidden file is one MAC address.
                                                                        // If this machine's MAC is already listed, the count
                                                                        // is the number of lines. If not, it is appended on
                                                                        // a new line and the count is the line total before
                                                                        // the append. For example, three lines without this
                                                                        // MAC become four, but the count is 3. Read or write
                                                                        // errors are swallowed and leave the count
                                                                        // unchanged.
                                                                        string[] lines = File.ReadAllLines(sLogFile);
                                                                        bool bMacFound = false;
                                                                        foreach (string sMac in lines)
                                                                        {
                                                                                if (sMac == sThisMac) bMacFound = true;
                                                                        }
                                                                        if (bMacFound) iThisUserCount = lines.GetUpperBound(0) + 1;
                                                                        else
                                                                        {
                                                                                File.AppendAllText(sLogFile, Environment.NewLine + GetMACAddress());
                                                                                iThisUserCount = lines.GetUpperBound(0) + 1;
                                                                        }
                                                                }
                                                                catch { }
                                                        }
                                                        else
                                                        {
                                                                // Create the license count file and write this mac the first user in it
                                                                try
                                                                {
                                                                        // The first machine creates the file holding only
                                                                        // its own MAC, then adds the Hidden and System
                                                                        // attributes to the file's existing ones, and counts
                                                                        // 1.
                                                                        using (StreamWriter sw = File.CreateText(sLogFile))
                                                                        {
                                                                                sw.WriteLine(sThisMac);
                                                                        }
                                                                        File.SetAttributes(sLogFile, File.GetAttributes(sLogFile) | FileAttributes.Hidden | FileAttributes.System);
                                                                        iThisUserCount = 1;
                                                                }
                                                                catch { }
                                                        }
                                                }
                                        }
                                        // The count from the drive just processed is kept only if
                                        // it is the largest so far, so the result is the busiest
                                        // drive's count, not a sum.
                                        if (iThisUserCount > iUserCount) iUserCount = iThisUserCount;
                                }
                                return iUserCount;
                        }
                        catch
                        {
                                // An exception outside the inner try blocks, for instance when
                                // listing a drive's folders, returns the maximum reached before
                                // the failure.
                                return iUserCount;
                        }
                }

                static public bool OverMacCount(string sLicenseKey)
                {
                        try
                        {
                                // Takes the physical address of the first interface whose status
                                // is Up. PhysicalAddress.ToString gives hex digits with no
                                // separators, a different form from GetMACAddress. With no
                                // interface up, the result is null and joins the key as an empty
                                // string.
                                string mac = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();

                                // The shared licence list is downloaded as text. A failed download
                                // is swallowed and leaves the text empty, so processing continues
                                // as though the key had never been registered.
                                HttpClient client = new HttpClient();
                                string response = "";
                                try
                                {
                                        response = client.GetStringAsync("https://licensing.example:444/LantatiaConsulting/License/Licenses.txt").Result;
                                }
                                catch { }

                                // Regex.Matches treats the licence key as a pattern and counts how
                                // often it appears anywhere in the downloaded text.
                                int iLicenseCount = Regex.Matches(response, sLicenseKey).Count;

                                // With zero or one appearance, a missing key-and-MAC line is
                                // appended and the list is uploaded, giving false; an existing
                                // line returns false with no upload. With two appearances, a
                                // missing line means the key is already on two other machines, so
                                // true is returned; an existing line gives false. Three or more
                                // fall to default, which uploads the text unchanged and returns
                                // false.
                                switch (iLicenseCount)
                                {
                                        case 0: // license key is not there at all, or only once
                                        case 1:
                                                if (response.IndexOf(sLicenseKey + " " + mac) == -1) response += Environment.NewLine + sLicenseKey + " " + mac;
                                                else return false;  // so not over license count, just new to installing the master file
                                                break;
                                        case 2:  // license key is already there twice so see if it needs to be inserted yet - if not, no error
                                                if (response.IndexOf(sLicenseKey + " " + mac) == -1) return true;   // error because it needs to be inserted and license is already on it's second machine
                                                return false;
                                        default:
                                                break;
                                }

                                // all ok so far so write file and file it on the server
                                string sFileName = GetTempPath() + "Licenses.txt";
                                File.WriteAllText(@sFileName, response);
                                using (WebClient wc = new WebClient())
                                {
                                        wc.UploadFile("https://licensing.example:444/LantatiaConsulting/License/Upload.aspx", @sFileName);
                                }

                                return false;
                        }
                        catch (Exception)
                        {
                                return false;
                        }
                }

                /// <summary>
                /// Function that checks a POEM or APOLLO license against a calling Apollo or POEM application
                /// name. License key is decrypted and the application name
                /// data is held in the ApplicationName field. If license key/Application name is not valid, tno error
                /// message is sent back. License key can be EMPTY, '' which is different to DEMO. Demo only provides 
                /// 2 months usage for Apollo. 
                /// Return strings:
                /// "License OK CurUsers=8"
                /// "Invalid license key ..." or
                /// "Error decoding license key - check for validity" or 
                /// "The Application Name value is incorrect (Name is POEM) - "Contact the sender of your license key for support".
                /// "License expired"
                /// all these errors are passed back through this function then on to the calling application
                /// </summary>
                /// <param name="sLicenseKey">License key for application</param>
                /// <param name="connection">Connection to database</param>
                /// <param name="lblStatus">Label to output messages to user</param>
                /// <param name="LicenseDetails">Return dictionary from CheckLicense for IsLicensed calling function</param>
                /// <param name="sUser">Indicates if called from a command line app during a BATCH job</param>
                /// <returns></returns>
                public static string CheckLicense(string sLicenseKey, string connection, ref Label lblStatus, ref Dictionary<string, string> LicenseDetails, string sUser = "")
                {
                        try
                        {
                                // The caller's dictionary is emptied first, so it must not be
                                // null. A null dictionary throws here and ends in the
                                // decoding-error result from the catch.
                                LicenseDetails.Clear();
                                SimplerAES s = new SimplerAES();
                                string decrypted = s.DecryptFromUrl(sLicenseKey);

                                // After decryption the key is a semicolon-separated list: company,
                                // expiry, max users, licence type number, application name, and an
                                // optional sixth watermark field. A result with no semicolon is
                                // taken as failed decryption.
                                string[] values = decrypted.Split(';');                                 // 0:Company, 1: License Expiry Date, 2: Max Users, 3: LicenseType, 4: Application Name
                                // An upper bound of 0 (one field) or 2 (three fields) returns an
                                // explicit message. Two or four fields pass this switch but fail
                                // when values[4] is read below, ending in the catch's decoding
                                // error.
                                switch (values.GetUpperBound(0))
                                {
                                        case 0: return "Invalid license key " + sLicenseKey + ":" + decrypted;          // Decryption failed
                                        case 2: return "License key does not include application name. Obtain new key from Lantatia Consulting.";   // Application name was not set.
                                        default: break;
                                }
                                LicenseDetails.Add("Company", values[0]);

                                // for CaptionPro - 2018, 2019/20/21/22
                                if ((NullToEmpty(AppNameKey.GetValue("SkipLicenseCount")) != "False" || values[0] != "Demo") && values[4] == "CaptionPro")
                                {
                                        if (OverMacCount(sLicenseKey))
                                        {
                                                return "Limit of 2 CPUs for this license key exceeded.";
                                        }
                                }


                                string sExpiryDate = values[1];
                                // A web user name replaces the key's expiry with the date
                                // GetCaptionDate returns for that user. The replacement is also
                                // written back into values[1], which the date validation below
                                // checks.
                                if (sUser != "")
                                {
                                        sExpiryDate = GetCaptionDate(connection, sUser);
                                        values[1] = sExpiryDate;
                                }
                                // Without calling arguments, an expiry parsed day-first (en-GB) as
                                // later than the fixed cutoff has a fixed number of days
                                // subtracted and one year added. It is first parsed with the exact
                                // day-first pattern and falls back to a general en-GB parse.
                                // DateTime.ToString then writes the shifted value in the current
                                // culture's format.
                                if (CallingArgs == null && DateTime.Parse(sExpiryDate, new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None) > DateTime.Parse("01/01/2100", new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None))
                                {


                                        try
                                        {
                                                DateTime dtExpire = DateTime.ParseExact(sExpiryDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                                                dtExpire = dtExpire.AddDays(-1000000);
                                                dtExpire = dtExpire.AddYears(1);
                                                sExpiryDate = dtExpire.ToString();
                                        }
                                        catch
                                        {
                                                DateTime dtExpire = DateTime.Parse(sExpiryDate, new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None);
                                                dtExpire = dtExpire.AddDays(-1000000);
                                                dtExpire = dtExpire.AddYears(1);
                                                sExpiryDate = dtExpire.ToString();
                                        }

                                        values[1] = sExpiryDate;                                // for CaptionPro
                                }

                                // The final expiry is both put into the details and stored as
                                // LicenseExpiryDate in the database at connection.
                                LicenseDetails.Add("Expiry Date", sExpiryDate);
                                SetConfig(connection, "LicenseExpiryDate", sExpiryDate, true);      // if we expire one day, don't want to wait forever for the version check

                                string sMaxUsers = values[2];
                                // A web user call always uses 25 as the maximum, overriding the
                                // key's value both in the details and in values[2]. The numeric
                                // check and the per-user caption limit below therefore see 25.
                                if (sUser != "")
                                {
                                        sMaxUsers = "25";
                                        values[2] = "25";
                                }
                                LicenseDetails.Add("Max Users", sMaxUsers);
                                // "Users Since" marks the start of the 24-hour window that the
                                // user counts below cover.
                                LicenseDetails.Add("Users Since", (DateTime.Now.AddDays(-1)).ToString());

                                string sTempLicense = "";

                                // values[3] is the licence type number. It is used as the
                                // LicenseTypes ID to fetch the display name, and is converted to
                                // an int for the switch. A non-numeric value throws into the
                                // catch.
                                sTempLicense = LookupString(connection, "LicenseTypes", "ID", values[3], "License");     // value 3 = ID = License Type Number in database license file
                                int iLic = System.Convert.ToInt32(values[3]);
                                // Type 0 is command-line only. It returns success only when
                                // CallingArgs is set, and then returns before the application,
                                // date and user checks. Types 1 and 2 count desktops, or captions
                                // for a web user. Every other number counts network users through
                                // GetUserCount.
                                switch (iLic)
                                {
                                        case 0:                                         // LicenseType = command line
                                                if (CallingArgs != null)
                                                {
                                                        LicenseDetails.Add("Cur Users", "");
                                                        LicenseDetails.Add("LicenseType", sTempLicense);
                                                        LicenseDetails.Add("Application Name", values[4]);
                                                        return "License OK";
                                                }
                                                else
                                                {
                                                        return "License is for command line operation only.";
                                                }
                                        case 1:                                         // LicenseType = Desktop
                                        case 2:
                                                if (sUser == "")
                                                {
                                                        iUserCount = GetDesktopNetworkUsers();
                                                        // GetDesktopNetworkUsers returns at least 1 whenever
                                                        // a drive exists, so subtracting one leaves the
                                                        // first machine at 0. For example, a licence file
                                                        // listing three MACs gives 2 other machines.
                                                        iUserCount--;                    // used to include current user but not any more
                                                }
                                                else
                                                {
                                                        // For a web user, builds before 14 count that user's
                                                        // captions in the database. Later builds read the
                                                        // CaptionCount config value, with an empty value
                                                        // meaning 0 and a non-numeric one throwing into the
                                                        // catch.
                                                        if (BuildVersion < 14) iUserCount = GetCaptionCount(connection, sUser);
                                                        else
                                                        {
                                                                string sCapCount = GetConfig(connection, "CaptionCount", false);
                                                                if (sCapCount == "") iUserCount = 0; else iUserCount = Convert.ToInt32(sCapCount);
                                                        }
                                                }
                                                break;
                                        default:                                        // LicenseType = network
                                                iUserCount = GetUserCount(connection);
                                                break;
                                }

                                // SetTags keys replace the count with the larger of two figures:
                                // distinct users in the encrypted action file over the last day,
                                // and GetUserCount on the network connection.
                                if (values[4] == "SetTags")
                                {
                                        iUserCount = Math.Max(ConcurrentUsersFromFile(), GetUserCount(sEnvNetwork));
                                }

                                LicenseDetails.Add("Cur Users", iUserCount.ToString());         // add the number of current users
                                LicenseDetails.Add("LicenseType", sTempLicense);            // add the honourific of this number
                                LicenseDetails.Add("Application Name", values[4]);
                                if (values.GetUpperBound(0) >= 5)
                                {
                                        LicenseDetails.Add("Watermark", values[5]);
                                }

                                // set to check specific app name
                                string sAppName = CallingProgram.ToLower();
                                if (bCaptionPro)
                                {
                                        if (bCommandLine && IsWebApp()) iUserCount = GetCaptionCount(connection, sLicenseKey);
                                        else if (sUser == "") iUserCount = GetCaptionCount(connection, Environment.UserName);
                                        sAppName = "captionpro";
                                }
                                string sLicense = values[4].ToLower();
                                if (sLicense == "") sLicense = "findalike";
                                if (sLicense != sAppName) return "License is for a different application - " + values[4];


                                // The date and the max-user fields are validated only after the
                                // details have been filled, so a caller can receive full details
                                // together with one of these error messages.
                                if (!IsLicenseDate(values[1]))
                                {
                                        return "Bad license expiry date :'" + values[1] + "'";
                                }
                                if (!Information.IsNumeric(values[2]))
                                {
                                        return "Bad max user count in license";
                                }

                                DateTime dt1 = System.DateTime.Now;
                                DateTime dt2 = System.DateTime.Now;
                                // The expiry is parsed day-first with en-GB regardless of the
                                // current culture, and iMaxUsers is stored globally for other code
                                // to read. The expired message includes both parsed dates and the
                                // culture name so a wrong day-month reading can be spotted.
                                dt1 = System.DateTime.Parse(sExpiryDate, new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None);

                                iMaxUsers = System.Convert.ToInt32(sMaxUsers);
                                if (dt2 > dt1)
                                {
                                        return "License expired on " + sExpiryDate + ". dt1 = " + dt1.ToString() + ". dt2 = " + dt2.ToString() + ". Culture = " + System.Globalization.CultureInfo.CurrentCulture.Name + ".";
                                }
                                else
                                if (iUserCount >= iMaxUsers)         // >= because iMaxUsers is not including the person just running the apps ie. limit to desktops excluding the person logged in
                                {
                                        if (sUser == "" && !bCaptionPro)
                                        {
                                                if (iLic == 1) return "Max number of machines for desktop license (" + iUserCount.ToString() + ") has reached license limit of " + values[2] + ". Purchase additional users for license."; //Desktop
                                                else return "Max users over  past 24 hours (" + iUserCount.ToString() + ") has reached license limit of " + values[2] + ". Purchase additional users for license or wait until user count drops."; //Hand curated
                                        }
                                        else
                                        return "Number of captions applied has reached license limit of " + sMaxUsers + " captions applied. Purchase a new license to add additional captions.";    // website licenses
                                }



                                // the license is supposedly OK, so do a final test
                                if (IsSetTags())
                                {
                                        int i = RecordsInTable(sEnv, "UserLog", " where TagAction = 'Add Selected'");
                                        if (sTempLicense == "2" && CallingProgram == "SetTags")              // 2 == demo license
                                        {
                                                if (i > Global.Common.iDemoMaxTagsOrCaptions)
                                                {
                                                        return "Demo license limit of " + Global.Common.iDemoMaxTagsOrCaptions + " files tagged exceeded.";
                                                }
                                                else
                                                        return "License OK. " + i + " of  Demo license limit of " + Global.Common.iDemoMaxTagsOrCaptions + " files tagged.";
                                        }
                                }
                                else
                                {
                                        // Other programs count 'Add Caption' rows. Without a web
                                        // user, only the SetTags demo limit is checked. With one,
                                        // the filter adds that user's name with each single quote
                                        // doubled so it stays inside the SQL string literal, and
                                        // the count is compared to values[2], which is 25 after
                                        // the override above.
                                        string sSQL = " where TagAction = 'Add Caption'";
                                        if (sUser == "")
                                        {

                                                if (RecordsInTable(sEnv, "UserLog", sSQL) > Global.Common.iDemoMaxTagsOrCaptions && sTempLicense == "2" && CallingProgram == "SetTags")              // 2 == demo license
                                                {
                                                        return "Demo license limit of " + Global.Common.iDemoMaxTagsOrCaptions + " captions applied exceeded.";
                                                }
                                        }
                                        else
                                        {
                                                sSQL += (" and UserName = '" + sUser.Replace("'", "''") + "'");
                                                if (RecordsInTable(sEnv, "UserLog", sSQL) > System.Convert.ToInt32(values[2]) && CallingProgram == "SetTags")
                                                {
                                                        return "License limit of " + values[2] + " captions applied exceeded.";
                                                }
                                        }
                                }

                                // CaptionPro runs that are not command-line append the
                                // applied-caption count to the OK text, for example "License OK.
                                // 12 of 25 captions applied."
                                string sRes = "License OK";
                                if (bCaptionPro && !bCommandLine) sRes += ". " + iUserCount.ToString() + " of " + sMaxUsers + " captions applied.";
                                return sRes;
                        }
                        catch (Exception ex)
                        {
                                // Any exception, from a null dictionary, missing fields,
                                // unparsable numbers or dates, or a duplicate key added to the
                                // details, is logged and reported as a decoding error. IsLicensed
                                // treats that as an invalid key.
                                Global.Common.LogError("Error in CheckLicense decoding license key - check for validity", ex);
                                return "Error decoding license key - check for validity";
                        }
                }


                /// <summary>
                /// This procedure countss the number of 'Add captions', 'Add Selected', 'Caption Complete' actions in a 24 hour period
                /// on SetTags, so that more users can open calling apps than SetTags licenses
                /// </summary>
                /// <returns></returns>
                public static int ConcurrentUsersFromFile()
                {

                        // The action file sits in the facet folder; when it is absent nobody is
                        // counted and 0 is returned.
                        string sffil = GetFacetFolder() + @"\Actions.txt";
                        if (!File.Exists(sffil)) {  return 0; }   // file does not exist

                        // sometimes there is locking on the file

                        StreamReader ffil = null;
                        int trys = 0;
                        // Opening is attempted while trys is at most 10, with the wait cursor
                        // shown and a one-second sleep after each failed open, for example while
                        // another process holds the file.
                        while (trys <= 10)
                        {
                                try
                                {
                                        ffil = new StreamReader(sffil);
                                        break;
                                }
                                catch  // locked
                                {
                                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                                        Thread.Sleep(1000);
                                        trys++;
                                }

                        }
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        // The number of failed opens decides whether to give up, with a message
                        // box and a result of 0.
                        if (trys >= 10)
                        {
                                System.Windows.Forms.MessageBox.Show("Failed to read action log after 10 tries");
                                return 0;
                        }
                        SimplerAES aes = new SimplerAES();
                        string ffilline;
                        HashSet<string> shs = new HashSet<string>();
                        // Each line is decrypted and split on tabs. Field 0 is collected and field
                        // 1 is read as a date-time. Lines from the last 24 hours add field 0 to a
                        // set, so repeats count once: three recent lines with one value and one
                        // with another give 2. Lines that fail to split or parse are skipped.
                        while((ffilline=ffil.ReadLine())!=null)
                        {
                                string decrypted = aes.Decrypt(ffilline);
                                string[] values = decrypted.Split('\t');
                                try
                                {
                                        if (Convert.ToDateTime(values[1]).AddDays(1) >= DateTime.Now) { shs.Add(values[0]); }
                                }
                                catch { }
                        }
                        ffil.Close();
                        return shs.Count();
                }


                /// <summary>
                /// Records the user name, action, date and time of a user accessing a file using this app's access
                /// </summary>
                /// <param name="TagPath">The path and file name of the object being accessed</param>
                /// <param name="TagString">The section, caption or caption being used</param>
                /// <param name="TagAction">Adding, Deleting, Retrieving or Nudging from the SetTags perspective</param>
                /// <param name="UserName">The windows user's name</param>
                /// <param name="sIPAddress">The CaptionPro IP address</param>
                /// <param name="FileSize">File size in bytes of file being accessed</param>
                public static void WriteUserLog(string TagPath = "", string TagString = "", string TagAction = "", string UserName = "", string sIPAddress = "", double FileSize = 0)
                {
                        try
                        {
                                // TagPath is cut to at most 260 characters before being written.
                                TagPath = TagPath.Substring(0, Math.Min(TagPath.Length, 260));
                                // The Vista branch opens its own connection from
                                // NetworkConnectionVDB's string. An empty UserName is replaced by
                                // the Windows user. It writes all seven columns, with the date as
                                // year-month-day text and the IP address stored in FileOpened.
                                if (bNetworkVista)
                                {
                                        using (VistaDBConnection rCon = new VistaDBConnection())
                                        {
                                        rCon.ConnectionString = Global.Common.NetworkConnectionVDB.ConnectionString;
                                        rCon.Open();
                                        if (UserName == "") UserName = Environment.UserName;
                                        VistaDBCommand cmd = new VistaDBCommand("Insert Into  UserLog([UserName],[ActionDate],[TagPath],[TagString],[TagAction],FileOpened,FileSize) Values (@UserName,@ActionDate,@TagPath,@TagString,@TagAction,@FileOpened,@FileSize);", rCon);
                                        cmd.Parameters.AddWithValue("@UserName", UserName);
                                        cmd.Parameters.AddWithValue("@ActionDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                        cmd.Parameters.AddWithValue("@TagPath", TagPath);
                                        cmd.Parameters.AddWithValue("@TagString", TagString);
                                        cmd.Parameters.AddWithValue("@TagAction", TagAction);
                                        cmd.Parameters.AddWithValue("@FileOpened", sIPAddress);
                                        cmd.Parameters.AddWithValue("@FileSize", FileSize);
                                        // ExecuteScalar runs the INSERT; its result is not used,
                                        // and the inserted row is the only outcome.
                                        object result = cmd.ExecuteScalar();
                                        rCon.Dispose();
                                        }
                                }
                                else
                                {
                                        // The SQL Server branch connects through sEnvNetwork and
                                        // writes only four columns. It always uses the Windows
                                        // user name and stores the date month first, so TagAction,
                                        // the IP address and the file size are not recorded here.
                                        using (SqlConnection rCon = new SqlConnection())
                                        {
                                        rCon.ConnectionString = sEnvNetwork;
                                        rCon.Open();
                                        SqlCommand cmd = new SqlCommand("Insert Into  UserLog([UserName],[ActionDate],[TagPath],[TagString]) Values (@UserName,@ActionDate,@TagPath,@TagString);", rCon);
                                        cmd.Parameters.AddWithValue("@UserName", Environment.UserName);
                                        cmd.Parameters.AddWithValue("@ActionDate", DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss"));
                                        cmd.Parameters.AddWithValue("@TagPath", TagPath);
                                        cmd.Parameters.AddWithValue("@TagString", TagString);
                                        object result = cmd.ExecuteScalar();
                                        rCon.Dispose();
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                // A failed write is logged rather than thrown, and includes the
                                // file name and folder when a path was given, so logging never
                                // stops the caller's file operation.
                                if (TagPath != "") LogError("WriteUserLog Error", ex, "", "Error", false, -1, Path.GetFileName(TagPath), Path.GetDirectoryName(TagPath));
                                else LogError("WriteUserLog Error", ex, "", "Error", false, -1, null, null);
                        }
                }
        }
}
