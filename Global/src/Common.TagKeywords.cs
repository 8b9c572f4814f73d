/*
 * Shared static helpers for a desktop program's tag and keyword database, with paired overloads
 * that work against either a VistaDB file or SQL Server. ValidateTag checks a tag before AddNewTag
 * inserts it. FillFileKeywords rebuilds the FileKeywords table by splitting each file's keyword
 * text and calling KeywordInsert once per entry. CreateFindAlikeDB prepares the local database
 * file: it copies a template, which GetNonAdminFiles supplies when it is absent, or it runs
 * TransformDB to step an older file up one version at a time. Other helpers read author and editor
 * properties from Word, Excel and PowerPoint packages, trim strings, delete folders and run
 * scripts, and several of them return false on success and true on failure.
 */
#region Using Directives
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.Management;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net;
using System.IO.Packaging;
using VistaDB;
using VistaDB.Provider;
using VistaDB.DDA;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using ICSharpCode.SharpZipLib;
using System.Data.SqlClient;
using System.Net.Http;
using System.Diagnostics.CodeAnalysis;
#endregion
using log4net;

namespace Global

{
	public static partial class Common

	{

        /// <summary>
        /// Adds a tag row to TableName after ValidateTag accepts it, with FileCount set to 0 and
        /// the current Windows user name recorded as its user. It returns nothing, so callers
        /// cannot tell a rejected tag from a stored one; validation problems and exceptions are
        /// reported through LogError, and bShowErrors decides whether the user sees them.
        /// </summary>
        public static void AddNewTag(string sTagName, string sDesc, bool bShowErrors = true, string TableName = "ConceptNames")

        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The else below belongs to the inner bNetworkVista test. A tag that fails
                // validation therefore runs neither insert and goes straight to the cursor reset.
                if (ValidateTag(sTagName, sDesc, bShowErrors, TableName))
                    if (bNetworkVista)
                    {
                        VistaDBCommand cmd = new VistaDB.Provider.VistaDBCommand();
                        cmd.CommandType = CommandType.Text;
                        // The tag, user and description are sent as parameters, while DateAdded is
                        // formatted straight into the SQL text as yyyy-MM-dd HH:mm:ss so the
                        // stored value does not depend on the local culture. The table name is
                        // concatenated, so it must be a plain table identifier.
                        cmd.CommandText = "Insert into " + TableName + " (ConceptNamesDisplay,FileCount, [User],DateAdded,Description) Values ( @NewTag,0,@User,'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',@NewDesc)";
                        cmd.Parameters.AddWithValue("@NewTag", sTagName);
                        cmd.Parameters.AddWithValue("@User", System.Environment.UserName);
                        cmd.Parameters.AddWithValue("@NewDesc", NullToEmpty(sDesc));
                        cmd.Connection = NetworkConnectionVDB;
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = "Insert into " + TableName + " (ConceptNamesDisplay,FileCount, [User],DateAdded,Description) Values ( @NewTag,0,@User,'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',@NewDesc)";
                        cmd.Parameters.AddWithValue("@NewTag", sTagName);
                        cmd.Parameters.AddWithValue("@User", System.Environment.UserName);
                        cmd.Parameters.AddWithValue("@NewDesc", NullToEmpty(sDesc));
                        cmd.Connection = NetworkConnection;
                        cmd.ExecuteNonQuery();
                    }
                // This reset runs whether or not the tag passed validation, because it sits
                // outside the validation if.
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)

