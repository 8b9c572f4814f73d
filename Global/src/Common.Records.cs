#region Using Directives

using System;
using System.Data;
using System.Windows.Forms;
using VistaDB.Provider;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;

#endregion

namespace Global
{
	public static partial class Common
	{
		#region Util Functions

		public static string MakeRelativePath(string fromPath, string toPath)
		{
			if (string.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
			if (string.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

			Uri fromUri = new Uri(fromPath);
			Uri toUri = new Uri(toPath);

			if (fromUri.Scheme != toUri.Scheme) { return toPath; } // path can't be made relative.

			Uri relativeUri = fromUri.MakeRelativeUri(toUri);
			String relativePath = Uri.UnescapeDataString(relativeUri.ToString());

			if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
			{
				relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			}

			return relativePath;
		}


		public static string GetUNCPath(string originalPath)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
			int size = sb.Capacity;

			if ((originalPath.Length > 2) && (originalPath[1] == ':'))
			{
				char c = originalPath[0];
				if (((c >= 'a') && (c <= 'z')) || ((c >= 'A') && (c <= 'Z')))
				{
					int error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);

					if (error == 0)
					{
						DirectoryInfo dir = new DirectoryInfo(originalPath);
						string path = System.IO.Path.GetFullPath(originalPath).Substring(System.IO.Path.GetPathRoot(originalPath).Length);
						return System.IO.Path.Combine(sb.ToString().TrimEnd(), path);
					}
				}
			}
			return originalPath;
		}



		// Function   :  ValidateInteger
		// Description:  Checks that a string will convert to an integer, and optionally checks its upper and lower boundary values
		// Parameters :  
		// I	string ParamName					Name of field that needs conversion
		// I	string sTest						String value that is to be tested to see if it converts to an integer
		// I	int LowerLimit						If nor equal to the default, it is the lowest value that the sTest parameter can be to pass validation
		// I	int UpperLimit						If not equal to the default, it is the highest value that the sTest parameter can be to pass validation
		// I	string sMsg							If provided, this extra text is placed after the standard error text
		// Returns    :  bool
		//			If it passes all parameters true is returned.  If any user level errors are detected, false is returned (not the 2nd tine the same error is detected if it is within a loop)

		public static bool ValidateInteger(string ParamName, string sTest, int LowerLimit = -999, int UpperLimit = -999, string sMsg = "")
		{

			int i = 0;
			try
			{
				i = Convert.ToInt32(sTest);
			}
			catch (Exception ex)
			{
				ShowUserError(ParamName + "  not convertible to integer: " + ex.Message, ParamName + " invalid." + sMsg);
				return false;
			}
			if (LowerLimit != -999)
			{
				if (i < LowerLimit)
				{
					ShowUserError(ParamName + "  must be greater than " + LowerLimit.ToString(), ParamName + " invalid." + sMsg);
					return false;
				}
			}
			if (UpperLimit != -999)
			{
				if (i > UpperLimit)
				{
					ShowUserError(ParamName + "  must be less than " + UpperLimit.ToString(), ParamName + " invalid." + sMsg);
					return false;
				}
			}

			return true;
		}
		// Function   :  ValidateFloat
		// Description:  Checks that a string will convert to a float, and optionally checks its upper and lower boundary values
		// Parameters :  
		// I	string ParamName					Name of field that needs conversion
		// I	string sTest						String value that is to be tested to see if it converts to a float
		// I	double LowerLimit					If nor equal to the default, it is the lowest value that the sTest parameter can be to pass validation
		// I	double UpperLimit					If not equal to the default, it is the highest value that the sTest parameter can be to pass validation
		// I	string sMsg							If provided, this extra text is placed after the standard error text
		// Returns    :  bool
		//			If it passes all parameters true is returned.  If any user level errors are detected, false is returned (not the 2nd tine the same error is detected if it is within a loop)

