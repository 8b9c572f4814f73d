/*
 * Builds the complete list of tagged file paths for the SetTags form, plus the form's handlers for
 * conjunction, tag order, startup and the image viewer. Facet-folder paths are read as shortcut
 * targets or as document keywords, depending on the stored ShortcutMode, and mail-tagged items
 * from AddTaggedMails2 are placed ahead of them. A timer tick that turns itself off restores saved
 * layout and checks the user count against iMaxUsers. The viewer is fed either from checked tags
 * or from the selected input items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Management;
using VistaDB;
using System.Media;
using WMPLib;
using Microsoft.Win32;

using Global;

namespace SetTagsNS
{
	public partial class SetTags : System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns the mail paths first, then the distinct facet paths. On any exception it returns
		/// only the facet paths gathered so far, with no mail items and no de-duplication. bShowLog
		/// turns on progress labels; bUpdateTarget turns on shortcut resolving.
		/// </summary>
		private string[] GetTaggedFilePathsAll2(bool bShowLog = true, bool bUpdateTarget = true)
		{
			int iCount = 0;
			List<string> TaggedPaths = new List<string>();

			try
			{
				string sFacetFolder = Common.GetFacetFolder();

				if (Directory.Exists(sFacetFolder))
				{
					// If ShortcutMode is missing, GetValue returns null and ToString throws, so
					// the catch returns an empty array. Any other mode adds nothing from the
					// folder, but mail paths are still added.
					switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
					{
						case "rbDriveLetter":
						case "rbMappedDrive":
						case "rbRelativePath":
							List<string> FacetFiles = new List<string>();
							ShowAllFilesUnder(sFacetFolder, 0, ref FacetFiles, "*.lnk");
							int iCountFiles = FacetFiles.Count();
							foreach (string sShortcut in FacetFiles)
							{
								string Folder = Path.GetDirectoryName(sShortcut);
								string File = Path.GetFileName(sShortcut);
								// A new Shell object is made for each shortcut. When ParseName
								// returns null, the shortcut is skipped and not counted in iCount.
								dynamic shellApplication = new Shell32.Shell();
								dynamic objFolder = shellApplication.NameSpace(Folder);
								dynamic objFolderItem = objFolder.ParseName(File);

								if (objFolderItem != null)
								{
									dynamic objShellLink = objFolderItem.GetLink;
									if (!TargetsExplorer((string)objShellLink.Path))  // only links created by SetTags and facet creation tags
									{
										// SLR_UPDATE lets Resolve rewrite the stored target when it
										// has moved; skipped when bUpdateTarget is false to keep
										// listing fast.
										if (bUpdateTarget) objShellLink.Resolve((int)SLR_FLAGS.SLR_UPDATE);  // update shortcut target
										TaggedPaths.Add(objShellLink.Path);
									}
									else  // it's a link to another shortcut file
									{
										string EmbedPath = objShellLink.Description;
										// The Description's first eight characters are dropped and
										// the rest is resolved against the shortcut's own folder.
										// A Description shorter than eight characters throws,
										// which ends the whole listing in the catch.
										string EmbedPath2 = Common.GetAbsolutePath(EmbedPath.Substring(8), Folder);
										if (!System.IO.File.Exists(EmbedPath2))
										{
											// A missing target adds no path. The shortcut file is
											// deleted only if the user answers Yes.
											if (MessageBox.Show("Target file " + EmbedPath2 + " specified by relative shortcut path  " + sShortcut + " not found. Delete shortcut?", "Relative Path target not found ", MessageBoxButtons.YesNo) == DialogResult.Yes)
												System.IO.File.Delete(sShortcut);
										}
										else
											TaggedPaths.Add(EmbedPath2);
									}
									iCount++;
									// The label refreshes every twentieth item. For example, with
									// 45 shortcuts it updates at 20 and 40, not at 45.
									if (bShowLog && (iCount % 20) == 0)
									{
										lblTagProgress.Text = "Listing File " + iCount + " of " + iCountFiles + " in facet folder " + sFacetFolder;
										lblTagProgress.Refresh();
									}
								}
							}
							break;
						case "rbMove":
						case "rbCopy":
							IEnumerable<string> Files = Directory.EnumerateFiles(sFacetFolder, "*.*", SearchOption.AllDirectories);
							// Count() walks the folder tree once, and the foreach walks it again.
							int iCount2 = Files.Count();
							foreach (string sFile in Files)
							{
								// In move/copy mode, the value added is whatever GetOleSummaryData
								// returns for the file's Keywords field, not the file's own path.
								TaggedPaths.Add(GetOleSummaryData(sFile, SummaryKeywords.Keywords));
								iCount++;
								if (bShowLog && (iCount % 20) == 0)
								{
									lblTagProgress.Text = "Listing File " + iCount + " of " + iCount2 + " in facet folder " + sFacetFolder;
									lblTagProgress.Refresh();
								}
							}
							break;
						default:
							break;
					}
				}

				// get any mail tagged files

				List<string> FilteredPaths = TaggedPaths.Distinct().ToList();

				List<string> TaggedPaths2 = new List<string>();
				// Mail paths go into a fresh list first, so they lead the result. Paths that
				// appear in both lists are not merged.
				AddTaggedMails2(ref TaggedPaths2, null, MailTag.AnyTag);

                foreach (string myString in FilteredPaths)
                {
                    TaggedPaths2.Add(myString);
                }
                return TaggedPaths2.ToArray();
            }
			catch (Exception ex)
			{
				Common.LogError("GetTaggedFilePathsAll2 Error", ex, "", "Error");
				return TaggedPaths.ToArray();
			}
		}

		/// <summary>
		/// Uses the facet folder from configuration rather than GetFacetFolder, and returns an
		/// empty list when that folder does not exist.
		/// </summary>
		public static List<string> GetAllLinks()
		{
			List<string> Files = new List<string>();
			string FacetFolder = Common.GetConfig(Common.sEnv, "txtFacetFolder", false);
			if (Directory.Exists(FacetFolder))
				Files = Directory.EnumerateFiles(FacetFolder, "*.lnk", SearchOption.AllDirectories).ToList();
			return Files;
		}

		/// <summary>
		/// Counts recursively through subfolders, and returns 0 for a folder that does not exist.
		/// </summary>
		public static int FolderFileTypeCount(string sFolder, string sExt = "*.lnk")
		{
			if (Directory.Exists(sFolder))
			{
				IEnumerable<string> Files = Directory.EnumerateFiles(sFolder, sExt, SearchOption.AllDirectories);
				return Files.Count();
			}
			else
				return 0;
		}

		private void radioOr_CheckedChanged_1(object sender, EventArgs e)
		{
			// bOrConjunction follows radioOr. A switch between the two buttons fires both handlers
			// with the same result, so ResetConjunction can run twice.
			if (!radioOr.Checked)
				bOrConjunction = false;
			else
				bOrConjunction = true;

			ResetConjunction();
		}

		private void radioAnd_CheckedChanged_1(object sender, EventArgs e)
		{
			if (radioAnd.Checked)
				bOrConjunction = false;
			else
				bOrConjunction = true;

			ResetConjunction();
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			if (Common.AppNameKey.GetValue("cboTagOrder") != null)
				cboTagOrder.Text = Common.AppNameKey.GetValue("cboTagOrder").ToString();

			// Disabling the timer first makes this tick run only once.
			timer1.Enabled = false;
			cmdDeleteAll.Enabled = false;
			deleteAllToolStripMenuItem.Enabled = false;  // make both turn back on when tagging redrawn
			ShowTags();
			LogAction();

			// The larger of the two user counts is used. For example, with iMaxUsers 5 and counts
			// 3 and 6, the result is 6 > 5, which sets the license off.
			int iConcurrentUsers = Math.Max(Common.ConcurrentUsersFromFile(), Common.GetUserCount(Common.sEnvNetwork));
			if (iConcurrentUsers > iMaxUsers)
			{
				lblStatus.Text = "License limit of " + iMaxUsers + " users over past 24 hrs exceeded.";
				SetLicense(false);
			}
			else
				SetLicense(true);

			cmdDeleteAll.Enabled = true;
			deleteAllToolStripMenuItem.Enabled = true;

			if (Common.AppNameKey.GetValue("dgTaggedFolderWidth") != null)
			{
				if (dgTagged.Columns.Count == 0) InitDGTagged();
				// While bLoading is true, handlers that check it, such as
				// cboTagOrder_SelectedIndexChanged, return early, so restoring widths is not
				// treated as a user change.
				bLoading = true;
				dgTagged.Columns[1].Width = Convert.ToInt32(Common.AppNameKey.GetValue("dgTaggedFolderWidth"));
				dgTagged.Columns[2].Width = Convert.ToInt32(Common.AppNameKey.GetValue("dgTaggedFileWidth"));
				dgTagged.Columns[3].Width = Convert.ToInt32(Common.AppNameKey.GetValue("dgTaggedExtWidth"));
				dgTagged.Columns[4].Width = Convert.ToInt32(Common.AppNameKey.GetValue("dgTaggedDateWidth"));
				dgTagged.Columns[7].Width = Convert.ToInt32(Common.AppNameKey.GetValue("dgTaggedDescWidth"));
				bLoading = false;
			}

			if (Common.AppNameKey.GetValue("SplitterDistance") != null)
			{
				splitShow.SplitterDistance = Convert.ToInt32(Common.AppNameKey.GetValue("SplitterDistance").ToString());
			}
			Cursor.Current = Cursors.Default;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Up and Down start tmrPreview, and the key is still passed on for normal handling.
			if (keyData == Keys.Up || keyData == Keys.Down)
				tmrPreview.Enabled = true;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void cmdImagePlayer_Click(object sender, EventArgs e)
		{
			// With no tags checked, the input items are used, but only after the user confirms.
			if (chkListTags.CheckedItems.Count == 0)
			{
				if (FilesInFolder.GetUpperBound(0) == -1)
				{
					MessageBox.Show("No tags selected or input items selected to define files to view. Select one of more tags or input file(s) or folder(s).");
					return;
				}
				if (MessageBox.Show("No tags selected. Show input items in Internal Viewer for viewing/tagging?", "Input items selected but no tags checked", MessageBoxButtons.YesNo) == DialogResult.No)
					return;
				Cursor.Current = Cursors.WaitCursor;
				FilesToShow = GetSelectedPaths();
			}
			else
			{
				Cursor.Current = Cursors.WaitCursor;
				FilesToShow = GetTaggedFilePathsSel2();
			}

			// Files that exist but fail ProcessFile are removed; paths that do not exist are kept.
			// Reassigning FilesToShow does not disturb the loop, because foreach goes on over the
			// original array.
			foreach (string sFile in FilesToShow)
			{
				if (File.Exists(sFile))
				{
					if (!ProcessFile(sFile, true))
						FilesToShow = FilesToShow.Where(val => val != sFile).ToArray();
				}
			}
			if (FilesToShow.GetUpperBound(0) == -1)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("No displayable files tagged with selected tags or loaded");
				return;
			}

			// The viewer is shown modally and disposed once it closes.
			using (PictureView PlayForm = new PictureView(null))
				PlayForm.ShowDialog();
		}

		private void cboTagOrder_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (bLoading)
				return;

			// Saving the choice to the registry lets timer1_Tick restore it on the next start.
			Common.AppNameKey.SetValue("cboTagOrder", cboTagOrder.Text);

			ShowTags();
		}

		private void setImageDatesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetDates("Images");
		}
	}
}