            {
                LogError("AddNewTag Error", ex, "", "Error", bShowErrors);
            }
        }

        /// <summary>
        /// Returns true only when the tag is non-empty, passes CheckLegalTag, holds neither
        /// reserved marker, and does not already exist in sTable with the same description. Every
        /// rejection resets the wait cursor that AddNewTag set and reports why, either through
        /// LogError or, for a duplicate, a message box; any exception also yields false.
        /// </summary>
        public static bool ValidateTag(string sTagName, string sDesc, bool bShowErrors = true, string sTable = "ConceptNames")

        {
            try
            {
                //Check the tag doesn't already exist and that its legal
                if (string.IsNullOrEmpty(sTagName))
                {
                    Exception ex = new Exception("No text for new tag entered");
                    LogError("Validate Tag", ex, "", "Error", bShowErrors);
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                // CheckLegalTag writes the first offending character into badchar so it can be
                // named in the error message.
                char badchar=' ';
                if (!CheckLegalTag(sTagName, ref badchar))
                {
                    string sBadChar = " ";
                    // A whitespace character would be invisible in the message, so it is shown as
                    // two hex digits instead; a tab, for example, is reported as "with Hex value
                    // 09".
                    if (char.IsWhiteSpace(badchar))
                        sBadChar = " with Hex value " + Convert.ToByte(badchar).ToString("x2");
                    else
                        sBadChar =badchar .ToString ();
                    Exception ex = new Exception("Tags contains illegal tag "+ sBadChar + ". (Commas,tabs and illegal file name chars not allowed in tags.)");
                    LogError("Validate Tag", ex, "", "Error", bShowErrors);

                    Cursor.Current = Cursors.Default;
                    return false;
                }
                // !TS! and !AT! are reserved so cant be used in a tag
                if (sTagName.IndexOf("!TS!") != -1 || sTagName.IndexOf("!AT!") != -1)
                {
                    // Both markers are rejected anywhere in the name, not only as the whole tag.
                    Exception ex = new Exception("Tags cannot contain reserved string !TS! or !AT!");
                    LogError("Validate Tag", ex, "", "Error", bShowErrors);
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                
                string sErr = "";
                // Single quotes are doubled because the name and description are embedded as SQL
                // literals; O'Neil becomes O''Neil. The match uses both name and description, so
                // the same name with a different description counts as new. A null description is
                // compared as an empty string.
                DataTable dtTags = GetFromDB(sEnvNetwork + dbLogin, "Select ConceptNamesDisplay from " + sTable + " where ConceptNamesDisplay = '" + sTagName.Replace("'", "''") + "' and Description = '" + NullToEmpty(sDesc).Replace("'", "''") + "'", ref sErr);
                if (sErr != "")
                {
                    Exception ex = new Exception(sErr);
                    LogError("Validate Tag", ex, "", "Error", bShowErrors);
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                // A duplicate is only shown as a message box when bShowErrors is set and, unlike
                // the other checks, is not logged.
                if (dtTags.Rows.Count != 0)
                {
                    if (bShowErrors) MessageBox.Show("New/Renamed Tag " + sTagName + " and Description " + sDesc + " already exists in tag list.");
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogError("Validate Tag Error", ex, "", "Error", bShowErrors);
                return false;
            }
        }
        /// <summary>
        /// Upgrades the database in sFile from OldVer by running each per-version conversion in
        /// sequence. NewVer only decides whether any work happens: the chain always ends with the
        /// step to 3.7, whatever NewVer is.
        /// </summary>
        public static void TransformDB(string sFile,string OldVer,string NewVer)

        {
            // Forcing "." as the decimal separator lets version strings such as "1.5" parse the
            // same way under cultures that use a comma. The shared NumberFormat object is changed
            // for every later user as well.
            NumberFormat.NumberDecimalSeparator = ".";
            // The comparison is numeric, so an OldVer equal to or above NewVer returns before any
            // step runs.
            if (Convert.ToDouble(OldVer, NumberFormat) >= Convert.ToDouble(NewVer, NumberFormat)) return;
            int ii = 0;
            if (Path.GetExtension(sFile) == ".vdb5")
            {
                // For a .vdb5 file the method waits, polling every half second, until the file
                // exists. Doubled quotes are first turned back into single ones, since callers may
                // pass a name already escaped for SQL.
                while ((!System.IO.File.Exists(sFile.Replace("''", "'"))))
                {
                    System.Threading.Thread.Sleep(500);
                    ii++;
                }
            }

            try
            {
                // Entry is at OldVer's own case, and each case ends with goto to the next.
                // Starting at "3.4", for example, runs 3.4 to 3.5, then 3.5 to 3.6, then 3.6 to
                // 3.7.
                switch (OldVer)
                {
                    //Each conversion falls through to the next until we get to the current version
                    case "1.0":
                    // Any version string not listed, including one with a different format such as
                    // "1.50", falls to default and runs the whole chain from 1.0.
                    default:
                        {
                            ChangeDB10to11(sFile, "1.1");
                            goto case "1.1";
                        }
                    case "1.1":
                        {
                            ChangeDB11to12(sFile, "1.2");
                            goto case "1.2";
                        }
                    case "1.2":
                        {
                            ChangeDB12to13(sFile, "1.3");
                            goto case "1.3";
                        }
                    case "1.3":
                        {
                            ChangeDB13to14(sFile, "1.4");
                            goto case "1.4";
                        }
                    case "1.4":
                        {
                            ChangeDB14to15(sFile, "1.5");
                            goto case "1.5";
                        }
                    case "1.5":
                        {
                            ChangeDB15to16(sFile, "1.6");
                            goto case "1.6";
                        }
                    case "1.6":
                        {
                            ChangeDB16to17(sFile, "1.7");
                            goto case "1.7";
                        }
                    case "1.7":
                        {
                            ChangeDB17to18(sFile, "1.8");
                            goto case "1.8";
                        }
                    case "1.8":
                        {
                            ChangeDB18to19(sFile, "1.9");
                            goto case "1.9";
                        }
                    case "1.9":
                        {
                            ChangeDB19to20(sFile, "2.0");
                            goto case "2.0";
                        }
                    case "2.0":
                        {
                            ChangeDB20to21(sFile, "2.1");
                            goto case "2.1";
                        }
                    case "2.1":
                        {
                            ChangeDB21to22(sFile, "2.2");
                            goto case "2.2";
                        }
                    case "2.2":
                        {
                            ChangeDB22to23(sFile, "2.3");
                            goto case "2.3";
                        }
                    case "2.3":
                        {
                            ChangeDB23to24(sFile, "2.4");
                            goto case "2.4";
                        }
                    case "2.4":
                        {
                            ChangeDB24to25(sFile, "2.5");
                            goto case "2.5";
                        }
                    case "2.5":
                        {
                            ChangeDB25to26(sFile, "2.6");
                            goto case "2.6";
                        }
                    case "2.6":
                        {
                            ChangeDB26to27(sFile, "2.7");
                            goto case "2.7";
                        }
                    case "2.7":
                        {
                            ChangeDB27to28(sFile, "2.8");
                            goto case "2.8";
                        }
                    case "2.8":
                        {
                            ChangeDB28to29(sFile, "2.9");
                            goto case "2.9";
                        }
                    case "2.9":
                        {
                            ChangeDB29to30(sFile, "3.0");
                            goto case "3.0";
                        }
                    case "3.0":
                        {
                            ChangeDB30to31(sFile, "3.1");
                            goto case "3.1";
                        }
                    case "3.1":
                        {
                            ChangeDB31to32(sFile, "3.2");
                            goto case "3.2";
                        }
                    case "3.2":
                        {
                            ChangeDB32to33(sFile, "3.3");
                            goto case "3.3";
                        }
                    case "3.3":
                        {
                            ChangeDB33to34(sFile, "3.4");
                            goto case "3.4";
                        }
                    case "3.4":
                        {
                            ChangeDB34to35(sFile, "3.5");
                            goto case "3.5";
                        }
                    case "3.5":
                        {
                            ChangeDB35to36(sFile, "3.6");
                            goto case "3.6";
                        }
                    case "3.6":
                        {
                            ChangeDB36to37(sFile, "3.7");
                            // Only this last step breaks out, so new versions are added by
                            // inserting a case here and turning this break into a goto.
                            break;
                        }
                }  //case
            }
            catch (Exception ex) //General error
            {
                // A failing step stops the chain and is shown to the user. Steps that already ran
                // are not undone here, so the file can be left at an intermediate version.
                LogError("TransformDB2 error", ex, "", "Error", true);
                return;
            }
        }
        
      
        /// <summary>
        /// Deletes a folder tree by starting a hidden cmd.exe running rd /s /q. The return is
        /// inverted: false means the process was started, true means starting it threw.
        /// </summary>
        public static bool DeleteFolder(string sFolder)

        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.Arguments = "/C rd /s /q \"" + sFolder ;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.CreateNoWindow = true;
                processInfo.FileName = "cmd.exe";
                Process.Start(processInfo);
                // Process.Start is not awaited, so false is returned before the delete has run or
                // failed, and a failure inside cmd is never reported.
                return false;
            }
            catch (Exception ex)
            {
                LogError("DeleteFolder", ex, sFolder, "Error", true);
                return true;
            }

        }
        /// <summary>
        /// Extension method that returns the last iMaxLength characters of a string.
        /// "abcdef".Right(3) gives "def", a string no longer than the limit comes back unchanged,
        /// and null becomes an empty string.
        /// </summary>
        public static string Right(this string sValue, int iMaxLength)
        {
            //Check if the value is valid
            if (string.IsNullOrEmpty(sValue))
            {
                //Set valid empty string as string could be null
                sValue = string.Empty;
            }
            else if (sValue.Length > iMaxLength)
            {
                //Make the string no longer than the max length
                sValue = sValue.Substring(sValue.Length - iMaxLength, iMaxLength);
            }

            //Return the string
            return sValue;
        }
        /// <summary>
        /// Rebuilds FileKeywords from the Files table through the VistaDB overload of
        /// KeywordInsert. Reads and inserts use VDBConnection, but the delete runs on
        /// LocalConnectionVDB, so the two should point at the same database. The empty Exception
        /// only gives LogError an object to log, because the read error comes back as text in sErr.
        /// </summary>
        public static void FillFileKeywords(VistaDB.Provider.VistaDBConnection VDBConnection, Label lblStatus)

            {
            string sErr = "";
            Exception ex = new Exception();
            string sSel = "Select IndexID,ID,KeywordsText from Files Order By ID";
            DataTable dtFiles = GetFromDB(ref VDBConnection,sSel, ref sErr);
            if (sErr != "") { LogError("Error getting data from Files table", ex, sErr,"Error", true); return; }
            // The table is cleared before refilling, so the rebuild replaces all rows rather than
            // merging. A CommandTimeout of 0 means the delete may run without a time limit.
            VistaDBCommand cmd = new VistaDB.Provider.VistaDBCommand();
            cmd.CommandText = "Delete from FileKeywords";
            cmd.Connection = LocalConnectionVDB;
            cmd.CommandTimeout = 0;
            cmd.ExecuteNonQuery();
            int ii = 0;
            foreach (DataRow dr in dtFiles.Rows)
            {
                // Rows are read in ID order, which keeps the inserted rows grouped by file.
                string sKeywords = dr.Field<string>("KeywordsText");
                if (sKeywords != "")
                {
                    string[] asKeywords = sKeywords.Split(',');
                    // The loop begins at index 1 and stops before the upper bound, so the first
                    // and last comma-separated parts are never inserted. For the text x,a,b,y the
                    // split gives four parts with upper bound 3, so ik runs 1 to 2 and inserts a
                    // with Seq 0 and b with Seq 1. Text with no comma, or only one, inserts
                    // nothing. A failed insert is logged by KeywordInsert and the loop carries on.
                    for (int ik = 1; ik < asKeywords.GetUpperBound(0); ik++)
                    {
                        KeywordInsert (ref VDBConnection , dr.Field<Int32>("IndexID"),dr.Field<Int32>("ID"), ik - 1, asKeywords[ik]);
                    }
                }
                ii++;
                // The status label is refreshed only every 100 rows, so a table with fewer than
                // 100 files never updates it.
                if (ii % 100 == 0) lblStatus.Text = "Filling FileKeywords - row " + ii.ToString() + " of " + dtFiles.Rows.Count.ToString() + "processed.";
            }
        }
        /// <summary>
        /// SQL Server twin of the VistaDB overload above, with the same rules. The delete here runs
        /// on LocalConnection rather than on the connection passed in.
        /// </summary>
        public static void FillFileKeywords(System.Data.SqlClient.SqlConnection SQLConnection, Label lblStatus)

        {
            string sErr = "";
            Exception ex = new Exception();
            string sSel = "Select IndexID,ID,KeywordsText from Files Order By ID";
            DataTable dtFiles = GetFromDB(ref SQLConnection, sSel, ref sErr);
            if (sErr != "") { LogError("Error getting data from Files table", ex, sErr, "Error", true); return; }
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Delete from FileKeywords";
            cmd.Connection = LocalConnection;
            cmd.CommandTimeout = 0;
            cmd.ExecuteNonQuery();
            int ii = 0;
            foreach (DataRow dr in dtFiles.Rows)
            {
                string sKeywords = dr.Field<string>("KeywordsText");
                if (sKeywords != "")
                {
                    string[] asKeywords = sKeywords.Split(',');
                    for (int ik = 1; ik < asKeywords.GetUpperBound(0); ik++)
                    {
                        KeywordInsert(ref SQLConnection , dr.Field<Int32>("IndexID"),dr.Field<Int32>("ID"), ik - 1, asKeywords[ik]);
                    }
                }
                ii++;
                if (ii % 100 == 0) lblStatus.Text = "Filling FileKeywords - row " + ii.ToString() + " of " + dtFiles.Rows.Count.ToString() + "processed.";
            }
        }
        /// <summary>
        /// Inserts one keyword and synonym pair into SearchSynonyms for the given ID. It returns
        /// true once the insert runs without an exception and false after logging one; errors are
        /// not shown to the user.
        /// </summary>
        public static bool SearchSynonymInsert(ref VistaDB.Provider.VistaDBConnection sqlConnection, int ID, string sKeyword, string Synonym)
        {
            int iRet = 0;
            VistaDB.Provider.VistaDBCommand  cmd = new VistaDB.Provider.VistaDBCommand ();
            // The connection is opened if it is closed and is left open afterwards, so the caller
            // owns closing it.
            if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
            // Values are built into the SQL text. Doubling single quotes keeps a value like it's
            // valid as a literal, and the ID is an int, so it cannot carry quotes.
            cmd.CommandText = "Insert Into  SearchSynonyms (ID,Keyword,Synonym) Values (" + ID.ToString() + ",'" +
                              sKeyword.Replace("'", "''") + "','" +
                              Synonym.Replace("'", "''") + "')";
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = sqlConnection;
                // ExecuteScalar on an INSERT produces no row, and Convert.ToInt32 turns that null
                // into 0. iRet is never read, so success is judged only by the absence of an
                // exception.
                iRet = Convert.ToInt32(cmd.ExecuteScalar());
                return true;

            }
            catch (Exception ex)
            {
                // The full command text goes into the log so the failing values can be seen.
                LogError("SearchSynonymInsert Error", ex, "Command = "+ cmd.CommandText,"Error",false);
                
            }
            return false;
        }
        public static bool SearchSynonymInsert(ref System.Data.SqlClient.SqlConnection sqlConnection, int ID, string sKeyword, string Synonym)
        {
            int iRet = 0;
            SqlCommand cmd = new SqlCommand();
            if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
            cmd.CommandText = "Insert Into  SearchSynonyms (ID,Keyword,Synonym) Values (" + ID.ToString() + ",'" +
                              sKeyword.Replace("'", "''") + "','" +
                              Synonym.Replace("'", "''") + "')";
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = sqlConnection;
                iRet = Convert.ToInt32(cmd.ExecuteScalar());
                return true;

            }
            catch (Exception ex)
            {
                LogError("SearchSynonymInsert Error", ex, "Command = " + cmd.CommandText, "Error", false);

            }
            return false;
        }
        /// <summary>
        /// Inserts one FileKeywords row (IndexID, file ID, sequence, keyword) and returns true on
        /// success or false after a logged failure. It keeps the same connection and quoting rules
        /// as SearchSynonymInsert and writes log4net debug lines at entry and exit. The SQL Server
        /// overload below mirrors it.
        /// </summary>
        public static bool KeywordInsert(ref VistaDB.Provider.VistaDBConnection sqlConnection,  int IndexID ,int FileID, int Seq, string sKeyword)
        {
            logger.Debug("KeywordInsert Begin");
            int iRet = 0;
            VistaDB.Provider.VistaDBCommand cmd = new VistaDB.Provider.VistaDBCommand();
            if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
            cmd.CommandText = "Insert Into  FileKeywords (IndexID,ID,Seq,Keyword) Values (" + IndexID.ToString() + "," + FileID.ToString () + "," + Seq.ToString() + ",'" +
                              sKeyword.Replace("'", "''") + "')";
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = sqlConnection;
                // The timeout comes from GetTimeout rather than the provider default, so bulk
                // rebuilds with FillFileKeywords follow that one setting.
                cmd.CommandTimeout = GetTimeout();
                iRet = Convert.ToInt32(cmd.ExecuteScalar());
                logger.Debug("KeywordInsert End");
                return true;

            }
            catch (Exception ex)
            {
                LogError("KeywordInsert Error", ex, "Command = " + cmd.CommandText, "Error", false);
                
            }
            logger.Debug("KeywordInsert End Error");
            return false;
        }
        public static bool KeywordInsert(ref System.Data.SqlClient.SqlConnection sqlConnection, int IndexID ,int FileID, int Seq, string sKeyword)
        {
            logger.Debug("KeywordInsert Begin");
            int iRet = 0;
            SqlCommand cmd = new SqlCommand();
            if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();
            cmd.CommandText = "Insert Into  FileKeywords (IndexID, ID,Seq,Keyword) Values (" + IndexID.ToString () + "," + FileID.ToString() + "," + Seq.ToString() + ",'" +
                              sKeyword.Replace("'", "''") + "')";
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = sqlConnection;
                cmd.CommandTimeout = GetTimeout();
                iRet = Convert.ToInt32(cmd.ExecuteScalar());
                logger.Debug("KeywordInsert End");
                return true;

            }
            catch (Exception ex)
            {
                LogError("KeywordInsert Error", ex, "Command = " + cmd.CommandText, "Error", false);

            }
            logger.Debug("KeywordInsert End Error");
            return false;
        }
        /// <summary>
        /// Runs a script on a VistaDB connection that is expected to be open already. The return is
        /// inverted: false means it ran, true means it threw and the error was shown with the
        /// script text.
        /// </summary>
        public static bool ExecuteScript(VistaDB.Provider.VistaDBConnection Connection, string Script)
        {
            try
            {
                VistaDBCommand cmd = new VistaDB.Provider.VistaDBCommand();
                cmd.Connection = Connection;
                cmd.CommandText = Script;
                // Prepare asks the provider to compile the command before it executes.
                cmd.Prepare(); 
                int iRet = cmd.ExecuteNonQuery();  
				// The affected-row count is discarded, so a script that changes nothing still
				// counts as success.
				return false;
            }
            catch (Exception ex )
            {
                LogError("Execute VDB Script Error", ex, Script, "Error",true);
                return true;
            }
        }

        /// <summary>
        /// Makes sure sFile is a usable database of the current DBVersion and returns false when it
        /// is ready, true when it could not be prepared. A missing file gets the template copied
        /// in. A file of the same version is kept, or archived and replaced, at the user's choice.
        /// A file of another version is upgraded in place.
        /// </summary>
        public static bool CreateFindAlikeDB(string sFile) 
        {
            try
            {
                // The folder name is chosen by IsSetTags and can be overridden by CallingProgram,
                // so one code path serves each program under its own AppData folder.
                string Program = ""; ;
                if (IsSetTags())
                    Program = "SetTags";
                else
                    Program = "CaptionPro";
                if (CallingProgram == "FindAlike") Program = "FindAlike";
                // sProgramData ends with a backslash, and that trailing separator is relied on by
                // GetNonAdminFiles when it appends file names.
                string sProgramData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" +  Program + "\\";
                var VDBTemplate = sProgramData + "\\FindAlike_Load.vdb5";
                if (File.Exists(sFile))
                {
                    var connectionSource = new VistaDB.Provider.VistaDBConnection("Data Source='" + sFile.Replace("'", "''") + "'");
                    using (connectionSource)
                    {
                        connectionSource.Open();
                        // The stored DBVersion is read first, and the connection is closed before
                        // any move, copy or transform touches the file.
                        string sVer = GetConfig(ref connectionSource, "DBVersion");
                        connectionSource.Close();
                        connectionSource.Dispose();
                        connectionSource = null;
                        if (sVer == DBVersion)
                        {
                            if (MessageBox.Show("Default database file " + Program +  ".vdb5 with same version as new one already exists in " + Path.GetDirectoryName(sFile) + ". Use this?", "Database Already Exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                //do nothing
                            }
                            else
                            {
                                // Answering Yes keeps the existing file as is. Answering No needs
                                // the template, and without it the method gives up before touching
                                // the existing file.
                                if (File.Exists(VDBTemplate) == false)
                                {
                                    ShowUserError("Template database  " + VDBTemplate + " not found. Cannot create database");
                                    return true;
                                }
                                // Slashes and colons from the short date and time are replaced
                                // with underscores, so the archive name can be used as a file
                                // name.
                                string sDateTime = System.DateTime.Now.ToShortDateString().Replace('/','_');
                                sDateTime = sDateTime + "_" + System.DateTime.Now.ToShortTimeString().Replace(':','_');
                                string sFileDel = sProgramData +  "\\" + Program + "_" + sDateTime + ".vdb5";
                                // The old database is moved, not deleted, into the program data
                                // folder under a time-stamped name, and then the template is
                                // copied into its place.
                                File.Move(sFile, sFileDel);
                                File.Copy(VDBTemplate, sFile);
                                return false;
                            }
                        }
                        else
                        {
                            // The notice appears only when CallingArgs is null; a run started with
                            // arguments upgrades without a prompt.
                            if (CallingArgs == null) MessageBox.Show("Existing database file has different version (" + sVer + ") from new one (" + DBVersion + "). Database file will be be transformed to new version");
                            TransformDB(sFile, sVer, DBVersion); // possibly multiple transforms
                            // The cached settings are cleared after the upgrade so later reads
                            // pick up the new version.
                            ConfigVDB.Clear();   // the cached settings still hold the old version
                        }
                    }
                }
                else
                {
                    
                        // With no database file yet, the template and support files are fetched or
                        // located first; a true result there means they could not be obtained.
                        if (GetNonAdminFiles(sProgramData,Program)) return true;
                        
                        File.Copy(VDBTemplate, sFile);
                    
                }
                // Both the kept file and the upgraded file end here as success.
                return false;
            }
            catch (Exception ex)
            {
                LogError("Error creating Database " + ex.Message, ex, "", "Error", true);
				return true;
            }

        }
        /// <summary>
        /// Makes sure sExeFolder holds the template database and support files, downloading any
        /// missing ones and, as a last resort, asking the user to browse for the template. Returns
        /// false when the template is in place and true when it could not be set up. sExeFolder
        /// must end with a path separator, because file names are appended to it directly.
        /// </summary>
        public static bool GetNonAdminFiles(string sExeFolder , string sProgram)
        {
            
            string sFile=String.Empty;
            try
            {
                // A folder that cannot be created ends the method at once with the error shown.
                if (Directory.Exists(sExeFolder) == false) Directory.CreateDirectory(sExeFolder);
            }
            catch (Exception ex)
            {
                LogError("Error creating folder " + sExeFolder, ex, "", "Error", true);
                return true;
            }
            try
            {
                // Downloading is attempted only when the template or the batch file is missing.
                // Within that branch each file is fetched only if it is absent, so files already
                // present are never overwritten.
                if (System.IO.File.Exists(sExeFolder + "FindAlike_Load.vdb5") == false ||
                    System.IO.File.Exists(sExeFolder + "Restart.bat") == false)//User must be non admin - copy files & db if no exist
                {
                    using (var client = new WebClient())
                    
                    {
                        // sFile is set before each download so the catch can name the file that
                        // failed.
                        sFile="FindAlike_Load.vdb5";
                        if (!System.IO.File.Exists(sExeFolder + sFile)) client.DownloadFile("https://downloads.example/FindAlike_Load.vdb5", sExeFolder + sFile);
                        sFile = "Restart.bat";
                        if (!System.IO.File.Exists(sExeFolder + sFile))
                            client.DownloadFile("https://downloads.example/Restart.bat", sExeFolder + sFile);
                        if (IsSetTags() == false)
                        {
                            sFile = "Caption Pro User Manual.chm";
                            if (System.IO.File.Exists(sExeFolder + "Caption Pro User Manual.chm") == false)
                                client.DownloadFile("https://downloads.example/Caption Pro User Manual.chm", sExeFolder + sFile);

                            sFile = "Caption Pro User Manual.pdf";
                            if (System.IO.File.Exists(sExeFolder + "Caption Pro User Manual.pdf") == false)
                                client.DownloadFile("https://downloads.example/Caption Pro User Manual.pdf", sExeFolder + sFile);

                            sFile = "Caption Pro FAQs.pdf";
                            if (System.IO.File.Exists(sExeFolder + "Caption Pro FAQs.pdf") == false)
                                client.DownloadFile("https://downloads.example/Caption Pro FAQs.pdf", sExeFolder + sFile);
                        }
                        else

                        {
                            sFile = "SetTags User Manual.chm";
                            if (System.IO.File.Exists(sExeFolder + "SetTags User Manual.chm") == false)
                                client.DownloadFile("https://downloads.example/SetTags User Manual.chm", sExeFolder + sFile);

                            sFile = "SetTags User Manual.pdf";
                            if (System.IO.File.Exists(sExeFolder + "SetTags User Manual.pdf") == false)
                                client.DownloadFile("https://downloads.example/SetTags User Manual.pdf", sExeFolder + sFile);
                            sFile = "SetTags FAQs.pdf";

                            if (System.IO.File.Exists(sExeFolder + "SetTags FAQs.pdf") == false)
                                client.DownloadFile("https://downloads.example/SetTags FAQs.pdf", sExeFolder + sFile);
                    }
                    
                    }
                }
            }
                catch (Exception ex)
            {
                LogError("Error copying required file from https://downloads.example/" + sFile + ". Check that Internet connection available", ex, "", "Error", true);
                return true;
            }
            // If the template is still absent, for example after a download that left no file, the
            // user is asked to pick a copy.
            if (File.Exists(sExeFolder + @"\FindAlike_Load.vdb5") == false)
                {
                OpenFileDialog ofdBrowse = new OpenFileDialog();
                ofdBrowse.Title = "Browse for template database FindAlike_Load.vdb5";
                ofdBrowse.Filter = "Template database (FindAlike_Load.vdb5)|FindAlike_Load.vdb5";
                ofdBrowse.FilterIndex = 1;
                ofdBrowse.RestoreDirectory = true;
                ofdBrowse.ReadOnlyChecked = true;
                ofdBrowse.Multiselect = false;
                ofdBrowse.InitialDirectory = @"C:\Users\Public\Documents";
                if (ofdBrowse.Multiselect) ofdBrowse.Title = "Select template database FindAlike_Load.vdb5";
                Cursor.Current = Cursors.Default;
                if (ofdBrowse.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (Directory.Exists(sExeFolder) == false) Directory.CreateDirectory(sExeFolder);
                        // The chosen file is copied in with overwrite set. A copy error is shown,
                        // but the method carries on.
                        File.Copy(ofdBrowse.FileName, sExeFolder + @"\FindAlike_Load.vdb5",true);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error copying template  database   " + ofdBrowse.FileName + ". " + ex.Message);
                    }
                }
                else
                {
                    MessageBox.Show("No template database specified.");
                    return true;
                }
                if (Directory.Exists(sExeFolder) == false) Directory.CreateDirectory(sExeFolder);
                // A copy of the template named after sProgram is made in the same folder.
                // File.Copy without overwrite throws if that file already exists, and there is no
                // catch here to stop it reaching the caller.
                File.Copy(sExeFolder + "FindAlike_Load.vdb5", sExeFolder + sProgram + ".vdb5");
            }
            // False is also returned when the template already existed and no dialog was needed.
            return false;

        }
        /// <summary>
        /// Returns the text of one extended (application) property, such as Pages, from a Word
        /// package opened read-only, or an empty string when that element is absent. There is no
        /// catch, so a file that cannot be opened or has no extended-properties part throws to the
        /// caller.
        /// </summary>
        public static string WDRetrieveAppProperty(string docName, string propertyName)
        {
            string propertyValue = string.Empty;


            using (WordprocessingDocument wdDoc = WordprocessingDocument.Open(docName, false))
            {
                NameTable nt = new NameTable();
                XmlNamespaceManager nsManager = new XmlNamespaceManager(nt);
                nsManager.AddNamespace("d", "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties");
                XmlDocument xdoc = new XmlDocument(nt);
                // A null XmlResolver stops the XML load from fetching any external resource the
                // part refers to.
                xdoc.XmlResolver = null;
                xdoc.Load(wdDoc.ExtendedFilePropertiesPart.GetStream());
                // propertyName is placed into the XPath after the d: prefix, so it must be the
                // element's exact local name; Pages gives //d:Properties/d:Pages.
                string nodePath = string.Format("//d:Properties/d:{0}", propertyName);
                XmlNode node = xdoc.SelectSingleNode(nodePath, nsManager);
                if (node != null)
                {
                    propertyValue = node.InnerText;
                }
            }



            return propertyValue;
        }
        /// <summary>
        /// Returns the text of one core property from a Word package, or an empty string when it is
        /// absent, using the same read-only, no-resolver approach as WDRetrieveAppProperty.
        /// </summary>
        public static string WDRetrieveCoreProperty(string docName, string propertyName)
        {
            string propertyValue = string.Empty;

            using (WordprocessingDocument wdDoc = WordprocessingDocument.Open(docName, false))
            {
                CoreFilePropertiesPart cp = wdDoc.CoreFilePropertiesPart;

                NameTable nt = new NameTable();
                XmlNamespaceManager nsManager = new XmlNamespaceManager(nt);
                nsManager.AddNamespace("cp", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties");
                nsManager.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
                nsManager.AddNamespace("dcterms", "http://purl.org/dc/terms/");

                XmlDocument xdoc = new XmlDocument(nt);
                xdoc.XmlResolver = null;
                xdoc.Load(cp.GetStream());

                // No prefix is added here, so the caller must supply a prefixed name such as
                // dc:creator, using one of the three prefixes registered above.
                string nodePath = string.Format("//cp:coreProperties/{0}", propertyName);
                XmlNode node = xdoc.SelectSingleNode(nodePath, nsManager);
                if (node != null)
                {
                    propertyValue = node.InnerText;
                }
            }
            return propertyValue;
        }
        /// <summary>
        /// Returns a Word document's author or last editor from its package properties. Several
        /// spellings of each name map to the same property. An unknown name is logged and gives an
        /// empty string, as does any failure to open the file.
        /// </summary>
        public static string GetDocProperty(string sDoc, string sProp)
        {
            string res = "";
            try
            {
                using (WordprocessingDocument wpdoc = WordprocessingDocument.Open(sDoc, false))
                {
                    PackageProperties Props = wpdoc.PackageProperties;
                    // Name matching is exact and case-sensitive, so "author" falls to the default
                    // case.
                    switch (sProp)
                    {
                        case "Creator":
                        case "Author":
                            if (Props.Creator != null)
                            {
                                res = Props.Creator.ToString();
                            }
                            break;
                        case "Last Edited By":
                        case "LastEditedBy":
                        case "Last Saved By":
                        case "LastSavedBy":
                        case "Last Modified By":
                        case "LastModifiedBy":
                            if (Props.LastModifiedBy != null)
                            {
                                res = Props.LastModifiedBy.ToString();
                            }
                            break;
                        // The empty Exception only carries the unrecognised name into the log;
                        // nothing is thrown.
                        default:
                            Exception ex = new Exception();
                            LogError("GetDocProperty  Unrecognised property error", ex, "Unrecognised property " + sProp + " requested", "Error");
                            break;
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                LogError("GetDocProperty Error", ex);
            }
            return "";
        }
        /// <summary>
        /// Spreadsheet twin of GetDocProperty, with the same property names, empty-string results
        /// and logging.
        /// </summary>
        public static string GetExcelProperty(string sDoc, string sProp)
        {

            string res = "";
            try
            {
                using (SpreadsheetDocument doc = SpreadsheetDocument.Open(sDoc, false))
                {
                    PackageProperties Props = doc.PackageProperties;
                    switch (sProp)
                    {
                        case "Creator":
                        case "Author":
                            if (Props.Creator != null)
                            {
                                res = Props.Creator.ToString();
                            }
                            break;
                        case "Last Edited By":
                        case "LastEditedBy":
                        case "Last Saved By":
                        case "LastSavedBy":
                        case "Last Modified By":
                        case "LastModifiedBy":
                            if (Props.LastModifiedBy != null)
                            {
                                res = Props.LastModifiedBy.ToString();
                            }
                            break;
                        default:
                            Exception ex = new Exception();
                            LogError("GetExcelProperty Unrecognised property error", ex, "Unrecognised property " + sProp + " requested", "Error");
                            break;
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                LogError("GetExcelProperty Error", ex);
            }
            return "";
        }
        /// <summary>
        /// Presentation twin of GetDocProperty, with the same property names, empty-string results
        /// and logging.
        /// </summary>
        public static string GetPptProperty(string sDoc, string sProp)

        {
            string res = "";
            try
            {
                using (PresentationDocument doc = PresentationDocument.Open(sDoc, false))
                {

                    System.IO.Packaging.PackageProperties Props = doc.PackageProperties;
                    switch (sProp)
                    {
                        case "Creator":
                        case "Author":
                            if (Props.Creator != null)
                            {
                                res = Props.Creator.ToString();
                            }
                            break;
                        case "Last Edited By":
                        case "LastEditedBy":
                        case "Last Saved By":
                        case "LastSavedBy":
                        case "Last Modified By":
                        case "LastModifiedBy":
                            if (Props.LastModifiedBy != null)
                            {
                                res = Props.LastModifiedBy.ToString();
                            }
                            break;
                        default:
                            Exception ex = new Exception();
                            LogError("GetPptProperty Unrecognised property error", ex, "Unrecognised property " + sProp + " requested", "Error");
                            break;
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                LogError("GetPptProperty Error", ex);
            }
            return "";

        }
    }
}
