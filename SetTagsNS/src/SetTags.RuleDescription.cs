/*
 * Three form helpers handle tag removal, rule text and Outlook categories. DeleteAllTagsMultiple
 * walks a list of paths and asks ProcessFile whether each one qualifies. It strips the tags of
 * each qualifying file through DeleteAllTagsSingle and RemoveTagsFromFileName, and hands the
 * renamed paths back through the ref list. Along the way it updates the progress labels and Stop
 * buttons and shares bStop, bMultiFiles and the counters with the rest of the form.
 * SetRuleDescription reads rules and their search words from the network database and writes one
 * sentence per rule, with bold spans, into a RichTextBox. CategoriseMailItem finds a stored
 * Outlook item by entry ID and writes the tag string into its Categories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Global;
namespace SetTagsNS
{
	/// <summary>
	/// this class is displayed as a panel while you wait for tag search to finish
	/// </summary>
	public partial class SetTags : Form
	{
		private void DeleteAllTagsMultiple(ref List<string> FileList)
		{
			// Limits the cloud-folder check to the first file that gets past it; once the user
			// proceeds, later files are not checked.
			bool bWarnedOnFileExtension = false;
			cmdStop.Visible = true;
			cmdStop2.Visible = true;
            List<string> FileListMod = new List<string>();

            // The counters are fields, so they are reset here before the run; iSkipCount counts
            // only files that ProcessFile rejects, not missing ones.
            iFileCount = 0;
			iSkipCount = 0;
			iTotFiles = FileList.Count();
			// The highest Errors ID before the run is the baseline, and errors logged during the
			// run are counted as the rise in that ID, e.g. 40 before and 43 after gives " 3
			// errors.".
			int iCurrErrCount = Common.MaxIDFromTable(Common.sEnv, "Errors", "ID");
			foreach (string fileName in FileList)
			{
                if (Common.LicenseCode == 8 && !bWarnedOnFileExtension)
                {
                    if (!Common.IsCloudPath(fileName))
                    {
                        if (Common.LicenseCode == 8)
                        {
                            // The dialog is not shown when the chkNotCloudFolder config value is
                            // "True"; either way the bNoCloudFolderProceed field decides whether
                            // the run continues.
                            if (!Common.IsCloudPath(fileName) && Common.GetConfig(Common.sEnvNetwork, "chkNotCloudFolder", false) != "True")
                            {
                                string sMsg = "File to tag " + fileName + " is not in a folder synchronised with cloud storage and will not be accessible to other users or from other devices. Proceed?";
                                NotCloudFolder frmNotCloudFolder = new NotCloudFolder(sMsg);
                                frmNotCloudFolder.ShowDialog();

                            }
                            // Returning here leaves FileList unchanged and the counters partly
                            // set.
                            if (!bNoCloudFolderProceed) return;
                            bWarnedOnFileExtension = true;

                        }

                    }
                }
                // Pumps the message queue so a click on either Stop button can set bStop between
                // files.
                Application.DoEvents();
				// A stop clears the flag for the next run, reports the errors so far and returns
				// without replacing FileList, so the caller keeps the original paths.
				if (bStop)
				{
					bStop = false;
					int iNewErrCount = Common.MaxIDFromTable(Common.sEnv, "Errors", "ID");
					if (iNewErrCount > iCurrErrCount)
						lblTagProgress.Text += " " + (iNewErrCount - iCurrErrCount).ToString() + " errors.";
					cmdStop.Enabled = false;
					cmdStop2.Enabled = false;
                    if (bMultiFiles) lblFile.Text = "Multiple files selected"; 
					return;
				}
				// Missing files are passed over without counting them as skipped.
				if (!System.IO.File.Exists(fileName))
				{
					continue;
				}
                bool bDel = ProcessFile(fileName, false);
                if (bDel)
                {
                    lblFile.Text = fileName;
                    // Static fields hold the current file and folder so other code can refer to
                    // the file in progress.
                    SetTags.sErrFile = System.IO.Path.GetFileName(fileName);
                    SetTags.sErrFolder = System.IO.Path.GetDirectoryName(fileName); ;
                    iFileCount += 1;

                    DeleteAllTagsSingle(fileName, false);
                    // Collects the path the file has after its tags are stripped from its name.
                    FileListMod.Add(RemoveTagsFromFileName(fileName, true, true));
                }
                else iSkipCount += 1;
            }
			lblTagProgress.Text = "Removed  all Facet folder shortcuts,  and tag(s) from file " + iFileCount.ToString() + " of " + iTotFiles.ToString()+ ". " + iSkipCount.ToString() + " skipped.";
			int iNewErrCnt = Common.MaxIDFromTable(Common.sEnv, "Errors", "ID");
			if (iNewErrCnt > iCurrErrCount)
				lblTagProgress.Text += " " + (iNewErrCnt - iCurrErrCount).ToString() + " errors.";
			cmdStop.Enabled = false;
			cmdStop2.Enabled = false;
            if (bMultiFiles) lblFile.Text = "Multiple files selected";
            // Only processed files survive in the returned list; skipped and missing files are
            // dropped, and renamed files appear under their new names.
            FileList = FileListMod;
            Cursor.Current = Cursors.Default;

		}

		/// <summary>
		/// RuleID -1 describes every rule with AutoRuleUse true in ID order, and any other value
		/// describes only that rule. Any invalid rule replaces the whole text with a message and
		/// stops, and exceptions are shown to the user.
		/// </summary>
		public static void SetRuleDescription(System.Windows.Forms.RichTextBox RuleDescription,  int RuleID = -1)
		{
			try
			{
				// if RuleID = -1, describe all rules to be used
				string sMsg = "";
				string sSQL = "";
				// Maps the start index of each bold span in the whole box text to its length; keys
				// accumulate over all rules, so Add throws on a repeated start index, which lands
				// in the catch.
				Dictionary<int, int> AutoRuleBoldIndexLength = new Dictionary<int, int>();
				//Bold ruleName
				DataTable dtRuleName = null;
				DataTable dtRuleSearch = null;
				if ( RuleID != -1)
				{
					//get one rule
					sSQL = "Select AutoRuleID,AutoRuleName,AutoRuleOperation,AutoRuleTag from AutoRuleName where AutoRuleID = " + RuleID.ToString();
					dtRuleName = Common.GetFromDB(Common.sEnvNetwork, sSQL, ref sMsg);
					// Only a null table counts as missing; an empty result clears the box and
					// writes nothing.
					if (dtRuleName == null)
					{
						RuleDescription.Text = "No rule name with ID " + RuleID.ToString() + " defined";
						return;
					}
				}
				else
				{
					//get all rules to be used
					sSQL = "Select AutoRuleID,AutoRuleName,AutoRuleOperation,AutoRuleTag from AutoRuleName where AutoRuleUse = true Order by AutoRuleID";
					dtRuleName = Common.GetFromDB(Common.sEnvNetwork, sSQL, ref sMsg);
					if (dtRuleName == null)
					{
						RuleDescription.Text = "No rule name to use defined";
						return;
					}
				}

                //now describe each of the rules
                RuleDescription.Text = "";
				string sRuleExplanation = "";
				foreach (DataRow dRule in dtRuleName.Rows) //each row is a rule to apply
				{
					// Offset of this rule's line within the box, added to every span index taken
					// from this rule.
					int iCurrTextLen = RuleDescription.Text.Length;
					int RuleDescriptionID = dRule.Field<int>(0);  //AutoRuleID
					string RuleDescriptionName = dRule.Field<string>(1);  //AutoRuleName
					int RuleDescriptionType = dRule.Field<int>(2);  //AutoRuleOperation: 1 = file name, 2 = path, 4 = text content
					if (RuleDescriptionType == 0)
					{
						RuleDescription.Text = "No domain (file name, path or text content) for rule defined.";
						return;
					}
					string RuleDescriptionTag = dRule.Field<string>(3);  //AutoRuleTag
					if (string.IsNullOrEmpty(RuleDescriptionTag))
					{
						RuleDescription.Text = "No tag defined to be applied when rule satisfied.";
						return;
					}
					sRuleExplanation = "Rule " + RuleDescriptionName + " tags files with tag " + RuleDescriptionTag + " where ";
					// "Rule " is 5 characters and " tags files with tag " is 21, e.g. with line
					// start 0 and name "Tax" the name span starts at 5 and the tag span at 5 + 3 +
					// 21 = 29.
					AutoRuleBoldIndexLength.Add(iCurrTextLen + 5, RuleDescriptionName.Length);
					AutoRuleBoldIndexLength.Add(iCurrTextLen + 5 + RuleDescriptionName.Length + 21, RuleDescriptionTag.Length);


					sSQL = "Select AutoRuleSearch,AutoRuleRegex from AutoRuleSearch where AutoRuleID = " + RuleDescriptionID.ToString();
					dtRuleSearch = Common.GetFromDB(Common.sEnvNetwork, sSQL, ref sMsg);
					if (dtRuleSearch == null)
					{
						RuleDescription.Text = "No word, phrase or regex defined for rule.";
						return;
					}
					if (dtRuleSearch.Rows.Count == 0)
					{
						RuleDescription.Text = "No word, phrase or regex defined for rule.";
						return;
					}
					int iBoldStart = sRuleExplanation.Length;
					int iWordCount = dtRuleSearch.Rows.Count;
					int iThisWord = 0; // to add or between last 2 words
					foreach (DataRow dWordPairs in dtRuleSearch.Rows)
					{
						iThisWord += 1;
						string RuleDescriptionWord = dWordPairs.Field<string>(0);  //AutoRuleSearch, word, phrase or regex)
						bool bWordPairIsRegex = dWordPairs.Field<bool>(1);  //AutoRuleRegex is this AutoRuleSearch a regex?
						// " or " is inserted before the last word only when there are several, so
						// words a, b and c give "a, b,  or c" once the trailing ", " is cut.
						if ((iThisWord == iWordCount) && (iWordCount > 1)) sRuleExplanation += " or ";
                        if (!bWordPairIsRegex) sRuleExplanation += RuleDescriptionWord + ", ";
                        else sRuleExplanation += RuleDescriptionWord + "(Regex), ";
                    }
					// Removes the final ", " left by the loop.
					sRuleExplanation = sRuleExplanation.Substring(0, sRuleExplanation.Length - 2);
					//Bold searched words or phrases
					AutoRuleBoldIndexLength.Add(iCurrTextLen + iBoldStart, sRuleExplanation.Length - iBoldStart);
					if (dtRuleSearch.Rows.Count == 1) sRuleExplanation += " appears in ";
					else sRuleExplanation += " appear in ";
					iBoldStart = sRuleExplanation.Length;
					// Bits 1, 2 and 4 each add a domain joined with " or ", e.g. type 5 gives
					// "file name,  or text file content" after the trim.
					if ((RuleDescriptionType & 1) != 0)
					{
						sRuleExplanation += "file name, "; // file name contains
					}
					if ((RuleDescriptionType & 2) != 0)
					{
						if ((RuleDescriptionType & 1) != 0) sRuleExplanation += " or ";
						sRuleExplanation += "file path, "; // path contains
					}
					if ((RuleDescriptionType & 4) != 0)
					{
						if (((RuleDescriptionType & 1) != 0) || ((RuleDescriptionType & 2) != 0)) sRuleExplanation += " or ";
						sRuleExplanation += "text file content, ";  //content contains
					}
					sRuleExplanation = sRuleExplanation.Substring(0, sRuleExplanation.Length - 2);
					//Bold file and/or path
					AutoRuleBoldIndexLength.Add(iCurrTextLen + iBoldStart, sRuleExplanation.Length - iBoldStart);
					RuleDescription.Text += sRuleExplanation + Environment.NewLine;
					//Bold the stored pairs
					foreach (KeyValuePair<int, int> AutoRuleBold in AutoRuleBoldIndexLength)
					{
						// SelectionFont applies to the current selection, so each pass bolds the
						// span chosen in the previous pass, and the first pass acts on whatever
						// was selected before; spans from earlier rules are applied again after
						// each rule.
						RuleDescription.SelectionFont = new System.Drawing.Font(RuleDescription.Font, FontStyle.Bold);
						RuleDescription.SelectionStart = AutoRuleBold.Key;
						RuleDescription.SelectionLength = AutoRuleBold.Value;
					}
					// Bolds the span selected by the last pass of the loop.
					RuleDescription.SelectionFont = new Font(RuleDescription.Font, FontStyle.Bold);
				}//end foreach(DataRow dRule in dtRuleName.Rows)
			}
			catch (Exception ex)
			{
				Common.ShowUserError(ex.Message);
			}
		}

		/// <summary>
		/// Set category (= Keyword?) for a newly added Outlook message.
		/// </summary>
		private void CategoriseMailItem(string sEntryID, string sTags)
		{
			try
			{
                string sMsg = "";
                // Single quotes in the entry ID are doubled so the ID stays inside the SQL string
                // literal, and a null ID becomes an empty string.
                string sSQL = "Select MailFolder from Mail where OutlookEntryID = '" + (sEntryID ?? "").Replace("'", "''") + "'"; //v11.35
                DataTable dtAppend = Common.GetFromDB(Common.sEnv, sSQL, ref sMsg);
                // These checks only inform and execution continues: an empty result makes Rows[0]
                // throw, which the outer catch logs, and with several matches the first row is
                // used.
                if (sMsg != "") Common.ShowUserError("Error getting MailFolder from Mail with EntryID = " + sEntryID);
                if (dtAppend.Rows.Count == 0) Common.ShowUserMessage("No record with EntryID " + sEntryID + " found in Mail table");
                if (dtAppend.Rows.Count > 1) Common.ShowUserMessage("Multiple records with EntryID " + sEntryID + " found in Mail table");
                DataRow drAppend = dtAppend.Rows[0];
                string sOutlookFolder = drAppend.Field<string>(0);  // gives folder 
                //this is another point from where we set the master categories. This time based on sTags
                //Do this from application and not from global.. it does not work from global
                Microsoft.Office.Interop.Outlook.Application appOutlook = new Microsoft.Office.Interop.Outlook.Application();
                // Adds the tags to Outlook's master category list before they are assigned to the
                // item.
                AddToOutlookMasterCategories(appOutlook, sTags);
                Microsoft.Office.Interop.Outlook.NameSpace outNs = appOutlook.GetNamespace("MAPI");
                Object oFolderStoreID = null;
                // The folder's StoreID tells GetItemFromID which store to search; any failure to
                // resolve the folder ends the method with a message.
                try { oFolderStoreID = Common.GetFolder(appOutlook, sOutlookFolder).StoreID; }
                catch  //folder has probably been deleted or moved (v11.35
                {
                    Common.ShowUserMessage("Mail message not found - may have been moved or deleted since tagging");
                    Cursor.Current = Cursors.Default;
                    return;
                }
                Object oItem = outNs.GetItemFromID(sEntryID, oFolderStoreID);
				// Only mail and contact items are changed, and their Categories is replaced by
				// sTags, not merged, then saved; other item types are fetched but left as they
				// are.
				if (oItem is Microsoft.Office.Interop.Outlook.MailItem)
				{
                    Microsoft.Office.Interop.Outlook.MailItem mailItems = outNs.GetItemFromID(sEntryID, (object)oFolderStoreID) as Microsoft.Office.Interop.Outlook.MailItem;
					mailItems.Categories = sTags;
					mailItems.Save();
				}
                if (oItem is Microsoft.Office.Interop.Outlook.ContactItem)
                {
                    Microsoft.Office.Interop.Outlook.ContactItem contactItems = outNs.GetItemFromID(sEntryID, (object)oFolderStoreID) as Microsoft.Office.Interop.Outlook.ContactItem;
                    contactItems.Categories = sTags;
                    contactItems.Save();
                }

            }
            catch (Exception ex)
			{
				// Errors are logged rather than shown, apart from the messages above.
				Common.LogError("CategoriseMailItem Error", ex);
			}
		}
    }
}