		public static bool ValidateFloat(string ParamName, string sTest, double LowerLimit = -999, double UpperLimit = -999, string sMsg = "")
		{
			if (sMsg != "") sMsg = " " + sMsg;
			double i = 0;
			try
			{
				i = Convert.ToDouble(sTest);
			}
			catch (Exception ex)
			{
				ShowUserError(ParamName + "  not convertible to float: " + ex.Message + sMsg, ParamName + " invalid");
				return false;
			}
			if (LowerLimit != -999)
			{
				if (i < LowerLimit)
				{
					ShowUserError(ParamName + "  must be greater than " + LowerLimit.ToString() + sMsg, ParamName + " invalid");
					return false;
				}
			}
			if (UpperLimit != -999)
			{
				if (i > UpperLimit)
				{
					ShowUserError(ParamName + "  must be less than " + UpperLimit.ToString() + sMsg, ParamName + " invalid");
					return false;
				}
			}

			return true;
		}

		// Function   :  GetOutlookEntryID
		// Description:  Decodes MAPI and File URLs to folder and EntryID.  Only works on MAPI and File URLs
		// Parameters :  
		// I   string sURL		URL from PST, OST or NSF DB
		// I   string sFile     Look for specific file named in the Mapi URL (URL will have other "garbage" in that is on both sides that will have to be cut off)
		// I/O string sFolder	Subfolder that holds file (where the file is located or where dir/folder stops and filename begins)
		// Returns    :  string 
		//			Entry ID

