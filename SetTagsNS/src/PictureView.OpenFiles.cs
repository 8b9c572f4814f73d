/*
 * Loads pictures and videos into the viewer's shared file list and changes file dates, passing
 * date changes on to shortcuts or tagged copies in the facet folder. Every loading path (file
 * dialog, folder dialog, or the remote-desktop startup in the form's Load handler) sets the static
 * LocalFilesToShow and LocalFilesToShowLoaded, resets iSeq to 0 and then calls ShowImage, so the
 * first file is shown. The date handler works on LocalFilesToShow[iSeq] and, in SetTags mode,
 * either resolves shortcuts through SetDateForLinks or finds copies through the file's doc tags.
 * The last file and folder chosen are saved in the AppNameKey registry key and used to seed the
 * next dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Global;
using DSO = DSOFile;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        /// <summary>
        /// Searches every .lnk file under the facet folder, including subfolders, for a shortcut
        /// whose Description points at sFileToUpdate, and sets that shortcut's modified date to
        /// newModDate. The return value is inverted: false means a shortcut was found and updated,
        /// and true means none matched, which the caller reports as "Could not locate links". The
        /// search stops at the first match, so only one shortcut is changed.
        /// </summary>
        bool SetDateForLinks(string sFileToUpdate, DateTime newModDate)
        {
            string sSrcPath;
            string sFacetFolder;

            sFacetFolder = Common.GetFacetFolder();
            foreach (string sFile in Directory.EnumerateFiles(sFacetFolder, "*.lnk", System.IO.SearchOption.AllDirectories))
            {
                sSrcPath = System.IO.Path.GetDirectoryName(sFile);

                string sName = System.IO.Path.GetFileName(sFile);
                // The Shell object is late-bound through dynamic and made again for each shortcut,
                // so its folder namespace is the shortcut's own directory.
                dynamic folder = new Shell32.Shell();
                var items = folder.NameSpace(sSrcPath);
                // Shortcuts that the shell cannot resolve by name come back as null and are
                // skipped.
                var o = items.ParseName(sName);

                if (o != null)
                {

                    // GetLink exposes the shortcut's Path (its target) and Description; both
                    // branches below read the Description.
                    var msg = o.GetLink;
                    // A shortcut whose target is explorer.exe gets the new date only when its
                    // Description resolves to the shown file.
                    if (SetTags.TargetsExplorer((string)msg.Path) && Common.GetAbsolutePath(msg.Description.Substring(8), sSrcPath) == sFileToUpdate)
                    {
                        System.IO.File.SetLastWriteTime(sFile, newModDate);
                        return false;
                    }
                    // The Description's first 8 characters are dropped, and the rest is resolved
                    // against the shortcut's folder, so a relative path in the Description still
                    // matches the full path of the shown file.
                    string sPath = msg.Description;
                    string sLink = Common.GetAbsolutePath(sPath.Substring(8), sSrcPath);
                    if (sLink == sFileToUpdate)
                    {
                        DateTime dt = System.IO.File.GetLastWriteTime(sLink);
                        System.IO.File.SetLastWriteTime(sFile, newModDate);
                        return false;
                    }
                }
            }

            return true;
        }




        private void dtPickerFile_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sets the shown file's modified date to the picker value and, in Caption Pro mode, may
        /// also rewrite its EXIF Date Taken; it asks for confirmation first and then updates linked
        /// or copied files when running as SetTags. Any exception along the way is logged, not
        /// rethrown.
        /// </summary>
        private void cmdSetDate_Click_1(object sender, EventArgs e)
        {
            try
            {
                bool bDateTaken = false;
                string sMessage;

                // The current modified date is read before any change, to detect a request that
                // changes nothing.
                DateTime origModDate = System.IO.File.GetLastWriteTime(LocalFilesToShow[iSeq]);

                if (Common.bCaptionPro)
                {

                    // The using block ends before any write below, so the EXIF reader is closed by
                    // the time the file is changed.
                    using (ExifLib.ExifReader reader = new ExifLib.ExifReader(LocalFilesToShow[iSeq]))
                    {

                        DateTime datePictureTaken;

                        // When the file has no EXIF DateTime tag this returns false, bDateTaken
                        // stays false, and only the modified date is considered.
                        if (reader.GetTagValue<DateTime>(ExifLib.ExifTags.DateTime, out datePictureTaken))
                        {
                            // The EXIF date is compared with the picker value; Date Taken is rewritten
                            // only when they differ, and nothing is done when neither date changes.
                            if (datePictureTaken == dtPickerFile.Value && origModDate == dtPickerFile.Value)
                            {
                                System.Windows.Forms.MessageBox.Show("Date Taken to change to is  the same as existing Date Taken for file");
                                return;
                            }
                            else
                                bDateTaken = datePictureTaken != dtPickerFile.Value;
                        }
                    }
                }

                // Example: if the EXIF date already equals the picker but the modified date
                // differs, bDateTaken is false and only the modified date is changed; if both
                // already match, the user is told and nothing is written.
                if (origModDate == dtPickerFile.Value && bDateTaken == false)
                {
                    System.Windows.Forms.MessageBox.Show("Modified date to change to is the same as existing Modified date for file");
                    return;
                }

                // The prompt names Date Taken only when the EXIF date will also be rewritten.
                sMessage = "";
                if (!bDateTaken)
                    sMessage = "Do you want to change the Modified date of the displayed file? Reload Internal Viewer to see change.";
                else
                    sMessage = "Do you want to change the Modified date and Date Taken  of the displayed file? Reload Internal Viewer to see change.";

                if (System.Windows.Forms.MessageBox.Show(sMessage, "Confirm date change.", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;

                // The shown file is updated first; the linked copies below get the same value.
                System.IO.File.SetLastWriteTime(LocalFilesToShow[iSeq], dtPickerFile.Value);
                if (bDateTaken)
                    this.SetExifModifiedDate(LocalFilesToShow[iSeq], dtPickerFile.Value, true);

                if (Common.IsSetTags())
                {
                    //try to change date for links in targetfolder

                    //if file linked to in the target folder, set that same date too (only will be one link because we are launching from target folder file)
                    //or if in the user folder, set the date for the files in the target folder

                    string sCaptionedFile;
                    string sOrigFile;
                    string sDocTags;

                    // The ShortcutMode registry value selects how the tagged entries were made:
                    // the three link modes update a shortcut through SetDateForLinks, and rbCopy
                    // updates separate copies of the file. Any other value updates nothing beyond
                    // the shown file.
                    switch (Common.AppNameKey.GetValue("ShortcutMode").ToString())
                    {
                        case "rbDriveLetter":
                            if (SetDateForLinks(LocalFilesToShow[iSeq], dtPickerFile.Value))
                                System.Windows.Forms.MessageBox.Show("Could not locate links to file for date changing");
                            break;
                        case "rbMappedDrive":
                            if (SetDateForLinks(LocalFilesToShow[iSeq], dtPickerFile.Value))
                                System.Windows.Forms.MessageBox.Show("Could not locate links to file for date changing");
                            break;
                        case "rbRelativePath":
                            if (SetDateForLinks(LocalFilesToShow[iSeq], dtPickerFile.Value))
                                System.Windows.Forms.MessageBox.Show("Could not locate links to file for date changing");
                            break;
                        case "rbCopy":

                            // The tags are removed from the shown file's name to get the plain
                            // file name that the tag folders are searched for.
                            sCaptionedFile = LocalFilesToShow[iSeq];
                            sOrigFile = Path.GetFileName(SetTags.RemoveTagsFromFileName(sCaptionedFile));

                            //get doctags on captioned file, not any changes from ExifTool
                            sDocTags = Common.GetDocTagsFromName(ref sCaptionedFile, false);

                            // Each comma-separated doc tag names a subfolder of the facet folder.
                            // For example, "Family,!TS!,Beach" checks facet\Family\name and
                            // facet\Beach\name, and skips the marker "!TS!".
                            string[] asTarget = sDocTags.Split(',');
                            foreach (var sFolderName in asTarget)
                            {
                                if (sFolderName != "!TS!" && sFolderName != "!AT!" && sFolderName != "")
                                {
                                    string sOrigLinkFileName = Common.GetFacetFolder() + @"\" + sFolderName + @"\" + sOrigFile;
                                    if (File.Exists(sOrigLinkFileName))
                                    {
                                        // An empty result means no matching facet file was found;
                                        // the exception thrown is caught and logged by the outer
                                        // handler, while copies already changed in earlier folders
                                        // keep their new date.
                                        string sTargetLinkFileName = GetFacetFileMatchingSource(sOrigLinkFileName);
                                        if (sTargetLinkFileName != "")
                                        {
                                            System.IO.File.SetLastWriteTime(sTargetLinkFileName, dtPickerFile.Value);
                                            if (bDateTaken)
                                                this.SetExifModifiedDate(sTargetLinkFileName, dtPickerFile.Value, true);
                                        }
                                        else
                                            throw new ArgumentException("Could not find file with Keywords = " + sOrigLinkFileName);
                                    }
                                }

                            }

                            break;
                    }

                }

                // The caption is redrawn once all the dates have been written.
                ShowCaption(false);
            }
            catch (Exception ex)
            {
                Common.LogError("cmdSetDate_Click error", ex);
            }
        }

        /// <summary>
        /// Choosing the "New.." entry opens the user tag editor, unless bSuppressNewTag is set;
        /// afterwards the tag dictionary and tag display are rebuilt so new tags appear in the
        /// list.
        /// </summary>
        private void cboTag_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboTag.Text == "New.." && bSuppressNewTag == false)
            {
                using (var frmTags = new LaunchFindAlikeNS.UserTags())
                    frmTags.ShowDialog();
                SetTagNamesDictionary();
                this.ShowTagsAll();
            }
        }

        /// <summary>
        /// Enables or disables every control in gpBox1 except the hide, large/small and edit
        /// buttons, which stay usable in either state.
        /// </summary>
        void SetStatePartGpBox(bool bState)
        {
            foreach (Control c in gpBox1.Controls.OfType<Control>())
            {
                if (c != cmdHideControls && c != cmdLargeSmall && c != cmdEdit)
                    c.Enabled = bState;
            }
        }


        /// <summary>
        /// Sets up the form for SetTags or for Caption Pro. In Caption Pro remote-desktop mode it
        /// maximizes the window and loads all JPEGs from the user's Dropbox folder, or from
        /// Pictures if Dropbox is missing. The early return when no JPEGs are found skips the lines
        /// that position pictureBox1, start tmrLoad and clear bLoading.
        /// </summary>
        private void PictureView_Load(object sender, EventArgs e)
        {
            try
            {
                // Call DLL entrypoints.
                SetProcessDpiAwareness(_Process_DPI_Awareness.Process_DPI_Unaware);
            }
            catch
            {
                // Ignore errors because it only works on Win8.1 and higher.
            }
            // MoveControls runs here only outside remote-desktop mode; the remote-desktop branch
            // calls it after maximizing, so the layout matches the final window size.
            if (Common.NullToEmpty(Common.AppNameKey.GetValue("RemoteDesktop")) != "True")
                MoveControls();

            if (Common.IsSetTags())
            {
                axWindowsMediaPlayer1.Top = 0;
                SetStatePartGpBox(true);
                this.Icon = Properties.Resources.SetTags;
                cboAspectRatio.Visible = false;
                lblAspectRatio.Visible = false;


            }

            else
            {
                if (!Common.CallingArgsPresent())
                {
                    this.Text = "Caption Pro";
                }
                cmdAddToImage.Text = "Add to Image";

                axWindowsMediaPlayer1.Top = 0;
                menuStrip1.Visible = true;



                // The title and caption proportions come from config; they are shown in their
                // combo boxes and parsed into the shared Common values used elsewhere.
                string sTitleProportion = Common.GetConfig(Common.sEnv, "cboTitleProportion");
                cboTitleProportion.Text = sTitleProportion;
                Common.dTitleProportion = Common.ToDouble(sTitleProportion);
                string sCaptionProportion = Common.GetConfig(Common.sEnv, "cboCaptionProportion");
                cboCaptionProportion.Text = sCaptionProportion;
                Common.dMultiLineProportion = Common.ToDouble(sCaptionProportion);


                // In Caption Pro the group box controls start enabled only when calling arguments
                // are present.
                SetStatePartGpBox(Common.CallingArgsPresent());

                this.Icon = Properties.Resources.CaptionPro;

                if ((Common.NullToEmpty( Common.AppNameKey.GetValue("RemoteDesktop")  ) == "True"))
                {

                    this.WindowState = FormWindowState.Maximized;
                    // The maximized height and window state are kept for later size comparisons.
                    iMaximisedHeight = this.Height;
                    mLastState = this.WindowState;

                    cmdLargeSmall.Tag = "1";
                    cmdLargeSmall.BackgroundImage = Properties.Resources.Minus;

                    // check if all controls visible in current window state 
                    MoveControls();

                    string sFolderName;

                    // The folder is built from the current Windows user name under C:\Users.
                    sFolderName = @"C:\Users\" + Environment.UserName + @"\Dropbox";
                    if (!Directory.Exists(sFolderName))
                    {
                        System.Windows.Forms.MessageBox.Show("Dropbox desktop folder " + sFolderName +
                            " not found. Check that Dropbox has been installed and set up for this account. Using Pictures folder instead.");
                        sFolderName = @"C:\Users\" + Environment.UserName + @"\Pictures";
                    }

                    // The chosen folder is saved as LastCaptionFolder, so the folder dialog opens
                    // there next time.
                    Common.AppNameKey.SetValue("LastCaptionFolder", sFolderName);


                    Cursor.Current = Cursors.WaitCursor;
                    // Only "*.jp*" files are counted here, matching the JPEG-only pattern used for
                    // the list below.
                    int x = Math.Max(Directory.GetFiles(sFolderName, "*.jp*", System.IO.SearchOption.AllDirectories).Length, 0);
                    if (x == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("No JPEG files in Dropbox folder. Add JPEG files to Dropbox on local device");
                        Cursor.Current = Cursors.Default;
                        return;
                    }


                    Cursor.Current = Cursors.WaitCursor;

                    // The ".dropbox.cache" value is passed to GetFilesOrdered only when the folder
                    // path ends in "Dropbox".
                    string sExt = "";
                    if (sFolderName.EndsWith("Dropbox"))
                        sExt = ".dropbox.cache";

                    LocalFilesToShow = Common.GetFilesOrdered(sFolderName,
                        @"\.jpg|\.jpeg",
                        System.IO.SearchOption.AllDirectories, sExt);

                    PictureView.LocalFilesToShowLoaded = LocalFilesToShow;
                    PictureView.iSeq = 0;
                    this.ShowImage(false);
                    Cursor.Current = Cursors.Default;
                }
            }
            this.pictureBox1.Top = 0;

            tmrLoad.Enabled = true;
            bLoading = false;
        }

        private void PictureView_Shown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Lets the user pick one or more picture or video files, orders them by the configured
        /// folder order and makes them the viewer's list, starting at the first one. Dates that
        /// cannot be read fall back to the current time.
        /// </summary>
        private void openFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Nothing opens unless the license check has passed.
            if (!bLicenseOK)
            {
                System.Windows.Forms.MessageBox.Show("License not valid. See bottom of screen for reason. Click License menu to load new license.");
                return;
            }
            //dispose of key capture
            System.Windows.Forms.MessageBoxManager.Unregister();

            Cursor.Current = Cursors.WaitCursor;

            string sLastDoc = Common.NullToEmpty(Common.AppNameKey.GetValue("LastCaptionDoc"));
            // When the saved last document no longer exists, only the file name is preset and the
            // dialog keeps its default folder.
            if (Common.NullToEmpty(sLastDoc) != "")
            {
                if (System.IO.File.Exists(sLastDoc))
                    openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(sLastDoc);
                openFileDialog1.FileName = sLastDoc;
            }
            else
            {
                openFileDialog1.InitialDirectory = "C:\\";
                openFileDialog1.FileName = "";
            }

            openFileDialog1.Filter = "JPEG/Video files|*.jpg;*.jpeg;*.mov;*.mp4;*.3gp";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.ReadOnlyChecked = true;
            openFileDialog1.Title = "Select single or multiple files ordered by " + Common.GetConfig(Common.sEnv, "cboFolderOrder");
            // Closes any open drop-down menu before the modal dialog is shown; each top-level item
            // is assumed to be a ToolStripDropDownItem.
            for (int i = 0; i < menuStrip1.Items.Count; i++)
                ((ToolStripDropDownItem)menuStrip1.Items[i]).HideDropDown();

            Cursor.Current = Cursors.Default;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    int iCnt = 1;

                    var sAllFiles = new List<LoadedFile>();

                    foreach (string fileToTest in openFileDialog1.FileNames)
                    {
                        LoadedFile lf = new LoadedFile();

                        lf.sPath = fileToTest;
                        lf.sFileName = System.IO.Path.GetFileName(fileToTest);
                        try
                        {                            
                            // A file whose modified date cannot be read gets the current time, so
                            // it sorts after files with older dates under "Modified Date".
                            lf.modDate = System.IO.File.GetLastWriteTime(fileToTest);
                        }
                        catch
                        {                            
                            lf.modDate = System.DateTime.Now;
                        }

                        try
                        {                            
                            lf.createdDate = System.IO.File.GetCreationTime(fileToTest);
                        }
                        catch
                        {                            
                            lf.createdDate = System.DateTime.Now;
                        }
                        sAllFiles.Add(lf);
                        iCnt = iCnt + 1;
                    }

                    var sortedFiles = new List<LoadedFile>();
                    // OrderBy is stable, so files with equal keys keep the dialog's order;
                    // "Custom" keeps the dialog's order unchanged.
                    switch (Common.GetConfig(Common.sEnv, "cboFolderOrder"))
                    {
                        case "Modified Date":
                            sortedFiles = sAllFiles.OrderBy(o => o.modDate).ToList();
                            break;
                        case "Created Date":
                            sortedFiles = sAllFiles.OrderBy(o => o.createdDate).ToList();
                            break;
                        case "File Name":
                            sortedFiles = sAllFiles.OrderBy(o => o.sFileName).ToList();
                            break;
                        case "Custom":
                            sortedFiles = sAllFiles;
                            break;
                    }
                    LocalFilesToShow = sortedFiles.Select(a => a.sPath).ToArray();


                    // Null paths are removed before the list is published.
                    LocalFilesToShow = LocalFilesToShow.Where(w => w != null).ToArray();
                    

                    PictureView.LocalFilesToShowLoaded = LocalFilesToShow;
                    metaDataToolStripMenuItem.Enabled = true;
                    // The first file of the sorted list becomes LastCaptionDoc, which sets the
                    // starting point of the next file dialog.
                    Common.AppNameKey.SetValue("LastCaptionDoc", LocalFilesToShow[0]);
                    PictureView.iSeq = 0;
                    // This must follow the assignment above, because SetFileInDropbox reads
                    // LocalFilesToShow.
                    SetFileInDropbox();
                    this.ShowImage(false);

                }
                catch (Exception ex)
                {
                    Common.LogError("Error: Could not open file. ", ex);
                }
            }
        }

        /// <summary>
        /// When rbOtherFolder is "False", sets Common.bWriteToDropboxFolder if the first file in
        /// the list lies under a "\Dropbox\" folder. The break ends the loop after the first entry,
        /// an empty list leaves the flag untouched, and this method only ever sets the flag to
        /// true.
        /// </summary>
        public static void SetFileInDropbox()
        {
            if (Common.GetConfig(Common.sEnv, "rbOtherFolder") == "False")
            {

                for (int iCnt = 0; iCnt <= LocalFilesToShow.GetUpperBound(0); iCnt++)
                {
                    if (LocalFilesToShow[iCnt].IndexOf((@"\Dropbox\")) != -1)
                        Common.bWriteToDropboxFolder = true;
                    break;
                }

            }
        }
        /// <summary>
        /// Collects files that match pattern in path and, recursively, in each of its
        /// subdirectories. A directory that throws UnauthorizedAccessException adds nothing, but
        /// files already collected from other directories are kept.
        /// </summary>
        private List<string> GetFilesR(string path, string pattern)
        {
            var files = new List<string>();

            try
            {
                files.AddRange(Directory.GetFiles(path, pattern, System.IO.SearchOption.TopDirectoryOnly));
                foreach (var directory in Directory.GetDirectories(path))
                    files.AddRange(GetFilesR(directory, pattern));
            }
            catch (UnauthorizedAccessException) { }

            return files;
        }
        /// <summary>
        /// Lets the user pick a folder, starting at the saved LastCaptionFolder or C:\ if it is
        /// missing, saves the choice and loads it through LoadFromFolder. Exceptions are logged.
        /// </summary>
        private void openFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                if (!bLicenseOK)
                {
                    System.Windows.Forms.MessageBox.Show("License not valid. See bottom of screen for reason. Click License menu to load new license.");
                    return;
                }

                //dispose of key capture
                System.Windows.Forms.MessageBoxManager.Unregister();
                System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
                fd.Description = "Select folder containing images and videos to caption, ordered by " + Common.GetConfig(Common.sEnv, "cboFolderOrder");
                fd.ShowNewFolderButton = false;

                string sLastFolder = Common.NullToEmpty(Common.AppNameKey.GetValue("LastCaptionFolder"));

                if (sLastFolder != "" && Directory.Exists(sLastFolder))
                {
                    fd.SelectedPath = sLastFolder;
                }
                else
                {
                    fd.SelectedPath = "C:\\";
                }

                for (int i = 0; i < menuStrip1.Items.Count; i++)
                    ((ToolStripDropDownItem)menuStrip1.Items[i]).HideDropDown();

                if (Common.FolderBrowserLauncher.ShowFolderBrowser(fd, this) == System.Windows.Forms.DialogResult.OK)
                {

                    sLastFolder = fd.SelectedPath;
                    Common.AppNameKey.SetValue("LastCaptionFolder", sLastFolder);
                    this.LoadFromFolder(sLastFolder);

                }


            }
            catch (Exception ex)
            {
                Common.LogError("OpenFolderToolStripMenuItem_Click Error", ex);
            }
        }

        /// <summary>
        /// Counts captionable files in the folder both recursively and at top level, asks whether
        /// to include subfolders, then loads the matching files in the configured order and shows
        /// the first one.
        /// </summary>
        void LoadFromFolder(string sFolder)
        {


            bool bAllsubFolder = false;
            // Each extension pattern is counted on its own and the counts are added. Example: 3
            // .jpg at top level, 5 more in subfolders and 2 .mp4 at top level give lToProcess 10
            // and lToProcessTopLevel 5.
            int lToProcess = Math.Max(Directory.GetFiles(sFolder, "*.jp*", System.IO.SearchOption.AllDirectories).Length, 0);
            lToProcess = lToProcess + Math.Max(Directory.GetFiles(sFolder, "*.mov*", System.IO.SearchOption.AllDirectories).Length, 0);
            lToProcess = lToProcess + Math.Max(Directory.GetFiles(sFolder, "*.mp4*", System.IO.SearchOption.AllDirectories).Length, 0);
            lToProcess = lToProcess + Math.Max(Directory.GetFiles(sFolder, "*.3gp*", System.IO.SearchOption.AllDirectories).Length, 0);



            int lToProcessTopLevel = Math.Max(Directory.GetFiles(sFolder, "*.jp*", System.IO.SearchOption.TopDirectoryOnly).Length, 0);
            lToProcessTopLevel = lToProcessTopLevel + Math.Max(Directory.GetFiles(sFolder, "*.mov*", System.IO.SearchOption.TopDirectoryOnly).Length, 0);
            lToProcessTopLevel = lToProcessTopLevel + Math.Max(Directory.GetFiles(sFolder, "*.mp4*", System.IO.SearchOption.TopDirectoryOnly).Length, 0);
            lToProcessTopLevel = lToProcessTopLevel + Math.Max(Directory.GetFiles(sFolder, "*.3gp*", System.IO.SearchOption.TopDirectoryOnly).Length, 0);

            Cursor.Current = Cursors.Default;
            // A count of zero covers subfolders too, so the user is told only when nothing is in
            // or below the folder.
            if (lToProcess == 0)
            {
                System.Windows.Forms.MessageBox.Show("No image or captionable video files in or below selected folder");
                Cursor.Current = Cursors.Default;
                return;

            }


            string sMessage;
            string sPrompt;
            sMessage = "Load " + lToProcess.ToString() +
                " files in selected folders and sub-folders  for captioning (Yes) or " + lToProcessTopLevel.ToString() +
                " files  in selected folder only (No) , or Cancel?";
            sPrompt = "Include files in sub-folders?";
            // Yes loads files from all subfolders, No loads only the top level, and Cancel returns
            // without changing the current list.
            switch (MessageBox.Show(sMessage, sPrompt, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
            {
                case DialogResult.No:
                    //do nothing
                    break;
                case DialogResult.Yes:
                    bAllsubFolder = true;
                    break;
                case DialogResult.Cancel:
                    Cursor.Current = Cursors.Default;
                    return;

            }

            //dispose of key capture
            System.Windows.Forms.MessageBoxManager.Unregister();

            System.IO.SearchOption o;
            if (bAllsubFolder)
                o = System.IO.SearchOption.AllDirectories;
            else
                o = System.IO.SearchOption.TopDirectoryOnly;

            string sExt = "";
            if (sFolder.EndsWith("Dropbox"))
                sExt = ".dropbox.cache";

            // The regex limits the result to jpg, jpeg, mov, mp4 and 3gp files, with the search
            // depth chosen above.
            LocalFilesToShow = Common.GetFilesOrdered(sFolder,
                @"\.jpg|\.jpeg|\.mov|\.mp4|\.3gp",
                 o, sExt);
            PictureView.LocalFilesToShowLoaded = LocalFilesToShow;
            // bLoading is cleared before the first image is shown from the new list.
            bLoading = false;
            PictureView.iSeq = 0;
            this.ShowImage(false);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }



        private void cboTag_SelectedValueChanged(object sender, EventArgs e)
        {

        }
    }
}
