using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    // The handlers that SetTags.Designer.cs wires to the menus, buttons, grid, timers and form.
    public partial class SetTags : System.Windows.Forms.Form
    {
        #region File menu

        private void fileToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void fileOpenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Select one or more files for tagging; they become the input data shown in the grid.
            openFileDialog1.Multiselect = true;
            openFileDialog1.FileName = "";
            openFileDialog1.Title = "Select one or more files for tagging";
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;

            bFolder = false;
            bSearchOptionSet = false;
            FilesInFolder = openFileDialog1.FileNames;
            InputFiles = FilesInFolder;
            txtTags.Text = "";
            if (FilesInFolder.Length == 1)
            {
                lblFile.Text = FilesInFolder[0];
                string sFile = FilesInFolder[0];
                txtTags.Text = Common.GetDocTagsFromName(ref sFile, false, true);
            }
            else lblFile.Text = "Multiple files Selected";
            cmdShowInput.Enabled = true;
            gDisplay = GridDisplay.Input_Data;
            SetDGTagged(FilesInFolder, true);
        }

        private void folderOpenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Select the folder whose files are tagged; whether sub-folders are included is asked
            // when the tags are applied.
            using (FolderBrowserDialog fd = new FolderBrowserDialog())
            {
                fd.Description = "Select folder of files for tagging";
                if (fd.ShowDialog() != DialogResult.OK) return;
                bFolder = true;
                bSearchOptionSet = false;
                FilesInFolder = new string[] { fd.SelectedPath };
                lblFile.Text = fd.SelectedPath;
                txtTags.Text = "";
                AddFolderContentToGrid(fd.SelectedPath);
            }
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new Options(0).ShowDialog();
            ShowTags();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Edit menu

        private void facetFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new Options(0, "Facet Folder").ShowDialog();
            ShowTags();
        }

        private void filterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new Options(0, "Filter").ShowDialog();
        }

        private void setShortcutDatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetDates("Shortcuts");
        }

        #endregion

        #region View, License and Help menus

        private void ErrorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewErrors er = new ViewErrors();
            er.Show();
        }

        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form l = new LicenseEntry.License(false);
            l.ShowDialog();
            // The dialog shows the last key tried; a refused one is not stored, so the editor
            // runs on whatever licence is stored now.
            Dictionary<string, string> p = new Dictionary<string, string>();
            Common.IsLicensed(ref lblStatus, ref p, Common.sEnv);
            SetLicense(lblStatus.Text.IndexOf("License OK") != -1);
        }

        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "");
        }

        private void addTagsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Adding-Selected-Tags-to-All-Input-Data.html");
        }

        private void viewTagsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Displaying-Tagged-and-Untagged-Items.html");
        }

        private void editAppliedTagsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Delete-Operations.html");
        }

        private void manualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenAppDataFile("SetTags User Manual.chm", "Manual");
        }

        private void fAQToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenAppDataFile("SetTags FAQs.pdf", "FAQ");
        }

        // Opens a file of the program's folder under %AppData% through the shell.
        private void OpenAppDataFile(string sName, string sWhat)
        {
            string f = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SetTags\\" + sName;
            if (!File.Exists(f))
                MessageBox.Show(sWhat + " file " + f + " not found");
            else
                Process.Start(f);
        }

        private void supportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Support s = new Support();
            s.ShowDialog();
        }

        private void overviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("https://www.youtube.com/watch?v=8VGjX3I6Knw");
        }

        private void operationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("https://www.youtube.com/watch?v=YX_8HvPriNo");
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PictureView.CheckForUpdates();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new AboutBoxCaptionPro("SetTags").ShowDialog();
        }

        #endregion

        #region Tag and action buttons

        private void cmdAddEditTags_Click(object sender, EventArgs e)
        {
            new LaunchFindAlikeNS.UserTags().ShowDialog();
            ShowTags();
        }

        private void cmdClearAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < chkListTags.Items.Count; i++)
                chkListTags.SetItemChecked(i, false);
        }

        private void cmdShowTaggedMain_Click(object sender, EventArgs e)
        {
            ShowTaggedInGrid();
        }

        private void cmdStop_Click(object sender, EventArgs e)
        {
            bStop = true;
        }

        private void cmdCreateFacets_Click(object sender, EventArgs e)
        {
            CreateFacets();
        }

        private void cmdAddEditInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Loading-Items.html");
        }

        private void cmdAddSelectedInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Adding-Selected-Tags-to-All-Input-Data.html");
        }

        private void cmdAddSelectedInfoMain_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Adding-Selected-Tags-to-All-Input-Data.html");
        }

        private void cmdDeleteSelectedInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Delete-Operations.html");
        }

        private void cmdDeleteAllInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Delete-Operations.html");
        }

        private void cmdCreateFacetsInfo_Click(object sender, EventArgs e)
        {
            Common.ShowHelpTopic(this, "Creating-Facet-Folder.html");
        }

        private void gpActions_Enter(object sender, EventArgs e)
        {
        }

        #endregion

        #region Grid, form and timers

        private void dgTagged_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // The last column holds the item's description ("Click to Edit"): a click asks for the
            // new text and stores it where GetItemDesc reads it.
            if (e.RowIndex < 0 || e.ColumnIndex != 7) return;
            DataGridViewRow dr = dgTagged.Rows[e.RowIndex];
            string sType = Common.NullToEmpty(dr.Cells[0].Tag);
            string sDesc = AskItemDesc(Common.NullToEmpty(dr.Cells[7].Value));
            if (sDesc == null) return;
            string sItem = sType == "FolderIcon" ? dr.Cells[1].Value.ToString() : Path.Combine(dr.Cells[1].Value.ToString(), dr.Cells[2].Value.ToString() + dr.Cells[3].Value.ToString());
            switch (sType)
            {
                case "FileIcon":
                case "FolderIcon":
                    string sHash = Common.CalculateMD5Hash(sItem);
                    Common.RecordDelete(Common.sEnvNetwork, "PathDesc", "PathHash", sHash);
                    Common.RecordInsert3(Common.sEnvNetwork, "PathDesc", "PathHash", sHash, "Desc", sDesc);
                    break;
                case "MailIcon":
                    Common.RecordUpdate(Common.sEnv, "Mail", "OutlookEntryID", dr.Cells[5].Value.ToString(), "Desc", sDesc);
                    break;
                case "WebIcon":
                    Common.RecordUpdate(Common.sEnvNetwork, "URL", "URL", dr.Cells[1].Value.ToString(), "Desc", sDesc);
                    break;
                default:
                    return;
            }
            dr.Cells[7].Value = sDesc;
        }

        // Asks for an item's description; null when cancelled.
        private static string AskItemDesc(string sDesc)
        {
            using (Form f = new Form { Text = "Description", Width = 420, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                TextBox txtDesc = new TextBox { Name = "txtDesc", Text = sDesc, Left = 10, Top = 10, Width = 385 };
                Button cmdOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 240, Top = 45 };
                Button cmdCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 320, Top = 45 };
                f.Controls.AddRange(new Control[] { txtDesc, cmdOK, cmdCancel });
                f.AcceptButton = cmdOK;
                f.CancelButton = cmdCancel;
                return f.ShowDialog() == DialogResult.OK ? txtDesc.Text : null;
            }
        }

        private void splitShow_Panel1_Paint(object sender, PaintEventArgs e)
        {
        }

        private void SetTags_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The shared database connections are closed so the database files are released.
            if (Common.LocalConnectionVDB.State == ConnectionState.Open) Common.LocalConnectionVDB.Close();
            if (Common.NetworkConnectionVDB.State == ConnectionState.Open) Common.NetworkConnectionVDB.Close();
        }

        private void tmrLoad_Tick(object sender, EventArgs e)
        {
            // Runs once after the form has loaded: the start action chosen before the form opened.
            tmrLoad.Enabled = false;
            switch (Common.SetTagsAction)
            {
                case 1:
                    fileOpenToolStripMenuItem_Click(sender, e);
                    break;
                case 2:
                    folderOpenToolStripMenuItem_Click(sender, e);
                    break;
                case 6:
                    tagWebPageToolStripMenuItem_Click(sender, e);
                    break;
            }
        }

        private void tmrTaggedUpdate_Tick(object sender, EventArgs e)
        {
            UpdateDGTagged();
        }

        #endregion
    }
}