		public static string GetOutlookEntryID(string sURL, string sFile, ref string sFolder)
		{
			string sEntryID = "";
			string sCache;

			// In this section we make sure all returned strings use "\" for subdir/folder separators.  GetLongFolderName uses the native folder separator character for the O/S so we have to flip them here.

			try
			{
				sCache = sURL.Replace("://", ":/");
				sCache = sCache.Replace("/", @"\");
				sFolder = GetLongFolderName(sCache, '\\');
			}
			catch (Exception ex)
			{
          LogError("GetOutlookEntryID process mapi and fwd slash", ex, "","Error", false);
				return "";
			}
			switch (sFolder.Substring(0, 4))
			{
				case "file":  //file:///C:/Backup/Outlook/mailbox.pst
					{
						sFolder = sFolder.Substring(5);
						if ((sFolder[0] == '\\') && (sFolder[1] != '\\')) sFolder = "\\" + sFolder;
						sEntryID = "";
						break;
					}
				case "mapi":  //MAPI ://Mapi/at=mailbox:HKLM|\Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles\Outlook\0a0d020000000000c000000000000046_|Microsoft Personal Folders|\Mailbox/Deleted Items/{00040}
					{
						if (sFolder.Length <= 6) return "";

						int idx = sFolder.IndexOf(':');    // Skip past the :// 
						idx += 2;
						sFolder = sFolder.Substring(idx);        // Skip the Mapi keyword

						string[] sep = { @"\" };
						string sMailbox = "";     // holds fullpre of URL
						string[] sReverse;
						if (sFile[0] != '/')
						{
							sReverse = sFolder.Split(sep, StringSplitOptions.None);
							sMailbox = sReverse[1];    // Second entry (stored profile)
						}
						else
						{
							// this was a one file per db url (we took it out in 2.2.73.4).   We dont know which mailbox (or if just one mailbox to import the email into.  Just return and let the caller DB hold nulls
							return "";
						}

						// account for hangul (languages like korea that can have funny characters where we get goofy char in the server/mailbox that we parse)

						string sAtstring = "";

						if (sURL.IndexOf("/at=") == -1)      // no "at"...Not sure why we need distinction here but it is the way it is
						{
							int ib = sURL.LastIndexOf('/');
							sAtstring = sURL.Substring(ib + 1);
						}
						else // contains at!?
						{
							int ib = sURL.LastIndexOf('/');
							string sTemp1 = sURL.Substring(0, ib);

							ib = sTemp1.LastIndexOf('/');
							sAtstring = sTemp1.Substring(ib + 1);
						}

						sEntryID = ProcessHangul(sAtstring);
						int e = sMailbox.LastIndexOf('(');  // Remove name and host id
						if (e == -1)
						{
							MessageBox.Show("Parse of mailbox " + sMailbox + " failed to find last (");
							return "";
						}
						sMailbox = sMailbox.Substring(0, e);

						// Reconstitute folder name (remaining items in URL)

						string sNextFolderLevel = "";

						for (int l = 3; l <= sReverse.GetUpperBound(0); l++)
						{
							if (!(AllUnicode(sReverse[l])))
							{
								sNextFolderLevel = sNextFolderLevel + sReverse[l] + @"\";
							}

						}
						try
						{
							sFolder = sMailbox + "\\" + sNextFolderLevel.Remove(sNextFolderLevel.Length - 1);
						}
						catch
						{ 
							sFolder = "FolderName too short";
						}
						break;
					}
				default:
					{
						break;
					}
			}
			return sEntryID;
		}

		public static string ProcessHangul(string sIn)
		{
			string sOut = "";
			try
			{
				for (int l = 0; l < sIn.Length; l++)
				{
					int ll = (UInt16)(sIn[l]);
					string lss = ll.ToString("X4");
					sOut = sOut + lss.Substring(2, 2);
				}
			}

			catch (Exception ex)
			{
            LogError("ProcessHangul error", ex, "", "Error");
			}
			return sOut;
		}

		/// <summary>
		/// Common routine to sae configuration variables either to SQL or VDB from file importer
		/// </summary>
		public static void SetConfig(ref VistaDBConnection VDBconnection, string ConfigName, string ConfigValue, bool bNetwork = false)
		{
			IDisposable conn = null;
			try
			{
				VistaDBConnection vdb = new VistaDBConnection(VDBconnection.ConnectionString);
				conn = vdb;
				vdb.Open();

				int iNet;
				if (bNetwork)iNet = 1;
				else iNet = 0;

				string sTmp;
				DataTable dt;

				if (RecordExists(ref vdb, "Configuration", "[Name]", ConfigName))
				{
					if (vdb.State == ConnectionState.Closed) vdb.Open();
					VistaDBCommand cmd = new VistaDBCommand("Update Configuration Set [Value] = @Value where [Name] = @Name", vdb);
					cmd.Parameters.AddWithValue("@Value", ConfigValue);
					cmd.Parameters.AddWithValue("@Name", ConfigName);
					cmd.ExecuteScalar();
				}
				else
				{
					if (vdb.State == ConnectionState.Closed) vdb.Open();
					VistaDBCommand cmd = new VistaDBCommand("Insert Into  Configuration([Name],[Value],network) Values (@Name,@Value," + iNet.ToString() + ")", vdb);
					cmd.Parameters.AddWithValue("@Name", ConfigName);
					cmd.Parameters.AddWithValue("@Value", ConfigValue);
					cmd.ExecuteScalar();
				}
				
				// Update config dictionary
				ConfigVDB.Clear();
				sTmp = "";
				dt = GetFromDB(ref vdb, "Select [Name],[Value] from Configuration", ref sTmp);
				foreach (DataRow dr in dt.Rows)
				{
					ConfigVDB.Add(dr[0].ToString(), dr[1].ToString());
				}
				vdb.Dispose();

			}
			catch (Exception ex)
			{
				LogError("SetConfig Error", ex);
				if (conn != null) conn.Dispose();
			}
		}

		/// <summary>
		/// Common routine to sae configuration variables either to SQL or VDB from file importer
		/// </summary>
		public static void SetConfig(ref SqlConnection SQLconnection, string ConfigName, string ConfigValue, bool bNetwork = false)
		{
			IDisposable conn = null;
			try
			{
				SqlConnection sqlConn = new SqlConnection(SQLconnection.ConnectionString);
				conn = sqlConn;
				sqlConn.Open();

				int iNet;
				if (bNetwork)iNet = 1;
				else iNet = 0;

				string sTmp;
				DataTable dt;
				if (RecordExists(ref sqlConn, "Configuration", "[Name]", ConfigName))
				{
					if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
					SqlCommand cmd = new SqlCommand("Update Configuration Set [Value] = @Value where [Name] = @Name", sqlConn);
					cmd.Parameters.AddWithValue("@Value", ConfigValue);
					cmd.Parameters.AddWithValue("@Name", ConfigName);
					cmd.ExecuteScalar();
				}
				else
				{
					if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
					SqlCommand cmd = new SqlCommand("Insert Into  Configuration([Name],[Value],network) Values (@Name,@Value," + iNet.ToString() + ")", sqlConn);
					cmd.Parameters.AddWithValue("@Name", ConfigName);
					cmd.Parameters.AddWithValue("@Value", ConfigValue);
					cmd.ExecuteScalar();
				}

				// Update config dictionary
				ConfigSQL.Clear();
				sTmp = "";
				dt = GetFromDB(ref sqlConn, "Select [Name],[Value] from Configuration", ref sTmp);
				foreach (DataRow dr in dt.Rows)
				{
					ConfigSQL.Add(dr[0].ToString(), dr[1].ToString());
				}
				sqlConn.Dispose();
			}
			catch (Exception ex)
			{
				LogError("SetConfig Error", ex);
				if (conn != null) conn.Dispose();
			}
		}

		/// <summary>
		/// Common routine to sae configuration variables either to SQL or VDB from file importer
		/// </summary>
		public static void SetConfig(string sConnectionString, string ConfigName, string ConfigValue, bool bNetwork = false)
		{
			int iNet;
			IDisposable conn = null;
			try
			{
				if (IsVistaConnection(sConnectionString))
				{
					if (ConfigVDB.Count > 0)
					{
						try
						{
							ConfigVDB[ConfigName] = ConfigValue;
						}
						catch
						{
							ConfigVDB.Add(ConfigName, ConfigValue);
						}
					}
					VistaDBConnection vdb = new VistaDBConnection();
					conn = vdb;
					vdb.ConnectionString = sConnectionString;
					vdb.Open();

					if (bNetwork)iNet = 1;
					else iNet = 0;

					string sTmp;
					DataTable dt;
					if (RecordExists(ref vdb, "Configuration", "[Name]", ConfigName))
					{
						if (vdb.State == ConnectionState.Closed) vdb.Open();
						VistaDBCommand cmd = new VistaDBCommand("Update Configuration Set [Value] = @Value where [Name] = @Name", vdb);
						cmd.Parameters.AddWithValue("@Value", ConfigValue);
						cmd.Parameters.AddWithValue("@Name", ConfigName);
						cmd.ExecuteScalar();
					}
					else
					{
						if (vdb.State == ConnectionState.Closed) vdb.Open();
						VistaDBCommand cmd = new VistaDBCommand("Insert Into  Configuration([Name],[Value],network) Values (@Name,@Value," + iNet.ToString() + ")", vdb);
						cmd.Parameters.AddWithValue("@Name", ConfigName);
						cmd.Parameters.AddWithValue("@Value", ConfigValue);
						cmd.ExecuteScalar();
					}
					
					// Update config dictionary
					ConfigVDB.Clear();
					sTmp = "";
					dt = GetFromDB(ref vdb, "Select [Name],[Value] from Configuration", ref sTmp);
					foreach (DataRow dr in dt.Rows)
					{
						ConfigVDB.Add(dr[0].ToString(), dr[1].ToString());
					}
					vdb.Dispose();
				}
				else
				{
					if (ConfigSQL.Count > 0)
					{
						try
						{
							ConfigSQL[ConfigName] = ConfigValue;
						}
						catch
						{
							ConfigSQL.Add(ConfigName, ConfigValue);
						}
					}
					SqlConnection sqlConn = new SqlConnection();
					conn = sqlConn;
					sqlConn.ConnectionString = sConnectionString;
					sqlConn.Open();

					if (bNetwork)iNet = 1;
					else iNet = 0;

					string sTmp;
					DataTable dt;
					if (RecordExists(sConnectionString, "Configuration", "[Name]", ConfigName))
					{
						if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
						SqlCommand cmd = new SqlCommand("Update Configuration Set [Value] = @Value where [Name] = @Name", sqlConn);
						cmd.Parameters.AddWithValue("@Value", ConfigValue);
						cmd.Parameters.AddWithValue("@Name", ConfigName);
						cmd.ExecuteScalar();
					}
					else
					{
						if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
						SqlCommand cmd = new SqlCommand("Insert Into  Configuration([Name],[Value],network) Values (@Name,@Value," + iNet.ToString() + ")", sqlConn);
						cmd.Parameters.AddWithValue("@Name", ConfigName);
						cmd.Parameters.AddWithValue("@Value", ConfigValue);
						cmd.ExecuteScalar();
					}

					// Update config dictionary
					ConfigSQL.Clear();
					sTmp = "";
					dt = GetFromDB(ref sqlConn, "Select [Name],[Value] from Configuration", ref sTmp);
					foreach (DataRow dr in dt.Rows)
					{
						ConfigSQL.Add(dr[0].ToString(), dr[1].ToString());
					}
					sqlConn.Dispose();
				}
			}
			catch (Exception ex)
			{
				LogError("SetConfig Error", ex);
				if (conn != null) conn.Dispose();
			}
		}




		/// <summary>
		/// Simple wrapper to ensure that a single data field exists in a table before we try to access it
		/// </summary>
		public static bool FieldExists(VistaDBConnection sqlConnection, string sTable, string sField)
		{
			try
			{
				var dt = new DataTable();
				string sQuery = "Select TOP 1 * from " + sTable;

				var da = new VistaDBDataAdapter(sQuery, sqlConnection);
				da.Fill(dt);

				int iCol = dt.Columns.IndexOf(sField);
				if (iCol == -1)
				{
					dt.Dispose();
					sqlConnection.Close();
					return false;
				}
				else
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				LogError("Field Exists Error", ex);
				return false;
			}
		}

		public static bool RecordExists(ref VistaDBConnection sqlConnection, string sTable, string sField, object value, string sWhere = "", bool bShowErrScreen = true)
		{
			logger.Debug("RecordExists Begin");
			if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();

			VistaDBCommand command = new VistaDBCommand();
			command.CommandTimeout = 600;        // set command timeout

			if (sWhere != "")
			{
				if (!sWhere.StartsWith(" AND ", StringComparison.Ordinal))
				{
					sWhere = " AND " + sWhere;
				}
			}

			if (value is int)
			{
				command = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value).ToString() + sWhere, sqlConnection);
			}
			if (value is string || value is DateTime)
			{
				command = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
				command.Parameters.AddWithValue("@value", value.ToString());
			}
			try
			{
				command.CommandTimeout = GetTimeout();
				int count = (int)command.ExecuteScalar();
				logger.Debug("RecordExists End");
				command.Dispose();
                if (count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
			}
			catch (Exception ex)
			{
				LogError("RecordExists Error", ex, command.CommandText, "Error", bShowErrScreen);
				logger.Debug("RecordExists End Error");
				return false;
			}
		}

		public static bool RecordExists(ref SqlConnection sqlConnection, string sTable, string sField, object value, string sWhere = "", bool bShowErrScreen = true)
		{
			logger.Debug("RecordExists Begin");
			if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();

			SqlCommand command = new SqlCommand();

			if (sWhere != "")
			{
				if (!sWhere.StartsWith(" AND ", StringComparison.Ordinal))
				{
					sWhere = " AND " + sWhere;
				}
			}

			if (value is int)
			{
				command = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value).ToString() + sWhere, sqlConnection);
			}
			if (value is string || value is DateTime)
			{
				command = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
				command.Parameters.AddWithValue("@value", value.ToString());
			}
			try
			{
				command.CommandTimeout = GetTimeout();
				int count = (int)command.ExecuteScalar();
				logger.Debug("RecordExists End");
				command.Dispose();
                if (count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
			}
			catch (Exception ex)
			{
				LogError("RecordExists Error", ex, command.CommandText, "Error", bShowErrScreen);
				logger.Debug("RecordExists End Error");
				return false;
			}
		}

