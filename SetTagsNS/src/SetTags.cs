/*
 * Builds the SetTags form's starting state from the items given at launch, held in FilesInFolder:
 * files, one folder, mail message identifiers or URLs. It then connects the local and network
 * databases using connection strings stored in the registry, creating a default VistaDB file when
 * none is stored. Once the license check passes, it builds the tag context menu and tooltips and
 * loads the start items into the grid. ShowTags fills chkListTags from the TagNames table and
 * makes a facet subfolder for each tag. cmdApply_Click and ApplySelectedTags check for input,
 * checked tags and a facet folder before calling AddTagsMaster. AddAutoTag and ShowTags switch
 * between VistaDB and SqlClient using Common.bNetworkVista, so they depend on the connections
 * opened during load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Provider;
using Global;
using NReco.PdfRenderer;
using ImageMagick;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using System.Windows;
using ListBoxWithToolTip;
using MetadataExtractor.Formats.QuickTime;
using Shell32;
using StringCollection = System.Collections.Specialized.StringCollection;
using System.Management;
using System.Net.Http;
using System.IO;
using System.Security.Principal;
using Directory = System.IO.Directory;


namespace SetTagsNS
{
    public partial class SetTags : System.Windows.Forms.Form
    {

        private void SetTags_Load(object sender, EventArgs e)
        {
           
            // These two flags record which kind of start item was found that is neither a file nor
            // a folder. After the databases are connected, they choose which grid-filling path
            // runs near the end of the method; a mixed selection can set both.
            bool bMailMessage = false;
            bool bURL = false;
            try
            {


                // Without a browser (Mono finds no shell opener) the video is skipped and loading goes on.
                try
                {
                // Common.SetTagsAction picks the start behaviour. Values 3 and 4 open a web page
                // in the default browser here, and values 1, 2 and 6 enable tmrLoad at the end of
                // a successful load.
                switch (Common.SetTagsAction)
                {
                    case 3:
                         System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=8VGjX3I6Knw");
                         
                        break;
                    case 4:
                       System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=YX_8HvPriNo");
                       
                        break;
                }
                }
                catch (Exception ex) { Common.LogMessageToFile("Video not opened: " + ex.Message); }

                // This per-user application data folder plus "SetTags\" is where the default local
                // VistaDB file SetTags.vdb5 is created and found when no local connection string
                // is stored.
                string sExeFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SetTags\";

                Common.LogMessageToFile("sExeFolder = " + sExeFolder);

                // Outlook's install folder is read from the App Paths key, first in the native
                // view and then in the 32-bit Wow6432Node view. If neither key exists,
                // sOutlookExeLocation keeps its prior value. If the key exists without a "Path"
                // value, sOutlookExeLocation also keeps its prior value.
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe", false);
                if (key == null) key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe", false);
                if (key != null)
                {
                    // The using block disposes the registry key once the Path value has been read.
                    using (key)
                    {
                        object oPath = key.GetValue("Path");
                        if (oPath != null) sOutlookExeLocation = oPath.ToString();
                    }
                }


                // AllowDrop lets items be dragged in from Explorer, which the empty-input message
                // below tells the user to do.
                AllowDrop = true;
                toolStripEdit.DropDownItems.Add("Internal Viewer..", null, cmdImagePlayer_Click);


                chkListTags.DragLeave += new EventHandler(chkListTags_DragLeave);

                Cursor.Current = Cursors.WaitCursor;



                // The saved window size is restored only when a width was stored; the height is
                // read under that same check.
                if (Common.AppNameKey.GetValue("FormWidth") != null)
                {
                    this.Width = Convert.ToInt32(Common.AppNameKey.GetValue("FormWidth"));
                    this.Height = Convert.ToInt32(Common.AppNameKey.GetValue("FormHeight"));
                }

                // A missing setting is first written as "False", so the ToString call on the next
                // line never meets null. Any stored value other than exactly "True" reads as
                // unchecked; the same pattern repeats for inputDataBoxChecked.
                if (Common.AppNameKey.GetValue("viewBoxChecked") == null) Common.AppNameKey.SetValue("viewBoxChecked", "False");

                if (Common.AppNameKey.GetValue("viewBoxChecked").ToString() == "True") viewBoxChecked = true; else viewBoxChecked = false;
                
                viewBoxToolStripMenuItem.Checked = viewBoxChecked;

                if (Common.AppNameKey.GetValue("inputDataBoxChecked") == null) Common.AppNameKey.SetValue("inputDataBoxChecked", "False");

                if (Common.AppNameKey.GetValue("inputDataBoxChecked").ToString() == "True") inputDataBoxChecked = true; else inputDataBoxChecked = false;
                
                inputDataBoxToolStripMenuItem.Checked = inputDataBoxChecked;

                MoveControls();

                // Licensed features start switched off and are switched on again only after
                // IsLicensed reports "License OK" further down.
                SetLicense(false);



                lblTagProgress.Text = "";

                // GetUpperBound(0) is -1 for an empty array and 0 for exactly one element, so the
                // branches cover no items, a single item and several items.
                if (FilesInFolder.GetUpperBound(0) != -1)
                {
                    if (FilesInFolder.GetUpperBound(0) == 0)
                    {
                        // Carriage return and line feed characters at the end of a single item are
                        // trimmed before it is tested as a path or URL, since a trailing newline
                        // would make File.Exists fail.
                        FilesInFolder[0] =  FilesInFolder[0].ToString().TrimEnd(Environment.NewLine.ToCharArray());
                        
                        // An item with no backslash that is not a URL, nor an existing file or
                        // folder (paths have no backslash on Linux), is taken as a mail message
                        // identifier. The label then shows "Mail Message" instead of the raw
                        // value, and the checks below see that text.
                        if (FilesInFolder[0].IndexOf(@"\") == -1 &&  !IsURL(FilesInFolder[0]) && !File.Exists(FilesInFolder[0]) && !Directory.Exists(FilesInFolder[0])) lblFile.Text = "Mail Message"; else lblFile.Text = FilesInFolder[0];
                        // For the "Mail Message" label, Path.GetFileName returns the whole text
                        // and Path.GetDirectoryName returns an empty string.
                        sErrFile = Path.GetFileName(lblFile.Text);

                        sErrFolder = Path.GetDirectoryName(lblFile.Text);

                      

                        string sFileToTag = lblFile.Text;
                        // A single existing file has its tags read into txtTags. sFileToTag is
                        // passed by ref, so GetDocTagsFromName may replace it without changing the
                        // label.
                        if (File.Exists(lblFile.Text))
                        {
                            txtTags.Text = Common.GetDocTagsFromName(ref sFileToTag, false, true);

                            cmdShowInput.Enabled = true;

                            InputFiles = FilesInFolder;
                            gDisplay = GridDisplay.Input_Data;
                        }
                        else
                        {
                            if (Directory.Exists(lblFile.Text))
                            {
                                txtTags.Text = "";
                                // bFolder defers loading the folder's contents until after the
                                // database connection, where AddFolderContentToGrid is called.
                                bFolder = true;


                            }
                            else
                            {
                                if (!IsURL(lblFile.Text))
                                {
                                    txtTags.Text = "";
                                    bMailMessage = true;
                                }
                                else
                                {
                                    // The label text equals the trimmed item here, so this stores
                                    // the trimmed form back before InputFiles takes the array.
                                    FilesInFolder[0] = lblFile.Text;
                                    cmdShowInput.Enabled = true;
                                    InputFiles = FilesInFolder;
                                    gDisplay = GridDisplay.Input_Data;
                                    bURL = true;


                                }


                            
                            }
                        }
                    }
                    else
                    {
                        // Any folder within a multiple selection stops the whole load with a
                        // message, before any database connection is made.
                        foreach (string sFile in FilesInFolder)
                        {
                            if (Directory.Exists(sFile))
                            {
                                lblFile.Text = " Multiple selection from Send To cannot contain folder.";

                                return;
                            }
                            else 
                            if (!File.Exists(sFile))
                            {
                                // An item that is neither a file nor a folder counts as a URL when
                                // IsURL accepts it and as a mail message otherwise. Existing files
                                // set neither flag.
                                if (!IsURL(sFile))
                                   bMailMessage = true;
                                else
                                    bURL = true;


                            }
                        }

                        cmdShowInput.Enabled = true;
                        InputFiles = FilesInFolder;
                        gDisplay = GridDisplay.Input_Data;
                        // Unlike the single-item branches, no tags are read into txtTags for a
                        // multiple selection; bMultiFiles records that case for the rest of the
                        // form.
                        lblFile.Text = "Multiple items selected";
                        bMultiFiles = true;
                       
                       
                    }
                }
                else
                {
                    // With no input items, delete-all and facet creation are disabled in both the
                    // buttons and the menu, because they act on input items.
                    lblFile.Text = "No input items selected.\r\nSelect by dragging from Explorer or \r\nfrom File->Tag.. items";
                    cmdDeleteAll.Enabled = false;
                    deleteAllToolStripMenuItem.Enabled = false;
                    cmdCreateFacets.Enabled = false;
                    createFacetsToolStripMenuItem.Enabled = false;
                }


                object oLocalConnection = Common.AppNameKey.GetValue("LocalConnection");
                object oNetworkConnection = Common.AppNameKey.GetValue("NetworkConnection");

                // Without a stored local connection, the default SetTags.vdb5 in the application
                // data folder is used. If no network connection is stored either, that same file
                // serves both roles.
                if (Common.IsObjNullOrEmpty(oLocalConnection))
                {
                    Common.bLocalVista = true;

                    string sDatabaseName = "SetTags";

                    // A true result from CreateFindAlikeDB is handled as failure here. The message
                    // names the FindAlike_Load.vdb5 template in the program's startup folder.
                    if (Common.CreateFindAlikeDB(sExeFolder + sDatabaseName + ".vdb5"))
                    {
                        string sCreateErr = "Failed to create D/B " + sDatabaseName + ".vdb5 from template " + Application.StartupPath + @"\FindAlike_Load.vdb5";
                        MessageBox.Show(sCreateErr, "Local database creation failed");
                        lblStatus.Text = sCreateErr;
                        return;
                    }
                    // The resulting connection string quotes the full path, for example Data
                    // Source='X:\AppData\Roaming\SetTags\SetTags.vdb5' when the application data
                    // folder is X:\AppData\Roaming.
                    oLocalConnection = "Data Source='" + sExeFolder + sDatabaseName + ".vdb5'";
                    Common.sEnv = oLocalConnection.ToString();

                    // Setting the registry value Debug to "True" shows the chosen connection
                    // strings in message boxes.
                    if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") MessageBox.Show("Common.sEnv = " + Common.sEnv);

                    Common.LocalConnectionVDB.ConnectionString = Common.sEnv;
                    if (Common.NullToEmpty(Common.AppNameKey.GetValue("Debug")) == "True") MessageBox.Show("Local Connection String = " + Common.LocalConnectionVDB.ConnectionString);

                    if (Common.LocalConnectionVDB.State == ConnectionState.Open)
                        Common.LocalConnectionVDB.Close();
                    Common.bLocalVista = true;
                    // Storing the string means the next start takes the branch for a stored local
                    // connection instead of recreating the default.
                    Common.AppNameKey.SetValue("LocalConnection", oLocalConnection);


                    // The database is tested with Common.dbLogin appended to the stored string,
                    // and the load stops with a message if the test fails.
                    if (!Common.TestConnection(oLocalConnection.ToString() + Common.dbLogin))
                    {
                        string sError = "Local database connection '" + oLocalConnection.ToString() + "' failed. Check that the local database connection on license screen is correct and that local database is created and accessible.";

                        MessageBox.Show(sError, "Local database connection failed");
                        lblStatus.Text = sError;
                        return;
                    }

                    string sConnectDebug = "Using default  local database at " + oLocalConnection;
                    if (Common.IsObjNullOrEmpty(oNetworkConnection))
                    {
                        // The network role falls back to the same local file, and unlike the local
                        // connection it is opened right away.
                        Common.bNetworkVista = true;
                        oNetworkConnection = "Data Source='" + sExeFolder + sDatabaseName + ".vdb5'";
                        Common.sEnvNetwork = oNetworkConnection.ToString();

                        Common.AppNameKey.SetValue("NetworkConnection", oNetworkConnection);
                        Common.NetworkConnectionVDB.ConnectionString = Common.sEnvNetwork;
                        if (Common.NetworkConnectionVDB.State == ConnectionState.Open)
                            Common.NetworkConnectionVDB.Close();
                        Common.NetworkConnectionVDB.Open();

                        sConnectDebug = "Using default database at " + oLocalConnection + " for local and network connections.";



                    }
                    else
                    {
                        Common.sEnvNetwork = oNetworkConnection.ToString();
                        // A stored network string goes through Common.NetworkConnection (SqlClient)
                        // unless it is detected as VistaDB, which uses Common.NetworkConnectionVDB.
                        // bNetworkVista is only ever set to true in this branch, never reset.
                        if (!Common.IsVistaConnection(Common.sEnvNetwork))
                        {
                            Common.NetworkConnection.ConnectionString = Common.sEnvNetwork;
                            if (Common.NetworkConnection.State == ConnectionState.Open)
                                Common.NetworkConnection.Close();
                            Common.NetworkConnection.Open();
                        }
                        // The status text names both connection strings so the user can see which
                        // databases are in use.
                        sConnectDebug = "Using connection string " + Common.sEnvNetwork + " for  network connection, " + Common.sEnv + " for local connection";

                        if (Common.IsVistaConnection(Common.sEnvNetwork))
                        {
                            Common.bNetworkVista = true;
                            Common.NetworkConnectionVDB.ConnectionString = Common.sEnvNetwork;
                            if (Common.NetworkConnectionVDB.State == ConnectionState.Open)
                                Common.NetworkConnectionVDB.Close();
                            Common.NetworkConnectionVDB.Open();
                        }


                    }


                    lblStatus.Text = sConnectDebug;




                }
                else
                {
                    // Each stored string is classified by Common.IsVistaConnection. For VistaDB, a
                    // missing database file shows a message, enables the Options menu so another
                    // database can be chosen, and leaves that connection unopened.
                    Common.sEnv = oLocalConnection.ToString();
                    if (Common.IsVistaConnection(Common.sEnv))
                    {
                        string sDB = Common.GetDbFromConnection(Common.sEnv);
                        if (!File.Exists(sDB))
                        {
                            MessageBox.Show("Local database file " + sDB + " not found. Select a different database.");
                            optionsToolStripMenuItem.Enabled = true;
                            bLocalMissing = true;
                        }
                        Common.LocalConnectionVDB.ConnectionString = Common.sEnv;
                        Common.bLocalVista = true;
                        // The local VistaDB connection is opened only when its file exists;
                        // SqlClient strings are opened without a file check.
                        if (!bLocalMissing) Common.LocalConnectionVDB.Open();
                    }
                    else
                    {
                        Common.LocalConnection.ConnectionString = Common.sEnv;
                        Common.bLocalVista = false;
                        Common.LocalConnection.Open();
                    }


                    Common.sEnvNetwork = oNetworkConnection.ToString();
                    if (Common.IsVistaConnection(Common.sEnvNetwork))
                    {
                        string sDB = Common.GetDbFromConnection(Common.sEnvNetwork);
                        if (!File.Exists(sDB))
                        {
                            MessageBox.Show("Network database file " + sDB + " not found. Select a different database.");
                            optionsToolStripMenuItem.Enabled = true;
                            bNetworkMissing = true;

                        }
                        Common.NetworkConnectionVDB.ConnectionString = Common.sEnvNetwork;
                        Common.bNetworkVista = true;
                        // The same missing-file rule applies to the network database;
                        // bNetworkMissing keeps it closed.
                        if (!bNetworkMissing) Common.NetworkConnectionVDB.Open();
                    }
                    else
                    {
                        Common.NetworkConnection.ConnectionString = Common.sEnvNetwork;
                        Common.bNetworkVista = false;
                        Common.NetworkConnection.Open();
                    }


                }


                // Common.SetDBConnection2 runs only when neither VistaDB file is missing. In that
                // case the load continues with whichever connections did open.
                if (!bNetworkMissing && !bLocalMissing)  Common.SetDBConnection2(lblStatus);


                Dictionary<string, string> p = new Dictionary<string, string>();
                string sEnvLic = Common.sEnv;
                // IsLicensed writes its result into lblStatus and fills p with license properties.
                // Success is detected only by the text "License OK" appearing in the label.
                Common.IsLicensed(ref lblStatus, ref p, sEnvLic);

                if (lblStatus.Text.IndexOf("License OK") == -1)
                {
                    SetLicense(false);
                    Cursor.Current = Cursors.Default;
                    return;
                }
                else SetLicense(true); // re-set if necessary


                // The "Max Users" entry must be present in p once the license check passes, and
                // its value must convert to an integer.
                iMaxUsers = Convert.ToInt32(p["Max Users"]);

                InitConfig();


                Cursor.Current = Cursors.WaitCursor;

                // All start items are logged joined by commas; for example, two files give
                // "a.doc,b.pdf".
                Common.WriteUserLog(string.Join(",", FilesInFolder), "", "Open Application", "", "", 0);


                if (FilesInFolder.GetUpperBound(0) != -1)
                {
                    // Only the first start item is checked for a network path, using the license
                    // level in AccessAllowed.
                    if (!AccessAllowed(FilesInFolder[0])) return;  //licence restricted
                }





                // The highest ID in the network Errors table is kept in Common.iMaxErrorID.
                Common.iMaxErrorID = Common.MaxIDFromTable(Common.sEnvNetwork, "Errors", "ID");


                    // Each entry of sTagsContext becomes a context menu item with a sub-item that
                    // opens a help topic. The loop copies the item number into index, so each
                    // handler keeps its own value from 1 upward instead of sharing the loop
                    // variable.
                    for (int i = 0; i <= sTagsContext.GetUpperBound(0); i++)
                {
                    cmListTags.Items.Add(sTagsContext[i]);

                    // show help and demo for context menu items 
                    ToolStripMenuItem info = new ToolStripMenuItem();
                    info.Text = (i + 1).ToString();
                    info.Image = SetTagsNS.Properties.Resources.InfoBig;
                    int index = i + 1;
                    (cmListTags.Items[i] as ToolStripMenuItem).DropDownItems.Add("", SetTagsNS.Properties.Resources.InfoBig, (s, args) =>
                   {
                       // sFolderToTag is cleared whenever a help sub-item is clicked, before the
                       // topic is shown.
                       sFolderToTag = "";
                       // Items 2 and 3 open the same help topic, and a number above 6 opens
                       // nothing.
                       switch (index)
                       {

                           case 1:
                               Common.ShowHelpTopic(this, "Loading-Files-and-Folders-From-Explorer.html");
                               break;
                           case 2:
                               Common.ShowHelpTopic(this, "All-Tagged-and-Not-Tagged-Display.html");
                               break;
                           case 3:
                               Common.ShowHelpTopic(this, "All-Tagged-and-Not-Tagged-Display.html");
                               break;
                           case 4:
                               Common.ShowHelpTopic(this, "Adding-Selected-Tags-to-All-Input-Data.html");
                               break;
                           case 5:
                               Common.ShowHelpTopic(this, "Delete-Operations.html");
                               break;
                           case 6:
                               Common.ShowHelpTopic(this, "Auto-Tagging.html");
                               break;
                       }
                   });
                }

                // The menu is attached only after all its items exist, so right-clicking the tag
                // list shows the full menu.
                chkListTags.ContextMenuStrip = cmListTags;

                System.Windows.Forms.ToolTip toolTip1 = new System.Windows.Forms.ToolTip();
                toolTip1.SetToolTip(this.chkListTags, "Right-click to show options, ctrl-drag onto items in grid to set tags.");


                toolTip1.SetToolTip(this.cmdClearAll, "Unselect all tags");
                toolTip1.SetToolTip(this.cmdDeleteAll, "Remove all tags from all input items or from all tagged items");
                toolTip1.SetToolTip(this.cmdDelSelected, "Remove selected tags from all input items");
                toolTip1.SetToolTip(this.cmdShowInput, "Show input items in grid");
                toolTip1.SetToolTip(this.cmdShowAll, "Show items which have had any tag applied");
                toolTip1.SetToolTip(this.cmdShowNone, "Show items which have not had any tags applied");
                toolTip1.SetToolTip(this.cmdAddSelectedTags, "Add selected tag(s) to all items selected in grid");
                toolTip1.SetToolTip(this.cmdDeleteSelectedTags, "Delete selected tag(s) from all items selected in grid");
                toolTip1.SetToolTip(this.cmdRefreshGrid, "Refresh grid with current targets of facet folder shortcuts");
                toolTip1.SetToolTip(this.cmdAddEditTags, "Edit tags and descriptions, import new tags and descriptions");
                toolTip1.SetToolTip(this.cmdShowTagged, "Show items with selected tag(s) in grid");
                toolTip1.SetToolTip(this.cboTagOrder, "Display tags in in alphabetic, date or description order");
                toolTip1.SetToolTip(this.cmdStop, "Stop current operation");
                toolTip1.SetToolTip(this.cmdCreateFacets, "Create a set of facet folders from selected tagged items, using current Operation Mode as set in Options");
                toolTip1.SetToolTip(this.cmdApply, "Add selected tags to selected items and folder content.");



                // Files and a folder given at start reach the grid once the database is connected,
                // as mails and URLs do below.
                if (bFolder) AddFolderContentToGrid(FilesInFolder[0]);
                else if (FilesInFolder.Length > 0 && !bMailMessage && !bURL) SetDGTagged(FilesInFolder, true);

                // Mail items go to the grid as a whole array. For a single message, its tags are
                // shown with every "!TS!" marker removed.
                if (bMailMessage)
                {

                    

                    AddMailMessagesToGrid(FilesInFolder);
                    
                    if(FilesInFolder.GetUpperBound(0) == 0)
                    {
                        txtTags.Text = GetMailTags(FilesInFolder[0]).Replace("!TS!", "");   
                    }
                
                }
                
                if (bURL)
                {

                    foreach (string sURL in FilesInFolder)
                    {

                        // Each URL is stored in the network URL table only once. On first sight,
                        // its content is fetched with the limit 8000 passed to GetURLContent and
                        // saved with the current time as DateLoaded.
                        if (!Common.RecordExists(Common.sEnvNetwork, "URL", "URL", sURL))
                        {
                            string sContent = GetURLContent(sURL, 8000);
                            Common.RecordInsert3(Common.sEnvNetwork, "URL", "URL", sURL, "DateLoaded", DateTime.Now, "Text", sContent);
                        }





                    }


                    // The URLs go to the grid after they have been recorded, and for a single URL
                    // its tags are shown in txtTags.
                    SetDGTagged(FilesInFolder, true);
                    
                    if (FilesInFolder.GetUpperBound(0) == 0)
                    {
                        txtTags.Text = GetURLTags(FilesInFolder[0]);   
                    }
                
                
                }

                // timer1 fires once a second (1000 ms).
                timer1.Interval = 1000;
                timer1.Start();

                SplashScreen.SplashScreen.CloseForm();

                // tmrLoad is enabled only for start actions 1, 2 and 6, after the splash screen
                // has closed.
                if (Common.SetTagsAction == 1 || Common.SetTagsAction == 2 || Common.SetTagsAction == 6)
                    tmrLoad.Enabled = true;

                // bLoading stays true after an early return; it is cleared here and in the catch
                // below.
                bLoading = false;
            }
            catch (Exception Ex)
            {
                // LogError shows the failure to the user; the form can still open half
                // initialised, and its change handlers work again.
                Common.LogError("SetTags_Load", Ex);
                Cursor.Current = Cursors.Default;
                bLoading = false;
            }
        }


        public void InfoClicked(object sender, EventArgs e)
        {
            var menu = sender as MenuItem;
            
            

        }

        /// <summary>
        /// Refuses only network paths, and only when Common.LicenseCode is 2 or lower, showing an
        /// upgrade message; every other path and license level returns true.
        /// </summary>
        private bool AccessAllowed(string path)
        {
            if (Common.IsNetworkPath(path))
            {
                if (Common.LicenseCode <= 2)  //WG or desktop
                {
                    MessageBox.Show("Desktop license does not allow access to network drives. Upgrade to Workgroup license to access network storage.");
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Returns whether the current Windows account's token is in the built-in Administrators
        /// role, checked through WindowsPrincipal.
        /// </summary>
        private static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        // add a tag to a db table

        private static void AddAutoTag(string sTagName)
        {
            // Adds a TagNames row only when no row with the same ConceptNamesDisplay exists. The
            // row gets FileCount 0, the current Windows user name and a fixed description.
            // Common.bNetworkVista picks the VistaDB or SqlClient command on the matching network
            // connection.
            try
            {

                if (!Common.RecordExists(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", sTagName))
                {
                    if (Common.bNetworkVista)
                    {
                        VistaDBCommand cmdAdd = new VistaDBCommand();
                        cmdAdd.CommandType = CommandType.Text;

                        // The date is put into the SQL as literal text in year-month-day 24-hour
                        // form, while tag, user and description are passed as parameters.
                        cmdAdd.CommandText = "Insert into TagNames  (ConceptNamesDisplay,FileCount, [User],DateAdded,Description) Values ( @NewTag,0,@User,'"
                             + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',@NewDesc)";

                        cmdAdd.Parameters.AddWithValue("@NewTag", sTagName);
                        cmdAdd.Parameters.AddWithValue("@User", Environment.UserName);
                        cmdAdd.Parameters.AddWithValue("@NewDesc", "Automatically generated from metadata");
                        cmdAdd.Connection = Common.NetworkConnectionVDB;
                        cmdAdd.ExecuteNonQuery();


                    }
                    else
                    {
                        SqlCommand cmdAdd = new SqlCommand();
                        cmdAdd.CommandType = CommandType.Text;

                        cmdAdd.CommandText = "Insert into TagNames  (ConceptNamesDisplay,FileCount, [User],DateAdded,Description) Values ( @NewTag,0,@User,'"
                             + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',@NewDesc)";

                        cmdAdd.Parameters.AddWithValue("@NewTag", sTagName);
                        cmdAdd.Parameters.AddWithValue("@User", Environment.UserName);
                        cmdAdd.Parameters.AddWithValue("@NewDesc", "Automatically generated from metadata");
                        cmdAdd.Connection = Common.NetworkConnection;
                        cmdAdd.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception Ex)
            {

                // Failures are logged under the label "AddAutoLocation Error" and are not
                // rethrown, so the caller carries on.
                Common.LogError("AddAutoLocation Error", Ex);
            }
        }



        /// <summary>
        /// Rebuilds the checked tag list from TagNames after making sure Common.AutoTimeTag exists.
        /// Each listed tag not starting with '_' gets a facet subfolder. The button states then
        /// follow the list, and the tag description file is rewritten in the facet folder.
        /// </summary>
        public void ShowTags()
        {
            // (re) create automatic tags

            AddAutoTag(Common.AutoTimeTag);
            


            String sOrderBy = "";


            // Every order is descending because each row is later inserted at index 0, which
            // reverses it. For example, rows c, b, a are inserted as a, b, c, so the list shows
            // ascending order; unknown combo text falls back to tag name.
            switch (cboTagOrder.Text)
            {
                case "Tag Name":
                    sOrderBy = "ConceptNamesDisplay Desc";
                    break;
                case "Date":
                    sOrderBy = "DateAdded Desc";
                    break;
                case "Description":
                    sOrderBy = "Description Desc";
                    break;
                default:
                    sOrderBy = "ConceptNamesDisplay Desc";
                    break;
            }



            // Rows whose User is 'System' are left out of the list.
            string sSql = "SELECT ConceptNamesDisplay as [User Tags], Description FROM TagNames  Where [User] <> 'System' Order by " + sOrderBy;



            // The dataset and list are emptied before the fill, so calling ShowTags again does not
            // duplicate tags.
            dsTags.Clear();
            chkListTags.Items.Clear();





            if (Common.bNetworkVista)
            {
                daTagsVDB = new VistaDBDataAdapter(sSql, Common.NetworkConnectionVDB);
                daTagsVDB.Fill(dsTags, "TagNames");
            }
            else
            {
                daTags = new SqlDataAdapter(sSql, Common.NetworkConnection);
                daTags.Fill(dsTags, "TagNames");
            }



            string sFacet = Common.GetFacetFolder();

            // When the facet folder is missing, the message depends on whether local and network
            // connections are the same. The list then stays empty and the buttons keep their
            // previous state.
            if (!Directory.Exists(sFacet))
            {
                string sErr = "Facet folder " + sFacet + " not found.";
                if (Common.sEnv == Common.sEnvNetwork) sErr += " Create facet folder via menu item."; else sErr += " Ask Workgroup master user to create facet folder.";

                MessageBox.Show(sErr);
            }
            else
            {

                bool bDirAccessible = true;
                foreach (DataTable dt in dsTags.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string sTag = dr["User Tags"].ToString();
                        if (sTag != Common.AutoLocationTag) bDirAccessible = true;

                        // Tags starting with '_' get no facet subfolder but are still listed.
                        if (sTag[0] != '_')
                        {

                            // A missing tag folder is created. An existing one that fails the read
                            // permission check clears bDirAccessible, which keeps that tag out of
                            // the list.
                            if (!Directory.Exists(sFacet + @"\" + sTag))
                            {
                                Directory.CreateDirectory(sFacet + @"\" + sTag);
                            }
                            else
                            {
                                if (!HasReadPermissionOnDir(sFacet + @"\" + sTag)) bDirAccessible = false;
                            }
                        }



                        if (bDirAccessible) chkListTags.Items.Insert(0, new ListBoxItem(sTag, dr["Description"].ToString()));
                    }


                }


                // Delete-selected and apply are enabled only while at least one tag is checked.
                if (chkListTags.CheckedItems.Count > 0)
                {
                    cmdDelSelected.Enabled = true;
                    cmdApply.Enabled = true;
                }
                else
                {
                    cmdDelSelected.Enabled = false;
                    cmdApply.Enabled = false;
                }




                // Delete-all is enabled only when GetTaggedFilePathsCount finds at least one
                // tagged path.
                if (GetTaggedFilePathsCount() > 0)
                {
                    cmdDeleteAll.Enabled = true;
                    deleteAllToolStripMenuItem.Enabled = true;
                }
                else
                {
                    cmdDeleteAll.Enabled = false;
                    deleteAllToolStripMenuItem.Enabled = false;
                }

                // The tag description file is written only after the list is complete, and only in
                // the branch where the facet folder exists.
                CreateTagNameDescFile(Common.GetFacetFolder());
                this.Refresh();
            }
           
        }


        private void cmdApply_Click(System.Object sender, System.EventArgs e)
        {
            // With no input data, the grid and its label are cleared before the message, so no
            // leftover rows suggest there is something to tag.
            if (InputFiles == null)
            {
                dgTagged.Rows.Clear();
                lblGrid.Text = "";
                MessageBox.Show("No input data loaded.");
            }
            else
            {

                if (chkListTags.CheckedItems.Count == 0)
                {
                    MessageBox.Show("No tags selected to add");
                }
                else
                    ApplySelectedTags();


            }
        }





        /// <summary>
        /// Stops with a message when the facet folder setting is an empty string or no tag is
        /// checked. It may also ask for confirmation, then runs AddTagsMaster followed by
        /// Common.AddExpiryDate on lblStatus.
        /// </summary>
        private void ApplySelectedTags()
        {


            if (Common.GetFacetFolder() == "")
            {
                MessageBox.Show("No facet folder in which to create tag folders and shortcuts set. Click File>Facet Folder.. and  a folder location with Browse button");
                return;
            }


            if (chkListTags.CheckedItems.Count == 0)
            {
                MessageBox.Show(" No tags selected to apply. Select one or more tags to apply");
                return;
            }



            // The confirmation is asked only when the stored chkDontShowAgain setting reads
            // "True". Answering No returns before any tag is added.
            if (Common.GetConfig(Common.sEnv, "chkDontShowAgain", false) == "True")
            {
                if (MessageBox.Show("Do you really want to add selected tags to input files/folders?", "Confirm tag addition", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;

                }

            }



            AddTagsMaster();

            Common.AddExpiryDate(lblStatus);
        }







    }






}
