#region Using directives

using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Path = System.IO.Path;

#endregion

namespace SetTagsNS
{
    public partial class PictureView : System.Windows.Forms.Form
    {
        /// <summary>
        /// Order matters: layout is suspended before configuring and resumed only after all
        /// children are added.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PictureView));
            splitContainer1 = new SplitContainer();
            gpBox2 = new GroupBox();
            axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            pictureBox1 = new PictureBox();
            panVideoCaption = new Panel();
            pvHost1 = new PreviewHandlers.PreviewHandlerHost();
            cmdSize = new Button();
            menuStrip1 = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            openFilesToolStripMenuItem = new ToolStripMenuItem();
            infoToolStripMenuItem = new ToolStripMenuItem();
            openFolderToolStripMenuItem = new ToolStripMenuItem();
            infoToolStripMenuItem1 = new ToolStripMenuItem();
            pasteToolStripMenuItem = new ToolStripMenuItem();
            infoToolStripMenuItem2 = new ToolStripMenuItem();
            optionsToolStripMenuItem = new ToolStripMenuItem();
            exitToolStripMenuItem = new ToolStripMenuItem();
            editToolStripMenuItem = new ToolStripMenuItem();
            searchToolStripMenuItem = new ToolStripMenuItem();
            reorderToolStripMenuItem = new ToolStripMenuItem();
            infoToolStripMenuItem3 = new ToolStripMenuItem();
            copyToolStripMenuItem = new ToolStripMenuItem();
            copyAllToolStripMenuItem = new ToolStripMenuItem();
            googlePhotosToolStripMenuItem1 = new ToolStripMenuItem();
            licenseToolStripMenuItem = new ToolStripMenuItem();
            errorsToolStripMenuItem = new ToolStripMenuItem();
            slideshowToolStripMenuItem = new ToolStripMenuItem();
            manualToolStripMenuItem1 = new ToolStripMenuItem();
            startToolStripMenuItem = new ToolStripMenuItem();
            infoToolStripMenuItem4 = new ToolStripMenuItem();
            stopToolStripMenuItem = new ToolStripMenuItem();
            beginningToolStripMenuItem = new ToolStripMenuItem();
            endToolStripMenuItem = new ToolStripMenuItem();
            skipUncaptionedToolStripMenuItem = new ToolStripMenuItem();
            intervalToolStripMenuItem = new ToolStripMenuItem();
            showVideoControlsToolStripMenuItem = new ToolStripMenuItem();
            metaDataToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem = new ToolStripMenuItem();
            helpmanualToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem1 = new ToolStripMenuItem();
            fAQToolStripMenuItem = new ToolStripMenuItem();
            supportToolStripMenuItem = new ToolStripMenuItem();
            videosToolStripMenuItem = new ToolStripMenuItem();
            addMultiLineCaptionsToolStripMenuItem = new ToolStripMenuItem();
            captionsOnMultipleFilesToolStripMenuItem = new ToolStripMenuItem();
            setTitleAndLocationToolStripMenuItem = new ToolStripMenuItem();
            checkForUpdateToolStripMenuItem = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            gpBox1 = new GroupBox();
            cmdEmbed = new Button();
            gpTextImage = new GroupBox();
            cmdImageCaptionInfo = new Button();
            cmdMultiImage = new Button();
            rbMultiImage = new RadioButton();
            rbMultiText = new RadioButton();
            imgSplit = new PictureBox();
            cmdLargeSmall = new Button();
            chkLocationPresent = new CheckBox();
            lblSlide = new Label();
            hScrollSlide = new HScrollBar();
            lblHeight = new Label();
            hScrollBar1 = new HScrollBar();
            gpAlign = new GroupBox();
            rbCentre = new RadioButton();
            rbLeft = new RadioButton();
            cboCaptionProportion = new ComboBox();
            cboTitleProportion = new ComboBox();
            txtMultiLine = new TextBox();
            lblAspectRatio = new Label();
            cboAspectRatio = new ComboBox();
            cmdAutoCaption = new Button();
            cmdSetModified = new Button();
            cmdTranslator = new Button();
            cmdSetDateInfo = new Button();
            lblProgress2 = new Label();
            cmdSetDate = new Button();
            dtPickerFile = new DateTimePicker();
            cmdSlideShow = new Button();
            cmdEnd = new Button();
            cmdClearAll = new Button();
            cmdAddToImage = new Button();
            cmdHideControls = new Button();
            lblTitle = new Label();
            txtTitle = new TextBox();
            cmdStart = new Button();
            cmdBatch = new Button();
            rbRemove = new RadioButton();
            rbAdd = new RadioButton();
            cmdEdit = new Button();
            lblZoom = new Label();
            cmdApply = new Button();
            cboTag = new ComboBox();
            cmdBack = new Button();
            cmdForward = new Button();
            gpOneAll = new GroupBox();
            rbAll = new RadioButton();
            rbCurrent = new RadioButton();
            lblStatus = new Label();
            lblProgress = new Label();
            toolTip1 = new ToolTip(components);
            timer1 = new Timer(components);
            timer2 = new Timer(components);
            openFileDialog1 = new OpenFileDialog();
            tmrOptions = new Timer(components);
            tmrMultiLine = new Timer(components);
            tmrAutoCaption = new Timer(components);
            tmrMaximise = new Timer(components);
            tmrSlideShow = new Timer(components);
            toolTip2 = new ToolTip(components);
            tmrLoad = new Timer(components);
            tmrPaste = new Timer(components);
            tmrVideoCaption = new Timer(components);
            tmrVideo = new Timer(components);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            gpBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)axWindowsMediaPlayer1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            menuStrip1.SuspendLayout();
            gpBox1.SuspendLayout();
            gpTextImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)imgSplit).BeginInit();
            gpAlign.SuspendLayout();
            gpOneAll.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new System.Drawing.Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(gpBox2);
            splitContainer1.Panel1.Controls.Add(cmdSize);
            splitContainer1.Panel1.Controls.Add(menuStrip1);
            splitContainer1.Panel1.Paint += splitContainer1_Panel1_Paint;
            splitContainer1.Panel1.Resize += splitContainer1_Panel1_Resize;
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.BackgroundImageLayout = ImageLayout.Stretch;
            splitContainer1.Panel2.Controls.Add(gpBox1);
            splitContainer1.Panel2.Controls.Add(lblProgress);
            splitContainer1.Panel2.Paint += splitContainer1_Panel2_Paint;
            splitContainer1.Panel2.PreviewKeyDown += splitContainer1_Panel2_PreviewKeyDown;
            splitContainer1.Panel2.Resize += splitContainer1_Panel2_Resize;
            splitContainer1.Panel2MinSize = 0;
            splitContainer1.Size = new System.Drawing.Size(1126, 738);
            splitContainer1.SplitterDistance = 470;
            splitContainer1.TabIndex = 0;
            splitContainer1.DragDrop += splitContainer1_DragDrop;
            splitContainer1.DragEnter += splitContainer1_DragEnter;
            splitContainer1.KeyDown += splitContainer1_KeyDown;
            splitContainer1.MouseDown += splitContainer1_MouseDown;
            splitContainer1.MouseMove += splitContainer1_MouseMove;
            // 
            // gpBox2
            // 
            gpBox2.Controls.Add(axWindowsMediaPlayer1);
            gpBox2.Controls.Add(pictureBox1);
            gpBox2.Controls.Add(panVideoCaption);
            gpBox2.Controls.Add(pvHost1);
            gpBox2.Location = new System.Drawing.Point(11, 34);
            gpBox2.Name = "gpBox2";
            gpBox2.Size = new System.Drawing.Size(641, 370);
            gpBox2.TabIndex = 90;
            gpBox2.TabStop = false;
            // 
            // axWindowsMediaPlayer1
            // 
            axWindowsMediaPlayer1.Enabled = true;
            ((System.Windows.Forms.Control)axWindowsMediaPlayer1).Location = new System.Drawing.Point(6, 7);
            ((System.Windows.Forms.Control)axWindowsMediaPlayer1).Name = "axWindowsMediaPlayer1";
            axWindowsMediaPlayer1.OcxState = (System.Windows.Forms.AxHost.State)(resources.GetObject("axWindowsMediaPlayer1.OcxState"));
            ((System.Windows.Forms.Control)axWindowsMediaPlayer1).Size = new System.Drawing.Size(422, 244);
            ((System.Windows.Forms.Control)axWindowsMediaPlayer1).TabIndex = 91;
            ((System.Windows.Forms.Control)axWindowsMediaPlayer1).Visible = false;
            axWindowsMediaPlayer1.MouseDownEvent += axWindowsMediaPlayer1_MouseDownEvent;
            axWindowsMediaPlayer1.MouseUpEvent += axWindowsMediaPlayer1_MouseUpEvent;
            ((System.Windows.Forms.Control)axWindowsMediaPlayer1).Enter += axWindowsMediaPlayer1_Enter;
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new System.Drawing.Point(6, 7);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(468, 286);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 96;
            pictureBox1.TabStop = false;
            pictureBox1.MouseDown += pictureBox1_MouseDown;
            pictureBox1.MouseUp += pictureBox1_MouseUp;
            // 
            // panVideoCaption
            // 
            panVideoCaption.BackColor = System.Drawing.Color.White;
            panVideoCaption.Location = new System.Drawing.Point(6, 333);
            panVideoCaption.Name = "panVideoCaption";
            panVideoCaption.Size = new System.Drawing.Size(516, 24);
            panVideoCaption.TabIndex = 94;
            panVideoCaption.Paint += panVideoCaption_Paint;
            // 
            // pvHost1
            // 
            pvHost1.Location = new System.Drawing.Point(-5, 7);
            pvHost1.Name = "pvHost1";
            pvHost1.Size = new System.Drawing.Size(520, 312);
            pvHost1.TabIndex = 92;
            pvHost1.Text = "No Image Loaded";
            pvHost1.Visible = false;
            // 
            // cmdSize
            // 
            cmdSize.Location = new System.Drawing.Point(634, 425);
            cmdSize.Name = "cmdSize";
            cmdSize.Size = new System.Drawing.Size(170, 36);
            cmdSize.TabIndex = 88;
            cmdSize.Text = "Width 170 Ht 36 px";
            cmdSize.UseVisualStyleBackColor = true;
            cmdSize.Visible = false;
            // 
            // menuStrip1
            // 
            menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, editToolStripMenuItem, licenseToolStripMenuItem, errorsToolStripMenuItem, slideshowToolStripMenuItem, metaDataToolStripMenuItem, helpToolStripMenuItem });
            menuStrip1.Location = new System.Drawing.Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new System.Drawing.Size(1126, 28);
            menuStrip1.TabIndex = 2;
            menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { openFilesToolStripMenuItem, openFolderToolStripMenuItem, pasteToolStripMenuItem, optionsToolStripMenuItem, exitToolStripMenuItem });
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new System.Drawing.Size(46, 24);
            fileToolStripMenuItem.Text = "File";
            // 
            // openFilesToolStripMenuItem
            // 
            openFilesToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { infoToolStripMenuItem });
            openFilesToolStripMenuItem.Name = "openFilesToolStripMenuItem";
            openFilesToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            openFilesToolStripMenuItem.Text = "File(s)..";
            openFilesToolStripMenuItem.Click += openFilesToolStripMenuItem_Click;
            // 
            // infoToolStripMenuItem
            // 
            infoToolStripMenuItem.Image = Properties.Resources.InfoBig;
            infoToolStripMenuItem.Name = "infoToolStripMenuItem";
            infoToolStripMenuItem.Size = new System.Drawing.Size(118, 26);
            infoToolStripMenuItem.Text = "Info";
            infoToolStripMenuItem.Click += infoToolStripMenuItem_Click;
            // 
            // openFolderToolStripMenuItem
            // 
            openFolderToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { infoToolStripMenuItem1 });
            openFolderToolStripMenuItem.Name = "openFolderToolStripMenuItem";
            openFolderToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            openFolderToolStripMenuItem.Text = "File(s) in Folder..";
            openFolderToolStripMenuItem.Click += openFolderToolStripMenuItem_Click;
            // 
            // infoToolStripMenuItem1
            // 
            infoToolStripMenuItem1.Image = Properties.Resources.InfoBig;
            infoToolStripMenuItem1.Name = "infoToolStripMenuItem1";
            infoToolStripMenuItem1.Size = new System.Drawing.Size(118, 26);
            infoToolStripMenuItem1.Text = "Info";
            infoToolStripMenuItem1.Click += infoToolStripMenuItem1_Click;
            // 
            // pasteToolStripMenuItem
            // 
            pasteToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { infoToolStripMenuItem2 });
            pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            pasteToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            pasteToolStripMenuItem.Text = "Paste/Drop..";
            pasteToolStripMenuItem.Click += pasteToolStripMenuItem_Click;
            // 
            // infoToolStripMenuItem2
            // 
            infoToolStripMenuItem2.Image = Properties.Resources.InfoBig;
            infoToolStripMenuItem2.Name = "infoToolStripMenuItem2";
            infoToolStripMenuItem2.Size = new System.Drawing.Size(118, 26);
            infoToolStripMenuItem2.Text = "Info";
            infoToolStripMenuItem2.Click += infoToolStripMenuItem2_Click;
            // 
            // optionsToolStripMenuItem
            // 
            optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            optionsToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            optionsToolStripMenuItem.Text = "Options..";
            optionsToolStripMenuItem.Click += optionsToolStripMenuItem_Click;
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new System.Drawing.Size(199, 26);
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
            // 
            // editToolStripMenuItem
            // 
            editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { searchToolStripMenuItem, reorderToolStripMenuItem, copyToolStripMenuItem, copyAllToolStripMenuItem, googlePhotosToolStripMenuItem1 });
            editToolStripMenuItem.Name = "editToolStripMenuItem";
            editToolStripMenuItem.Size = new System.Drawing.Size(49, 24);
            editToolStripMenuItem.Text = "Edit";
            // 
            // searchToolStripMenuItem
            // 
            searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            searchToolStripMenuItem.Size = new System.Drawing.Size(210, 26);
            searchToolStripMenuItem.Text = "Search";
            searchToolStripMenuItem.Click += searchToolStripMenuItem_Click;
            // 
            // reorderToolStripMenuItem
            // 
            reorderToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { infoToolStripMenuItem3 });
            reorderToolStripMenuItem.Name = "reorderToolStripMenuItem";
            reorderToolStripMenuItem.Size = new System.Drawing.Size(210, 26);
            reorderToolStripMenuItem.Text = "Reorder/Append..";
            reorderToolStripMenuItem.Click += reorderToolStripMenuItem_Click;
            // 
            // infoToolStripMenuItem3
            // 
            infoToolStripMenuItem3.Image = Properties.Resources.InfoBig;
            infoToolStripMenuItem3.Name = "infoToolStripMenuItem3";
            infoToolStripMenuItem3.Size = new System.Drawing.Size(118, 26);
            infoToolStripMenuItem3.Text = "Info";
            infoToolStripMenuItem3.Click += infoToolStripMenuItem3_Click;
            // 
            // copyToolStripMenuItem
            // 
            copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            copyToolStripMenuItem.Size = new System.Drawing.Size(210, 26);
            copyToolStripMenuItem.Text = "Copy Captioned...";
            copyToolStripMenuItem.Click += copyCaptionedToolStripMenuItem_Click;
            // 
            // copyAllToolStripMenuItem
            // 
            copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            copyAllToolStripMenuItem.Size = new System.Drawing.Size(210, 26);
            copyAllToolStripMenuItem.Text = "Copy All..";
            copyAllToolStripMenuItem.Click += copyAllToolStripMenuItem_Click;
            // 
            // googlePhotosToolStripMenuItem1
            // 
            googlePhotosToolStripMenuItem1.Name = "googlePhotosToolStripMenuItem1";
            googlePhotosToolStripMenuItem1.Size = new System.Drawing.Size(210, 26);
            googlePhotosToolStripMenuItem1.Text = "Google Photos";
            googlePhotosToolStripMenuItem1.Click += googlePhotosToolStripMenuItem_Click;
            // 
            // licenseToolStripMenuItem
            // 
            licenseToolStripMenuItem.Name = "licenseToolStripMenuItem";
            licenseToolStripMenuItem.Size = new System.Drawing.Size(71, 24);
            licenseToolStripMenuItem.Text = "License";
            licenseToolStripMenuItem.Click += licenseToolStripMenuItem_Click;
            // 
            // errorsToolStripMenuItem
            // 
            errorsToolStripMenuItem.Name = "errorsToolStripMenuItem";
            errorsToolStripMenuItem.Size = new System.Drawing.Size(61, 24);
            errorsToolStripMenuItem.Text = "Errors";
            errorsToolStripMenuItem.Click += errorsToolStripMenuItem_Click;
            // 
            // slideshowToolStripMenuItem
            // 
            slideshowToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { manualToolStripMenuItem1, startToolStripMenuItem, stopToolStripMenuItem, beginningToolStripMenuItem, endToolStripMenuItem, skipUncaptionedToolStripMenuItem, intervalToolStripMenuItem, showVideoControlsToolStripMenuItem });
            slideshowToolStripMenuItem.Enabled = false;
            slideshowToolStripMenuItem.Name = "slideshowToolStripMenuItem";
            slideshowToolStripMenuItem.Size = new System.Drawing.Size(90, 24);
            slideshowToolStripMenuItem.Text = "Slideshow";
            slideshowToolStripMenuItem.Click += slideshowToolStripMenuItem_Click;
            // 
            // manualToolStripMenuItem1
            // 
            manualToolStripMenuItem1.CheckOnClick = true;
            manualToolStripMenuItem1.Name = "manualToolStripMenuItem1";
            manualToolStripMenuItem1.Size = new System.Drawing.Size(230, 26);
            manualToolStripMenuItem1.Text = "Manual";
            manualToolStripMenuItem1.Click += manualToolStripMenuItem1_Click;
            // 
            // startToolStripMenuItem
            // 
            startToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { infoToolStripMenuItem4 });
            startToolStripMenuItem.Image = Properties.Resources.Play;
            startToolStripMenuItem.Name = "startToolStripMenuItem";
            startToolStripMenuItem.Size = new System.Drawing.Size(230, 26);
            startToolStripMenuItem.Text = "Play";
            startToolStripMenuItem.Click += startToolStripMenuItem_Click;
            // 
            // infoToolStripMenuItem4
            // 
            infoToolStripMenuItem4.Image = Properties.Resources.InfoBig;
            infoToolStripMenuItem4.Name = "infoToolStripMenuItem4";
            infoToolStripMenuItem4.Size = new System.Drawing.Size(118, 26);
            infoToolStripMenuItem4.Text = "Info";
            infoToolStripMenuItem4.Click += infoToolStripMenuItem4_Click;
            // 
            // stopToolStripMenuItem
            // 
            stopToolStripMenuItem.Enabled = false;
            stopToolStripMenuItem.Image = Properties.Resources.Stop;
            stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            stopToolStripMenuItem.Size = new System.Drawing.Size(230, 26);
            stopToolStripMenuItem.Text = "Stop";
            stopToolStripMenuItem.Click += stopToolStripMenuItem_Click;
            // 
            // beginningToolStripMenuItem
            // 
            beginningToolStripMenuItem.Image = Properties.Resources.Start1;
            beginningToolStripMenuItem.Name = "beginningToolStripMenuItem";
            beginningToolStripMenuItem.Size = new System.Drawing.Size(230, 26);
            beginningToolStripMenuItem.Text = "Start";
            beginningToolStripMenuItem.Click += beginningToolStripMenuItem_Click;
            // 
            // endToolStripMenuItem
            // 
            endToolStripMenuItem.Image = Properties.Resources.End1;
            endToolStripMenuItem.Name = "endToolStripMenuItem";
            endToolStripMenuItem.Size = new System.Drawing.Size(230, 26);
            endToolStripMenuItem.Text = "End";
            endToolStripMenuItem.Click += endToolStripMenuItem_Click;
            // 
            // skipUncaptionedToolStripMenuItem
            // 
            skipUncaptionedToolStripMenuItem.CheckOnClick = true;
            skipUncaptionedToolStripMenuItem.Name = "skipUncaptionedToolStripMenuItem";
            skipUncaptionedToolStripMenuItem.Size = new System.Drawing.Size(230, 26);
            skipUncaptionedToolStripMenuItem.Text = "Skip Uncaptioned";
            skipUncaptionedToolStripMenuItem.Click += skipUncaptionedToolStripMenuItem_Click;
            // 
            // intervalToolStripMenuItem
            // 
            intervalToolStripMenuItem.Name = "intervalToolStripMenuItem";
            intervalToolStripMenuItem.Size = new System.Drawing.Size(230, 26);
            intervalToolStripMenuItem.Text = "Interval";
            intervalToolStripMenuItem.Click += intervalToolStripMenuItem_Click;
            // 
            // showVideoControlsToolStripMenuItem
            // 
            showVideoControlsToolStripMenuItem.CheckOnClick = true;
            showVideoControlsToolStripMenuItem.Name = "showVideoControlsToolStripMenuItem";
            showVideoControlsToolStripMenuItem.Size = new System.Drawing.Size(230, 26);
            showVideoControlsToolStripMenuItem.Text = "Show Video Controls";
            showVideoControlsToolStripMenuItem.Click += showVideoControlsToolStripMenuItem_Click;
            // 
            // metaDataToolStripMenuItem
            // 
            metaDataToolStripMenuItem.Enabled = false;
            metaDataToolStripMenuItem.Name = "metaDataToolStripMenuItem";
            metaDataToolStripMenuItem.Size = new System.Drawing.Size(87, 24);
            metaDataToolStripMenuItem.Text = "Metadata";
            metaDataToolStripMenuItem.Click += metaDataToolStripMenuItem_Click;
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { helpmanualToolStripMenuItem, helpToolStripMenuItem1, fAQToolStripMenuItem, supportToolStripMenuItem, videosToolStripMenuItem, checkForUpdateToolStripMenuItem, aboutToolStripMenuItem });
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Size = new System.Drawing.Size(55, 24);
            helpToolStripMenuItem.Text = "Help";
            // 
            // helpmanualToolStripMenuItem
            // 
            helpmanualToolStripMenuItem.Name = "helpmanualToolStripMenuItem";
            helpmanualToolStripMenuItem.Size = new System.Drawing.Size(209, 26);
            helpmanualToolStripMenuItem.Text = "Manual";
            helpmanualToolStripMenuItem.Click += helpmanualToolStripMenuItem_Click;
            // 
            // helpToolStripMenuItem1
            // 
            helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            helpToolStripMenuItem1.Size = new System.Drawing.Size(209, 26);
            helpToolStripMenuItem1.Text = "Help";
            helpToolStripMenuItem1.Click += helpToolStripMenuItem1_Click;
            // 
            // fAQToolStripMenuItem
            // 
            fAQToolStripMenuItem.Name = "fAQToolStripMenuItem";
            fAQToolStripMenuItem.Size = new System.Drawing.Size(209, 26);
            fAQToolStripMenuItem.Text = "FAQ";
            fAQToolStripMenuItem.Click += fAQToolStripMenuItem_Click;
            // 
            // supportToolStripMenuItem
            // 
            supportToolStripMenuItem.Name = "supportToolStripMenuItem";
            supportToolStripMenuItem.Size = new System.Drawing.Size(209, 26);
            supportToolStripMenuItem.Text = "Support";
            supportToolStripMenuItem.Click += supportToolStripMenuItem_Click;
            // 
            // videosToolStripMenuItem
            // 
            videosToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { addMultiLineCaptionsToolStripMenuItem, captionsOnMultipleFilesToolStripMenuItem, setTitleAndLocationToolStripMenuItem });
            videosToolStripMenuItem.Name = "videosToolStripMenuItem";
            videosToolStripMenuItem.Size = new System.Drawing.Size(209, 26);
            videosToolStripMenuItem.Text = "Videos";
            // 
            // addMultiLineCaptionsToolStripMenuItem
            // 
            addMultiLineCaptionsToolStripMenuItem.Name = "addMultiLineCaptionsToolStripMenuItem";
            addMultiLineCaptionsToolStripMenuItem.Size = new System.Drawing.Size(376, 26);
            addMultiLineCaptionsToolStripMenuItem.Text = "Add MultiLine Captions";
            addMultiLineCaptionsToolStripMenuItem.Click += addMultiLineCaptionsToolStripMenuItem_Click;
            // 
            // captionsOnMultipleFilesToolStripMenuItem
            // 
            captionsOnMultipleFilesToolStripMenuItem.Name = "captionsOnMultipleFilesToolStripMenuItem";
            captionsOnMultipleFilesToolStripMenuItem.Size = new System.Drawing.Size(376, 26);
            captionsOnMultipleFilesToolStripMenuItem.Text = "Set Captions On Multiple Files Uisng Server";
            captionsOnMultipleFilesToolStripMenuItem.Click += captionsOnMultipleFilesToolStripMenuItem_Click;
            // 
            // setTitleAndLocationToolStripMenuItem
            // 
            setTitleAndLocationToolStripMenuItem.Name = "setTitleAndLocationToolStripMenuItem";
            setTitleAndLocationToolStripMenuItem.Size = new System.Drawing.Size(376, 26);
            setTitleAndLocationToolStripMenuItem.Text = "Set Title and Location for Holiday Photos";
            setTitleAndLocationToolStripMenuItem.Click += setTitleAndLocationToolStripMenuItem_Click;
            // 
            // checkForUpdateToolStripMenuItem
            // 
            checkForUpdateToolStripMenuItem.Name = "checkForUpdateToolStripMenuItem";
            checkForUpdateToolStripMenuItem.Size = new System.Drawing.Size(209, 26);
            checkForUpdateToolStripMenuItem.Text = "Check For Update";
            checkForUpdateToolStripMenuItem.Click += checkForUpdateToolStripMenuItem_Click;
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new System.Drawing.Size(209, 26);
            aboutToolStripMenuItem.Text = "About";
            aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
            // 
            // gpBox1
            // 
            gpBox1.Controls.Add(cmdEmbed);
            gpBox1.Controls.Add(gpTextImage);
            gpBox1.Controls.Add(imgSplit);
            gpBox1.Controls.Add(cmdLargeSmall);
            gpBox1.Controls.Add(chkLocationPresent);
            gpBox1.Controls.Add(lblSlide);
            gpBox1.Controls.Add(hScrollSlide);
            gpBox1.Controls.Add(lblHeight);
            gpBox1.Controls.Add(hScrollBar1);
            gpBox1.Controls.Add(gpAlign);
            gpBox1.Controls.Add(cboCaptionProportion);
            gpBox1.Controls.Add(cboTitleProportion);
            gpBox1.Controls.Add(txtMultiLine);
            gpBox1.Controls.Add(lblAspectRatio);
            gpBox1.Controls.Add(cboAspectRatio);
            gpBox1.Controls.Add(cmdAutoCaption);
            gpBox1.Controls.Add(cmdSetModified);
            gpBox1.Controls.Add(cmdTranslator);
            gpBox1.Controls.Add(cmdSetDateInfo);
            gpBox1.Controls.Add(lblProgress2);
            gpBox1.Controls.Add(cmdSetDate);
            gpBox1.Controls.Add(dtPickerFile);
            gpBox1.Controls.Add(cmdSlideShow);
            gpBox1.Controls.Add(cmdEnd);
            gpBox1.Controls.Add(cmdClearAll);
            gpBox1.Controls.Add(cmdAddToImage);
            gpBox1.Controls.Add(cmdHideControls);
            gpBox1.Controls.Add(lblTitle);
            gpBox1.Controls.Add(txtTitle);
            gpBox1.Controls.Add(cmdStart);
            gpBox1.Controls.Add(cmdBatch);
            gpBox1.Controls.Add(rbRemove);
            gpBox1.Controls.Add(rbAdd);
            gpBox1.Controls.Add(cmdEdit);
            gpBox1.Controls.Add(lblZoom);
            gpBox1.Controls.Add(cmdApply);
            gpBox1.Controls.Add(cboTag);
            gpBox1.Controls.Add(cmdBack);
            gpBox1.Controls.Add(cmdForward);
            gpBox1.Controls.Add(gpOneAll);
            gpBox1.Controls.Add(lblStatus);
            gpBox1.Location = new System.Drawing.Point(3, 0);
            gpBox1.Name = "gpBox1";
            gpBox1.Size = new System.Drawing.Size(1067, 250);
            gpBox1.TabIndex = 24;
            gpBox1.TabStop = false;
            // 
            // cmdEmbed
            // 
            cmdEmbed.Location = new System.Drawing.Point(775, 40);
            cmdEmbed.Name = "cmdEmbed";
            cmdEmbed.Size = new System.Drawing.Size(74, 35);
            cmdEmbed.TabIndex = 90;
            cmdEmbed.Text = "Embed";
            cmdEmbed.UseVisualStyleBackColor = true;
            cmdEmbed.Click += cmdEmbed_Click;
            // 
            // gpTextImage
            // 
            gpTextImage.Controls.Add(cmdImageCaptionInfo);
            gpTextImage.Controls.Add(cmdMultiImage);
            gpTextImage.Controls.Add(rbMultiImage);
            gpTextImage.Controls.Add(rbMultiText);
            gpTextImage.Location = new System.Drawing.Point(10, 82);
            gpTextImage.Name = "gpTextImage";
            gpTextImage.Size = new System.Drawing.Size(230, 77);
            gpTextImage.TabIndex = 83;
            gpTextImage.TabStop = false;
            gpTextImage.Text = "Sub-Caption";
            // 
            // cmdImageCaptionInfo
            // 
            cmdImageCaptionInfo.BackgroundImage = Properties.Resources.InfoBig;
            cmdImageCaptionInfo.BackgroundImageLayout = ImageLayout.Stretch;
            cmdImageCaptionInfo.Location = new System.Drawing.Point(190, 37);
            cmdImageCaptionInfo.Name = "cmdImageCaptionInfo";
            cmdImageCaptionInfo.Size = new System.Drawing.Size(31, 31);
            cmdImageCaptionInfo.TabIndex = 73;
            cmdImageCaptionInfo.UseVisualStyleBackColor = true;
            cmdImageCaptionInfo.Click += cmdShowInputInfo_Click;
            // 
            // cmdMultiImage
            // 
            cmdMultiImage.Location = new System.Drawing.Point(89, 38);
            cmdMultiImage.Name = "cmdMultiImage";
            cmdMultiImage.Size = new System.Drawing.Size(91, 30);
            cmdMultiImage.TabIndex = 28;
            cmdMultiImage.Text = "Select..";
            cmdMultiImage.UseVisualStyleBackColor = true;
            cmdMultiImage.Click += cmdMultiImage_Click;
            // 
            // rbMultiImage
            // 
            rbMultiImage.AutoSize = true;
            rbMultiImage.Location = new System.Drawing.Point(17, 44);
            rbMultiImage.Name = "rbMultiImage";
            rbMultiImage.Size = new System.Drawing.Size(67, 21);
            rbMultiImage.TabIndex = 16;
            rbMultiImage.Text = "Image";
            rbMultiImage.UseVisualStyleBackColor = true;
            // 
            // rbMultiText
            // 
            rbMultiText.AutoSize = true;
            rbMultiText.Checked = true;
            rbMultiText.Location = new System.Drawing.Point(17, 17);
            rbMultiText.Name = "rbMultiText";
            rbMultiText.Size = new System.Drawing.Size(116, 21);
            rbMultiText.TabIndex = 15;
            rbMultiText.TabStop = true;
            rbMultiText.Text = "Multi-line Text";
            rbMultiText.UseVisualStyleBackColor = true;
            rbMultiText.CheckedChanged += rbMultiText_CheckedChanged;
            // 
            // imgSplit
            // 
            imgSplit.BackgroundImage = Properties.Resources.Shift;
            imgSplit.BackgroundImageLayout = ImageLayout.Stretch;
            imgSplit.BorderStyle = BorderStyle.FixedSingle;
            imgSplit.Location = new System.Drawing.Point(957, 7);
            imgSplit.Name = "imgSplit";
            imgSplit.Size = new System.Drawing.Size(29, 28);
            imgSplit.TabIndex = 89;
            imgSplit.TabStop = false;
            imgSplit.MouseDoubleClick += imgSplit_MouseDoubleClick;
            imgSplit.MouseDown += imgSplit_MouseDown;
            imgSplit.MouseMove += imgSplit_MouseMove;
            imgSplit.MouseUp += imgSplit_MouseUp;
            // 
            // cmdLargeSmall
            // 
            cmdLargeSmall.BackgroundImage = Properties.Resources.Plus;
            cmdLargeSmall.BackgroundImageLayout = ImageLayout.Stretch;
            cmdLargeSmall.Location = new System.Drawing.Point(952, 38);
            cmdLargeSmall.Name = "cmdLargeSmall";
            cmdLargeSmall.Size = new System.Drawing.Size(34, 34);
            cmdLargeSmall.TabIndex = 87;
            cmdLargeSmall.Tag = "0";
            cmdLargeSmall.UseVisualStyleBackColor = true;
            cmdLargeSmall.Click += cmdLargeSmall_Click;
            // 
            // chkLocationPresent
            // 
            chkLocationPresent.AutoSize = true;
            chkLocationPresent.Location = new System.Drawing.Point(10, 15);
            chkLocationPresent.Name = "chkLocationPresent";
            chkLocationPresent.Size = new System.Drawing.Size(93, 21);
            chkLocationPresent.TabIndex = 86;
            chkLocationPresent.Text = "GPS Data";
            chkLocationPresent.UseVisualStyleBackColor = true;
            chkLocationPresent.CheckedChanged += chkLocationPresent_CheckedChanged;
            chkLocationPresent.CheckStateChanged += chkLocationPresent_CheckStateChanged;
            // 
            // lblSlide
            // 
            lblSlide.AutoSize = true;
            lblSlide.Location = new System.Drawing.Point(230, 14);
            lblSlide.Name = "lblSlide";
            lblSlide.Size = new System.Drawing.Size(42, 17);
            lblSlide.TabIndex = 85;
            lblSlide.Text = "Move";
            // 
            // hScrollSlide
            // 
            hScrollSlide.Location = new System.Drawing.Point(275, 13);
            hScrollSlide.Maximum = 200;
            hScrollSlide.Name = "hScrollSlide";
            hScrollSlide.Size = new System.Drawing.Size(576, 22);
            hScrollSlide.TabIndex = 84;
            hScrollSlide.ValueChanged += hScrollSlide_ValueChanged;
            // 
            // lblHeight
            // 
            lblHeight.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            lblHeight.Location = new System.Drawing.Point(863, 9);
            lblHeight.Name = "lblHeight";
            lblHeight.Size = new System.Drawing.Size(78, 26);
            lblHeight.TabIndex = 83;
            lblHeight.Text = "Height (%)";
            lblHeight.TextAlign = ContentAlignment.MiddleRight;
            lblHeight.Click += lblHeight_Click;
            // 
            // hScrollBar1
            // 
            hScrollBar1.Location = new System.Drawing.Point(418, 173);
            hScrollBar1.Maximum = 200;
            hScrollBar1.Name = "hScrollBar1";
            hScrollBar1.Size = new System.Drawing.Size(116, 16);
            hScrollBar1.TabIndex = 28;
            hScrollBar1.ValueChanged += hScrollBar1_ValueChanged;
            hScrollBar1.VisibleChanged += hScrollBar1_VisibleChanged;
            // 
            // gpAlign
            // 
            gpAlign.Controls.Add(rbCentre);
            gpAlign.Controls.Add(rbLeft);
            gpAlign.Location = new System.Drawing.Point(868, 114);
            gpAlign.Name = "gpAlign";
            gpAlign.Size = new System.Drawing.Size(183, 44);
            gpAlign.TabIndex = 82;
            gpAlign.TabStop = false;
            gpAlign.Text = "Alignment";
            // 
            // rbCentre
            // 
            rbCentre.AutoSize = true;
            rbCentre.Checked = true;
            rbCentre.Location = new System.Drawing.Point(89, 17);
            rbCentre.Name = "rbCentre";
            rbCentre.Size = new System.Drawing.Size(71, 21);
            rbCentre.TabIndex = 16;
            rbCentre.TabStop = true;
            rbCentre.Text = "Centre";
            rbCentre.UseVisualStyleBackColor = true;
            rbCentre.CheckedChanged += rbCentre_CheckedChanged;
            // 
            // rbLeft
            // 
            rbLeft.AutoSize = true;
            rbLeft.Location = new System.Drawing.Point(20, 18);
            rbLeft.Name = "rbLeft";
            rbLeft.Size = new System.Drawing.Size(57, 21);
            rbLeft.TabIndex = 15;
            rbLeft.Text = "Left ";
            rbLeft.UseVisualStyleBackColor = true;
            rbLeft.CheckedChanged += rbLeft_CheckedChanged;
            // 
            // cboCaptionProportion
            // 
            cboCaptionProportion.FormattingEnabled = true;
            cboCaptionProportion.Items.AddRange(new object[] { "5", "7.5", "10", "12.5", "15", "17.5", "20", "25", "30", "40", "50" });
            cboCaptionProportion.Location = new System.Drawing.Point(869, 86);
            cboCaptionProportion.Name = "cboCaptionProportion";
            cboCaptionProportion.Size = new System.Drawing.Size(59, 24);
            cboCaptionProportion.TabIndex = 81;
            cboCaptionProportion.SelectedIndexChanged += cboCaptionProportion_SelectedIndexChanged;
            // 
            // cboTitleProportion
            // 
            cboTitleProportion.FormattingEnabled = true;
            cboTitleProportion.Items.AddRange(new object[] { "5", "7.5", "10", "12.5", "15", "20", "25" });
            cboTitleProportion.Location = new System.Drawing.Point(869, 40);
            cboTitleProportion.Name = "cboTitleProportion";
            cboTitleProportion.Size = new System.Drawing.Size(59, 24);
            cboTitleProportion.TabIndex = 80;
            cboTitleProportion.SelectedIndexChanged += cboTitleProportion_SelectedIndexChanged;
            // 
            // txtMultiLine
            // 
            txtMultiLine.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            txtMultiLine.Location = new System.Drawing.Point(246, 88);
            txtMultiLine.Multiline = true;
            txtMultiLine.Name = "txtMultiLine";
            txtMultiLine.ScrollBars = ScrollBars.Vertical;
            txtMultiLine.Size = new System.Drawing.Size(604, 70);
            txtMultiLine.TabIndex = 78;
            // 
            // lblAspectRatio
            // 
            lblAspectRatio.AutoSize = true;
            lblAspectRatio.Location = new System.Drawing.Point(743, 212);
            lblAspectRatio.Name = "lblAspectRatio";
            lblAspectRatio.Size = new System.Drawing.Size(88, 17);
            lblAspectRatio.TabIndex = 77;
            lblAspectRatio.Text = "Aspect Ratio";
            // 
            // cboAspectRatio
            // 
            cboAspectRatio.FormattingEnabled = true;
            cboAspectRatio.Items.AddRange(new object[] { "Not Set", "6 x 4 (Auto-orient) ", "A4, A5 (Auto-orient )", "7 x 5 (Auto-orient)", "10 x 8 (Auto-orient)", "Square (1.0)", "10 x 8 Landscape (1.25) ", "7 x 5 Landscape (1.4)", "A4, A5 Landscape (1.414)", "6 x 4 Landscape (1.5) ", "Facebook Landscape (1.91)", "8 x 10 Portrait (0.8)", "5 x 7 Portrait  (0.714)", "A4, A5 Portrait (0.707) ", "4 x 6 Portrait (0.666)" });
            cboAspectRatio.Location = new System.Drawing.Point(585, 209);
            cboAspectRatio.Name = "cboAspectRatio";
            cboAspectRatio.Size = new System.Drawing.Size(152, 24);
            cboAspectRatio.TabIndex = 76;
            cboAspectRatio.Text = "Not Set";
            cboAspectRatio.SelectedIndexChanged += cboAspectRatio_SelectedIndexChanged;
            cboAspectRatio.MouseHover += cboAspectRatio_MouseHover;
            // 
            // cmdAutoCaption
            // 
            cmdAutoCaption.Location = new System.Drawing.Point(107, 13);
            cmdAutoCaption.Name = "cmdAutoCaption";
            cmdAutoCaption.Size = new System.Drawing.Size(101, 26);
            cmdAutoCaption.TabIndex = 75;
            cmdAutoCaption.Text = "Auto-Caption";
            cmdAutoCaption.UseVisualStyleBackColor = true;
            cmdAutoCaption.Click += cmdAutoCaption_Click;
            // 
            // cmdSetModified
            // 
            cmdSetModified.Location = new System.Drawing.Point(132, 169);
            cmdSetModified.Name = "cmdSetModified";
            cmdSetModified.Size = new System.Drawing.Size(114, 26);
            cmdSetModified.TabIndex = 73;
            cmdSetModified.Text = "Set Modified";
            cmdSetModified.UseVisualStyleBackColor = true;
            cmdSetModified.Visible = false;
            cmdSetModified.Click += cmdSetModified_Click;
            // 
            // cmdTranslator
            // 
            cmdTranslator.Location = new System.Drawing.Point(255, 168);
            cmdTranslator.Name = "cmdTranslator";
            cmdTranslator.Size = new System.Drawing.Size(85, 26);
            cmdTranslator.TabIndex = 72;
            cmdTranslator.Text = "Translator";
            cmdTranslator.UseVisualStyleBackColor = true;
            cmdTranslator.Click += cmdTranslator_Click;
            // 
            // cmdSetDateInfo
            // 
            cmdSetDateInfo.BackgroundImage = Properties.Resources.InfoBig;
            cmdSetDateInfo.BackgroundImageLayout = ImageLayout.Stretch;
            cmdSetDateInfo.Location = new System.Drawing.Point(509, 208);
            cmdSetDateInfo.Name = "cmdSetDateInfo";
            cmdSetDateInfo.Size = new System.Drawing.Size(24, 24);
            cmdSetDateInfo.TabIndex = 68;
            cmdSetDateInfo.UseVisualStyleBackColor = true;
            cmdSetDateInfo.Click += cmdSetDateInfo_Click;
            // 
            // lblProgress2
            // 
            lblProgress2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            lblProgress2.Location = new System.Drawing.Point(-1, 166);
            lblProgress2.Name = "lblProgress2";
            lblProgress2.Size = new System.Drawing.Size(247, 34);
            lblProgress2.TabIndex = 45;
            lblProgress2.Text = "Adding Caption for file 1 of 200";
            // 
            // cmdSetDate
            // 
            cmdSetDate.Location = new System.Drawing.Point(456, 207);
            cmdSetDate.Name = "cmdSetDate";
            cmdSetDate.Size = new System.Drawing.Size(47, 26);
            cmdSetDate.TabIndex = 44;
            cmdSetDate.Text = "Set";
            cmdSetDate.UseVisualStyleBackColor = true;
            cmdSetDate.Click += cmdSetDate_Click_1;
            // 
            // dtPickerFile
            // 
            dtPickerFile.CustomFormat = "dd-MMM-yy HH:mm";
            dtPickerFile.Format = DateTimePickerFormat.Custom;
            dtPickerFile.Location = new System.Drawing.Point(306, 209);
            dtPickerFile.Name = "dtPickerFile";
            dtPickerFile.Size = new System.Drawing.Size(142, 22);
            dtPickerFile.TabIndex = 43;
            dtPickerFile.ValueChanged += dtPickerFile_ValueChanged_1;
            // 
            // cmdSlideShow
            // 
            cmdSlideShow.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            cmdSlideShow.BackgroundImage = Properties.Resources.Slideshow;
            cmdSlideShow.BackgroundImageLayout = ImageLayout.Stretch;
            cmdSlideShow.Location = new System.Drawing.Point(76, 205);
            cmdSlideShow.Name = "cmdSlideShow";
            cmdSlideShow.Size = new System.Drawing.Size(32, 35);
            cmdSlideShow.TabIndex = 42;
            cmdSlideShow.Tag = "1";
            cmdSlideShow.Text = "i";
            cmdSlideShow.UseVisualStyleBackColor = false;
            cmdSlideShow.Click += cmdSlideShow_Click;
            // 
            // cmdEnd
            // 
            cmdEnd.BackgroundImage = Properties.Resources.End1;
            cmdEnd.BackgroundImageLayout = ImageLayout.Stretch;
            cmdEnd.Location = new System.Drawing.Point(181, 205);
            cmdEnd.Name = "cmdEnd";
            cmdEnd.Size = new System.Drawing.Size(32, 35);
            cmdEnd.TabIndex = 41;
            cmdEnd.UseVisualStyleBackColor = true;
            cmdEnd.Click += cmdEnd_Click;
            // 
            // cmdClearAll
            // 
            cmdClearAll.Location = new System.Drawing.Point(822, 170);
            cmdClearAll.Name = "cmdClearAll";
            cmdClearAll.Size = new System.Drawing.Size(88, 26);
            cmdClearAll.TabIndex = 40;
            cmdClearAll.Text = "Clear";
            cmdClearAll.UseVisualStyleBackColor = true;
            cmdClearAll.Click += cmdClearAll_Click;
            // 
            // cmdAddToImage
            // 
            cmdAddToImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            cmdAddToImage.Location = new System.Drawing.Point(547, 169);
            cmdAddToImage.Name = "cmdAddToImage";
            cmdAddToImage.Size = new System.Drawing.Size(125, 26);
            cmdAddToImage.TabIndex = 38;
            cmdAddToImage.Text = "Add to Image/s";
            cmdAddToImage.UseVisualStyleBackColor = true;
            cmdAddToImage.Click += cmdAddToImage_Click;
            // 
            // cmdHideControls
            // 
            cmdHideControls.BackgroundImage = Properties.Resources.Down;
            cmdHideControls.BackgroundImageLayout = ImageLayout.Stretch;
            cmdHideControls.Location = new System.Drawing.Point(1006, 38);
            cmdHideControls.Name = "cmdHideControls";
            cmdHideControls.Size = new System.Drawing.Size(34, 34);
            cmdHideControls.TabIndex = 37;
            cmdHideControls.Tag = "1";
            cmdHideControls.UseVisualStyleBackColor = true;
            cmdHideControls.Click += cmdHideControls_Click;
            // 
            // lblTitle
            // 
            lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            lblTitle.Location = new System.Drawing.Point(3, 43);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(69, 26);
            lblTitle.TabIndex = 36;
            lblTitle.Text = "Caption";
            lblTitle.TextAlign = ContentAlignment.MiddleRight;
            lblTitle.Click += lblCaption_Click;
            // 
            // txtTitle
            // 
            txtTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            txtTitle.Location = new System.Drawing.Point(78, 40);
            txtTitle.Multiline = true;
            txtTitle.Name = "txtTitle";
            txtTitle.ScrollBars = ScrollBars.Vertical;
            txtTitle.Size = new System.Drawing.Size(682, 36);
            txtTitle.TabIndex = 35;
            txtTitle.TextAlign = HorizontalAlignment.Center;
            txtTitle.Click += txtTitle_Click;
            txtTitle.TextChanged += txtTitle_TextChanged;
            txtTitle.KeyDown += txtTitle_KeyDown;
            txtTitle.KeyPress += txtTitle_KeyPress;
            // 
            // cmdStart
            // 
            cmdStart.BackgroundImage = Properties.Resources.Start;
            cmdStart.BackgroundImageLayout = ImageLayout.Stretch;
            cmdStart.Location = new System.Drawing.Point(6, 205);
            cmdStart.Name = "cmdStart";
            cmdStart.Size = new System.Drawing.Size(32, 35);
            cmdStart.TabIndex = 34;
            cmdStart.UseVisualStyleBackColor = true;
            cmdStart.Click += cmdStart_Click;
            // 
            // cmdBatch
            // 
            cmdBatch.BackgroundImage = Properties.Resources.Play_Disabled;
            cmdBatch.BackgroundImageLayout = ImageLayout.Stretch;
            cmdBatch.Location = new System.Drawing.Point(111, 205);
            cmdBatch.Name = "cmdBatch";
            cmdBatch.Size = new System.Drawing.Size(32, 35);
            cmdBatch.TabIndex = 33;
            cmdBatch.Tag = "1";
            cmdBatch.UseVisualStyleBackColor = true;
            cmdBatch.Click += cmdBatch_Click;
            // 
            // rbRemove
            // 
            rbRemove.AutoSize = true;
            rbRemove.Location = new System.Drawing.Point(547, 226);
            rbRemove.Name = "rbRemove";
            rbRemove.Size = new System.Drawing.Size(81, 21);
            rbRemove.TabIndex = 32;
            rbRemove.Text = "Remove";
            rbRemove.UseVisualStyleBackColor = true;
            rbRemove.Click += rbRemove_Click;
            // 
            // rbAdd
            // 
            rbAdd.Checked = true;
            rbAdd.Location = new System.Drawing.Point(547, 200);
            rbAdd.Name = "rbAdd";
            rbAdd.Size = new System.Drawing.Size(81, 21);
            rbAdd.TabIndex = 31;
            rbAdd.TabStop = true;
            rbAdd.Text = "Add";
            rbAdd.UseVisualStyleBackColor = true;
            rbAdd.CheckedChanged += rbAdd_CheckedChanged;
            // 
            // cmdEdit
            // 
            cmdEdit.Location = new System.Drawing.Point(219, 203);
            cmdEdit.Name = "cmdEdit";
            cmdEdit.Size = new System.Drawing.Size(64, 35);
            cmdEdit.TabIndex = 30;
            cmdEdit.Text = "Edit..";
            cmdEdit.UseVisualStyleBackColor = true;
            cmdEdit.EnabledChanged += cmdEdit_EnabledChanged;
            cmdEdit.Click += cmdEdit_Click;
            // 
            // lblZoom
            // 
            lblZoom.AutoSize = true;
            lblZoom.Location = new System.Drawing.Point(357, 171);
            lblZoom.Name = "lblZoom";
            lblZoom.Size = new System.Drawing.Size(44, 17);
            lblZoom.TabIndex = 29;
            lblZoom.Text = "Zoom";
            // 
            // cmdApply
            // 
            cmdApply.Location = new System.Drawing.Point(842, 207);
            cmdApply.Name = "cmdApply";
            cmdApply.Size = new System.Drawing.Size(70, 26);
            cmdApply.TabIndex = 27;
            cmdApply.Text = "Apply";
            cmdApply.UseVisualStyleBackColor = true;
            cmdApply.Click += cmdApply_Click;
            // 
            // cboTag
            // 
            cboTag.DrawMode = DrawMode.OwnerDrawFixed;
            cboTag.FormattingEnabled = true;
            cboTag.Location = new System.Drawing.Point(631, 209);
            cboTag.Name = "cboTag";
            cboTag.Size = new System.Drawing.Size(205, 23);
            cboTag.TabIndex = 26;
            cboTag.DrawItem += cboTag_DrawItem;
            cboTag.SelectedIndexChanged += cboTag_SelectedIndexChanged;
            cboTag.Leave += cboTag_Leave;
            cboTag.MouseLeave += cboTag_MouseLeave;
            cboTag.MouseHover += cboTag_MouseHover;
            // 
            // cmdBack
            // 
            cmdBack.BackgroundImage = Properties.Resources.Back;
            cmdBack.BackgroundImageLayout = ImageLayout.Stretch;
            cmdBack.Location = new System.Drawing.Point(41, 205);
            cmdBack.Name = "cmdBack";
            cmdBack.Size = new System.Drawing.Size(32, 35);
            cmdBack.TabIndex = 25;
            cmdBack.UseVisualStyleBackColor = true;
            cmdBack.Click += cmdBack_Click;
            // 
            // cmdForward
            // 
            cmdForward.BackgroundImage = Properties.Resources.Forward;
            cmdForward.BackgroundImageLayout = ImageLayout.Stretch;
            cmdForward.Location = new System.Drawing.Point(146, 205);
            cmdForward.Name = "cmdForward";
            cmdForward.Size = new System.Drawing.Size(32, 35);
            cmdForward.TabIndex = 24;
            cmdForward.UseVisualStyleBackColor = true;
            cmdForward.Click += cmdForward_Click;
            // 
            // gpOneAll
            // 
            gpOneAll.Controls.Add(rbAll);
            gpOneAll.Controls.Add(rbCurrent);
            gpOneAll.Location = new System.Drawing.Point(678, 159);
            gpOneAll.Name = "gpOneAll";
            gpOneAll.Size = new System.Drawing.Size(138, 35);
            gpOneAll.TabIndex = 39;
            gpOneAll.TabStop = false;
            // 
            // rbAll
            // 
            rbAll.AutoSize = true;
            rbAll.Location = new System.Drawing.Point(88, 13);
            rbAll.Name = "rbAll";
            rbAll.Size = new System.Drawing.Size(44, 21);
            rbAll.TabIndex = 1;
            rbAll.Text = "All";
            rbAll.UseVisualStyleBackColor = true;
            // 
            // rbCurrent
            // 
            rbCurrent.AutoSize = true;
            rbCurrent.Checked = true;
            rbCurrent.Location = new System.Drawing.Point(6, 14);
            rbCurrent.Name = "rbCurrent";
            rbCurrent.Size = new System.Drawing.Size(76, 21);
            rbCurrent.TabIndex = 0;
            rbCurrent.TabStop = true;
            rbCurrent.Text = "Current";
            rbCurrent.UseVisualStyleBackColor = true;
            // 
            // lblStatus
            // 
            lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            lblStatus.Location = new System.Drawing.Point(415, 203);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(381, 44);
            lblStatus.TabIndex = 47;
            // 
            // lblProgress
            // 
            lblProgress.Location = new System.Drawing.Point(8, 51);
            lblProgress.Name = "lblProgress";
            lblProgress.Size = new System.Drawing.Size(0, 17);
            lblProgress.TabIndex = 17;
            lblProgress.Text = "lblProgress";
            // 
            // timer1
            // 
            timer1.Tick += timer1_Tick;
            // 
            // timer2
            // 
            timer2.Tick += timer2_Tick;
            // 
            // openFileDialog1
            // 
            openFileDialog1.FileName = "openFileDialog1";
            openFileDialog1.Multiselect = true;
            // 
            // tmrOptions
            // 
            tmrOptions.Interval = 500;
            tmrOptions.Tick += tmrOptions_Tick;
            // 
            // tmrMultiLine
            // 
            tmrMultiLine.Interval = 500;
            tmrMultiLine.Tick += tmrMultiLine_Tick;
            // 
            // tmrAutoCaption
            // 
            tmrAutoCaption.Interval = 400;
            tmrAutoCaption.Tick += tmrAutoCaption_Tick;
            // 
            // tmrMaximise
            // 
            tmrMaximise.Tick += tmrMaximise_Tick;
            // 
            // tmrSlideShow
            // 
            tmrSlideShow.Tick += tmrSlideShow_Tick;
            // 
            // tmrLoad
            // 
            tmrLoad.Tick += tmrLoad_Tick;
            // 
            // tmrPaste
            // 
            tmrPaste.Interval = 200;
            tmrPaste.Tick += tmrPaste_Tick;
            // 
            // tmrVideoCaption
            // 
            tmrVideoCaption.Interval = 200;
            tmrVideoCaption.Tick += tmrVideoCaption_Tick;
            // 
            // tmrVideo
            // 
            tmrVideo.Interval = 1;
            tmrVideo.Tick += tmrVideo_Tick;
            // 
            // PictureView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(1126, 738);
            Controls.Add(splitContainer1);
            Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            MainMenuStrip = menuStrip1;
            Name = "PictureView";
            Text = "seq";
            FormClosing += PictureView_FormClosing;
            FormClosed += PictureView_FormClosed;
            Load += PictureView_Load;
            Shown += PictureView_Shown;
            ResizeEnd += PictureView_ResizeEnd;
            KeyDown += PictureView_KeyDown;
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            gpBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)axWindowsMediaPlayer1).EndInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            gpBox1.ResumeLayout(false);
            gpBox1.PerformLayout();
            gpTextImage.ResumeLayout(false);
            gpTextImage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)imgSplit).EndInit();
            gpAlign.ResumeLayout(false);
            gpAlign.PerformLayout();
            gpOneAll.ResumeLayout(false);
            gpOneAll.PerformLayout();
            ResumeLayout(false);
        }
    }
}
