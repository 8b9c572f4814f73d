using PreviewHandlers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ListBoxWithToolTip;
using System.Media;
using System.Drawing.Drawing2D;
using ImageMagick;
using System.Web;
using System.Security.Cryptography;
using VistaDB.DDA;
using VistaDB.Provider;
using Xml = System.Xml.Linq;

namespace SetTagsNS {
    public partial class SetTags : Form {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetTags));
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblTagProgress = new System.Windows.Forms.Label();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileOpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.folderOpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tagFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tagWebPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.facetFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setImageDatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setShortcutDatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createFacetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.infoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.infoToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.ErrorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewBoxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inputDataBoxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoRuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.hintsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addTagsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewTagsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editAppliedTagsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fAQToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.videosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.overviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.operationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.gpView = new System.Windows.Forms.GroupBox();
            this.cmdShowNoneInfo = new System.Windows.Forms.Button();
            this.cmdShowAllInfo = new System.Windows.Forms.Button();
            this.cmdShowInputInfo = new System.Windows.Forms.Button();
            this.cmdShowTaggedInfo = new System.Windows.Forms.Button();
            this.cmdShowInput = new System.Windows.Forms.Button();
            this.cmdShowNone = new System.Windows.Forms.Button();
            this.cmdShowAll = new System.Windows.Forms.Button();
            this.cmdShowTagged = new System.Windows.Forms.Button();
            this.gpTagCombine = new System.Windows.Forms.GroupBox();
            this.radioAnd = new System.Windows.Forms.RadioButton();
            this.radioOr = new System.Windows.Forms.RadioButton();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.gpInput = new System.Windows.Forms.GroupBox();
            this.cmdLoadInfo = new System.Windows.Forms.Button();
            this.cmdStopLoad = new System.Windows.Forms.Button();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.lblTagLabel = new System.Windows.Forms.Label();
            this.txtTags = new System.Windows.Forms.TextBox();
            this.lblFile = new System.Windows.Forms.Label();
            this.gpActions = new System.Windows.Forms.GroupBox();
            this.cmdStop = new System.Windows.Forms.Button();
            this.cmdAddSelectedInfo = new System.Windows.Forms.Button();
            this.cmdDeleteSelectedInfo = new System.Windows.Forms.Button();
            this.cmdDeleteAllInfo = new System.Windows.Forms.Button();
            this.cmdCreateFacetsInfo = new System.Windows.Forms.Button();
            this.cmdCreateFacets = new System.Windows.Forms.Button();
            this.cmdDeleteAll = new System.Windows.Forms.Button();
            this.cmdDelSelected = new System.Windows.Forms.Button();
            this.cmdApply = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.tmrPictureView = new System.Windows.Forms.Timer(this.components);
            this.cboTagOrder = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmdClearAll = new System.Windows.Forms.Button();
            this.cmdAddEditTags = new System.Windows.Forms.Button();
            this.cmdAddEditInfo = new System.Windows.Forms.Button();
            this.gpTags = new System.Windows.Forms.GroupBox();
            this.cmdAddSelectedInfoMain = new System.Windows.Forms.Button();
            this.cmdShowTaggedMain = new System.Windows.Forms.Button();
            this.lblShowTagged = new System.Windows.Forms.Label();
            this.cmdStop2 = new System.Windows.Forms.Button();
            this.lblDragTag = new System.Windows.Forms.Label();
            this.chkListTags = new ListBoxWithToolTip.ToolTipListBox();
            this.splitShow = new System.Windows.Forms.SplitContainer();
            this.cmdRefreshInfo = new System.Windows.Forms.Button();
            this.lblShowFile = new System.Windows.Forms.Label();
            this.lblGrid = new System.Windows.Forms.Label();
            this.cmdRefreshGrid = new System.Windows.Forms.Button();
            this.cmdAddSelectedTags = new System.Windows.Forms.Button();
            this.cmdDeleteSelectedTags = new System.Windows.Forms.Button();
            this.dgTagged = new System.Windows.Forms.DataGridView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtShow = new System.Windows.Forms.TextBox();
            this.lblPreviewError = new System.Windows.Forms.Label();
            this.lblNoPreview = new System.Windows.Forms.Label();
            this.axShow = new AxWMPLib.AxWindowsMediaPlayer();
            this.pbShow = new System.Windows.Forms.PictureBox();
            this.pvShow = new PreviewHandlers.PreviewHandlerHost();
            this.tmrVideo = new System.Windows.Forms.Timer(this.components);
            this.tmrTagNameDesc = new System.Windows.Forms.Timer(this.components);
            this.tmrchkList = new System.Windows.Forms.Timer(this.components);
            this.cmListTags = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tmrPreview = new System.Windows.Forms.Timer(this.components);
            this.tmrTaggedUpdate = new System.Windows.Forms.Timer(this.components);
            this.tmrLoad = new System.Windows.Forms.Timer(this.components);
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.gpView.SuspendLayout();
            this.gpTagCombine.SuspendLayout();
            this.gpInput.SuspendLayout();
            this.gpActions.SuspendLayout();
            this.gpTags.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitShow)).BeginInit();
            this.splitShow.Panel1.SuspendLayout();
            this.splitShow.Panel2.SuspendLayout();
            this.splitShow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgTagged)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axShow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbShow)).BeginInit();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.Location = new System.Drawing.Point(29, 651);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(703, 53);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Text = "Status";
            this.lblStatus.TextChanged += new System.EventHandler(this.lblStatus_TextChanged);
            // 
            // lblTagProgress
            // 
            this.lblTagProgress.AutoEllipsis = true;
            this.lblTagProgress.Location = new System.Drawing.Point(30, 605);
            this.lblTagProgress.Name = "lblTagProgress";
            this.lblTagProgress.Size = new System.Drawing.Size(774, 35);
            this.lblTagProgress.TabIndex = 6;
            this.lblTagProgress.Text = "Tag Progress";
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.toolStripEdit,
            this.licenseToolStripMenuItem,
            this.autoRuleToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1385, 28);
            this.menuStrip1.TabIndex = 7;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileOpenToolStripMenuItem,
            this.folderOpenToolStripMenuItem,
            this.tagFolderToolStripMenuItem,
            this.tagWebPageToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(46, 24);
            this.fileToolStripMenuItem.Text = "File";
            this.fileToolStripMenuItem.Click += new System.EventHandler(this.fileToolStripMenuItem_Click);
            // 
            // fileOpenToolStripMenuItem
            // 
            this.fileOpenToolStripMenuItem.Name = "fileOpenToolStripMenuItem";
            this.fileOpenToolStripMenuItem.Size = new System.Drawing.Size(226, 26);
            this.fileOpenToolStripMenuItem.Text = "Tag File(s)..";
            this.fileOpenToolStripMenuItem.ToolTipText = "Select one or more files for tagging";
            this.fileOpenToolStripMenuItem.Click += new System.EventHandler(this.fileOpenToolStripMenuItem_Click);
            // 
            // folderOpenToolStripMenuItem
            // 
            this.folderOpenToolStripMenuItem.Name = "folderOpenToolStripMenuItem";
            this.folderOpenToolStripMenuItem.Size = new System.Drawing.Size(226, 26);
            this.folderOpenToolStripMenuItem.Text = "Tag File(s) in Folder..";
            this.folderOpenToolStripMenuItem.ToolTipText = "Select files in folder for tagging (optionally include subfolders)";
            this.folderOpenToolStripMenuItem.Click += new System.EventHandler(this.folderOpenToolStripMenuItem_Click);
            // 
            // tagFolderToolStripMenuItem
            // 
            this.tagFolderToolStripMenuItem.Name = "tagFolderToolStripMenuItem";
            this.tagFolderToolStripMenuItem.Size = new System.Drawing.Size(226, 26);
            this.tagFolderToolStripMenuItem.Text = "Tag Folder(s)";
            this.tagFolderToolStripMenuItem.Click += new System.EventHandler(this.tagFolderToolStripMenuItem_Click);
            // 
            // tagWebPageToolStripMenuItem
            // 
            this.tagWebPageToolStripMenuItem.Name = "tagWebPageToolStripMenuItem";
            this.tagWebPageToolStripMenuItem.Size = new System.Drawing.Size(226, 26);
            this.tagWebPageToolStripMenuItem.Text = "Tag Web Page(s)";
            this.tagWebPageToolStripMenuItem.Click += new System.EventHandler(this.tagWebPageToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(226, 26);
            this.optionsToolStripMenuItem.Text = "Options..";
            this.optionsToolStripMenuItem.ToolTipText = "Set Tagging Options (Copy, Move, Shortcuts)";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportInfoToolStripMenuItem});
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(226, 26);
            this.exportToolStripMenuItem.Text = "Export..";
            this.exportToolStripMenuItem.ToolTipText = "Export Tagged Files to Zip Archive";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // exportInfoToolStripMenuItem
            // 
            this.exportInfoToolStripMenuItem.Image = global::SetTagsNS.Properties.Resources.InfoBig;
            this.exportInfoToolStripMenuItem.Name = "exportInfoToolStripMenuItem";
            this.exportInfoToolStripMenuItem.Size = new System.Drawing.Size(165, 26);
            this.exportInfoToolStripMenuItem.Text = "Export Info";
            this.exportInfoToolStripMenuItem.Click += new System.EventHandler(this.exportInfoToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(226, 26);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.facetFolderToolStripMenuItem,
            this.filterToolStripMenuItem,
            this.setImageDatesToolStripMenuItem,
            this.setShortcutDatesToolStripMenuItem,
            this.createFacetsToolStripMenuItem,
            this.deleteAllToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(49, 24);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // facetFolderToolStripMenuItem
            // 
            this.facetFolderToolStripMenuItem.Name = "facetFolderToolStripMenuItem";
            this.facetFolderToolStripMenuItem.Size = new System.Drawing.Size(214, 26);
            this.facetFolderToolStripMenuItem.Text = "Facet Folder..";
            this.facetFolderToolStripMenuItem.ToolTipText = "Define Facet Folder";
            this.facetFolderToolStripMenuItem.Click += new System.EventHandler(this.facetFolderToolStripMenuItem_Click);
            // 
            // filterToolStripMenuItem
            // 
            this.filterToolStripMenuItem.Name = "filterToolStripMenuItem";
            this.filterToolStripMenuItem.Size = new System.Drawing.Size(214, 26);
            this.filterToolStripMenuItem.Text = "Filter..";
            this.filterToolStripMenuItem.ToolTipText = "Define filter to include or exclude from tagging";
            this.filterToolStripMenuItem.Click += new System.EventHandler(this.filterToolStripMenuItem_Click);
            // 
            // setImageDatesToolStripMenuItem
            // 
            this.setImageDatesToolStripMenuItem.Name = "setImageDatesToolStripMenuItem";
            this.setImageDatesToolStripMenuItem.Size = new System.Drawing.Size(214, 26);
            this.setImageDatesToolStripMenuItem.Text = "Set Image Dates";
            this.setImageDatesToolStripMenuItem.Visible = false;
            this.setImageDatesToolStripMenuItem.Click += new System.EventHandler(this.setImageDatesToolStripMenuItem_Click);
            // 
            // setShortcutDatesToolStripMenuItem
            // 
            this.setShortcutDatesToolStripMenuItem.Name = "setShortcutDatesToolStripMenuItem";
            this.setShortcutDatesToolStripMenuItem.Size = new System.Drawing.Size(214, 26);
            this.setShortcutDatesToolStripMenuItem.Text = "Set Shortcut Dates";
            this.setShortcutDatesToolStripMenuItem.Visible = false;
            this.setShortcutDatesToolStripMenuItem.Click += new System.EventHandler(this.setShortcutDatesToolStripMenuItem_Click);
            // 
            // createFacetsToolStripMenuItem
            // 
            this.createFacetsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripMenuItem});
            this.createFacetsToolStripMenuItem.Name = "createFacetsToolStripMenuItem";
            this.createFacetsToolStripMenuItem.Size = new System.Drawing.Size(214, 26);
            this.createFacetsToolStripMenuItem.Text = "Create Facets";
            this.createFacetsToolStripMenuItem.ToolTipText = "Create Facet Folder from Input Data";
            this.createFacetsToolStripMenuItem.Click += new System.EventHandler(this.createFacetsToolStripMenuItem_Click);
            // 
            // infoToolStripMenuItem
            // 
            this.infoToolStripMenuItem.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.infoToolStripMenuItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
            this.infoToolStripMenuItem.Size = new System.Drawing.Size(83, 26);
            this.infoToolStripMenuItem.Click += new System.EventHandler(this.infoToolStripMenuItem_Click);
            // 
            // deleteAllToolStripMenuItem
            // 
            this.deleteAllToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripMenuItem1});
            this.deleteAllToolStripMenuItem.Name = "deleteAllToolStripMenuItem";
            this.deleteAllToolStripMenuItem.Size = new System.Drawing.Size(214, 26);
            this.deleteAllToolStripMenuItem.Text = "Delete All Tags";
            this.deleteAllToolStripMenuItem.ToolTipText = "Delete All Tags from All Files or Input Data";
            this.deleteAllToolStripMenuItem.Click += new System.EventHandler(this.deleteAllToolStripMenuItem_Click);
            // 
            // infoToolStripMenuItem1
            // 
            this.infoToolStripMenuItem1.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.infoToolStripMenuItem1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.infoToolStripMenuItem1.Name = "infoToolStripMenuItem1";
            this.infoToolStripMenuItem1.Size = new System.Drawing.Size(83, 26);
            this.infoToolStripMenuItem1.Click += new System.EventHandler(this.infoToolStripMenuItem1_Click);
            // 
            // toolStripEdit
            // 
            this.toolStripEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ErrorsToolStripMenuItem,
            this.viewBoxToolStripMenuItem,
            this.inputDataBoxToolStripMenuItem});
            this.toolStripEdit.Name = "toolStripEdit";
            this.toolStripEdit.Size = new System.Drawing.Size(55, 24);
            this.toolStripEdit.Text = "View";
            // 
            // ErrorsToolStripMenuItem
            // 
            this.ErrorsToolStripMenuItem.Name = "ErrorsToolStripMenuItem";
            this.ErrorsToolStripMenuItem.Size = new System.Drawing.Size(191, 26);
            this.ErrorsToolStripMenuItem.Text = "Errors";
            this.ErrorsToolStripMenuItem.Click += new System.EventHandler(this.ErrorsToolStripMenuItem_Click);
            // 
            // viewBoxToolStripMenuItem
            // 
            this.viewBoxToolStripMenuItem.Name = "viewBoxToolStripMenuItem";
            this.viewBoxToolStripMenuItem.Size = new System.Drawing.Size(191, 26);
            this.viewBoxToolStripMenuItem.Text = "View Box";
            this.viewBoxToolStripMenuItem.Click += new System.EventHandler(this.viewBoxToolStripMenuItem_Click);
            // 
            // inputDataBoxToolStripMenuItem
            // 
            this.inputDataBoxToolStripMenuItem.Name = "inputDataBoxToolStripMenuItem";
            this.inputDataBoxToolStripMenuItem.Size = new System.Drawing.Size(191, 26);
            this.inputDataBoxToolStripMenuItem.Text = "Input Data Box";
            this.inputDataBoxToolStripMenuItem.Click += new System.EventHandler(this.inputDataBoxToolStripMenuItem_Click);
            // 
            // licenseToolStripMenuItem
            // 
            this.licenseToolStripMenuItem.Name = "licenseToolStripMenuItem";
            this.licenseToolStripMenuItem.Size = new System.Drawing.Size(71, 24);
            this.licenseToolStripMenuItem.Text = "License";
            this.licenseToolStripMenuItem.Click += new System.EventHandler(this.licenseToolStripMenuItem_Click);
            // 
            // autoRuleToolStripMenuItem
            // 
            this.autoRuleToolStripMenuItem.Name = "autoRuleToolStripMenuItem";
            this.autoRuleToolStripMenuItem.Size = new System.Drawing.Size(123, 24);
            this.autoRuleToolStripMenuItem.Text = "Auto-Tag Rules";
            this.autoRuleToolStripMenuItem.Click += new System.EventHandler(this.autoRuleToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.hintsToolStripMenuItem,
            this.manualToolStripMenuItem,
            this.fAQToolStripMenuItem,
            this.supportToolStripMenuItem,
            this.videosToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(55, 24);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(224, 26);
            this.helpToolStripMenuItem1.Text = "Help..";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // hintsToolStripMenuItem
            // 
            this.hintsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addTagsToolStripMenuItem,
            this.viewTagsToolStripMenuItem,
            this.editAppliedTagsToolStripMenuItem});
            this.hintsToolStripMenuItem.Name = "hintsToolStripMenuItem";
            this.hintsToolStripMenuItem.Size = new System.Drawing.Size(224, 26);
            this.hintsToolStripMenuItem.Text = "Hints";
            // 
            // addTagsToolStripMenuItem
            // 
            this.addTagsToolStripMenuItem.Name = "addTagsToolStripMenuItem";
            this.addTagsToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.addTagsToolStripMenuItem.Text = "Add Tags";
            this.addTagsToolStripMenuItem.Click += new System.EventHandler(this.addTagsToolStripMenuItem_Click);
            // 
            // viewTagsToolStripMenuItem
            // 
            this.viewTagsToolStripMenuItem.Name = "viewTagsToolStripMenuItem";
            this.viewTagsToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.viewTagsToolStripMenuItem.Text = "View Tags";
            this.viewTagsToolStripMenuItem.Click += new System.EventHandler(this.viewTagsToolStripMenuItem_Click);
            // 
            // editAppliedTagsToolStripMenuItem
            // 
            this.editAppliedTagsToolStripMenuItem.Name = "editAppliedTagsToolStripMenuItem";
            this.editAppliedTagsToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.editAppliedTagsToolStripMenuItem.Text = "Edit  Applied Tags";
            this.editAppliedTagsToolStripMenuItem.Click += new System.EventHandler(this.editAppliedTagsToolStripMenuItem_Click);
            // 
            // manualToolStripMenuItem
            // 
            this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
            this.manualToolStripMenuItem.Size = new System.Drawing.Size(224, 26);
            this.manualToolStripMenuItem.Text = "Manual";
            this.manualToolStripMenuItem.Click += new System.EventHandler(this.manualToolStripMenuItem_Click);
            // 
            // fAQToolStripMenuItem
            // 
            this.fAQToolStripMenuItem.Name = "fAQToolStripMenuItem";
            this.fAQToolStripMenuItem.Size = new System.Drawing.Size(224, 26);
            this.fAQToolStripMenuItem.Text = "FAQ..";
            this.fAQToolStripMenuItem.Click += new System.EventHandler(this.fAQToolStripMenuItem_Click);
            // 
            // supportToolStripMenuItem
            // 
            this.supportToolStripMenuItem.Name = "supportToolStripMenuItem";
            this.supportToolStripMenuItem.Size = new System.Drawing.Size(224, 26);
            this.supportToolStripMenuItem.Text = "Support";
            this.supportToolStripMenuItem.Click += new System.EventHandler(this.supportToolStripMenuItem_Click);
            // 
            // videosToolStripMenuItem
            // 
            this.videosToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.overviewToolStripMenuItem,
            this.operationToolStripMenuItem});
            this.videosToolStripMenuItem.Name = "videosToolStripMenuItem";
            this.videosToolStripMenuItem.Size = new System.Drawing.Size(224, 26);
            this.videosToolStripMenuItem.Text = "Videos";
            // 
            // overviewToolStripMenuItem
            // 
            this.overviewToolStripMenuItem.Name = "overviewToolStripMenuItem";
            this.overviewToolStripMenuItem.Size = new System.Drawing.Size(159, 26);
            this.overviewToolStripMenuItem.Text = "Overview";
            this.overviewToolStripMenuItem.Click += new System.EventHandler(this.overviewToolStripMenuItem_Click);
            // 
            // operationToolStripMenuItem
            // 
            this.operationToolStripMenuItem.Name = "operationToolStripMenuItem";
            this.operationToolStripMenuItem.Size = new System.Drawing.Size(159, 26);
            this.operationToolStripMenuItem.Text = "Operation";
            this.operationToolStripMenuItem.Click += new System.EventHandler(this.operationToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(224, 26);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Multiselect = true;
            this.openFileDialog1.ReadOnlyChecked = true;
            // 
            // gpView
            // 
            this.gpView.Controls.Add(this.cmdShowNoneInfo);
            this.gpView.Controls.Add(this.cmdShowAllInfo);
            this.gpView.Controls.Add(this.cmdShowInputInfo);
            this.gpView.Controls.Add(this.cmdShowTaggedInfo);
            this.gpView.Controls.Add(this.cmdShowInput);
            this.gpView.Controls.Add(this.cmdShowNone);
            this.gpView.Controls.Add(this.cmdShowAll);
            this.gpView.Controls.Add(this.cmdShowTagged);
            this.gpView.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gpView.Location = new System.Drawing.Point(598, 196);
            this.gpView.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gpView.Name = "gpView";
            this.gpView.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gpView.Size = new System.Drawing.Size(220, 339);
            this.gpView.TabIndex = 55;
            this.gpView.TabStop = false;
            this.gpView.Text = " View";
            // 
            // cmdShowNoneInfo
            // 
            this.cmdShowNoneInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdShowNoneInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdShowNoneInfo.Location = new System.Drawing.Point(173, 172);
            this.cmdShowNoneInfo.Name = "cmdShowNoneInfo";
            this.cmdShowNoneInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdShowNoneInfo.TabIndex = 74;
            this.cmdShowNoneInfo.UseVisualStyleBackColor = true;
            this.cmdShowNoneInfo.Click += new System.EventHandler(this.cmdShowNoneInfo_Click);
            // 
            // cmdShowAllInfo
            // 
            this.cmdShowAllInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdShowAllInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdShowAllInfo.Location = new System.Drawing.Point(173, 121);
            this.cmdShowAllInfo.Name = "cmdShowAllInfo";
            this.cmdShowAllInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdShowAllInfo.TabIndex = 73;
            this.cmdShowAllInfo.UseVisualStyleBackColor = true;
            this.cmdShowAllInfo.Click += new System.EventHandler(this.cmdShowAllInfo_Click);
            // 
            // cmdShowInputInfo
            // 
            this.cmdShowInputInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdShowInputInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdShowInputInfo.Location = new System.Drawing.Point(173, 35);
            this.cmdShowInputInfo.Name = "cmdShowInputInfo";
            this.cmdShowInputInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdShowInputInfo.TabIndex = 72;
            this.cmdShowInputInfo.UseVisualStyleBackColor = true;
            this.cmdShowInputInfo.Click += new System.EventHandler(this.cmdShowInputInfo_Click);
            // 
            // cmdShowTaggedInfo
            // 
            this.cmdShowTaggedInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdShowTaggedInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdShowTaggedInfo.Location = new System.Drawing.Point(173, 78);
            this.cmdShowTaggedInfo.Name = "cmdShowTaggedInfo";
            this.cmdShowTaggedInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdShowTaggedInfo.TabIndex = 71;
            this.cmdShowTaggedInfo.UseVisualStyleBackColor = true;
            this.cmdShowTaggedInfo.Click += new System.EventHandler(this.cmdShowTaggedInfo_Click);
            // 
            // cmdShowInput
            // 
            this.cmdShowInput.Enabled = false;
            this.cmdShowInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdShowInput.Location = new System.Drawing.Point(21, 29);
            this.cmdShowInput.Name = "cmdShowInput";
            this.cmdShowInput.Size = new System.Drawing.Size(134, 31);
            this.cmdShowInput.TabIndex = 70;
            this.cmdShowInput.Text = "Input Data";
            this.cmdShowInput.UseVisualStyleBackColor = true;
            this.cmdShowInput.Click += new System.EventHandler(this.cmdShowInput_Click);
            // 
            // cmdShowNone
            // 
            this.cmdShowNone.Enabled = false;
            this.cmdShowNone.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdShowNone.Location = new System.Drawing.Point(21, 170);
            this.cmdShowNone.Name = "cmdShowNone";
            this.cmdShowNone.Size = new System.Drawing.Size(132, 30);
            this.cmdShowNone.TabIndex = 69;
            this.cmdShowNone.Text = "Not Tagged";
            this.cmdShowNone.UseVisualStyleBackColor = true;
            this.cmdShowNone.Click += new System.EventHandler(this.cmdShowNone_Click);
            // 
            // cmdShowAll
            // 
            this.cmdShowAll.Enabled = false;
            this.cmdShowAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdShowAll.Location = new System.Drawing.Point(21, 118);
            this.cmdShowAll.Name = "cmdShowAll";
            this.cmdShowAll.Size = new System.Drawing.Size(132, 30);
            this.cmdShowAll.TabIndex = 68;
            this.cmdShowAll.Text = "All Tagged";
            this.cmdShowAll.UseVisualStyleBackColor = true;
            this.cmdShowAll.Click += new System.EventHandler(this.cmdShowAll_Click);
            // 
            // cmdShowTagged
            // 
            this.cmdShowTagged.Enabled = false;
            this.cmdShowTagged.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdShowTagged.Location = new System.Drawing.Point(21, 72);
            this.cmdShowTagged.Name = "cmdShowTagged";
            this.cmdShowTagged.Size = new System.Drawing.Size(132, 30);
            this.cmdShowTagged.TabIndex = 67;
            this.cmdShowTagged.Text = "Show Tagged";
            this.cmdShowTagged.UseVisualStyleBackColor = true;
            this.cmdShowTagged.Click += new System.EventHandler(this.cmdShowTagged_Click);
            // 
            // gpTagCombine
            // 
            this.gpTagCombine.Controls.Add(this.radioAnd);
            this.gpTagCombine.Controls.Add(this.radioOr);
            this.gpTagCombine.Enabled = false;
            this.gpTagCombine.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gpTagCombine.Location = new System.Drawing.Point(222, 309);
            this.gpTagCombine.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gpTagCombine.Name = "gpTagCombine";
            this.gpTagCombine.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gpTagCombine.Size = new System.Drawing.Size(131, 63);
            this.gpTagCombine.TabIndex = 60;
            this.gpTagCombine.TabStop = false;
            this.gpTagCombine.Text = "Tag Conjunction";
            // 
            // radioAnd
            // 
            this.radioAnd.AutoSize = true;
            this.radioAnd.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioAnd.Location = new System.Drawing.Point(72, 36);
            this.radioAnd.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioAnd.Name = "radioAnd";
            this.radioAnd.Size = new System.Drawing.Size(54, 21);
            this.radioAnd.TabIndex = 1;
            this.radioAnd.Text = "And";
            this.radioAnd.UseVisualStyleBackColor = true;
            this.radioAnd.CheckedChanged += new System.EventHandler(this.radioAnd_CheckedChanged_1);
            // 
            // radioOr
            // 
            this.radioOr.AutoSize = true;
            this.radioOr.Checked = true;
            this.radioOr.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioOr.Location = new System.Drawing.Point(10, 36);
            this.radioOr.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioOr.Name = "radioOr";
            this.radioOr.Size = new System.Drawing.Size(45, 21);
            this.radioOr.TabIndex = 0;
            this.radioOr.TabStop = true;
            this.radioOr.Text = "Or";
            this.radioOr.UseVisualStyleBackColor = true;
            this.radioOr.CheckedChanged += new System.EventHandler(this.radioOr_CheckedChanged_1);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // gpInput
            // 
            this.gpInput.Controls.Add(this.cmdLoadInfo);
            this.gpInput.Controls.Add(this.cmdStopLoad);
            this.gpInput.Controls.Add(this.txtSearch);
            this.gpInput.Controls.Add(this.lblTagLabel);
            this.gpInput.Controls.Add(this.txtTags);
            this.gpInput.Controls.Add(this.lblFile);
            this.gpInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gpInput.Location = new System.Drawing.Point(26, 38);
            this.gpInput.Name = "gpInput";
            this.gpInput.Size = new System.Drawing.Size(778, 140);
            this.gpInput.TabIndex = 68;
            this.gpInput.TabStop = false;
            this.gpInput.Text = "Input File(s) /Folder(s) /Mail(s) /URL(s)";
            this.gpInput.Enter += new System.EventHandler(this.gpInput_Enter);
            // 
            // cmdLoadInfo
            // 
            this.cmdLoadInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdLoadInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdLoadInfo.Location = new System.Drawing.Point(745, 60);
            this.cmdLoadInfo.Name = "cmdLoadInfo";
            this.cmdLoadInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdLoadInfo.TabIndex = 85;
            this.cmdLoadInfo.UseVisualStyleBackColor = true;
            this.cmdLoadInfo.Click += new System.EventHandler(this.cmdLoadInfo_Click);
            // 
            // cmdStopLoad
            // 
            this.cmdStopLoad.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdStopLoad.Location = new System.Drawing.Point(678, 28);
            this.cmdStopLoad.Name = "cmdStopLoad";
            this.cmdStopLoad.Size = new System.Drawing.Size(91, 35);
            this.cmdStopLoad.TabIndex = 77;
            this.cmdStopLoad.Text = "Stop Load";
            this.cmdStopLoad.UseVisualStyleBackColor = true;
            this.cmdStopLoad.Visible = false;
            this.cmdStopLoad.Click += new System.EventHandler(this.cmdStopLoad_Click);
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new System.Drawing.Point(678, 76);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(91, 22);
            this.txtSearch.TabIndex = 57;
            this.txtSearch.Visible = false;
            // 
            // lblTagLabel
            // 
            this.lblTagLabel.AutoSize = true;
            this.lblTagLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTagLabel.Location = new System.Drawing.Point(8, 84);
            this.lblTagLabel.Name = "lblTagLabel";
            this.lblTagLabel.Size = new System.Drawing.Size(101, 17);
            this.lblTagLabel.TabIndex = 8;
            this.lblTagLabel.Text = "Tag(s) for item";
            // 
            // txtTags
            // 
            this.txtTags.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTags.Location = new System.Drawing.Point(11, 104);
            this.txtTags.Multiline = true;
            this.txtTags.Name = "txtTags";
            this.txtTags.ReadOnly = true;
            this.txtTags.Size = new System.Drawing.Size(758, 23);
            this.txtTags.TabIndex = 7;
            // 
            // lblFile
            // 
            this.lblFile.AllowDrop = true;
            this.lblFile.BackColor = System.Drawing.Color.LightGoldenrodYellow;
            this.lblFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFile.Location = new System.Drawing.Point(8, 24);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(761, 60);
            this.lblFile.TabIndex = 6;
            this.lblFile.Text = "lblFile";
            this.lblFile.DragDrop += new System.Windows.Forms.DragEventHandler(this.lblFile_DragDrop);
            this.lblFile.DragEnter += new System.Windows.Forms.DragEventHandler(this.lblFile_DragEnter);
            // 
            // gpActions
            // 
            this.gpActions.Controls.Add(this.cmdStop);
            this.gpActions.Controls.Add(this.cmdAddSelectedInfo);
            this.gpActions.Controls.Add(this.cmdDeleteSelectedInfo);
            this.gpActions.Controls.Add(this.cmdDeleteAllInfo);
            this.gpActions.Controls.Add(this.cmdCreateFacetsInfo);
            this.gpActions.Controls.Add(this.cmdCreateFacets);
            this.gpActions.Controls.Add(this.cmdDeleteAll);
            this.gpActions.Controls.Add(this.cmdDelSelected);
            this.gpActions.Controls.Add(this.cmdApply);
            this.gpActions.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gpActions.Location = new System.Drawing.Point(379, 196);
            this.gpActions.Name = "gpActions";
            this.gpActions.Size = new System.Drawing.Size(213, 277);
            this.gpActions.TabIndex = 70;
            this.gpActions.TabStop = false;
            this.gpActions.Text = "Input Data Actions";
            this.gpActions.Enter += new System.EventHandler(this.gpActions_Enter);
            // 
            // cmdStop
            // 
            this.cmdStop.Enabled = false;
            this.cmdStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdStop.Location = new System.Drawing.Point(91, 64);
            this.cmdStop.Name = "cmdStop";
            this.cmdStop.Size = new System.Drawing.Size(73, 25);
            this.cmdStop.TabIndex = 76;
            this.cmdStop.Text = "Stop";
            this.cmdStop.UseVisualStyleBackColor = true;
            this.cmdStop.Visible = false;
            this.cmdStop.Click += new System.EventHandler(this.cmdStop_Click);
            // 
            // cmdAddSelectedInfo
            // 
            this.cmdAddSelectedInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdAddSelectedInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdAddSelectedInfo.Location = new System.Drawing.Point(177, 32);
            this.cmdAddSelectedInfo.Name = "cmdAddSelectedInfo";
            this.cmdAddSelectedInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdAddSelectedInfo.TabIndex = 75;
            this.cmdAddSelectedInfo.UseVisualStyleBackColor = true;
            this.cmdAddSelectedInfo.Click += new System.EventHandler(this.cmdAddSelectedInfo_Click);
            // 
            // cmdDeleteSelectedInfo
            // 
            this.cmdDeleteSelectedInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdDeleteSelectedInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdDeleteSelectedInfo.Location = new System.Drawing.Point(177, 106);
            this.cmdDeleteSelectedInfo.Name = "cmdDeleteSelectedInfo";
            this.cmdDeleteSelectedInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdDeleteSelectedInfo.TabIndex = 74;
            this.cmdDeleteSelectedInfo.UseVisualStyleBackColor = true;
            this.cmdDeleteSelectedInfo.Click += new System.EventHandler(this.cmdDeleteSelectedInfo_Click);
            // 
            // cmdDeleteAllInfo
            // 
            this.cmdDeleteAllInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdDeleteAllInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdDeleteAllInfo.Location = new System.Drawing.Point(177, 164);
            this.cmdDeleteAllInfo.Name = "cmdDeleteAllInfo";
            this.cmdDeleteAllInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdDeleteAllInfo.TabIndex = 73;
            this.cmdDeleteAllInfo.UseVisualStyleBackColor = true;
            this.cmdDeleteAllInfo.Visible = false;
            this.cmdDeleteAllInfo.Click += new System.EventHandler(this.cmdDeleteAllInfo_Click);
            // 
            // cmdCreateFacetsInfo
            // 
            this.cmdCreateFacetsInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdCreateFacetsInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdCreateFacetsInfo.Location = new System.Drawing.Point(177, 225);
            this.cmdCreateFacetsInfo.Name = "cmdCreateFacetsInfo";
            this.cmdCreateFacetsInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdCreateFacetsInfo.TabIndex = 72;
            this.cmdCreateFacetsInfo.UseVisualStyleBackColor = true;
            this.cmdCreateFacetsInfo.Visible = false;
            this.cmdCreateFacetsInfo.Click += new System.EventHandler(this.cmdCreateFacetsInfo_Click);
            // 
            // cmdCreateFacets
            // 
            this.cmdCreateFacets.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdCreateFacets.Location = new System.Drawing.Point(23, 222);
            this.cmdCreateFacets.Name = "cmdCreateFacets";
            this.cmdCreateFacets.Size = new System.Drawing.Size(148, 30);
            this.cmdCreateFacets.TabIndex = 71;
            this.cmdCreateFacets.Text = "Create Facets";
            this.cmdCreateFacets.UseVisualStyleBackColor = true;
            this.cmdCreateFacets.Visible = false;
            this.cmdCreateFacets.Click += new System.EventHandler(this.cmdCreateFacets_Click);
            // 
            // cmdDeleteAll
            // 
            this.cmdDeleteAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdDeleteAll.Location = new System.Drawing.Point(25, 163);
            this.cmdDeleteAll.Name = "cmdDeleteAll";
            this.cmdDeleteAll.Size = new System.Drawing.Size(148, 30);
            this.cmdDeleteAll.TabIndex = 70;
            this.cmdDeleteAll.Text = "Delete All";
            this.cmdDeleteAll.UseVisualStyleBackColor = true;
            this.cmdDeleteAll.Visible = false;
            this.cmdDeleteAll.Click += new System.EventHandler(this.cmdDeleteAll_Click);
            // 
            // cmdDelSelected
            // 
            this.cmdDelSelected.Enabled = false;
            this.cmdDelSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdDelSelected.Location = new System.Drawing.Point(25, 104);
            this.cmdDelSelected.Name = "cmdDelSelected";
            this.cmdDelSelected.Size = new System.Drawing.Size(148, 30);
            this.cmdDelSelected.TabIndex = 69;
            this.cmdDelSelected.Text = "Delete Tag(s)";
            this.cmdDelSelected.UseVisualStyleBackColor = true;
            this.cmdDelSelected.Click += new System.EventHandler(this.cmdDelSelected_Click);
            // 
            // cmdApply
            // 
            this.cmdApply.Enabled = false;
            this.cmdApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdApply.Location = new System.Drawing.Point(23, 28);
            this.cmdApply.Name = "cmdApply";
            this.cmdApply.Size = new System.Drawing.Size(148, 30);
            this.cmdApply.TabIndex = 68;
            this.cmdApply.Text = "Add Tag(s)";
            this.cmdApply.UseVisualStyleBackColor = true;
            this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
            // 
            // tmrPictureView
            // 
            this.tmrPictureView.Tick += new System.EventHandler(this.tmrPictureView_Tick);
            // 
            // cboTagOrder
            // 
            this.cboTagOrder.FormattingEnabled = true;
            this.cboTagOrder.Items.AddRange(new object[] {
            "Tag Name",
            "Description",
            "Date"});
            this.cboTagOrder.Location = new System.Drawing.Point(94, 208);
            this.cboTagOrder.Name = "cboTagOrder";
            this.cboTagOrder.Size = new System.Drawing.Size(152, 24);
            this.cboTagOrder.TabIndex = 57;
            this.cboTagOrder.Text = "Tag Name";
            this.cboTagOrder.SelectedIndexChanged += new System.EventHandler(this.cboTagOrder_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(23, 209);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 17);
            this.label2.TabIndex = 58;
            this.label2.Text = "Order By";
            // 
            // cmdClearAll
            // 
            this.cmdClearAll.Location = new System.Drawing.Point(252, 209);
            this.cmdClearAll.Name = "cmdClearAll";
            this.cmdClearAll.Size = new System.Drawing.Size(73, 23);
            this.cmdClearAll.TabIndex = 59;
            this.cmdClearAll.Text = "Clear All";
            this.cmdClearAll.UseVisualStyleBackColor = true;
            this.cmdClearAll.Click += new System.EventHandler(this.cmdClearAll_Click);
            // 
            // cmdAddEditTags
            // 
            this.cmdAddEditTags.Enabled = false;
            this.cmdAddEditTags.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAddEditTags.Location = new System.Drawing.Point(16, 301);
            this.cmdAddEditTags.Name = "cmdAddEditTags";
            this.cmdAddEditTags.Size = new System.Drawing.Size(146, 30);
            this.cmdAddEditTags.TabIndex = 71;
            this.cmdAddEditTags.Text = "Edit Tag List";
            this.cmdAddEditTags.UseVisualStyleBackColor = true;
            this.cmdAddEditTags.Click += new System.EventHandler(this.cmdAddEditTags_Click);
            // 
            // cmdAddEditInfo
            // 
            this.cmdAddEditInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdAddEditInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdAddEditInfo.Location = new System.Drawing.Point(168, 304);
            this.cmdAddEditInfo.Name = "cmdAddEditInfo";
            this.cmdAddEditInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdAddEditInfo.TabIndex = 73;
            this.cmdAddEditInfo.UseVisualStyleBackColor = true;
            this.cmdAddEditInfo.Click += new System.EventHandler(this.cmdAddEditInfo_Click);
            // 
            // gpTags
            // 
            this.gpTags.Controls.Add(this.cmdAddSelectedInfoMain);
            this.gpTags.Controls.Add(this.cmdShowTaggedMain);
            this.gpTags.Controls.Add(this.cmdAddEditInfo);
            this.gpTags.Controls.Add(this.lblShowTagged);
            this.gpTags.Controls.Add(this.cmdStop2);
            this.gpTags.Controls.Add(this.lblDragTag);
            this.gpTags.Controls.Add(this.gpTagCombine);
            this.gpTags.Controls.Add(this.chkListTags);
            this.gpTags.Controls.Add(this.cmdAddEditTags);
            this.gpTags.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gpTags.Location = new System.Drawing.Point(13, 184);
            this.gpTags.Name = "gpTags";
            this.gpTags.Size = new System.Drawing.Size(360, 416);
            this.gpTags.TabIndex = 74;
            this.gpTags.TabStop = false;
            this.gpTags.Text = "Tags";
            // 
            // cmdAddSelectedInfoMain
            // 
            this.cmdAddSelectedInfoMain.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdAddSelectedInfoMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdAddSelectedInfoMain.Location = new System.Drawing.Point(168, 373);
            this.cmdAddSelectedInfoMain.Name = "cmdAddSelectedInfoMain";
            this.cmdAddSelectedInfoMain.Size = new System.Drawing.Size(24, 24);
            this.cmdAddSelectedInfoMain.TabIndex = 82;
            this.cmdAddSelectedInfoMain.UseVisualStyleBackColor = true;
            this.cmdAddSelectedInfoMain.Click += new System.EventHandler(this.cmdAddSelectedInfoMain_Click);
            // 
            // cmdShowTaggedMain
            // 
            this.cmdShowTaggedMain.Enabled = false;
            this.cmdShowTaggedMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdShowTaggedMain.Location = new System.Drawing.Point(16, 373);
            this.cmdShowTaggedMain.Name = "cmdShowTaggedMain";
            this.cmdShowTaggedMain.Size = new System.Drawing.Size(146, 30);
            this.cmdShowTaggedMain.TabIndex = 81;
            this.cmdShowTaggedMain.Text = "Show Tagged";
            this.cmdShowTaggedMain.UseVisualStyleBackColor = true;
            this.cmdShowTaggedMain.Click += new System.EventHandler(this.cmdShowTaggedMain_Click);
            // 
            // lblShowTagged
            // 
            this.lblShowTagged.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblShowTagged.Location = new System.Drawing.Point(16, 280);
            this.lblShowTagged.Name = "lblShowTagged";
            this.lblShowTagged.Size = new System.Drawing.Size(337, 18);
            this.lblShowTagged.TabIndex = 80;
            this.lblShowTagged.Text = "Right-click on tag(s) to show view options";
            // 
            // cmdStop2
            // 
            this.cmdStop2.Enabled = false;
            this.cmdStop2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdStop2.Location = new System.Drawing.Point(16, 337);
            this.cmdStop2.Name = "cmdStop2";
            this.cmdStop2.Size = new System.Drawing.Size(55, 25);
            this.cmdStop2.TabIndex = 79;
            this.cmdStop2.Text = "Stop";
            this.cmdStop2.UseVisualStyleBackColor = true;
            this.cmdStop2.Visible = false;
            this.cmdStop2.Click += new System.EventHandler(this.cmdStop2_Click);
            // 
            // lblDragTag
            // 
            this.lblDragTag.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDragTag.Location = new System.Drawing.Point(17, 55);
            this.lblDragTag.Name = "lblDragTag";
            this.lblDragTag.Size = new System.Drawing.Size(336, 28);
            this.lblDragTag.TabIndex = 9;
            this.lblDragTag.Text = "No Tags Selected";
            this.lblDragTag.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblDragTag_MouseDown);
            // 
            // chkListTags
            // 
            this.chkListTags.AllowDrop = true;
            this.chkListTags.CheckOnClick = true;
            this.chkListTags.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkListTags.FormattingEnabled = true;
            this.chkListTags.Location = new System.Drawing.Point(16, 84);
            this.chkListTags.Name = "chkListTags";
            this.chkListTags.Size = new System.Drawing.Size(341, 194);
            this.chkListTags.TabIndex = 55;
            this.chkListTags.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chkListTags_ItemCheck);
            this.chkListTags.DragLeave += new System.EventHandler(this.chkListTags_DragLeave);
            this.chkListTags.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chkListTags_MouseDown);
            // 
            // splitShow
            // 
            this.splitShow.Location = new System.Drawing.Point(841, 31);
            this.splitShow.Name = "splitShow";
            this.splitShow.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitShow.Panel1
            // 
            this.splitShow.Panel1.Controls.Add(this.cmdRefreshInfo);
            this.splitShow.Panel1.Controls.Add(this.lblShowFile);
            this.splitShow.Panel1.Controls.Add(this.lblGrid);
            this.splitShow.Panel1.Controls.Add(this.cmdRefreshGrid);
            this.splitShow.Panel1.Controls.Add(this.cmdAddSelectedTags);
            this.splitShow.Panel1.Controls.Add(this.cmdDeleteSelectedTags);
            this.splitShow.Panel1.Controls.Add(this.dgTagged);
            this.splitShow.Panel1.Controls.Add(this.groupBox1);
            this.splitShow.Panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitShow_Panel1_Paint);
            // 
            // splitShow.Panel2
            // 
            this.splitShow.Panel2.Controls.Add(this.txtShow);
            this.splitShow.Panel2.Controls.Add(this.lblPreviewError);
            this.splitShow.Panel2.Controls.Add(this.lblNoPreview);
            this.splitShow.Panel2.Controls.Add(this.axShow);
            this.splitShow.Panel2.Controls.Add(this.pbShow);
            this.splitShow.Panel2.Controls.Add(this.pvShow);
            this.splitShow.Size = new System.Drawing.Size(526, 586);
            this.splitShow.SplitterDistance = 400;
            this.splitShow.TabIndex = 77;
            this.splitShow.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitShow_SplitterMoved);
            // 
            // cmdRefreshInfo
            // 
            this.cmdRefreshInfo.BackgroundImage = global::SetTagsNS.Properties.Resources.InfoBig;
            this.cmdRefreshInfo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdRefreshInfo.Location = new System.Drawing.Point(449, 35);
            this.cmdRefreshInfo.Name = "cmdRefreshInfo";
            this.cmdRefreshInfo.Size = new System.Drawing.Size(24, 24);
            this.cmdRefreshInfo.TabIndex = 84;
            this.cmdRefreshInfo.UseVisualStyleBackColor = true;
            this.cmdRefreshInfo.Click += new System.EventHandler(this.cmdRefreshInfo_Click);
            // 
            // lblShowFile
            // 
            this.lblShowFile.AutoSize = true;
            this.lblShowFile.Location = new System.Drawing.Point(201, 91);
            this.lblShowFile.Name = "lblShowFile";
            this.lblShowFile.Size = new System.Drawing.Size(201, 17);
            this.lblShowFile.TabIndex = 83;
            this.lblShowFile.Text = "Right-click on row to open item";
            // 
            // lblGrid
            // 
            this.lblGrid.AutoSize = true;
            this.lblGrid.Location = new System.Drawing.Point(30, 91);
            this.lblGrid.Name = "lblGrid";
            this.lblGrid.Size = new System.Drawing.Size(107, 17);
            this.lblGrid.TabIndex = 81;
            this.lblGrid.Text = "No items shown";
            // 
            // cmdRefreshGrid
            // 
            this.cmdRefreshGrid.Enabled = false;
            this.cmdRefreshGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdRefreshGrid.Location = new System.Drawing.Point(323, 31);
            this.cmdRefreshGrid.Name = "cmdRefreshGrid";
            this.cmdRefreshGrid.Size = new System.Drawing.Size(120, 30);
            this.cmdRefreshGrid.TabIndex = 80;
            this.cmdRefreshGrid.Text = "Refresh";
            this.cmdRefreshGrid.UseVisualStyleBackColor = true;
            this.cmdRefreshGrid.Click += new System.EventHandler(this.cmdRefreshGrid_Click);
            // 
            // cmdAddSelectedTags
            // 
            this.cmdAddSelectedTags.Enabled = false;
            this.cmdAddSelectedTags.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAddSelectedTags.Location = new System.Drawing.Point(29, 32);
            this.cmdAddSelectedTags.Name = "cmdAddSelectedTags";
            this.cmdAddSelectedTags.Size = new System.Drawing.Size(120, 30);
            this.cmdAddSelectedTags.TabIndex = 79;
            this.cmdAddSelectedTags.Text = "Add Tag(s)";
            this.cmdAddSelectedTags.UseVisualStyleBackColor = true;
            this.cmdAddSelectedTags.Click += new System.EventHandler(this.cmdAddSelectedTags_Click);
            // 
            // cmdDeleteSelectedTags
            // 
            this.cmdDeleteSelectedTags.Enabled = false;
            this.cmdDeleteSelectedTags.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdDeleteSelectedTags.Location = new System.Drawing.Point(176, 30);
            this.cmdDeleteSelectedTags.Name = "cmdDeleteSelectedTags";
            this.cmdDeleteSelectedTags.Size = new System.Drawing.Size(120, 30);
            this.cmdDeleteSelectedTags.TabIndex = 78;
            this.cmdDeleteSelectedTags.Text = "Delete Tag(s)";
            this.cmdDeleteSelectedTags.UseVisualStyleBackColor = true;
            this.cmdDeleteSelectedTags.Click += new System.EventHandler(this.cmdDeleteSelectedTags_Click);
            // 
            // dgTagged
            // 
            this.dgTagged.AllowDrop = true;
            this.dgTagged.AllowUserToAddRows = false;
            this.dgTagged.AllowUserToDeleteRows = false;
            this.dgTagged.ColumnHeadersHeight = 29;
            this.dgTagged.Location = new System.Drawing.Point(33, 111);
            this.dgTagged.Name = "dgTagged";
            this.dgTagged.ReadOnly = true;
            this.dgTagged.RowHeadersWidth = 51;
            this.dgTagged.RowTemplate.Height = 24;
            this.dgTagged.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgTagged.Size = new System.Drawing.Size(461, 286);
            this.dgTagged.TabIndex = 77;
            this.dgTagged.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgTagged_CellClick);
            this.dgTagged.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dgTagged_ColumnWidthChanged);
            this.dgTagged.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgTagged_DataError);
            this.dgTagged.SelectionChanged += new System.EventHandler(this.dgTagged_SelectionChanged);
            this.dgTagged.Click += new System.EventHandler(this.dgTagged_Click);
            this.dgTagged.DragDrop += new System.Windows.Forms.DragEventHandler(this.dgTagged_DragDrop);
            this.dgTagged.DragEnter += new System.Windows.Forms.DragEventHandler(this.dgTagged_DragEnter);
            this.dgTagged.DoubleClick += new System.EventHandler(this.dgTagged_DoubleClick);
            this.dgTagged.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgTagged_MouseDown);
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(21, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(286, 71);
            this.groupBox1.TabIndex = 82;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Selected Items (Select by clicking in grid)";
            // 
            // txtShow
            // 
            this.txtShow.Location = new System.Drawing.Point(3, 12);
            this.txtShow.Multiline = true;
            this.txtShow.Name = "txtShow";
            this.txtShow.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtShow.Size = new System.Drawing.Size(377, 63);
            this.txtShow.TabIndex = 5;
            this.txtShow.Visible = false;
            // 
            // lblPreviewError
            // 
            this.lblPreviewError.AutoSize = true;
            this.lblPreviewError.Location = new System.Drawing.Point(93, 156);
            this.lblPreviewError.Name = "lblPreviewError";
            this.lblPreviewError.Size = new System.Drawing.Size(267, 17);
            this.lblPreviewError.TabIndex = 4;
            this.lblPreviewError.Text = "Error Displaying Preview of Selected File ";
            this.lblPreviewError.Visible = false;
            // 
            // lblNoPreview
            // 
            this.lblNoPreview.AutoSize = true;
            this.lblNoPreview.Location = new System.Drawing.Point(233, 148);
            this.lblNoPreview.Name = "lblNoPreview";
            this.lblNoPreview.Size = new System.Drawing.Size(330, 17);
            this.lblNoPreview.TabIndex = 3;
            this.lblNoPreview.Text = "Preview of Selected File Type Cannot Be Displayed";
            this.lblNoPreview.Visible = false;
            // 
            // axShow
            // 
            this.axShow.Enabled = true;
            this.axShow.Location = new System.Drawing.Point(52, -31);
            this.axShow.Name = "axShow";
            this.axShow.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShow.OcxState")));
            this.axShow.Size = new System.Drawing.Size(314, 158);
            this.axShow.TabIndex = 2;
            this.axShow.Visible = false;
            // 
            // pbShow
            // 
            this.pbShow.Location = new System.Drawing.Point(21, 10);
            this.pbShow.Name = "pbShow";
            this.pbShow.Size = new System.Drawing.Size(192, 143);
            this.pbShow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbShow.TabIndex = 1;
            this.pbShow.TabStop = false;
            this.pbShow.Visible = false;
            // 
            // pvShow
            // 
            this.pvShow.Location = new System.Drawing.Point(33, 0);
            this.pvShow.Name = "pvShow";
            this.pvShow.Size = new System.Drawing.Size(471, 145);
            this.pvShow.TabIndex = 0;
            // 
            // tmrVideo
            // 
            this.tmrVideo.Interval = 1000;
            this.tmrVideo.Tick += new System.EventHandler(this.tmrVideo_Tick);
            // 
            // tmrTagNameDesc
            // 
            this.tmrTagNameDesc.Enabled = true;
            this.tmrTagNameDesc.Interval = 5000;
            this.tmrTagNameDesc.Tick += new System.EventHandler(this.tmrTagNameDesc_Tick);
            // 
            // tmrchkList
            // 
            this.tmrchkList.Tick += new System.EventHandler(this.tmrchkList_Tick);
            // 
            // cmListTags
            // 
            this.cmListTags.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmListTags.Name = "cmListTags";
            this.cmListTags.Size = new System.Drawing.Size(61, 4);
            this.cmListTags.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmListTags_ItemClicked);
            // 
            // tmrPreview
            // 
            this.tmrPreview.Interval = 50;
            this.tmrPreview.Tick += new System.EventHandler(this.tmrPreview_Tick);
            // 
            // tmrTaggedUpdate
            // 
            this.tmrTaggedUpdate.Enabled = true;
            this.tmrTaggedUpdate.Interval = 1000;
            this.tmrTaggedUpdate.Tick += new System.EventHandler(this.tmrTaggedUpdate_Tick);
            // 
            // tmrLoad
            // 
            this.tmrLoad.Interval = 1000;
            this.tmrLoad.Tick += new System.EventHandler(this.tmrLoad_Tick);
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(224, 26);
            this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // SetTags
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1385, 732);
            this.Controls.Add(this.splitShow);
            this.Controls.Add(this.gpActions);
            this.Controls.Add(this.gpInput);
            this.Controls.Add(this.cmdClearAll);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cboTagOrder);
            this.Controls.Add(this.gpView);
            this.Controls.Add(this.lblTagProgress);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.gpTags);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "SetTags";
            this.Text = "Set Tags";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SetTags_FormClosed);
            this.Load += new System.EventHandler(this.SetTags_Load);
            this.ResizeBegin += new System.EventHandler(this.SetTags_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.SetTags_ResizeEnd);
            this.Resize += new System.EventHandler(this.SetTags_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.gpView.ResumeLayout(false);
            this.gpTagCombine.ResumeLayout(false);
            this.gpTagCombine.PerformLayout();
            this.gpInput.ResumeLayout(false);
            this.gpInput.PerformLayout();
            this.gpActions.ResumeLayout(false);
            this.gpTags.ResumeLayout(false);
            this.splitShow.Panel1.ResumeLayout(false);
            this.splitShow.Panel1.PerformLayout();
            this.splitShow.Panel2.ResumeLayout(false);
            this.splitShow.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitShow)).EndInit();
            this.splitShow.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgTagged)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axShow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbShow)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
