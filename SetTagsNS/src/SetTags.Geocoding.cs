/*
 * Builds tag shortcuts in facet folders, turns GPS coordinates into location strings through the
 * Google geocoding service, and drives the tag checklist: search strings, button states and tag
 * deletion. CreateShortcut writes one .lnk per tag subfolder and then calls SetTagDate, which can
 * only move a tag's stored DateAdded earlier. GetLocationFromLatLong fetches XML, appends the
 * address components to the sLocData log, and builds an underscore-joined string from the
 * AddressComponents table rows sorted by their Order column. chkListTags_ItemCheck rebuilds the
 * list of checked tags, sets the enabled state of the controls, and calls
 * CreateSearchStringMaster, which picks the search syntax from the ShortcutMode registry value.
 * DeleteSelectedTagsMaster checks the facet folder, asks the user which files to act on, and
 * passes them to DeleteSelectedTagsMultiple or DeleteSelectedTagsSingle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using WMPLib;
using IWshRuntimeLibrary;
using Newtonsoft.Json.Linq;
using VistaDB.DDA;
using ListBoxWithToolTip;
using Screen = System.Windows.Forms.Screen;
using Global;
using static Global.Common;
using File = System.IO.File;
using Brushes = System.Drawing.Brushes;
using Application = System.Windows.Forms.Application;

namespace SetTagsNS
{
	public partial class SetTags : Form
	{
		/// <summary>
		/// For each comma-separated tag, makes sure a subfolder of sFacetFolder exists and saves a
		/// shortcut named sShortcutName in it. The marker tags "!TS!" and "!AT!" are skipped. If
		/// the shortcut already exists, bAppend deletes and recreates it. Otherwise bCreateSeq
		/// keeps it when it points to the same file and creates a numbered copy when it does not.
		/// With neither flag set, the existing shortcut is kept. Exceptions are logged and not
		/// rethrown.
		/// </summary>
		public static void CreateShortcut(string sFacetFolder, string sTags, string sShortcutName, string sTargetPath, DateTime modDate, bool bShowErrors, bool bCreateSeq = true, bool bAppend = false)
		{
			try
			{
				// RemoveEmptyEntries drops empty pieces, so "a,,b" yields just "a" and "b".
				string[] array = sTags.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string sTag in array)
				{
					if (!(sTag == "!TS!") && !(sTag == "!AT!") && !(sTag == ""))
					{
						string sFacetSubFolder = sFacetFolder + "\\" + sTag;
						if (!Directory.Exists(sFacetSubFolder))
						{
							Directory.CreateDirectory(sFacetSubFolder);
						}
						bool bShortcutExists2 = false;
						string shortcutLocation2 = sFacetSubFolder + "\\" + sShortcutName + ".lnk";
						if (File.Exists(shortcutLocation2))
						{
							if (bAppend)
							{
								File.Delete(shortcutLocation2);
							}
							else if (bCreateSeq)
							{
								WshShell shell2 = new WshShell();
								IWshShortcut shortcut2;
								shortcut2 = (IWshShortcut)shell2.CreateShortcut(shortcutLocation2);
								// Both targets go through RemoveTagsFromFileName before they are
								// compared, so a shortcut counts as existing when the paths match
								// once the tags are stripped.
								if (RemoveTagsFromFileName(shortcut2.TargetPath, bShowErrors) == RemoveTagsFromFileName(sTargetPath, bShowErrors))
								{
									bShortcutExists2 = true;
								}
								else
								{
									// Example: if GetMaxFileSequenceNumber returns 2 for
									// "name*.lnk", the new shortcut is saved as "name(3).lnk".
									int filenum2 = GetMaxFileSequenceNumber(sFacetSubFolder, sShortcutName + "*"+ ".lnk");
									shortcutLocation2 = sFacetSubFolder + "\\" + sShortcutName + "(" + (filenum2 + 1) + ").lnk";
								}
							}
							else
							{
								bShortcutExists2 = true;
							}
						}
						if (!bShortcutExists2)
						{
							WshShell shell = new WshShell();
							IWshShortcut shortcut = shell.CreateShortcut(shortcutLocation2) as IWshShortcut;
							// The ShortcutMode value decides how the target is stored. A value
							// that matches none of the cases leaves TargetPath unset, but the
							// shortcut is still saved below.
							string modeSetting = AppNameKey.GetValue("ShortcutMode").ToString();
							string serverName;
							switch (modeSetting)
							{
							case "rbDriveLetter":
								shortcut.TargetPath = sTargetPath;
								shortcut.Description = "Target: " + sTargetPath;
								shortcut.RelativePath = Path.GetDirectoryName(shortcutLocation2);
								break;
							case "rbRelativePath":
							{
								string sRelativePath = MakeRelativePath(shortcutLocation2, sTargetPath);
								// MakeRelativePath returning its target unchanged means there is
								// no relative path. Otherwise the shortcut starts explorer.exe
								// with the quoted relative path as its argument.
								if (!(sRelativePath == sTargetPath))
								{
									shortcut.TargetPath = "%windir%\\explorer.exe";
									shortcut.Arguments = "\"" + sRelativePath + "\"";
									shortcut.Description = "Target: " + sRelativePath;
								}
								else
								{
									MessageBox.Show("No relative path between source " + shortcutLocation2 + " and " + sTargetPath + ". Change shortcut mode or ensure facet folder and target are on same drive");
									// Setting bStop and returning here means tags after this one
									// get no shortcut.
									bStop = true;
									return;
								}

								break;
							}
							case "rbMappedDrive":
								// The first two characters are the drive spec, such as "X:". If
								// GetUNC2 gives something else, it replaces them, so "X:\a\b.txt"
								// with "\\srv\share" becomes "\\srv\share\a\b.txt".
								serverName = GetUNC2(sTargetPath.Substring(0, 2));
								if (serverName != sTargetPath.Substring(0, 2))
								{
									sTargetPath = serverName + sTargetPath.Substring(2);
								}
								shortcut.TargetPath = sTargetPath;
								shortcut.Description = "Target: " + sTargetPath;
								break;
							}
							shortcut.WindowStyle = 1;
							shortcut.WorkingDirectory = "";
							shortcut.Save();
							// The shortcut's last write time is set to modDate only when
							// LicenseCode is below 3; otherwise it keeps the time of the save.
							if (Common.LicenseCode < 3)
							{
								File.SetLastWriteTime(shortcutLocation2, modDate);

							}
							// Runs only for newly saved shortcuts, so the tag's DateAdded can move
							// back to modDate.
							SetTagDate(sTag, modDate, bShowErrors);
						}
					}
				}
			}
			catch (Exception err)
			{
				LogError("CreateShortcut Error", err, "", "Error", bShowErrors, -1, sErrFile, sErrFolder);
			}
		}

		/// <summary>
		/// Reads DateAdded for the tag from TagNames and writes ModDate back only if a row exists
		/// and ModDate is earlier, so the stored date can only go down.
		/// </summary>
		public static void SetTagDate(string sTag, DateTime ModDate, bool bShowErrors)
		{
			string sError = "";
			// Stays at Now when every row has a null DateAdded; then any ModDate in the past
			// triggers the update, provided a row was found.
			DateTime storedDate = DateTime.Now;
			// Single quotes are doubled to escape them inside the SQL literal, e.g. "it's" becomes
			// "it''s". A null tag is treated as empty.
			DataTable dt = GetFromDB(sEnvNetwork, "Select DateAdded from TagNames where ConceptNamesDisplay = '" + (sTag ?? "").Replace("'", "''") + "'", ref sError);
			if (sError != "")
			{
				Exception err = new Exception();
				LogError("Error getting DateAdded from TagNames - " + sError, err, "", "Error", bShowErrors);
			}
			// If several rows match, the last non-null DateAdded wins.
			foreach (DataRow dr in dt.Rows)
			{
				if (!dr.IsNull("DateAdded"))
				{
					storedDate = dr.Field<DateTime>("DateAdded");
				}
			}
			if (ModDate < storedDate && dt.Rows.Count > 0)
			{
				// bNetworkVista selects the RecordUpdate overload: one takes the environment
				// string sEnvNetwork, the other the shared NetworkConnection by ref.
				if (bNetworkVista)
				{
					RecordUpdate(sEnvNetwork, "TagNames", "ConceptNamesDisplay", sTag, "DateAdded", ModDate);
				}
				else
				{
					RecordUpdate(ref NetworkConnection, "TagNames", "ConceptNamesDisplay", sTag, "DateAdded", ModDate);

				}
			}
		}
		/// <summary>
		/// Returns false on any reply other than Success, on a timeout after 1000 ms, or on a
		/// PingException or SocketException (Mono raises the latter for a host it cannot resolve).
		/// </summary>
		public static bool PingHost(string nameOrAddress)
		{
			bool pingable = false;
			string data = "aaaa";
			byte[] buffer = Encoding.ASCII.GetBytes(data);
			int timeout = 1000;
			Ping pingSender = new Ping();
			try
			{
				PingReply reply = pingSender.Send(nameOrAddress, timeout, buffer);
				pingable = reply.Status == IPStatus.Success;
			}
			catch (Exception ex) when (ex is PingException || ex is System.Net.Sockets.SocketException)
			{
				// Discard PingExceptions and return false;
			}
			return pingable;
		}

		/// <summary>
		/// Gets JSON from the geocoding service and deserializes it into GoogleGeoCodeResponse. It
		/// takes formatted_address from result 4, or from result 3 when result 4 has no comma. It
		/// returns the last two comma-separated parts joined as "last-secondlast", e.g. "Town,
		/// Region, Country" gives "Country-Region".
		/// </summary>
		private string GetLocationFromLatLong2(string coordinate, string file, bool bShowErrors)
		{
			try
			{
				string url = string.Format("http://maps.google.com/maps/api/geocode/json?latlng=" + coordinate + "&sensor=false");
				string json;
				using (WebClient wc = new WebClient()) json = wc.DownloadString(url);
				var nv = JObject.Parse(json);
				var reader = new JavaScriptSerializer();
				var jsonObject = reader.Deserialize<GoogleGeoCodeResponse>(json);
				if (jsonObject.status != "OK")
				{
					Exception err = new Exception("Geolocation request failed");
					LogError("GetLocationfromLatLong2", err, jsonObject.status, "Error", bShowErrors, -1, Path.GetDirectoryName(file), Path.GetFileName(file));
					return "";
				}
				var address = "";
				try
				{

					address = jsonObject.results[4].formatted_address.ToString();
					if (address.IndexOf(",") == -1)
						address = jsonObject.results[3].formatted_address.ToString();
				}
				catch
				{
					// Reached when reading result 4 or result 3 throws, such as when there are too
					// few results. If result 2 is missing as well, the outer catch handles it.
					address = jsonObject.results[2].formatted_address.ToString();
				}

				string[] array = address.Split(',');
				// Needs at least two comma parts; with only one, index -1 throws and the outer
				// catch returns "".
				address = array[array.Count() - 1].TrimStart() + "-" + array[array.Count() - 2].TrimStart();
				return (address);
			}
			catch (Exception err)
			{
				// On failure, a "file<TAB>message" line is appended to the same sLocData log that
				// the XML version writes on success.
				string sLocationEntry = file + "\t" + err.Message;
				using (StreamWriter sw = File.AppendText(sLocData))
				{
					sw.WriteLine(sLocationEntry);
				}
				LogError("GetLocationfromLatLong", err, "", "Error", bShowErrors, -1, Path.GetDirectoryName(file), Path.GetFileName(file));
				return "";
			}
		}

		/// <summary>
		/// Reverse geocodes through GeocodeURL() and reads up to nine address components of the
		/// first result. Rows of AddressComponents with Include set, taken in ascending Order, pick
		/// which components go into the string and whether the long or short name is used. It
		/// returns "" on a non-OK status, on no result, on a database error or on any exception.
		/// </summary>
		public static string GetLocationFromLatLong(string coordinate, string file, bool bShowErrors, bool bShowLevels = false)
		{
			try
			{
				string url = string.Format(GeocodeURL() + "/maps/api/geocode/xml?latlng=" + coordinate + "&sensor=false&key=YOUR_API_KEY");
				XmlDocument xmlDocLocation = new XmlDocument();
				xmlDocLocation.Load(url);
				string status = xmlDocLocation.SelectSingleNode("GeocodeResponse/status").InnerText;
				if (status != "OK")
				{
					Exception err = new Exception("Geolocation request failed");
					LogError("GetLocationfromLatLong", err, status, "Error", bShowErrors, -1, Path.GetDirectoryName(file), Path.GetFileName(file));
					return "";

				}
				XmlNodeList nodeList = xmlDocLocation.GetElementsByTagName("result");
				if (nodeList.Count == 0)
					return "";
				XmlNode xmlNode = nodeList.Item(0);
				// Both arrays hold 10 entries and slot 0 is unused, because XPath positions start
				// at 1 and slot i holds component i.
				string[] LongNames = new string[10];
				string[] shortNames = new string[10];
				string sLocationEntry = "";
				// Starts at 1 even when no component is read.
				int maxObtained = 1;
				string sError = "";
				List<int> addressRequired = new List<int>();
				DataTable dt = GetFromDB(sEnvNetwork, "Select AddressID,Include,UseShort,[Order] from AddressComponents  Order by AddressID", ref sError);
				if (sError != "")
				{
					MessageBox.Show("Error getting AddressIDs from from AddressComponents in Network DB - " + sError);
					return "";
				}


				// When component i is missing, SelectSingleNode returns null and reading InnerText
				// throws. The catch then ends the loop, so maxObtained is the count of components
				// read.
				for (int i = 1; i < 10; i++)
				{

					try
					{
						LongNames[i] = NullToEmpty(xmlNode.SelectSingleNode("address_component[" + i + "]/long_name").InnerText);
						shortNames[i] = NullToEmpty(xmlNode.SelectSingleNode("address_component[" + i + "]/short_name").InnerText);
						// Each name is added at the front, so the log line lists the last
						// component first.
						sLocationEntry = LongNames[i] + "\t" + sLocationEntry;
						maxObtained = i;
					}
					catch
					{
						break;
					}
				}
				using (StreamWriter sw = File.AppendText(sLocData))
				{
					sLocationEntry = file + "\t" + sLocationEntry;
					sw.WriteLine(sLocationEntry);
				}
				string sLocationString = "";
				// Output follows the Order column rather than AddressID; resort leaves dt's own
				// rows in place.
				DataTable dtSorted = resort(dt, "[Order]", "ASC");
				foreach (DataRow dr in dtSorted.Rows)
				{
					// Column positions follow the SELECT: 0 is AddressID, 1 is Include, 2 is
					// UseShort.
					if (dr.Field<bool>(1))
					{
						int iAddress = Convert.ToInt32(dr[0]);
						{
							// Levels count from the end, so AddressID 1 is the last component
							// read. Example: with 5 components and AddressID 2, the index is
							// 5-2+1=4. IDs above maxObtained are skipped.
							if (iAddress <= maxObtained)
							{

								if (!dr.Field<bool>(2)) //boolean = use long name
									sLocationString += LongNames[maxObtained - iAddress + 1];
								else  //boolean = use short name
									sLocationString += shortNames[maxObtained - iAddress + 1];
								if (bShowLevels)
									sLocationString += " (" + iAddress + ")";
								sLocationString += "_";
							}
						}
					}
				}
				// Drops the trailing underscore. If no row adds a part, the string is empty,
				// Substring(0,-1) throws, and the catch logs and returns "".
				return Global.Common.MakeLegalFileName(sLocationString.Substring(0, sLocationString.Length - 1), 5000) ;
			}
			catch (Exception err)
			{
				string sLocationEntry = file + "\t" + err.Message;
				using (StreamWriter sw = File.AppendText(sLocData))
				{
					sw.WriteLine(sLocationEntry);
				}
				LogError("GetLocationfromLatLong", err, "", "Error", bShowErrors, -1, Path.GetDirectoryName(file), Path.GetFileName(file));
				return "";
			}
		}

		/// <summary>
		/// Sets the sort on dt's DefaultView and returns a new table in that order. The Sort
		/// setting stays on dt's view afterwards.
		/// </summary>
		public static DataTable resort(DataTable dt, string colName,
		  string direction)
		{
			dt.DefaultView.Sort = colName + " " + direction;
			return dt.DefaultView.ToTable();
		}

		/// <summary>
		/// Sends a fixed coordinate to the geocoding service. Returns false only when the first
		/// result has a formatted_address and address components 3 to 5. Returns true when there is
		/// no result, or when any step throws, after logging with errors shown.
		/// </summary>
		public static bool TestReverseGeocoding()
		{

			try {
				string coordinate = "-35.287869,149.11646";
				string url = string.Format("https://maps.googleapis.com/maps/api/geocode/xml?latlng=" + coordinate + "&sensor=false");
				XmlDocument xmlDocLocation = new XmlDocument();
				xmlDocLocation.Load(url);
				XmlNodeList nodeList = xmlDocLocation.GetElementsByTagName("result");
				if (nodeList.Count == 0)
					return true;
				XmlNode xmlNode = nodeList.Item(0);

				string formatted_address = xmlNode.SelectSingleNode("formatted_address").InnerText;
				string route = xmlNode.SelectSingleNode("address_component[3]/long_name").InnerText;
				string locality = xmlNode.SelectSingleNode("address_component[4]/long_name").InnerText;
				string administrative_area_level_2 = xmlNode.SelectSingleNode("address_component[5]/long_name").InnerText;
					return false ;
			}
			catch (Exception err) {
				LogError("TestReverseGeocoding Error", err, "", "Error", true);
				return true;
			}
		}


		/// <summary>
		/// Starts an asynchronous download and returns at once; wc_DownloadStringCompleted writes
		/// the result to the console when the download finishes.
		/// </summary>
		public static void RetrieveFormatedAddress(string lat, string lng)
		{
			var requestUriString = @"http://maps.googleapis.com/maps/api/geocode/xml?latlng={0},{1}&sensor=false";
			var requestUri = string.Format(requestUriString, lat, lng);

			using (WebClient wc = new WebClient())
			{
				wc.DownloadStringCompleted += wc_DownloadStringCompleted;
				wc.DownloadStringAsync(new Uri(requestUri));
			}
		}

		/// <summary>
		/// Finds the first "status" element anywhere in the reply. If it is "ok" in any case, it
		/// prints the first formatted_address; otherwise it prints "No Address Found".
		/// </summary>
		public static void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var xmlElm = XElement.Parse(e.Result);
			var status = (from elm in xmlElm.Descendants()
						  where elm.Name == "status"
						  select elm).FirstOrDefault();

			if (status.Value.ToLower() == "ok")
			{
				var res = (from elm in xmlElm.Descendants()
						   where elm.Name == "formatted_address"
						   select elm).FirstOrDefault();
				Console.WriteLine(res.Value);
			}
			else
			{
				Console.WriteLine("No Address Found");
			}

		}

		/// <summary>
		/// Rebuilds the search string from the checked tags, leaving out the auto location and auto
		/// time tags.
		/// </summary>
		private void ResetConjunction()
		{
			List<string> checkedItems = new List<string>();
			foreach (ListBoxItem itemChecked in chkListTags.CheckedItems)
			{
				if (itemChecked.DisplayText != AutoLocationTag && itemChecked.DisplayText != AutoTimeTag)
					checkedItems.Add(itemChecked.DisplayText);
			}
			this.CreateSearchStringMaster(checkedItems);
		}

		/// <summary>
		/// ItemCheck fires before the check state changes, so CheckedItems still holds the old
		/// state. The item being changed is therefore added to or removed from the copy by hand.
		/// </summary>
		private void chkListTags_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			List<string> checkedItems = new List<string>();
			foreach (ListBoxItem itemChecked in chkListTags.CheckedItems)
			{
				if (itemChecked.DisplayText != AutoLocationTag && itemChecked.DisplayText != AutoTimeTag) checkedItems.Add(itemChecked.DisplayText);
			}
			if (e.NewValue == CheckState.Checked)
			{
				// Checking the auto location tag needs the geocoding host to answer a ping; if it
				// does not, restoring CurrentValue cancels the check. The auto tags are never
				// added to checkedItems, and removing one that is not there does nothing.
				if (chkListTags.Items[e.Index].ToString() == AutoLocationTag)
				{
					if (!PingHost(new Uri(GeocodeURL()).Host))
					{
						e.NewValue = e.CurrentValue;
						Cursor.Current = Cursors.Default;
						return;
					}
				}
				else
					checkedItems.Add(chkListTags.Items[e.Index].ToString());
			}
			else
				checkedItems.Remove(chkListTags.Items[e.Index].ToString());
			string ValuesSelected = "";
			if (checkedItems.Count > 0)
			{
				string delimiter = ",";
				// Joins the tags with commas, e.g. "a,b,c". Aggregate is only reached with a
				// non-empty list.
				ValuesSelected = checkedItems.Aggregate((i, j) => i + delimiter + j);
				if (dgTagged.Rows.Count == 0)
					lblDragTag.Text = checkedItems.Count.ToString() + " tag(s) selected.";
				else
				{
					lblDragTag.Text = checkedItems.Count.ToString() + " tag(s) selected. Drag from here to grid to apply.";
					lblDragTag.BorderStyle = BorderStyle.FixedSingle;
					lblDragTag.BackColor = Color.White;
				}
			}
			else
			{
				lblDragTag.Text = "No tags selected.";
				lblDragTag.BorderStyle = BorderStyle.None;
				lblDragTag.BackColor = System.Drawing.SystemColors.Control;
				txtSearch.Text = "";
			}
			Global.Common.WriteUserLog("", ValuesSelected, "Change Tag Selection");
			// While lblFile text starts with "No input", Apply stays disabled here and in the
			// cases below.
			if (lblFile.Text.IndexOf("No input") == 0)
			{
				cmdApply.Enabled = false;
			}
			else
			{
				cmdApply.Enabled = true;
			}

			gpTagCombine.Enabled = false;
			// With no tags, facet creation is enabled and searching is off (txtSearch was cleared
			// above). With one or more tags, searching is on. Only two or more tags enable the
			// AND/OR group.
			switch (checkedItems.Count)
			{
				case 0:
					gpTagCombine.Enabled = false;
					txtSearch.Enabled = false;
					cmdDelSelected.Enabled = false;
					cmdCreateFacets.Enabled = true;
					createFacetsToolStripMenuItem.Enabled = true;
					cmdShowTaggedMain.Enabled = false;
					cmdAddSelectedTags.Enabled = false;
					cmdDeleteSelectedTags.Enabled = false;
					break;
				case 1:
					cmdShowTagged.Enabled = true;
					cmdShowTaggedMain.Enabled = true;
					cmdCreateFacets.Enabled = false;
					createFacetsToolStripMenuItem.Enabled = false;
					txtSearch.Enabled = true;
					if (lblFile.Text.IndexOf("No input") != 0)
					{
						cmdApply.Enabled = true;
						cmdDelSelected.Enabled = true;
					}
					CreateSearchStringMaster(checkedItems);
					if (dgTagged.SelectedRows.Count > 0)
					{
						cmdAddSelectedTags.Enabled = true;
						cmdDeleteSelectedTags.Enabled = true;
					}
					else
					{
						cmdAddSelectedTags.Enabled = false;
						cmdDeleteSelectedTags.Enabled = false;
					}
					break;
				default:
					gpTagCombine.Enabled = true;
					cmdShowTagged.Enabled = true;
					cmdShowTaggedMain.Enabled = true;
					cmdCreateFacets.Enabled = false;
					createFacetsToolStripMenuItem.Enabled = false;
					txtSearch.Enabled = true;
					if (lblFile.Text.IndexOf("No input") != 0)
					{
						cmdApply.Enabled = true;
						cmdDelSelected.Enabled = true;
					}
					if (dgTagged.SelectedRows.Count > 0)
					{
						cmdAddSelectedTags.Enabled = true;
						cmdDeleteSelectedTags.Enabled = true;
					}
					else
					{
						cmdAddSelectedTags.Enabled = false;
						cmdDeleteSelectedTags.Enabled = false;
					}
					CreateSearchStringMaster(checkedItems);
					break;
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// The three shortcut modes search by name pattern; Move and Copy search facet folders. Any
		/// other value leaves txtSearch as it is.
		/// </summary>
		private void CreateSearchStringMaster(List<string> checkedItems)
		{
			switch (AppNameKey.GetValue("ShortcutMode").ToString()) // shortcuts to tags or directories to folders
			{
				case "rbDriveLetter":
				case "rbMappedDrive":
				case "rbRelativePath":
					CreateSearchString(checkedItems);
					break;
				case "rbMove":
				case "rbCopy":
					CreateSearchStringFacets(checkedItems);
					break;
				default:
					return;
			}
		}

		private void CreateSearchString(List<string> checkedItems)
		{
			if (checkedItems.Count == 1)
			{
				// Example: tag "Beach" gives name:~ "*[*Beach*].*".
				txtSearch.Text = @"name:~ ""*[*" + checkedItems[0] + @"*].*""";
			}
			else
			{
				txtSearch.Text = "";
				foreach (string sCheckedItem in checkedItems)
				{
					string sConjunction = " OR  ";

					if (radioAnd.Checked)
					{
						sConjunction = " AND ";
					}
					txtSearch.Text = txtSearch.Text + @"name:~ ""*[*" + sCheckedItem + @"*].*""" + sConjunction;
				}

				// Both " OR  " (two trailing spaces) and " AND " are five characters long, so
				// cutting 5 removes the last conjunction either way.
				txtSearch.Text = txtSearch.Text.Substring(0, txtSearch.Text.Length - 5);
			}
			ToolTip t = new ToolTip();
		}

		/// <summary>
		/// One tag gives folder:"tag". With OR, the folder clauses are joined. Otherwise, it lists
		/// the file names directly inside each tag's facet subfolder and searches for the names
		/// that occur more than once.
		/// </summary>
		private void CreateSearchStringFacets(List<string> checkedItems)
		{
			if (checkedItems.Count == 1)
			{
				txtSearch.Text = @"folder:""" + checkedItems[0] + @"""";
			}
			else
			{

				if (radioOr.Checked)
				{
					string sConjunction = " OR  ";
					txtSearch.Text = "";
					foreach (string sCheckedItem in checkedItems)
					{
						txtSearch.Text = txtSearch.Text + @"folder:""" + sCheckedItem + @"""" + sConjunction;
					}
					txtSearch.Text = txtSearch.Text.Substring(0, txtSearch.Text.Length - 5);
				}
				else
				{
					List<string> directories = new List<string>();
					foreach (string sCheckedItem in checkedItems)
					{
						string[] dirs = Directory.GetFiles(GetFacetFolder() + "\\" + sCheckedItem, "*.*", SearchOption.TopDirectoryOnly);
						foreach (string d in dirs)
						{
							directories.Add(Path.GetFileName(d));
						}
					}
					// A name counts once it appears in two or more of the listed folders. With
					// tags A, B and C, a file in A and B only is included.
					var duplicates = directories.GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key);

					txtSearch.Text = "";
					foreach (string sFile in duplicates)
					{
						txtSearch.Text = txtSearch.Text + @"name:""" + sFile + @"""" + " AND ";
					}
					// Skips trimming when no duplicate was found and the text is empty.
					if (txtSearch.Text.Length >= 5)
						txtSearch.Text = txtSearch.Text.Substring(0, txtSearch.Text.Length - 5);
				}
			}
		}

		/// <summary>
		/// Needs a facet folder. After deleting, it refreshes the grid: the input view reloads the
		/// folder or the file list, and any other view shows the tagged files.
		/// </summary>
		private void cmdDelSelected_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrEmpty(GetFacetFolder()))
				MessageBox.Show("No facet folder in which to create tag folders and shortcuts set. Select a folder location with Browse button");
			else
			{
				DeleteSelectedTagsMaster();
				if (gDisplay == GridDisplay.Input_Data)
				{
					if (bFolder)
						AddFolderContentToGrid(FilesInFolder[0]);
					else
						SetDGTagged(FilesInFolder, true);
				}
				else
				{
					ShowTaggedInGrid();
				}
			}
		}

		private void DeleteSelectedTagsMaster()
		{
			// In Move mode the files in facet subfolders may be the only copies, so the user must
			// confirm first.
			if ((AppNameKey.GetValue("ShortcutMode") as string) == "rbMove")
			{
				if (MessageBox.Show("Deleting tags in Move mode will result in permanent removal of what may be the only copy of files in Facet folder sub-folders. Do you want to proceed?", "Possible deletion of only copy of file", MessageBoxButtons.YesNo) == DialogResult.No)
					return;
			}
			if (!Directory.Exists(GetFacetFolder()))
			{
				MessageBox.Show("Facet folder '" + GetFacetFolder() + " not found. It may be on a network drive which has had its drive mapping letter changed. If so, set Facet Folder location to use current drive letter");
				return;
			}
			// LicenseCode 8 requires the facet folder to be inside a cloud folder.
			if (LicenseCode == 8)
			{
				if (!IsCloudPath(GetFacetFolder()))
				{
					MessageBox.Show("Facet folder '" + GetFacetFolder() + " is not in a cloud folder. Set Facet folder location to a sub-folder of cloud folder (eg Onedrive, GDrive");
					return;
				}
			}
			// An upper bound of -1 means FilesInFolder is empty, so after confirmation the tags
			// are removed from all tagged files.
			if (FilesInFolder.GetUpperBound(0) == -1)
			{
				if (MessageBox.Show("Do you really want to delete selected tags from all files?", "Confirm tag deletion", MessageBoxButtons.YesNo) == DialogResult.No)
					return;
				DeleteSelectedTagsMultiple(GetTaggedFilePathsAll2(true, true).ToList<string>());
				return;
			}
			else
			{
				// Relabels the Yes/No/Cancel buttons for this one prompt. Unregistering right
				// after the prompt keeps later message boxes on their default labels.
				MessageBoxManager.Unregister();
				MessageBoxManager.Yes = "Input Data";
				MessageBoxManager.No = "All Tagged";
				MessageBoxManager.Cancel = "Cancel";
				MessageBoxManager.Register();
				DialogResult msg = MessageBox.Show("Delete selected tags from input data, from all tagged files or Cancel?",
								"Delete from Input Data or All Tagged",
								 MessageBoxButtons.YesNoCancel);
				MessageBoxManager.Unregister();
				if (msg == DialogResult.Cancel)
					return;
				else if (msg == DialogResult.No)  //users selected Tagged
				{
					List<string> tagged = GetTaggedFilePathsAll2(true, true).ToList<string>();
					List<string> selectedTags = new List<string>();
					foreach (ListBoxItem itemChecked in chkListTags.CheckedItems)
					{
						selectedTags.Add(itemChecked.DisplayText);
					}
					// tagged is passed by ref together with the checked tag names before the
					// deletion runs.
					AddTaggedMails2(ref tagged, selectedTags.ToArray(), MailTag.Tag);
					DeleteSelectedTagsMultiple(tagged);
				}
				else
				{
					Cursor.Current = Cursors.WaitCursor;
					bool bAddSubDirs = false;
					List<string> files = new List<string>();
					// A single entry can be a folder or a file; bFolder decides which.
					if (FilesInFolder.Count() == 1) // user may have selected a file (eg from Tagged Grid) or folder
					{
						if (bFolder)
						{
							sFolder = FilesInFolder[0];
							Cursor.Current = Cursors.WaitCursor;

							// When bSearchOptionSet is true the prompt is skipped and the current
							// value of so is used.
							if (!bSearchOptionSet)
							{
								// Both counts are the number of files found.
								int iTotAllFiles = Directory.GetFiles(sFolder, "*.*", SearchOption.AllDirectories).Length;
								int iTotTopFiles = Directory.GetFiles(sFolder, "*.*", SearchOption.TopDirectoryOnly).Length;
								Cursor.Current = Cursors.Default;
								DialogResult ans = MessageBox.Show("Delete selected tags  from  " + iTotAllFiles.ToString() + " files Selected folder and sub-folders (Yes) or " + iTotTopFiles.ToString() + " in Selected folder only (No) or Cancel?", "Delete from sub-folders?",
									 MessageBoxButtons.YesNoCancel);

								if (ans == DialogResult.Cancel)
									return;

								if (ans == DialogResult.Yes)
									bAddSubDirs = true;
								cmdStop.Enabled = true;
								cmdStop2.Enabled = true;
								if (bAddSubDirs)
								{
									so = SearchOption.AllDirectories;
									iTotFiles = iTotAllFiles;
								}
								else
								{
									so = SearchOption.TopDirectoryOnly;
									iTotFiles = iTotTopFiles;
								}
							}

							foreach (string filename in Directory.EnumerateFiles(sFolder, "*.*", so))
							{
								files.Add(filename);
							}
							// Saves lblFile text and puts it back after DeleteSelectedTagsMultiple
							// returns.
							string tmp = lblFile.Text;
							files = DeleteSelectedTagsMultiple(files); // get files names and remove tags
							lblFile.Text = tmp;
						}
						else
						{
							bool bProcessInMetadata = ProcessFile(lblFile.Text, true);
							string sOriginalFileLocation2 = "";
							// DeleteSelectedTagsSingle can report a new location through the ref
							// argument; the label is then updated to follow the file.
							DeleteSelectedTagsSingle(lblFile.Text, ref sOriginalFileLocation2);
							if (sOriginalFileLocation2 != "")
								lblFile.Text = sOriginalFileLocation2;
						}
					}
					else // user has selected multiple files
					{
						SearchOption soWork = SearchOption.TopDirectoryOnly;
						// Shows whether the selection holds at least one file. If it holds none,
						// folders are added as they are instead of being expanded into their
						// files.
						bool foundOneFile = false;
						foreach (string sPath in FilesInFolder)
						{

							if (File.Exists(sPath))
							{
								foundOneFile = true;
								break;
							}
						}
						foreach (string sPath in FilesInFolder)
						{

							if (File.Exists(sPath))
							{
								files.Add(sPath);
							}
							if (Directory.Exists(sPath))
							{
								// Only the first folder prompts. Answering enables cmdStop, which
								// suppresses the prompt for later folders, so one answer covers
								// every folder in the selection.
								if (!cmdStop.Enabled & foundOneFile)
								{
									Cursor.Current = Cursors.Default;
									DialogResult ans = MessageBox.Show("Folder found in multiple selection - delete all tags from  files recursively from " +
										sPath +
										" (Yes), in top folder only (No) or Cancel?",
										 "Recursive/Top Level Only -  applies to all folders in multiple selection",
										 MessageBoxButtons.YesNoCancel);

									if (ans == DialogResult.Cancel)
										return;

									if (ans == DialogResult.Yes)
										bAddSubDirs = true;
									cmdStop.Enabled = true;
									cmdStop2.Enabled = true;
									if (bAddSubDirs)
										soWork = SearchOption.AllDirectories;
									else
										soWork = SearchOption.TopDirectoryOnly;
								}
								if (foundOneFile)
								{
									foreach (string filename in Directory.EnumerateFiles(sPath, "*.*", soWork))
									{
										files.Add(filename);
									}
								}
								else
								{
									files.Add(sPath);
								}
							}


						}
						files = DeleteSelectedTagsMultiple(files);
					}
					// The grid shows the list returned by the deletion.
					SetDGTagged(files.ToArray(), true);
				}
			}
		}

		/// <summary>
		/// All the work happens in DeleteAllTagsMaster.
		/// </summary>
		private void cmdDeleteAll_Click(object sender, EventArgs e)
		{
			DeleteAllTagsMaster();
		}



	}



}
