/*
 * Static helpers shared across the program: reverse geocoding through an XML web service, showing
 * messages, error logging to an Errors table, a JPEG check, connecting to a database and settling
 * its license key, reading Configuration values, running queries, and string and path utilities.
 * Almost everything picks between a VistaDB and a SQL Server branch, by IsVistaConnection on a
 * connection string or by the bLocalVista flag. Much of it relies on shared static state: the
 * AppNameKey registry key, the connection strings sEnv, sEnvNetwork and dbLogin, and the shared
 * connections LocalConnectionVDB, NetworkConnectionVDB, LocalConnection and NetworkConnection.
 * GetConfig fills the per-backend caches ConfigVDB and ConfigSQL on first use, and later lookups
 * may be answered from them. Failures are mostly reported through LogError and turned into "",
 * null or false rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VistaDB.Provider;
using System.Data.SqlClient;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Base address of the geocoding service: the registry value GeocodeURL when set, else
        /// Google's.
        /// </summary>
        public static string GeocodeURL()
        {
            // The "as string" cast means a missing value or one of another type both fall back to
            // the default host.
            return AppNameKey.GetValue("GeocodeURL") as string ?? "https://maps.googleapis.com";
        }

        /// <summary>
        /// Returns the formatted address of the first result, or "" on a non-OK status, no results
        /// or any exception. Failures are logged with file split into its name and folder, and
        /// bShowErrors decides whether LogError also shows a message box.
        /// </summary>
        public static string GetAddressFromLatLong(string coordinate, string file, bool bShowErrors = false)
        {
            try
            {
                // coordinate is appended unchanged, so it must already be in "lat,lng" form, for
                // example "51.5,-0.12". The path asks the service for an XML reply.
                string url = GeocodeURL() + "/maps/api/geocode/xml?latlng=" + coordinate
                + "&sensor=false&key=YOUR_API_KEY";
                var xmldoc = new XmlDocument();
                // Loading from a URL makes a synchronous HTTP request and parses the reply, so the
                // call blocks until the service answers or fails.
                xmldoc.Load(url);
                var statusNode = xmldoc.SelectSingleNode("GeocodeResponse/status");
                var status = statusNode.InnerText;
                // Any status other than "OK", such as one reporting zero results, is logged and
                // turns into "".
                if (status != "OK")
                {
                    Exception ex = new Exception("Geolocation request failed -  " + status);
                    Common.LogError("GetLocationfromLatLong", ex, status, "Error", bShowErrors, -1, Path.GetFileName(file), Path.GetDirectoryName(file));
                    return "";
                }

                var nodeList = xmldoc.GetElementsByTagName("result");
                // A reply with an OK status but no result element also gives "", without logging.
                if (nodeList.Count == 0) return "";
                var node = nodeList.Item(0);
                // A first result with no formatted_address makes SelectSingleNode return null. The
                // NullReferenceException then reaches the catch below and the method returns "".
                return node.SelectSingleNode("formatted_address").InnerText;
            }
            catch (Exception ex)
            {
                LogError("GetAddressfromLatLong", ex, "", "Error", bShowErrors, -1, Path.GetFileName(file), Path.GetDirectoryName(file));
                return "";
            }
        }

        /// <summary>
        /// Chooses the output channel. With no CallingArgs the text goes to a message box. With a
        /// non-empty CallingArgs and IsWebApp() true, it is written to sOutFile, or to standard
        /// output when sOutFile is "". In every other case it goes to a message box.
        /// </summary>
        public static void ShowUserMessage(string sMsg, string sCaption = "")
        {
            if (CallingArgs == null)
                MessageBox.Show(sMsg, sCaption);
            else
                if (CallingArgs.GetUpperBound(0) != -1 && IsWebApp())
                {
                    // Every web-app message is also written to the log file, together with the
                    // target file name.
                    LogMessageToFile("sOutFile " + sOutFile + " contains " + sMsg);
                    if (sOutFile != "")
                    {
                        // The second argument opens the file for appending and creates it when
                        // absent, so successive messages accumulate.
                        StreamWriter wr = new StreamWriter(sOutFile, true);
                        // Console output is redirected only for this one Write and then restored,
                        // so later Console writes go to the original stream again.
                        TextWriter oldOut = Console.Out;
                        Console.SetOut(wr);
                        Console.Write(sMsg);
                        Console.SetOut(oldOut);
                        wr.Close();
                    }
                    else
                        Console.Write(sMsg);
                }
                else
                {
                    MessageBox.Show(sMsg, sCaption);
                }
        }

        /// <summary>
        /// Builds a detailed error text and shows it according to bShowMessage, the registry value
        /// WebApp and the registry value DeployDebug. It then inserts one row into the Errors table
        /// of the local VistaDB file or of the SQL Server database. An ErrorType of "FatalError"
        /// ends the process with exit code 1, whether or not the row could be written.
        /// </summary>
        public static void LogError(string ErrorMessage, Exception Ex, string ErrorEvent = "", string ErrorType = "Error", bool bShowMessage = true, int ID = -1,
            string errfile = null, string errfolder = null)
        {
            // Passing true asks for file and line information, which is available only when
            // symbols are present.
            StackTrace st = new StackTrace(Ex, true);

            //Get the first stack frame
            try
            {
                // Frame 0 is the method that threw. An exception that was created but never thrown
                // has no frames, so GetFrame returns null, the next line throws, and the catch
                // below shows the shorter message.
                StackFrame frame = st.GetFrame(0);

                //Get the line number
                string fileName = frame.GetFileLineNumber().ToString();
                // fileName holds the frame's line number as text, "0" when no symbols are
                // available.
                string sErrMsg = ErrorMessage + " " + ErrorEvent + "\r\n" + st.ToString()
              + "\r\n" + frame.ToString() + "\r\n" + fileName.ToString() + "\r\n" + Ex.Message;
                // This route is taken only when the program has calling arguments and the registry
                // value WebApp exists, and it runs in addition to the message boxes below.
                if (CallingArgs != null && AppNameKey.GetValue("WebApp") != null)
                {
                    ShowUserError(sErrMsg, "");
                }

                if (bShowMessage)
                    MessageBox.Show(sErrMsg, "Error");

                // When bShowMessage is true and DeployDebug is "True", the same text is shown
                // twice.
                if (NullToEmpty(AppNameKey.GetValue("DeployDebug")) == "True")
                {
                    MessageBox.Show(sErrMsg, "Error");
                }
            }
            catch
            {
                // The fallback text leaves out the frame and line-number details that failed to
                // build.
                if (bShowMessage)
                    MessageBox.Show(ErrorMessage + " " + ErrorEvent + "\r\n" + st.ToString()
              + "\r\n\r\n" + Ex.Message, "Error");
            }
            // bLocalVista chooses the backend. In the VistaDB branch sEnv is itself the connection
            // string, and each call opens and closes a connection of its own.
            if (bLocalVista)
            {
                // With no local database file the method returns without logging. A FatalError
                // still ends the process before this return.
                if (File.Exists(GetDbFromConnection(sEnv)) == false)
                {
                    if (ErrorType == "FatalError") Environment.Exit(1);
                    return;
                }

                VistaDBConnection LocalConnection = new VistaDBConnection(sEnv);
                LocalConnection.Open();
                VistaDBCommand cmd = new VistaDBCommand();
                cmd.CommandText = "Insert Into Errors (FileID,RunID,UserName, ErrorDate, ErrorEvent,ErrorText,ErrorType,ExceptionMessage,InnerException,StackTrace,IndexID,ErrFile,ErrFolder,Application) Values (@FileID,@RunID,@UserName,@ErrorDate,@ErrorEvent,@ErrorText,@ErrorType,@ExceptionMessage,@InnerException,@StackTrace,@IndexID,@ErrFile,@ErrFolder,@Application)";
                // The default ID of -1 stands for the current file, giFileID.
                if (ID == -1)
                    cmd.Parameters.AddWithValue("@FileID", giFileID);
                else
                    cmd.Parameters.AddWithValue("@FileID", ID);
                cmd.Parameters.AddWithValue("@RunID", RunID);
                cmd.Parameters.AddWithValue("@UserName", Environment.UserName);
                cmd.Parameters.AddWithValue("@ErrorDate", DateTime.Now);
                cmd.Parameters.AddWithValue("@ErrorEvent", ErrorEvent);
                cmd.Parameters.AddWithValue("@ErrorText", ErrorMessage);
                cmd.Parameters.AddWithValue("@ErrorType", ErrorType);
                cmd.Parameters.AddWithValue("@ExceptionMessage", NullToEmpty(Ex.Message));
                // NullToEmpty stores the inner exception's ToString text, or "" when there is
                // none.
                cmd.Parameters.AddWithValue("@InnerException", NullToEmpty(Ex.InnerException));
                cmd.Parameters.AddWithValue("@StackTrace", NullToEmpty(Ex.StackTrace));
                cmd.Parameters.AddWithValue("@IndexID", giIndexID);
                cmd.Parameters.AddWithValue("@ErrFile", NullToEmpty(errfile));
                cmd.Parameters.AddWithValue("@ErrFolder", NullToEmpty(errfolder));
                // Only the part of the domain name before the first dot is kept; for example
                // "Tool.exe" becomes "Tool".
                cmd.Parameters.AddWithValue("@Application", AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
                cmd.Connection = LocalConnection;
                int g = 0; ;
                // A failed insert is shown in a message box and not rethrown, so logging an error
                // never raises a second exception from here.
                try
                {
                    g = cmd.ExecuteNonQuery();
                }
                catch (Exception ex3)
                {
                    MessageBox.Show(ex3.Message + "\r\n" + ex3.StackTrace);
                }
                LocalConnection.Close();
            }
            else
            {
                // The SQL Server connection string is sEnv with dbLogin appended to it.
                SqlConnection LocalConnection = new SqlConnection(sEnv + dbLogin);
                try { LocalConnection.Open(); }
                catch { if (ErrorType == "FatalError") Environment.Exit(1); return; }   // no database to log to (not set up yet, or unreachable)
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Insert Into Errors (FileID,RunID,UserName, ErrorDate, ErrorEvent,ErrorText,ErrorType,ExceptionMessage,InnerException,StackTrace,IndexID,ErrFile,ErrFolder,Application) Values (@FileID,@RunID,@UserName,@ErrorDate,@ErrorEvent,@ErrorText,@ErrorType,@ExceptionMessage,@InnerException,@StackTrace,@IndexID,@ErrFile,@ErrFolder,@Application)";
                if (ID == -1)
                    cmd.Parameters.AddWithValue("@FileID", giFileID);
                else
                    cmd.Parameters.AddWithValue("@FileID", ID);
                cmd.Parameters.AddWithValue("@RunID", RunID);
                cmd.Parameters.AddWithValue("@UserName", Environment.UserName);
                cmd.Parameters.AddWithValue("@ErrorDate", DateTime.Now);
                cmd.Parameters.AddWithValue("@ErrorEvent", ErrorEvent);
                cmd.Parameters.AddWithValue("@ErrorText", ErrorMessage);
                cmd.Parameters.AddWithValue("@ErrorType", ErrorType);
                cmd.Parameters.AddWithValue("@ExceptionMessage", NullToEmpty(Ex.Message));
                cmd.Parameters.AddWithValue("@InnerException", NullToEmpty(Ex.InnerException));
                cmd.Parameters.AddWithValue("@StackTrace", NullToEmpty(Ex.StackTrace));
                cmd.Parameters.AddWithValue("@IndexID", giIndexID);
                cmd.Parameters.AddWithValue("@ErrFile", NullToEmpty(errfile));
                cmd.Parameters.AddWithValue("@ErrFolder", NullToEmpty(errfolder));
                cmd.Parameters.AddWithValue("@Application", AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
                cmd.Connection = LocalConnection;
                int g = 0; ;
                try
                {
                    g = cmd.ExecuteNonQuery();
                }
                catch (Exception ex3)
                {
                    MessageBox.Show(ex3.Message + "\r\n" + ex3.StackTrace);
                }
                LocalConnection.Close();
            }
            // This check runs only after the insert has been attempted. The early returns above
            // make their own FatalError check.
            if (ErrorType == "FatalError")
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Returns true when GDI+ reports the file's raw format as JPEG, and false for files GDI+
        /// cannot decode. Other exceptions, such as one for a missing file, are not caught and
        /// reach the caller.
        /// </summary>
        public static bool IsJpegImage(string filename)
        {
            System.Drawing.Image image = null;

            try
            {
                image = System.Drawing.Image.FromFile(filename);
                // The GUIDs are also kept as text for the two comparisons below.
                string s = image.RawFormat.Guid.ToString();
                string s2 = ImageFormat.Jpeg.Guid.ToString();
                bool bMatch = image.RawFormat.Guid == ImageFormat.Jpeg.Guid;
                if (bMatch == false)
                {
                    //Handle problem where thumbnail is jpg but image is png
                    if (s == "b96b3caf-0728-11d3-9d7b-0000f81ef32e" && Path.GetExtension(filename).ToLower() == ".png")
                    {
                        image.Dispose();
                        return false;
                    }
                    // Otherwise a format GUID whose text differs from the JPEG one only by "caf"
                    // in place of "cae" is accepted as JPEG.
                    s = s.Replace("caf", "cae");
                    bMatch = s == s2;
                }
                // Image.FromFile keeps the file locked until the image is disposed, so each return
                // path disposes it first.
                image.Dispose();
                return bMatch;
            }
            catch (OutOfMemoryException ex)
            {
                // Image.FromFile throws an OutOfMemoryException 
                // if the file does not have a valid image format or
                // GDI+ does not support the pixel format of the file.
                if (image != null) image.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Tests sConnection, stores it in the registry under sRegKey, finds a license key, checks
        /// it with CheckLicense and then reopens the matching shared connection with the new
        /// string. Returns true only when a license key was found. lblStatus collects the progress
        /// and error text along the way.
        /// </summary>
        public static bool DatabaseConnection(string sConnection, string sRegKey,
            ref System.Windows.Forms.Label lblStatus, ref Dictionary<string, string> LicenseDetails, string sLicenseKeyIn = "",
            bool bLocalLicenseKey = false)
        {            
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            if (string.IsNullOrEmpty(sConnection))
            {
                lblStatus.Text = "No connection string supplied";
                return false;
            }
            string sC = "";
            // SQL Server strings are passed through MakeStringEndWith with ";" and then get
            // dbLogin appended. VistaDB strings are used as they are. The plain sConnection is the
            // value that goes into the registry.
            if (!IsVistaConnection(sConnection))
            {
                sC = MakeStringEndWith(sConnection, ";") + dbLogin;
            }
            else
            {
                sC = sConnection;
            }

            if (!TestConnection(sC))
            {
                if (sRegKey == "NetworkConnection")
                    { lblStatus.Text = "Connection  to  Network database with connection " + sConnection + " failed. Use Local database connection if Network database not accessible."; }
                else
                    { lblStatus.Text = "Connection  to  Local database with connection " + sConnection + " failed. Check that  database is created and accessible."; }
                return false;
            }
            // The registry is written only after the test succeeds, so a failing string leaves the
            // earlier value in place.
            AppNameKey.SetValue(sRegKey, sConnection);

            if (IsSetTags() || CallingProgram == "FindAlike") lblStatus.Text = "Registry entry HKCU\\Software\\FindAlike\\" + sRegKey + 
                          " set to " + sConnection;

            string sLicenseKeyLocal = "";
            // A key passed in takes precedence. Otherwise it is read from the Configuration table
            // under CallingProgram plus "LicenseKey"; for example CallingProgram "Tag" gives
            // "TagLicenseKey".
            if (sLicenseKeyIn == "")
            {
                sLicenseKeyLocal = GetConfig(sConnection, CallingProgram + "LicenseKey");
            }
            else sLicenseKeyLocal = sLicenseKeyIn;

            // With no key, SetDemoLic is called with one opened connection and one unopened
            // connection of the other type. The VistaDB branches both open sEnvNetwork. The SQL
            // Server branch opens sEnvNetwork, or sEnv when bLocalLicenseKey is set.
            if (sLicenseKeyLocal == "")
            {
                if (bLocalLicenseKey == false)
                {
                    if (IsVistaConnection(sEnvNetwork))
                    {
                        SqlConnection lv1 = new SqlConnection();
                        VistaDBConnection nc = new VistaDBConnection(sEnvNetwork);
                        nc.Open();
                        // A non-empty key keeps the newly opened connection as the shared network
                        // connection.
                        sLicenseKeyLocal = Common.SetDemoLic(ref nc, ref lv1, ref lblStatus);
                        if (sLicenseKeyLocal != "")
                            Common.NetworkConnectionVDB = nc;
                    }
                    else
                    {
                        SqlConnection nc = new SqlConnection(sEnvNetwork);
                        nc.Open();
                        VistaDBConnection lv1 = new VistaDBConnection();
                        sLicenseKeyLocal = Common.SetDemoLic(ref lv1, ref nc, ref lblStatus);
                        if (sLicenseKeyLocal != "")
                            Common.NetworkConnection = nc;
                    }
                }
                else
                {
                    if (IsVistaConnection(sEnvNetwork))
                    {
                        SqlConnection lv1 = new SqlConnection();
                        VistaDBConnection nc = new VistaDBConnection(sEnvNetwork);
                        nc.Open();
                        sLicenseKeyLocal = Common.SetDemoLic(ref nc, ref lv1, ref lblStatus);
                        if (sLicenseKeyLocal != "")
                            Common.NetworkConnectionVDB = nc;
                    }
                    else
                    {
                        // With bLocalLicenseKey set, the SQL Server connection is built from sEnv,
                        // and on success it becomes the shared LocalConnection.
                        SqlConnection nc = new SqlConnection(sEnv);
                        nc.Open();
                        VistaDBConnection lv1 = new VistaDBConnection();
                        sLicenseKeyLocal = Common.SetDemoLic(ref lv1, ref nc, ref lblStatus);
                        if (sLicenseKeyLocal != "")
                            Common.LocalConnection = nc;
                    }
                }
            }

            if (sLicenseKeyLocal != "")
            {
                // The CheckLicense result is appended to whatever status text is already on the
                // label.
                lblStatus.Text = lblStatus.Text + ". "
                             + CheckLicense(sLicenseKeyLocal, sConnection, ref lblStatus, ref LicenseDetails);
                // Only the sRegKey values "NetworkConnection" and "LocalConnection" update a
                // shared connection. The shared connection is closed if open, given the
                // login-extended string sC, and reopened.
                if (sRegKey == "NetworkConnection")
                {
                    if (IsVistaConnection(sConnection))
                    {
                        if (NetworkConnectionVDB.State == ConnectionState.Open)
                            NetworkConnectionVDB.Close();
                        NetworkConnectionVDB.ConnectionString = sC;
                        NetworkConnectionVDB.Open();
                    }
                    else
                    {
                        if (NetworkConnection.State == ConnectionState.Open)
                            NetworkConnection.Close();
                        NetworkConnection.ConnectionString = sC;
                        NetworkConnection.Open();
                    }
                    // A key that was passed in is saved into the Configuration table of the
                    // database that was just stored in the registry.
                    if (sLicenseKeyIn != "")
                        SetConfig(AppNameKey.GetValue("NetworkConnection").ToString(), CallingProgram + "LicenseKey",
                            sLicenseKeyIn, true);
                }
                if (sRegKey == "LocalConnection")
                {
                    if (IsVistaConnection(sConnection))
                    {
                        if (LocalConnectionVDB.State == ConnectionState.Open)
                            LocalConnectionVDB.Close();
                        LocalConnectionVDB.ConnectionString = sC;
                        LocalConnectionVDB.Open();
                    }
                    else
                    {
                        if (LocalConnection.State == ConnectionState.Open)
                            LocalConnection.Close();
                        LocalConnection.ConnectionString = sC;
                        LocalConnection.Open();
                    }
                    if (sLicenseKeyIn != "")
                        SetConfig(AppNameKey.GetValue("LocalConnection").ToString(), CallingProgram + "LicenseKey",
                            sLicenseKeyIn, true);
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return true;
            }
            // Reaching this line means no license key was found. The method returns false even
            // though the registry entry was already updated.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            return false;
        }

        /// <summary>
        /// Returns the Value stored for ConfigName in the Configuration table, or "" when the name
        /// is absent, the database is unreachable or anything fails. Any exception not handled
        /// inside is logged through LogError with its default of showing a message box.
        /// </summary>
        public static string GetConfig(string sConnectionString, string ConfigName, bool bNewConnection = false)
        {
            try
            {
                if (sConnectionString == "") return "";
                string c = GetDbFromConnection(sConnectionString);
                string Value = "";

                if (IsVistaConnection(sConnectionString))
                {
                    // ConfigVDB holds a single set of names for all VistaDB databases. Once it has
                    // any entry, every VistaDB lookup is answered from it, whatever connection
                    // string is passed.
                    if (ConfigVDB.Count > 0)
                    {
                        try
                        {
                            // First throws when no key matches exactly (a case-sensitive
                            // comparison), and the catch turns that into "".
                            return ConfigVDB.First(x => x.Key == ConfigName).Value;
                        }
                        catch
                        {
                            return "";
                        };
                    }

                    // A database file that does not exist gives "" without logging.
                    if (!System.IO.File.Exists(c))
                    {
                        return "";
                    }

                    VistaDBConnection NewConnection = new VistaDBConnection();
                    // With bNewConnection the method uses a private connection built from the
                    // string and disposes it afterwards. Otherwise it reuses whichever shared
                    // connection points at the same database file.
                    if (bNewConnection)
                    {
                        try
                        {
                            NewConnection.ConnectionString = sConnectionString;
                        }
                        catch (Exception ex)
                        {
                            LogError("GetConfig connection create error", ex, "Connection string = " + sConnectionString);
                            return "";
                        }
                    }
                    else
                    {
                        string sConn = GetDbFromConnection(sConnectionString);
                        string sLocal = GetDbFromConnection(LocalConnectionVDB.ConnectionString);
                        string sNetwork = GetDbFromConnection(NetworkConnectionVDB.ConnectionString);
                        if (c == sLocal || sConn == sLocal)
                            NewConnection = LocalConnectionVDB;
                        else
                            if (c == sNetwork || sConn == sNetwork)
                            NewConnection = NetworkConnectionVDB;
                        else
                        {
                            Exception ex = new Exception("Vista DB connection string  in '" + sConnectionString + "' is not the same as Local Vista DB in string '" +
                            LocalConnectionVDB.ConnectionString + "' or Network Vista DB in '" + NetworkConnectionVDB.ConnectionString + "'");
                            LogError("GetConfig Error", ex);
                        }
                    }
                    // A shared connection is opened here when closed and is left open after the
                    // lookup.
                    if (NewConnection.State == ConnectionState.Closed) NewConnection.Open();

                    // The cache is filled through GetFromDB with the same string. A failed query
                    // returns null, which leaves the cache empty, so the next call tries to fill
                    // it again.
                    if (ConfigVDB.Count == 0)
                    {
                        string exception = "";
                        DataTable dt1 = GetFromDB(sConnectionString, "Select [Name],[Value] from Configuration",
                            ref exception);
                        if (dt1 != null)
                        {
                            foreach (DataRow dr in dt1.Rows)
                            {
                                ConfigVDB.Add(dr[0].ToString(), dr[1].ToString());
                            }
                        }
                    }
                    // Even the call that fills the cache reads its own value straight from the
                    // table.
                    using (VistaDBCommand cmdSelect = new VistaDBCommand("Select [Value] from Configuration where [Name] = @Name", NewConnection))
                    {
                        cmdSelect.Parameters.AddWithValue("@Name", ConfigName);
                        try
                        {
                            // ExecuteScalar returns null when no row has that name, so ToString
                            // throws and the catch returns "".
                            Value = cmdSelect.ExecuteScalar().ToString();
                            if (bNewConnection) NewConnection.Dispose();
                            return Value;
                        }
                        catch
                        {
                            if (bNewConnection) NewConnection.Dispose();
                            return ""; ;
                        }
                    }
                }

                // SQL Server always uses a connection of its own, built from the string as given.
                SqlConnection NewConnectionSQL = new SqlConnection();

                // An open failure is logged together with the connection string and gives "".
                try
                {
                    NewConnectionSQL.ConnectionString = sConnectionString;
                    NewConnectionSQL.Open();
                }
                catch (Exception ex)
                {
                    LogError("GetConfig connection create error", ex, "Connection string = " + sConnectionString);
                    return "";
                }

                // This overload fills ConfigSQL but never reads from it, so every SQL Server
                // lookup here queries the table.
                if (ConfigSQL.Count == 0)
                {
                    string exception = "";
                    DataTable dt1 = GetFromDB(sConnectionString, "Select [Name],[Value] from Configuration",
                        ref exception);

                    if (dt1 != null)
                    foreach (DataRow dr in dt1.Rows)
                    {
                        ConfigSQL.Add(dr[0].ToString(), dr[1].ToString());
                    }
                }
                using (SqlCommand cmdSelect = new SqlCommand("Select [Value] from Configuration where [Name] = @Name", NewConnectionSQL))
                {
                    cmdSelect.Parameters.AddWithValue("@Name", ConfigName);
                    try
                    {
                        Value = cmdSelect.ExecuteScalar().ToString();
                        // The private connection is disposed on both the success path and the
                        // failure path.
                        NewConnectionSQL.Dispose();
                        return Value;
                    }
                    catch
                    {
                        NewConnectionSQL.Dispose();
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetConfig error", ex);
                return "";
            }
        }

        /// <summary>
        /// Looks up ConfigName through a caller-owned VistaDB connection, opening it if closed,
        /// even when the answer then comes from the cache. Exceptions from opening or filling the
        /// cache are not caught here and reach the caller.
        /// </summary>
        public static string GetConfig(ref VistaDBConnection connection, string ConfigName)
        {
            string Value = "";
            if (connection.State == ConnectionState.Closed) connection.Open();
            if (ConfigVDB.Count > 0) 
            {
                try
                {
                    // The cache shared with the string overload answers first. An absent name
                    // makes First throw, and the catch returns "".
                    return ConfigVDB.First(x => x.Key == ConfigName).Value;
                }
                catch
                {
                    return "";
                };
            }

            // Fill config first time through

            if (ConfigVDB.Count == 0)
            {
                string exception = "";
                DataTable dt1 = GetFromDB(ref connection, "Select [Name],[Value] from Configuration",
                    ref exception);
                foreach (DataRow dr in dt1.Rows)
                {
                    ConfigVDB.Add(dr[0].ToString(), dr[1].ToString());
                }
            }
            using (VistaDBCommand cmdSelect = new VistaDBCommand("Select [Value] from Configuration where [Name] = @Name", connection))
            {
                cmdSelect.Parameters.AddWithValue("@Name", ConfigName);
                try
                {                                               
                    // An absent row gives a null scalar, and the resulting exception is turned
                    // into "".
                    Value = cmdSelect.ExecuteScalar().ToString();
                    cmdSelect.Dispose();
                    return Value;
                }                
                catch
                {
                    return "";
                }                 
            }
        }

        /// <summary>
        /// Same lookup over a caller-owned SQL Server connection. Unlike the VistaDB version, the
        /// cache is checked before the connection is touched, and errors are logged together with
        /// the connection string.
        /// </summary>
        public static string GetConfig(ref SqlConnection connection, string ConfigName)
        {
            try
            {
                if (ConfigSQL.Count > 0)
                    {
                    try
                    {
                        // Once ConfigSQL has any entry, this overload answers only from it,
                        // including for names that the string overload's lookups never added.
                        return ConfigSQL.First(x => x.Key == ConfigName).Value;
                    }
                    catch
                    {
                        return "";
                    };
                }
                    if (connection.State == ConnectionState.Closed) connection.Open();
                if (ConfigSQL.Count == 0)
                {
                    string exception = "";
                    DataTable dt1 = GetFromDB(ref connection, "Select [Name],[Value] from Configuration", ref exception);
                    foreach (DataRow dr in dt1.Rows)
                    {
                        ConfigSQL.Add(dr[0].ToString(), dr[1].ToString());
                    }
                }
                using (SqlCommand cmdSelect = new SqlCommand("Select [Value] from Configuration where [Name] = @Name", connection))
                {
                    cmdSelect.Parameters.AddWithValue("@Name", ConfigName);
                    try
                    {
                        // An absent name makes ExecuteScalar return null, and the ToString failure
                        // is caught to give "".
                        string value = cmdSelect.ExecuteScalar().ToString();
                        cmdSelect.Dispose();
                        return value;
                    }
                    catch
                    {
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("GetConfig Error reading" + ConfigName + " using connection " + connection.ConnectionString, ex);
                return ""; }
        }

        /// <summary>
        /// Returns at most maxLength characters from the start of the string, for example "abcdef"
        /// with 3 gives "abc". Null or empty input is returned unchanged. A negative maxLength
        /// makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Matching ignores case by default. An invalid pattern throws ArgumentException to the
        /// caller.
        /// </summary>
        public static bool RegexMatch(string sTest, string Pattern, RegexOptions r = RegexOptions.IgnoreCase)
        {
            Match m = Regex.Match(sTest, Pattern, r);

            if (m.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// sStart and sEnd are regex patterns, not literal text, so special characters must be
        /// escaped. Singleline lets the lazy group span line breaks. For example "a[x]b[y]" with
        /// "\[" and "\]" gives "x", the first match. No match, an invalid pattern or a null input
        /// gives null.
        /// </summary>
        public static string TextBetween(string sIn, string sStart, string sEnd)
        {
            try
            {
                MatchCollection matches = Regex.Matches(sIn, sStart + "(.*?)" + sEnd, RegexOptions.Singleline);

                return matches[0].Groups[1].Value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true whenever the match runs without throwing, so it reports whether the pattern
        /// is valid, not whether it matches. A null sTest also throws and gives false.
        /// </summary>
        public static bool RegexValid(string sTest, string Pattern, RegexOptions r = RegexOptions.IgnoreCase)
        {
            try
            {
                Match m = Regex.Match(sTest, Pattern, r);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string NullToEmpty(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            else
            {
                return obj.ToString();
            }
        }

        private static void AddValues(System.Data.Common.DbCommand command, object[] values)
        {
            for (int i = 0; values != null && i < values.Length; i++)
            {
                System.Data.Common.DbParameter p = command.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = values[i] ?? "";
                command.Parameters.Add(p);
            }
        }

        /// <summary>
        /// Runs the query and returns its rows, or null with the message in exception. values, if
        /// any, are bound in order as @p0, @p1 ... (a null as "").
        /// </summary>
        public static DataTable GetFromDB(string connectionString, string queryString, ref string exception, params object[] values)
        {
            DataTable dt = new DataTable("Results");
            // VistaDB queries run on a shared connection and not on one built from the string.
            // That connection is opened if needed and stays open afterwards.
            if (IsVistaConnection(connectionString))
            {
                try
                {
                    // The string with its single quotes removed is compared with the local
                    // connection's string; for example "Data Source='C:\d\a.vdb6'" becomes "Data
                    // Source=C:\d\a.vdb6". Any other VistaDB string runs on NetworkConnectionVDB.
                    if (connectionString.Replace("'", "") == LocalConnectionVDB.ConnectionString)
                    {
                        using (VistaDBCommand command = new VistaDBCommand(queryString,
                            LocalConnectionVDB))
                        {
                            AddValues(command, values);
                            if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();
                            // Every query overload takes its timeout from GetTimeout.
                            command.CommandTimeout = Common.GetTimeout();
                            using (VistaDBDataReader reader = command.ExecuteReader()) 
                            {
                                dt.Load(reader);
                            }
                            command.Dispose();
                            return dt;
                        }
                    }
                    else
                    {
                        using (VistaDBCommand command = new VistaDBCommand(queryString,
                            NetworkConnectionVDB))
                        {
                            AddValues(command, values);
                            if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();
                            command.CommandTimeout = Common.GetTimeout();
                            command.ExecuteNonQuery();
                            using (VistaDBDataReader reader = command.ExecuteReader())
                            {
                                dt.Load(reader);
                            }
                            command.Dispose();
                            return dt;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported through exception and a null table, never by throwing.
                    exception = ex.Message;
                    return null;
                }
            }
            else
            {
                // SQL Server queries get a fresh connection for each call, closed whether the call
                // succeeds or fails.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(queryString, connection))
                    {
                        try
                        {
                            AddValues(command, values);
                            command.Connection.Open();
                            command.CommandTimeout = Common.GetTimeout();
                            command.ExecuteNonQuery();
                            command.ExecuteNonQuery();
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                dt.Load(reader);
                            }
                            connection.Close();
                            return dt;
                        }
                        catch (Exception ex)
                        {
                            exception = ex.Message;
                            connection.Close();
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a caller-owned connection, opening it if closed and leaving it open. An open
        /// failure happens outside the try, so it reaches the caller instead of being reported
        /// through exception.
        /// </summary>
        public static DataTable GetFromDB(
            ref VistaDBConnection connection, string queryString, ref string exception)
        {
            DataTable dt = new DataTable("Results");
            if (connection.State == ConnectionState.Closed) connection.Open();
            using (VistaDBCommand command = new VistaDBCommand(queryString, connection))
            {
                try
                {
                    command.CommandTimeout = Common.GetTimeout();
                    command.ExecuteNonQuery();
                    using (VistaDBDataReader reader = command.ExecuteReader())
                    {
                        dt.Load(reader);
                    }
                    command.Dispose();
                    return dt;
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// SQL Server counterpart: it opens the caller's connection if closed, and an open failure
        /// also reaches the caller.
        /// </summary>
        public static DataTable GetFromDB(
            ref SqlConnection connection, string queryString, ref string exception)
        {
            DataTable dt = new DataTable("Results");
            if (connection.State == ConnectionState.Closed) connection.Open();
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                try
                {
                    command.CommandTimeout = Common.GetTimeout();
                    command.ExecuteNonQuery();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dt.Load(reader);
                    }
                    command.Dispose();
                    return dt;
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// Always treats the string as SQL Server, with no VistaDB check, and uses a private
        /// connection for each call.
        /// </summary>
        public static DataTable GetFromSqlServerDB(string connectionString, string queryString, ref string exception)
        {
            DataTable dt = new DataTable("Results");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(queryString, connection))
                {
                    try
                    {
                        command.Connection.Open();
                        command.CommandTimeout = Common.GetTimeout();
                        command.ExecuteNonQuery();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            dt.Load(reader);
                        }
                        connection.Close();
                        return dt;
                    }
                    catch (Exception ex)
                    {
                        exception = ex.Message;
                        connection.Close();
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false on success and true on failure, with the message in exception. The
        /// connection is not opened here, so a closed one makes the call fail and return true.
        /// </summary>
        public static bool RunQuery(ref VistaDBConnection connection, string queryString, ref string exception)
        {
            using (VistaDBCommand command = new VistaDBCommand(queryString, connection))
            {
                try
                {
                    command.ExecuteNonQuery();
                    command.Dispose();
                    return false;
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                    return true;
                }
            }
        }

        /// <summary>
        /// Same inverted result as the VistaDB version: false means the statement ran. The caller
        /// must pass an open connection.
        /// </summary>
        public static bool RunQuery(ref SqlConnection connection, string queryString, ref string exception)
        {
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                try
                {
                    command.ExecuteNonQuery();
                    command.Dispose();
                    return false;
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                    return true;
                }
            }
        }

        /// <summary>
        /// Pulls the database path out of a connection string. It takes the last single-quoted
        /// value, else the last double-quoted one, else everything after the first 12 characters.
        /// For example "Data Source=C:\x.vdb6" gives "C:\x.vdb6". An input shorter than 12
        /// characters with no quoted value throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetDbFromConnection(string sConn)
        {
            string sDb = "";
            if (sConn == "") return sDb;
            string pattern = @"'.*?'";
            Regex r = new Regex(pattern);
            // Doubled single quotes are swapped for a marker so they are not read as the ends of a
            // quoted value, then restored at the end. For example "Data Source='C:\a''b.vdb6'"
            // gives "C:\a''b.vdb6".
            sConn = sConn.Replace("''", "XXXXY");
            MatchCollection matches = r.Matches(sConn);
            // Each match overwrites sDb, so the last quoted value wins; the outer quotes are cut
            // off by Substring.
            foreach (var match in matches) sDb = match.ToString().Substring(1, match.ToString().Length - 2);
            if (sDb == "")
            {
                pattern = "\".*?\"";
                r = new Regex(pattern);
                MatchCollection m2 = r.Matches(sConn);
                foreach (var match in m2) sDb = match.ToString().Substring(1, match.ToString().Length - 2);
            }
            if (sDb == "")
            {
                sDb = sConn.Substring(12);
            }
            return sDb.Replace("XXXXY", "''");
        }

        /// <summary>
        /// Resolves relativePath against basePath, which is itself first resolved against the
        /// current directory. A null basePath means the current directory, and a null relativePath
        /// gives null.
        /// </summary>
        public static string GetAbsolutePath(string relativePath, string basePath)
        {
            if (relativePath == null) return null;
            if (basePath == null) basePath = Path.GetFullPath(".");
            else basePath = GetAbsolutePath(basePath, null);
            string sAbsolute;
            // A path that is not rooted is combined with the base. A path starting with a
            // separator takes the base's drive root; for example base "C:\data" with "\logs\a.txt"
            // gives "C:\logs\a.txt", while "..\b" gives "C:\b" after GetFullPath. A path that
            // already has a drive is kept as it is.
            if (!Path.IsPathRooted(relativePath) || "\\".Equals(Path.GetPathRoot(relativePath))) sAbsolute =
                    relativePath.StartsWith(Path.DirectorySeparatorChar.ToString()) ?
                        Path.Combine(Path.GetPathRoot(basePath), relativePath.TrimStart(Path.DirectorySeparatorChar)) : Path.Combine(basePath, relativePath);
            else sAbsolute = relativePath;
            return Path.GetFullPath(sAbsolute);
        }

    }
}
