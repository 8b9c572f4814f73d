/*
 * Shows images in a Windows Forms viewer that adds a caption bar and a multi-line sub-caption to
 * JPEG files. It runs either inside the SetTags program or on its own. The constructor picks the
 * mode. Hosted mode takes the host's file list and shows tag controls. Standalone mode hides those
 * controls and then either starts interactively or turns command-line arguments into a file list
 * and caption options, captions every writable file and exits. Static font and colour properties
 * hold text styling shared by all instances. SetPreviousCaptionValues copies stored caption text,
 * proportions, alignment and aspect ratio into the controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        /// <summary>
        /// The image currently on show. The declaration itself sets nothing, so it stays null until
        /// a display routine assigns it.
        /// </summary>
        private Image Image;
        private static VistaDB.Provider.VistaDBDataAdapter daTagsVDB;
        private static System.Data.SqlClient.SqlDataAdapter daTags;
        private int DownX;
        private int DownY;
        private int UpX;
        private int UpY;
        private int LastUpX;
        private int LastUpY;
        private int MouseDownX;
        private int MouseUpX;
        private bool bDown;
        private bool bTimerReset;
        private bool bCaptionEntered;
        private string sProcName;
        private int iPID;
        private string sTagLabel;
        /// <summary>
        /// Static, so one list of captioned items is shared by every PictureView instance rather
        /// than held per window.
        /// </summary>
        public static List<ItemCaptioned> CaptionedItems;
        /// <summary>
        /// Set to true in the constructor before any controls are built, so code can tell that the
        /// form is still loading.
        /// </summary>
        private bool bLoading;
        private bool bLocalMissing;
        private bool bNetworkMissing;
        private bool bAutoApply;
        /// <summary>
        /// Starts empty in the constructor. The command-line batch report indexes it with the key
        /// "Max Users", so that entry must exist by then or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> LicenseDetails;
        private bool bLicenseOK;
        private bool bCopyCaptioned;
        private bool bTitleReturnEntered;
        private int lastSlideValue;
        private bool bLocationSetting;
        private int iShiftDownY;
        /// <summary>
        /// The window state seen at the last size change. OnSizeChanged compares against it so that
        /// it reacts only when the state actually changes.
        /// </summary>
        private FormWindowState mLastState;
        private bool bDoubleClick;
        private int iMaximisedHeight;
        private bool bMoved;
        /// <summary>
        /// Maps each tag display name to its description. SetTagNamesDictionary fills it, and only
        /// in hosted mode.
        /// </summary>
        private Dictionary<string, string> TagNames;
        private bool bSuppressNewTag;
        private string sShowWatermark;
        private int iLogoWidth;
        private double dpiXLoad;
        private double dpiYLoad;
        private int HSpacing;
        private int VSpacing;
        private const string subscriptionKey = "YOUR_SUBSCRIPTION_KEY";
        private const string uriBase = "https://australiaeast.api.cognitive.microsoft.com/vision/v1.0";
        private const int CB_SETITEMHEIGHT = 339;
        private static Color _FontColour;
        private static Color _BackColour;
        private static string _FontName;
        private ToolTip cboTagToolTip;
        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private ToolTip toolTip1;
        private Timer timer1;
        private Timer timer2;
        private Label lblProgress;
        private GroupBox gpBox1;
        private Button cmdSetDate;
        private DateTimePicker dtPickerFile;
        private Button cmdSlideShow;
        private Button cmdEnd;
        private Button cmdClearAll;
        private Button cmdAddToImage;
        private Button cmdHideControls;
        private Label lblTitle;
        private TextBox txtTitle;
        private Button cmdStart;
        private Button cmdBatch;
        private RadioButton rbRemove;
        private RadioButton rbAdd;
        private Button cmdEdit;
        private Label lblZoom;
        private HScrollBar hScrollBar1;
        private Button cmdApply;
        private ComboBox cboTag;
        private Button cmdBack;
        private Button cmdForward;
        private GroupBox gpOneAll;
        private RadioButton rbAll;
        private RadioButton rbCurrent;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openFilesToolStripMenuItem;
        private ToolStripMenuItem openFolderToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem licenseToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem helpmanualToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private OpenFileDialog openFileDialog1;
        private Label lblProgress2;
        private Label lblStatus;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem errorsToolStripMenuItem;
        private ToolStripMenuItem fAQToolStripMenuItem;
        private ToolStripMenuItem supportToolStripMenuItem;
        private Button cmdSetDateInfo;
        private Button cmdTranslator;
        private ToolStripMenuItem helpToolStripMenuItem1;
        private Button cmdSetModified;
        private ToolStripMenuItem metaDataToolStripMenuItem;
        private Timer tmrMultiLine;
        private Button cmdAutoCaption;
        private Label lblAspectRatio;
        private ComboBox cboAspectRatio;
        private TextBox txtMultiLine;
        private ComboBox cboTitleProportion;
        private ComboBox cboCaptionProportion;
        private GroupBox gpAlign;
        private RadioButton rbCentre;
        private RadioButton rbLeft;
        private Label lblHeight;
        private Label lblSlide;
        private HScrollBar hScrollSlide;
        /// <summary>
        /// These timers are public so that code outside the form can start or stop them.
        /// </summary>
        public Timer tmrOptions;
        public Timer tmrAutoCaption;
        private CheckBox chkLocationPresent;
        private Button cmdSize;
        public Timer tmrMaximise;
        private PictureBox imgSplit;
        public Button cmdLargeSmall;
        private ToolStripMenuItem videosToolStripMenuItem;
        private ToolStripMenuItem addMultiLineCaptionsToolStripMenuItem;
        private ToolStripMenuItem captionsOnMultipleFilesToolStripMenuItem;
        private ToolStripMenuItem setTitleAndLocationToolStripMenuItem;
        public Timer tmrSlideShow;
        private ToolTip toolTip2;
        private GroupBox gpTextImage;
        private Button cmdMultiImage;
        private RadioButton rbMultiImage;
        private RadioButton rbMultiText;
        private GroupBox gpBox2;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;
        private PreviewHandlers.PreviewHandlerHost pvHost1;
        private Button cmdImageCaptionInfo;
        public Timer tmrLoad;
        private ToolStripMenuItem pasteToolStripMenuItem;
        public Timer tmrPaste;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem searchToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem reorderToolStripMenuItem;
        private ToolStripMenuItem googlePhotosToolStripMenuItem1;
        private ToolStripMenuItem copyAllToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem1;
        private ToolStripMenuItem infoToolStripMenuItem2;
        private ToolStripMenuItem infoToolStripMenuItem3;
        private Panel panVideoCaption;
        public Timer tmrVideoCaption;
        private ToolStripMenuItem slideshowToolStripMenuItem;
        private ToolStripMenuItem startToolStripMenuItem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem intervalToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem4;
        private ToolStripMenuItem manualToolStripMenuItem1;
        private ToolStripMenuItem showVideoControlsToolStripMenuItem;
        private ToolStripMenuItem beginningToolStripMenuItem;
        private ToolStripMenuItem endToolStripMenuItem;
        public Timer tmrVideo;
        private ToolStripMenuItem checkForUpdateToolStripMenuItem;
        private PictureBox pictureBox1;
        private ToolStripMenuItem skipUncaptionedToolStripMenuItem;
        private Button cmdEmbed;

        /// <summary>
        /// Interop entry point that sets the process DPI awareness level through shcore.dll.
        /// </summary>
        [DllImport("shcore.dll", EntryPoint = "SetProcessDpiAwareness")]
        private static extern int SetProcessDpiAwareness(_Process_DPI_Awareness value);

        /// <summary>
        /// Win32 SendMessage with integer wParam and lParam, for sending raw window messages to
        /// control handles.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// Win32 ShowCaret. The public parameterless ShowCaret method forwards to this overload
        /// with the title text box handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowCaret")]
        private static extern bool ShowCaret(IntPtr hWnd);

        /// <summary>
        /// This property and the ones below wrap static backing fields, so a style set through one
        /// instance is seen by all of them.
        /// </summary>
        public static Color FontColour
        {
            get { return _FontColour; }
            set { _FontColour = value; }
        }

        public static Color BackColour
        {
            get { return _BackColour; }
            set { _BackColour = value; }
        }

        public static string FontName
        {
            get { return _FontName; }
            set { _FontName = value; }
        }

        public static bool FontBold
        {
            get { return _FontBold; }
            set { _FontBold = value; }
        }

        public static bool FontItalic
        {
            get { return _FontItalic; }
            set { _FontItalic = value; }
        }

        public static bool FontUnderline
        {
            get { return _FontUnderline; }
            set { _FontUnderline = value; }
        }

        /// <summary>
        /// Read-only access to the paste timer, so outside code can reach that timer through this
        /// property.
        /// </summary>
        public Timer PictureViewtmrPaste
        {
            get { return tmrPaste; }
        }

        /// <summary>
        /// Function to show the caret in the caption text box.
        /// </summary>
        public void ShowCaret()
        {
            // user32 exists only on Windows; elsewhere the text box draws its own caret.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) ShowCaret(txtTitle.Handle);
        }

        /// <summary>
        /// Event method to start the maximise timer when the window state changes to maximised or normal.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Size events fire on every resize, but the comparison lets only real state
            // transitions through, and the stored state is then updated. A move to Minimized
            // records the new state without starting the timer. Restoring from it is a transition,
            // so the timer starts then.
            if (WindowState != mLastState)
            {
                mLastState = WindowState;
                if (WindowState == FormWindowState.Maximized || WindowState == FormWindowState.Normal)
                {
                    tmrMaximise.Enabled = true;
                }
            }
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Function to list command lines of running Dropbox processes.
        /// </summary>
        public void ProcessCmdLine()
        {
            // WMI query over Win32_Process that selects only processes whose Name is exactly
            // 'Dropbox.exe'.
            string sQuery = "SELECT Name, CommandLine, ProcessId, Caption, ExecutablePath FROM Win32_Process where Name = 'Dropbox.exe'";
            // The management scope names the cimv2 namespace on a named machine, so the query runs
            // against that machine and not necessarily the local one.
            string sScope = "\\\\workstation.example\\root\\cimv2";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(sScope, sQuery);
            // Each matching process prints its Caption and CommandLine to the console. With no
            // matches nothing is written.
            foreach (ManagementObject process in searcher.Get())
            {
                Console.WriteLine("Caption={0} CommandLine={1}", process["Caption"], process["CommandLine"]);
            }
        }

        /// <summary>
        /// Function to start Dropbox if not running, or stop all Dropbox processes.
        /// </summary>
        /// <param name="bFlag"></param>
        public static void EnableDropBox(bool bFlag)
        {
            try
            {
                // True means start the client if needed; false means stop every instance of it.
                if (bFlag)
                {
                    // The process is launched only when it is not already running, so repeated
                    // calls with true do not start duplicates.
                    if (!Common.ProcessRunning("dropbox.exe"))
                    {
                        string sFolder = "C:\\Program Files (x86)\\Dropbox\\Client";
                        string sExe = Path.Combine(sFolder, "dropbox.exe");
                        Process dropbox = new Process();
                        dropbox.StartInfo.FileName = sExe;
                        dropbox.StartInfo.WorkingDirectory = sFolder;
                        // The executable path is fixed, and the process starts with that folder as
                        // its working directory and "/home" as its only argument.
                        dropbox.StartInfo.Arguments = "/home";
                        dropbox.Start();
                    }
                }
                else
                {
                    // GetProcessesByName takes the name without the .exe extension. It returns an
                    // empty array when none are running, and then the loop does nothing.
                    Process[] processes = Process.GetProcessesByName("Dropbox");
                    foreach (Process process in processes)
                    {
                        // Each Kill is wrapped on its own. A process that has already exited or
                        // cannot be killed is skipped, and the others are still tried.
                        try
                        {
                            process.Kill();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the start path, or in listing processes, is logged here rather
                // than thrown to the caller.
                Common.LogError("RunDropBox Error", ex, "", "Error", true, -1, null, null);
            }
        }

        /// <summary>
        /// Function to load tag display names and descriptions.
        /// </summary>
        private void SetTagNamesDictionary()
        {
            // The dictionary is emptied first, so calling this again reloads the names instead of
            // adding to old entries.
            if (TagNames.Count > 0) TagNames.Clear();
            string sError = "";
            // Reads from the network environment database. A null table, for example after a
            // failed query, leaves the dictionary empty.
            DataTable dtTagNames = Common.GetFromDB(Common.sEnvNetwork, "Select ConceptNamesDisplay,Description from TagNames", ref sError);
            if (dtTagNames != null)
            {
                foreach (DataRow row in dtTagNames.Rows)
                {
                    // The first column is the key and the second the value. Dictionary.Add throws
                    // ArgumentException when a display name repeats, and this method does not
                    // catch it.
                    TagNames.Add(row[0].ToString(), row[1].ToString());
                }
            }
        }

        /// <summary>
        /// Reads the form's current horizontal and vertical DPI into the two ref arguments. The
        /// Graphics object is disposed once the values are read.
        /// </summary>
        public void GetDpi(ref double dpiX, ref double dpiY)
        {
            using (Graphics graphics = this.CreateGraphics())
            {
                dpiX = graphics.DpiX;
                dpiY = graphics.DpiY;
            }
        }

        /// <summary>
        /// Fields are set before the try block, so they hold known values even if building the form
        /// throws. Errors inside the try go to ShowUserError, and the form is still constructed.
        /// </summary>
        public PictureView(string[] args = null)
        {
            MouseDownX = 0;
            MouseUpX = 0;
            bDown = false;
            bTimerReset = false;
            bCaptionEntered = false;
            sProcName = "";
            iPID = 0;
            sTagLabel = "";
            bLoading = true;
            bLocalMissing = false;
            bNetworkMissing = false;
            bAutoApply = false;
            LicenseDetails = new Dictionary<string, string>();
            bLicenseOK = false;
            bCopyCaptioned = true;
            bTitleReturnEntered = false;
            lastSlideValue = 0;
            bLocationSetting = false;
            iShiftDownY = 0;
            bDoubleClick = false;
            iMaximisedHeight = 0;
            bMoved = false;
            TagNames = new Dictionary<string, string>();
            bSuppressNewTag = false;
            sShowWatermark = "False";
            iLogoWidth = 0;
            dpiXLoad = 0d;
            dpiYLoad = 0d;
            HSpacing = 0;
            VSpacing = 0;
            cboTagToolTip = new ToolTip();
            components = null;
            // The wait cursor shows during loading. Only the command-line batch path resets it
            // before exiting.
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                iSeq = 0;
                // In hosted mode the file list is taken from SetTags.FilesToShow before the
                // controls are built, so that ShowImage below has files to show.
                if (Common.IsSetTags()) LocalFilesToShow = SetTags.FilesToShow;
                InitializeComponent();
                Common.LogMessageToFile("Running PictureView - After InitializeComponent");
                // Seeds the state OnSizeChanged compares against, so the first size event after
                // construction is not counted as a change.
                mLastState = WindowState;
                // Hosted mode shows metadata and tag controls and hides the standalone menus
                // (File, License, Errors, Help).
                if (Common.IsSetTags())
                {
                    pictureBox1.Enabled = true;
                    SetConfigDefaults();
                    ShowImage(false);
                    ShowTagsAll();
                    cmdTranslator.Left = lblZoom.Left - Convert.ToInt32(cmdTranslator.Width * 1.1);
                    fileToolStripMenuItem.Visible = false;
                    licenseToolStripMenuItem.Visible = false;
                    errorsToolStripMenuItem.Visible = false;
                    helpToolStripMenuItem.Visible = false;
                    metaDataToolStripMenuItem.Visible = true;
                    SetTagNamesDictionary();
                }
                else
                {
                    splitContainer1.AllowDrop = true;
                    // Standalone mode opens, or creates, its own registry subkey under the
                    // software key for its settings.
                    Common.AppNameKey = Common.SoftwareKey.CreateSubKey("CaptionPro");
                    dtPickerFile.Visible = false;
                    cmdSetDate.Visible = false;
                    gpOneAll.Visible = false;
                    gpOneAll.SendToBack();
                    rbAdd.Visible = false;
                    rbRemove.Visible = false;
                    cboTag.Visible = false;
                    cmdApply.Visible = false;
                    cmdSetDateInfo.Visible = false;
                    // With the tag controls hidden, the Add to Image button is right-aligned with
                    // Clear All. Clear All moves up to the hidden Apply button's row, and the
                    // translator button sits just left of Add to Image with a gap of a tenth of
                    // its width.
                    cmdAddToImage.Left = cmdClearAll.Left + cmdClearAll.Width - cmdAddToImage.Width;
                    cmdClearAll.Top = cmdApply.Top;
                    cmdTranslator.Left = cmdAddToImage.Left - Convert.ToInt32(cmdTranslator.Width * 1.1);
                    cmdTranslator.Top = cmdAddToImage.Top;
                    metaDataToolStripMenuItem.Enabled = false;
                    // GetUpperBound(0) is -1 for an empty array. So command-line mode is set only
                    // when at least one argument was passed.
                    if (args != null && args.GetUpperBound(0) != -1) Common.bCommandLine = true;
                    Common.LogMessageToFile("Running PictureView - bCommandLine = " + Common.bCommandLine.ToString());
                    // Interactive start: a SendTo shortcut is set, and a true result from SetDBs
                    // ends construction at once.
                    if (!Common.bCommandLine)
                    {
                        SetSendToShortcut();
                        // This early return skips ShowImage, the time zone setup and SetToolTips.
                        if (SetDBs()) return;
                    }
                    else
                    {
                        // Each bNextIs flag is set by an option switch and consumed by the
                        // argument after it. Each flag is tested before its own switch, so an
                        // option's value is always the argument that follows it.
                        string sMultiLineText = "";
                        Common.CallingArgs = args;
                        // iFileCount is one more than the number of files collected. After two
                        // valid files it is 3, so a value of 1 later means no JPEG was accepted.
                        int iFileCount = 1;
                        bool bNextIsCaption = false;
                        bool bNextIsProportion = false;
                        bool bNextIsIPAddress = false;
                        bool bNextIsOutFile = false;
                        bool bNextIsErrFile = false;
                        bool bNextIsTitle = false;
                        bool bNextIsTitleProportion = false;
                        bool bCentreAlign = false;
                        bool bNextIsAspectRatio = false;
                        bool bNextIsUser = false;

                        // A single folder argument loads the whole folder
                        if (args.GetUpperBound(0) == 0 && Directory.Exists(args[0]))
                        {
                            if (SetDBs()) return;
                            LoadFromFolder(args[0]);
                            SetToolTips();
                            return;
                        }

                        // A single pass handles both file arguments and options. For example,
                        // "a.jpg b.jpg -c Hello" adds two files, sets bNextIsCaption at "-c", and
                        // takes "Hello" as the caption text.
                        for (int iArg = 0; iArg <= args.GetUpperBound(0); iArg++)
                        {
                            string sArg = args[iArg];
                            string sExt = "";
                            try
                            {
                                // GetExtension can throw on malformed path text. Such an argument
                                // then counts as having no extension, and so it is not treated as
                                // a JPEG.
                                sExt = Path.GetExtension(sArg).ToLower();
                            }
                            catch
                            {
                            }
                            // The extension test is case-insensitive because of ToLower above, so
                            // ".JPG" also passes.
                            bool bIsJpeg = sExt == ".jpg" || sExt == ".jpeg";

                            // Every argument but the last must name an existing file before it is
                            // added. The last one is checked only for its extension and JPEG
                            // header, and a non-JPEG last argument is reported only if it has a
                            // .jpg or .jpeg extension.
                            if (iArg < args.GetUpperBound(0))
                            {
                                // A folder is allowed only as the sole argument, which the
                                // single-argument branch above handles. Among several arguments it
                                // triggers an error and ends the SetTags process.
                                if (Directory.Exists(sArg))
                                {
                                    Common.ShowUserError("Multiple parameters cannot include a folder - closing Caption Pro.", "");
                                    Common.KillProc("SetTags");
                                }
                                // A file must pass three checks to be added: it exists, it has a
                                // JPEG extension, and it has a JPEG header. The array grows by one
                                // slot for each accepted file.
                                if (File.Exists(sArg) && bIsJpeg && Common.HasJpegHeader(sArg))
                                {
                                    Array.Resize<string>(ref LocalFilesToShow, iFileCount);
                                    LocalFilesToShow[iFileCount - 1] = sArg;
                                    iFileCount++;
                                }
                            }
                            else if (bIsJpeg)
                            {
                                // For the last argument a JPEG extension without a valid header
                                // gives a user error and the file is not added.
                                if (Common.HasJpegHeader(sArg))
                                {
                                    Array.Resize<string>(ref LocalFilesToShow, iFileCount);
                                    LocalFilesToShow[iFileCount - 1] = sArg;
                                    iFileCount++;
                                }
                                else Common.ShowUserError("File " + sArg + " is not a JPEG format file", "");
                            }

                            // Option switches are matched in lower case, so "-C" and "-c" act the
                            // same.
                            string sOption = sArg.ToLower();

                            // The caption is split on the literal four characters backslash, r,
                            // backslash, n typed on the command line. With more than one piece,
                            // each piece gets a real newline, including a trailing one; otherwise
                            // the argument is used unchanged.
                            if (bNextIsCaption)
                            {
                                bAutoApply = true;
                                string[] sLines = sArg.Split(new string[] { "\\r\\n" }, StringSplitOptions.None);
                                if (sLines.GetUpperBound(0) > 0)
                                {
                                    string sJoined = "";
                                    foreach (string sLine in sLines)
                                    {
                                        sJoined = sJoined + sLine + Environment.NewLine;
                                    }
                                    sMultiLineText = sJoined;
                                }
                                else sMultiLineText = sArg;
                                bNextIsCaption = false;
                            }
                            // A title or caption value turns on bAutoApply, which later makes the
                            // constructor caption every file and exit.
                            if (bNextIsTitle)
                            {
                                bAutoApply = true;
                                Common.sTitle = sArg;
                                bNextIsTitle = false;
                            }
                            // The flag is tested before the switch here, so a "-t" given as a
                            // title value is taken as the title and also sets the flag for the
                            // next argument.
                            if (sOption == "-t") bNextIsTitle = true;
                            if (bNextIsAspectRatio)
                            {
                                // Each numeric option goes through ValidateFloat with a range
                                // first: aspect ratio 0.5 to 2, title proportion 5 to 50, caption
                                // proportion 5 to 100. An invalid value ends construction at once.
                                if (!Common.ValidateFloat("Aspect Ratio", sArg, 0.5, 2d, "")) return;
                                Common.dAspectRatio = Common.ToDouble(sArg);
                                bNextIsAspectRatio = false;
                            }
                            if (sOption == "-as") bNextIsAspectRatio = true;
                            if (sOption == "-mc") bCentreAlign = true;
                            if (bNextIsTitleProportion)
                            {
                                if (!Common.ValidateFloat("Proportion", sArg, 5d, 50d, "")) return;
                                Common.dTitleProportion = Common.ToDouble(sArg);
                                bNextIsTitleProportion = false;
                            }
                            if (sOption == "-tp") bNextIsTitleProportion = true;
                            if (sOption == "-c") bNextIsCaption = true;
                            if (bNextIsUser)
                            {
                                sWebUser = sArg;
                                bNextIsUser = false;
                            }
                            if (sOption == "-u") bNextIsUser = true;
                            if (bNextIsIPAddress)
                            {
                                sIPAddress = sArg;
                                bNextIsIPAddress = false;
                            }
                            if (sOption == "-ip") bNextIsIPAddress = true;
                            if (bNextIsOutFile)
                            {
                                Common.sOutFile = sArg;
                                bNextIsOutFile = false;
                            }
                            if (sOption == "-out") bNextIsOutFile = true;
                            if (bNextIsErrFile)
                            {
                                Common.sErrFile = sArg;
                                bNextIsErrFile = false;
                            }
                            if (sOption == "-err") bNextIsErrFile = true;
                            if (bNextIsProportion)
                            {
                                if (!Common.ValidateFloat("Proportion", sArg, 5d, 100d, "")) return;
                                Common.dMultiLineProportion = Common.ToDouble(sArg);
                                bNextIsProportion = false;
                            }
                            if (sOption == "-p") bNextIsProportion = true;
                        }

                        // Centre alignment applies only when "-mc" appeared somewhere; otherwise
                        // the sub-caption is left-aligned.
                        Common.bMultiLineAlignLeft = !bCentreAlign;
                        // Databases are opened only after the arguments are parsed, so the parsed
                        // proportions can then be written to the network configuration.
                        if (SetDBs()) return;
                        Common.LogMessageToFile("SetDBs called");
                        // The parsed proportions are saved to the config store, where
                        // SetPreviousCaptionValues reads the stored values as its fallback.
                        Common.SetConfig(Common.sEnvNetwork, "cboCaptionProportion", Common.dMultiLineProportion.ToString(), true);
                        Common.SetConfig(Common.sEnvNetwork, "cboTitleProportion", Common.dTitleProportion.ToString(), true);
                        // Reports an error when no JPEG was accepted. If files were found but
                        // neither -c nor -t was given, the code falls through to show the first
                        // image interactively.
                        if (iFileCount == 1)
                        {
                            Common.ShowUserError("No JPEG files included in selected files. Select JPEG files using File or Folder menu items.", "");
                        }
                        else if (bAutoApply)
                        {
                            // iSeq, the index of the current image, is reused as the loop counter.
                            // Files reported read-only are skipped silently, and every other file
                            // gets the same caption and title.
                            for (iSeq = 0; iSeq <= LocalFilesToShow.GetUpperBound(0); iSeq++)
                            {
                                if (!Common.IsFileReadOnly(LocalFilesToShow[iSeq]))
                                    AddCaptionBelow(LocalFilesToShow[iSeq], sMultiLineText, Common.sTitle, false, true);
                            }
                            // The summary appends the caption count for the web user and the "Max
                            // Users" limit to the status text. When the limit is exactly "1000000"
                            // only a full stop is appended.
                            if (Common.CallingArgsPresent())
                            {
                                string sCount = " " + Common.GetCaptionCount(Common.sEnv, sWebUser).ToString() + " of License limit  of " +
                                    LicenseDetails["Max Users"] + " captions applied. ";
                                string sMessage;
                                if (LicenseDetails["Max Users"] != "1000000") sMessage = lblStatus.Text + sCount;
                                else sMessage = lblStatus.Text + ".";
                                Common.ShowUserMessage(sMessage, "");
                            }
                            Cursor.Current = Cursors.Default;
                            // Batch mode ends the whole process with code 0 after captioning, so
                            // the form is never shown.
                            Environment.Exit(0);
                        }
                    }
                    // Reached in both the interactive path and the command-line path without
                    // auto-apply.
                    ShowImage(false);
                }
                // The local time zone name and current UTC offset are stored only when no TimeZone
                // value exists yet, so a later run keeps the first values saved.
                if (Common.GetConfig(Common.sEnv, "TimeZone", false) == "")
                {
                    Common.SetConfig(Common.sEnv, "TimeZone", TimeZoneInfo.Local.DisplayName, false);
                    Common.SetConfig(Common.sEnv, "TimeZoneUTCOffset", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString(), false);
                }
                // Every path that does not return early ends here. The single-folder path calls
                // SetToolTips itself before returning, so tooltips are set once whichever path
                // runs.
                SetToolTips();
            }
            catch (Exception ex)
            {
                Common.ShowUserError(ex.Message, "");
            }
        }

        /// <summary>
        /// Function to set tool tips for form controls.
        /// </summary>
        private void SetToolTips()
        {
            // A fresh ToolTip component is created on each call, separate from the tooltip fields
            // the form holds.
            ToolTip tips = new ToolTip();
            tips.SetToolTip(cmdAutoCaption, "Click to generate caption from analysis of image.");
            tips.SetToolTip(cboAspectRatio, "Select aspect ratio for captioned image. (Not Set = no change image width or height). Auto-orient options most suitable for printing");
            tips.SetToolTip(cmdEdit, "All instances of editing program must be closed before control can be regained.");
            tips.SetToolTip(cmdForward, "Show next image (right keypad arrow).");
            tips.SetToolTip(cmdBack, "Show previous image (left keypad arrow).");
            tips.SetToolTip(cmdStart, "Show first image.");
            tips.SetToolTip(cmdEnd, "Show last image.");
            tips.SetToolTip(cmdBatch, "Batch process all caption or alter all subsequent images. Click Esc to stop.");
            tips.SetToolTip(cmdSlideShow, "Play slideshow of all subsequent images.");
            tips.SetToolTip(hScrollBar1, "Move slider to zoom image or keypad up arrow to zoom in, down arrow to zoom out.");
            tips.SetToolTip(txtTitle, "Continuous caption - click Apply to Image button or enter or right-arrow or left arrow to update (empty to clear)");
            tips.SetToolTip(txtMultiLine, "Multi-line Sub Caption - click Add to Image or right-arrow or left arrow to update (empty to clear), ");
            tips.SetToolTip(cmdAddToImage, "Add caption text to caption bar on image and save caption. Click right or left arrow key to apply and move to next image.");
            tips.SetToolTip(cmdSetModified, "Set Modified date for file (and  shortcut for SetTags)");
            tips.SetToolTip(cmdTranslator, "Show Google Translate web page.");
            tips.SetToolTip(cmdHideControls, "Show or Hide controls below caption text box.");
            tips.SetToolTip(cmdClearAll, "Remove caption and multi-line sub- caption from image.");
            tips.SetToolTip(cboTitleProportion, "Caption proportion of original image height (%)");
            tips.SetToolTip(cboCaptionProportion, "Multi-Line sub-caption  max proportion of original image height (%)");
            tips.SetToolTip(gpAlign, "Set Left or Centred alignment for multi-line sub-caption");
            tips.SetToolTip(rbLeft, "Set Left alignment for multi-line sub-caption");
            tips.SetToolTip(rbCentre, "Set Centred alignment for multi-line sub-caption");
            tips.SetToolTip(chkLocationPresent, "Checked if GPS Location data present in file (read-only)");
            tips.SetToolTip(cmdLargeSmall, "Toggle control area between large (+) and small (-)");
            tips.SetToolTip(imgSplit, "Change height of Caption Pro Window");
            tips.SetToolTip(cmdMultiImage, "Select a file from which to select a region to use as a sub-caption");
            tips.SetToolTip(rbMultiImage, "Select to use region of image obtained via Select caption as sub-caption");
            tips.SetToolTip(rbMultiText, "Select to use text in Multi-Line Sub-caption box");
            // Each call adds another PlayStateChange handler. The constructor calls this method
            // once per path, so one handler is attached.
            axWindowsMediaPlayer1.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(axWindowsMediaPlayer1_PlayStateChange);
            Common.SetDPIScale();
            lblProgress2.Text = "";
        }

        /// <summary>
        /// Function to restore caption, sub-caption, proportion, alignment and aspect ratio values.
        /// </summary>
        /// <param name="sTitle"></param>
        /// <param name="sMultiLine"></param>
        private void SetPreviousCaptionValues(string sTitle, string sMultiLine)
        {
            // When persist-and-apply is on and timer1 is running, the method returns at once and
            // every control keeps its current value.
            bool bPersistAndApply = Common.GetConfig(Common.sEnv, "rbPersistAndApply", false) == "True";
            // The loaded values are recorded before any persistence rule runs, so they always
            // reflect what was read for this image.
            if (bPersistAndApply && timer1.Enabled) return;
            Common.sMultiLineLoaded = sMultiLine;
            Common.sTitleLoaded = sTitle;
            // The working sub-caption is replaced only when persist-and-apply is off and either
            // the new text is non-empty or persistent captions are off. So with persistence on, an
            // empty loaded sub-caption keeps the previous one.
            if ((sMultiLine != "" || Common.GetConfig(Common.sEnv, "chkPersistCaptions", false) != "True") &&
                Common.GetConfig(Common.sEnv, "rbPersistAndApply", false) != "True")
                Common.sMultiLineCaption = sMultiLine;
            // Both boxes first show the trimmed loaded text. The title box may be overwritten just
            // below.
            txtMultiLine.Text = Common.sMultiLineLoaded.Trim();
            txtTitle.Text = Common.sTitleLoaded.Trim();
            // The same persistence rule for the title: an empty loaded title leaves the working
            // title alone when persistent captions are on. Otherwise the untrimmed title replaces
            // the trimmed text just shown.
            if (sTitle != "" || Common.GetConfig(Common.sEnv, "chkPersistCaptions", false) != "True")
            {
                Common.sTitle = sTitle;
                txtTitle.Text = Common.sTitle;
            }
            // Zero means no proportion was set; the box and the working value take the stored
            // value, or 15 when none.
            if (Common.dMultiLineProportion == 0d)
            {
                string sCaptionProportion = Common.GetConfig(Common.sEnv, "cboCaptionProportion", false);
                if (sCaptionProportion == "") sCaptionProportion = "15";
                cboCaptionProportion.Text = sCaptionProportion;
                Common.dMultiLineProportion = Common.ToDouble(sCaptionProportion);
            }
            else cboCaptionProportion.Text = Common.dMultiLineProportion.ToString();
            // The same rule as above with a default of 10 for the title proportion.
            if (Common.dTitleProportion == 0d)
            {
                string sTitleProportion = Common.GetConfig(Common.sEnv, "cboTitleProportion", false);
                if (sTitleProportion == "") sTitleProportion = "10";
                cboTitleProportion.Text = sTitleProportion;
                Common.dTitleProportion = Common.ToDouble(sTitleProportion);
            }
            else cboTitleProportion.Text = Common.dTitleProportion.ToString();
            // The radio buttons and the text box alignment follow the shared alignment flag
            // together, so the box previews the chosen layout.
            if (!Common.bMultiLineAlignLeft)
            {
                rbCentre.Checked = true;
                txtMultiLine.TextAlign = HorizontalAlignment.Center;
            }
            else
            {
                rbLeft.Checked = true;
                txtMultiLine.TextAlign = HorizontalAlignment.Left;
            }
            // The aspect ratio box shows the stored value as is. An empty stored value leaves the
            // box text empty.
            cboAspectRatio.Text = Common.GetConfig(Common.sEnv, "cboAspectRatio", false);
        }
    }
}