        public static bool RecordExists(string sqlConnectionString, string sTable, string sField, object value = null, string sWhere = "", bool bShowErrScreen = true)
		{
			logger.Debug("RecordExists Begin");
			if (IsVistaConnection(sqlConnectionString))
			{
				VistaDBConnection sqlConnection = new VistaDBConnection(sqlConnectionString);
				sqlConnection.Open();

				if (sWhere != "")
				{
					if (!sWhere.StartsWith(" AND ", StringComparison.Ordinal))
					{
						sWhere = " AND " + sWhere;
					}
				}

				VistaDBCommand command = new VistaDBCommand();
				// Without a value the record sought is one whose field is empty (NULL).
				if (value == null)
				{
					command = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " IS NULL" + sWhere, sqlConnection);
				}
				if (value is int)
				{
					command = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value).ToString() + sWhere, sqlConnection);
				}
				if (value is string || value is DateTime)
				{
					command = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
					command.Parameters.AddWithValue("@value", value.ToString());
				}
				try
				{
					command.CommandTimeout = GetTimeout();
					int count = (int)command.ExecuteScalar();
					sqlConnection.Close();
					sqlConnection.Dispose();
					logger.Debug("RecordExists End");
					if (count > 0)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				catch (Exception ex)
				{
					LogError("RecordExists Error", ex, command.CommandText, "Error", bShowErrScreen);
					logger.Debug("RecordExists End Error");
					sqlConnection.Dispose();
					return true;
				}
			}
			else
			{
				SqlConnection sqlConnection = new SqlConnection(sqlConnectionString);
				sqlConnection.Open();

				if (sWhere != "")
				{
					if (!sWhere.StartsWith(" AND ", StringComparison.Ordinal))
					{
						sWhere = " AND " + sWhere;
					}
				}

				SqlCommand command = new SqlCommand();
				command.CommandTimeout = 600;        // set command timeout
				
				if (value == null)
				{
					command = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " IS NULL" + sWhere, sqlConnection);
				}
				if (value is int)
				{
					command = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value).ToString() + sWhere, sqlConnection);
				}
				if (value is string || value is DateTime)
				{
					command = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
					command.Parameters.AddWithValue("@value", value.ToString());
				}
				try
				{
					command.CommandTimeout = 600;        // set command timeout
					int count = (int)command.ExecuteScalar();
					sqlConnection.Close();
					sqlConnection.Dispose();
                    if (count > 0)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				catch (Exception ex)
				{
					LogError("RecordExists Error", ex, command.CommandText, "Error", bShowErrScreen);
					sqlConnection.Dispose();
                    return true;
				}
			}
		}

		private static int GetTimeout()
		{
			int i = 0;
			var ov = Common.AppNameKey.GetValue("CrawlerTimeout");
			if (ov == null) i = 300;
			else i = Convert.ToInt32(ov);
			return i;
		}

        public static bool RecordDelete(ref VistaDBConnection VDBConnection, string sTable, string sField = "", object value = null, bool bNot = false)
		{
			string sComEq, sComStr;
			sComEq = " = ";
			sComStr = " = '";

			if (bNot)
			{
				sComEq = " <> ";
				sComStr = " <> '";
			}

			if (VDBConnection.State == ConnectionState.Closed) VDBConnection.Open();

			VistaDBCommand command = new VistaDBCommand();

			if (sField == "")
			{
				command = new VistaDBCommand("Delete from " + sTable, VDBConnection);
			}
			else
			{
				if (!(value is int) && !(value is string) && !(value is DateTime))
				{
					string m = "RecordDelete - object type is not int, string or DateTime";
					ShowUserError(m);
					return false;
				}
				else
				{
					if (value is int)
					{
						command = new VistaDBCommand("Delete from " + sTable + " where " + sField + sComEq + Convert.ToInt32(value).ToString(), VDBConnection);
					}
					if (value is string || value is DateTime)
					{
						command = new VistaDBCommand("Delete from " + sTable + " where " + sField + sComEq + "@value", VDBConnection);
						command.Parameters.AddWithValue("@value", value.ToString());
					}
				}
			}
			try
			{
				int iDel = command.ExecuteNonQuery();
				if (iDel > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				LogError("RecordDelete Error", ex, "Command text = " + command.CommandText, "Error", false);
				return false;
			}
		}

		public static void FillDropDownList(string sConnection, String Query, ComboBox DropDownName)
		{
			DataTable resultTable = new DataTable();
			try
			{
				if (IsVistaConnection(sConnection))
				{
					using (VistaDBConnection conn = new VistaDBConnection(sConnection))

					using (VistaDBCommand cmd = new VistaDBCommand(Query, conn))
					{
						conn.Open();
						resultTable.Load(cmd.ExecuteReader());
					}
				}
				else
				{
					using (SqlConnection conn = new SqlConnection(sConnection))

					using (SqlCommand cmd = new SqlCommand(Query, conn))
					{
						conn.Open();
						resultTable.Load(cmd.ExecuteReader());
					}
				}
				DropDownName.DataSource = resultTable;
				DropDownName.ValueMember = resultTable.Columns[0].ColumnName;
				DropDownName.DisplayMember = resultTable.Columns[0].ColumnName;
			}
			catch (Exception ex)
			{
				LogError("FillDropDown Error", ex, "Query =" + Query, "Error", false);
			}
		}

		public static bool RecordDelete(ref SqlConnection SQLConnection, string sTable, string sField = "", object value = null, bool bNot = false)
		{
			string sComEq, sComStr;
			sComEq = " = ";
			sComStr = " = '";

			if (bNot)
			{
				sComEq = " <> ";
				sComStr = " <> '";
			}

			SqlCommand command = new SqlCommand();

			if (sField == "")
			{
				if (SQLConnection.State == ConnectionState.Closed) SQLConnection.Open();
				command = new SqlCommand("Delete from " + sTable, SQLConnection);
			}
			else
			{
				if (!(value is int) && !(value is string) && !(value is DateTime))
				{
					string m = "RecordDelete - object type is not int, string or DateTime";
					ShowUserError(m);
					return false;
				}
				else
				{
					if (SQLConnection.State == ConnectionState.Closed) SQLConnection.Open();

					if (value is int)
					{
						command = new SqlCommand("Delete from " + sTable + " where " + sField + sComEq + Convert.ToInt32(value).ToString(), SQLConnection);
					}
					if (value is string || value is DateTime)
					{
						command = new SqlCommand("Delete from " + sTable + " where " + sField + sComEq + "@value", SQLConnection);
						command.Parameters.AddWithValue("@value", value.ToString());
					}
				}
			}
			try
			{
				int iDel = command.ExecuteNonQuery();
				if (iDel > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				LogError("RecordDelete Error", ex, "Command text = " + command.CommandText, "Error", false);
				return false;
			}
		}

        public static bool RecordDelete(string sConnection, string sTable, string sField = "", object value = null, bool bNot = false)
		{
			string sComEq, sComStr;
			if (!(value is int) && !(value is string) && !(value is DateTime) && sField != "")
			{
				string m = "RecordDelete - object type is not int, string or DateTime";
				ShowUserError(m);
				return false;
			}
			else
			{
				sComEq = " = ";
				sComStr = " = '";

				if (bNot)
				{
					sComEq = " <> ";
					sComStr = " <> '";
				}

				if (IsVistaConnection(sConnection))
				{
					VistaDBConnection VDBConnection = new VistaDBConnection(sConnection);
					if (VDBConnection.State == ConnectionState.Closed) VDBConnection.Open();

					VistaDBCommand command = new VistaDBCommand();

					if (sField == "")
					{
						command = new VistaDBCommand("Delete from " + sTable, VDBConnection);
					}
					else
					{
						if (value is int)
						{
							command = new VistaDBCommand("Delete from " + sTable + " where " + sField + sComEq + Convert.ToInt32(value).ToString(), VDBConnection);
						}
						if (value is string || value is DateTime)
						{
							command = new VistaDBCommand("Delete from " + sTable + " where " + sField + sComEq + "@value", VDBConnection);
							command.Parameters.AddWithValue("@value", value.ToString());
						}
					}
					try
					{
						int iDel = command.ExecuteNonQuery();
						VDBConnection.Dispose();
						if (iDel >= 0)
						{
							return true;
						}
						else
						{
							return false;
						}
					}
					catch (Exception ex)
					{
						LogError("RecordDelete Error", ex, "Command text = " + command.CommandText, "Error", false);
						VDBConnection.Dispose();
						return false;
					}
				}
				else
				{
					SqlConnection SQLConnection = new SqlConnection(sConnection);
					if (SQLConnection.State == ConnectionState.Closed) SQLConnection.Open();

					SqlCommand command = new SqlCommand();

					if (sField == "")
					{
						command = new SqlCommand("Delete from " + sTable, SQLConnection);
					}
					else
					{
						if (value is int)
						{
							command = new SqlCommand("Delete from " + sTable + " where " + sField + sComEq + Convert.ToInt32(value).ToString(), SQLConnection);
						}
						if (value is string || value is DateTime)
						{
							command = new SqlCommand("Delete from " + sTable + " where " + sField + sComEq + "@value", SQLConnection);
							command.Parameters.AddWithValue("@value", value.ToString());
						}
					}
					try
					{
						int iDel = command.ExecuteNonQuery();
						SQLConnection.Dispose();
						if (iDel > 0)
						{
							return true;
						}
						else
						{
							return false;
						}
					}
					catch (Exception ex)
					{
						LogError("RecordDelete Error", ex, "Command text = " + command.CommandText, "Error", false);
						SQLConnection.Dispose();
						return false;
					}
				}
			}
		}

        #endregion

	}
}
