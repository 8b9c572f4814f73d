using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using VistaDB.Provider;

namespace SetTagsNS
{
    /// <summary>
    /// Declarations of the tag editor form: its controls (built in SetTags.Designer.cs), its
    /// constructor, and the state that its pieces share.
    /// </summary>
    public partial class SetTags : Form
    {
        /// <summary>What the grid shows; its name is shown beside the grid.</summary>
        public enum GridDisplay { Input_Data, Tagged_Items, All_Tagged_Items, All_Tagged_Items_In_Input, Untagged_Items }

        /// <summary>Which mail items to collect: those with the given tags, with any tag, or with none.</summary>
        public enum MailTag { Tag, AnyTag, NoTag }

        /// <summary>The document summary property to read or write.</summary>
        public enum SummaryKeywords { Tags, Keywords, Subject, Title, Comments, Author }

        // Input items (files, folders, mail EntryIDs, URLs) and the items handed to the viewer.
        public static string[] FilesInFolder;
        public static string[] InputFiles;
        public static string[] FilesToShow;
        public static string SelectedTags = "";
        public static bool bOrConjunction;
        public static string sFolderToTag = "";
        public static string sErrFile;
        public static string sErrFolder;
        public static int iFileCount;
        public static int iSkipCount;
        public static bool bStop;
        public static bool bApplyTags;
        // Tested for every file under licence type 8, so it stays true unless the user declines.
        public static bool bNoCloudFolderProceed = true;
        public static bool bAutoTag;
        // The location log that GetLocationFromLatLong appends its failures to.
        public static string sLocData = Global.Common.GetTempPath() + "SetTags LocData.txt";

        // The caption of each tag-list menu item starts with the number of its action.
        private string[] sTagsContext = {
            "1 Show items with selected tags",
            "2 Show all tagged items",
            "3 Show untagged input items",
            "4 Add selected tags to input items",
            "5 Remove selected tags from input items",
            "6 Auto tag input items" };

        private string sOutlookExeLocation = "";
        private string sFolder;
        private bool viewBoxChecked;
        private bool inputDataBoxChecked;
        private bool bFolder;
        private bool bMultiFiles;
        private bool bLocalMissing;
        private bool bNetworkMissing;
        private bool bLoading = true;
        private bool bAppend;
        private bool bReplace;
        private bool bCreate;
        private bool bSearchOptionSet;
        private bool bStopLoad;
        private bool bDataChanged;
        private bool resize_flag = true;
        private int iMaxUsers;
        private int iTotFiles;
        private SearchOption so;
        private GridDisplay gDisplay;
        private FormWindowState previousWindowState;
        private DataSet dsTags = new DataSet();
        private VistaDBDataAdapter daTagsVDB;
        private SqlDataAdapter daTags;
        private DataTable dtAuto;
        private DataTable URLTagsDataTable;
        private DataTable LastURLTagsDataTable;
        private List<string> LastAllLinks;
        private string[] FilesInGrid;
        private string[] dgTaggedFiles;

        private System.ComponentModel.IContainer components;
        private Label lblStatus;
        private Label lblTagProgress;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem fileOpenToolStripMenuItem;
        private ToolStripMenuItem folderOpenToolStripMenuItem;
        private ToolStripMenuItem tagFolderToolStripMenuItem;
        private ToolStripMenuItem tagWebPageToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem exportToolStripMenuItem;
        private ToolStripMenuItem exportInfoToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem facetFolderToolStripMenuItem;
        private ToolStripMenuItem filterToolStripMenuItem;
        private ToolStripMenuItem setImageDatesToolStripMenuItem;
        private ToolStripMenuItem setShortcutDatesToolStripMenuItem;
        private ToolStripMenuItem createFacetsToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem;
        private ToolStripMenuItem deleteAllToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem1;
        private ToolStripMenuItem toolStripEdit;
        private ToolStripMenuItem ErrorsToolStripMenuItem;
        private ToolStripMenuItem viewBoxToolStripMenuItem;
        private ToolStripMenuItem inputDataBoxToolStripMenuItem;
        private ToolStripMenuItem licenseToolStripMenuItem;
        private ToolStripMenuItem autoRuleToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem1;
        private ToolStripMenuItem hintsToolStripMenuItem;
        private ToolStripMenuItem addTagsToolStripMenuItem;
        private ToolStripMenuItem viewTagsToolStripMenuItem;
        private ToolStripMenuItem editAppliedTagsToolStripMenuItem;
        private ToolStripMenuItem manualToolStripMenuItem;
        private ToolStripMenuItem fAQToolStripMenuItem;
        private ToolStripMenuItem supportToolStripMenuItem;
        private ToolStripMenuItem videosToolStripMenuItem;
        private ToolStripMenuItem overviewToolStripMenuItem;
        private ToolStripMenuItem operationToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private OpenFileDialog openFileDialog1;
        private GroupBox gpView;
        private Button cmdShowNoneInfo;
        private Button cmdShowAllInfo;
        private Button cmdShowInputInfo;
        private Button cmdShowTaggedInfo;
        private Button cmdShowInput;
        private Button cmdShowNone;
        private Button cmdShowAll;
        private Button cmdShowTagged;
        private GroupBox gpTagCombine;
        private RadioButton radioAnd;
        private RadioButton radioOr;
        private Timer timer1;
        private GroupBox gpInput;
        private Button cmdLoadInfo;
        private Button cmdStopLoad;
        private TextBox txtSearch;
        private Label lblTagLabel;
        private TextBox txtTags;
        private Label lblFile;
        private GroupBox gpActions;
        private Button cmdStop;
        private Button cmdAddSelectedInfo;
        private Button cmdDeleteSelectedInfo;
        private Button cmdDeleteAllInfo;
        private Button cmdCreateFacetsInfo;
        private Button cmdCreateFacets;
        private Button cmdDeleteAll;
        private Button cmdDelSelected;
        private Button cmdApply;
        private HelpProvider helpProvider1;
        private Timer tmrPictureView;
        private ComboBox cboTagOrder;
        private Label label2;
        private Button cmdClearAll;
        private Button cmdAddEditTags;
        private Button cmdAddEditInfo;
        private GroupBox gpTags;
        private Button cmdAddSelectedInfoMain;
        private Button cmdShowTaggedMain;
        private Label lblShowTagged;
        private Button cmdStop2;
        private Label lblDragTag;
        private ListBoxWithToolTip.ToolTipListBox chkListTags;
        private SplitContainer splitShow;
        private Button cmdRefreshInfo;
        private Label lblShowFile;
        private Label lblGrid;
        private Button cmdRefreshGrid;
        private Button cmdAddSelectedTags;
        private Button cmdDeleteSelectedTags;
        private DataGridView dgTagged;
        private GroupBox groupBox1;
        private TextBox txtShow;
        private Label lblPreviewError;
        private Label lblNoPreview;
        private AxWMPLib.AxWindowsMediaPlayer axShow;
        private PictureBox pbShow;
        private PreviewHandlers.PreviewHandlerHost pvShow;
        private Timer tmrVideo;
        private Timer tmrTagNameDesc;
        private Timer tmrchkList;
        private ContextMenuStrip cmListTags;
        private Timer tmrPreview;
        private Timer tmrTaggedUpdate;
        private Timer tmrLoad;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;

        public SetTags(string[] args)
        {
            InitializeComponent();
            FilesInFolder = args ?? new string[0];
        }
    }
}
