using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Global;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace SetTagsNS
{
    /// <summary>
    /// Options of the tag editor and the caption viewer. Each setting is saved under the name of
    /// the control that shows it, where the code reads it: check and radio buttons as
    /// "True"/"False", text and lists as their text, in the Configuration table (the filter
    /// texts in the local or network database by radioButtonLocal, the facet folder in both).
    /// The operation mode is saved in the registry as ShortcutMode (the name of its checked
    /// button), as is WindowsMeta. Save sets Common.bOptionsSet for the caption viewer.
    /// </summary>
    public class Options : Form
    {
        private static readonly string[] RegistrySettings = { "WindowsMeta" };
        private readonly TabControl tabs = new TabControl { Name = "tabs", Dock = DockStyle.Fill };
        private readonly GroupBox gpShortcutMode = new GroupBox { Name = "gpShortcutMode", Text = "Operation mode (how tagged items are filed in the facet folder)", Location = new Point(10, 10), Size = new Size(500, 150) };

        // iLargeSmall: 0 normal, 1 large text (the caption viewer's size setting); sPage: the tab to open at.
        public Options(int iLargeSmall, string sPage = "")
        {
            Name = "Options";
            Text = "Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font(Font.FontFamily, Font.Size * (1 + iLargeSmall));
            ClientSize = new Size(540, 380);

            TabPage tpTagging = Page("Tagging");
            AddRadios(gpShortcutMode, "rbDriveLetter|Shortcuts to the item's full path", "rbMappedDrive|Shortcuts to the item's server share path",
                "rbRelativePath|Shortcuts relative to the facet folder", "rbCopy|Copy items into the tag folders", "rbMove|Move items into the tag folders");
            tpTagging.Controls.Add(gpShortcutMode);
            tpTagging.Controls.Add(new Label { Text = "Order of files in a folder:", AutoSize = true, Location = new Point(10, 175) });
            ComboBox cboFolderOrder = new ComboBox { Name = "cboFolderOrder", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(200, 172), Size = new Size(150, 22) };
            cboFolderOrder.Items.AddRange(new object[] { "Modified Date", "Created Date", "File Name", "Custom" });
            tpTagging.Controls.Add(cboFolderOrder);

            TabPage tpFacet = Page("Facet Folder");
            tpFacet.Controls.Add(new Label { Text = "Folder that holds a sub-folder for each tag:", AutoSize = true, Location = new Point(10, 15) });
            TextBox txtFacetFolder = new TextBox { Name = "txtFacetFolder", Location = new Point(10, 40), Size = new Size(410, 22) };
            Button cmdBrowse = new Button { Name = "cmdBrowse", Text = "Browse..", Location = new Point(430, 39) };
            cmdBrowse.Click += (s, e) => BrowseFolder(txtFacetFolder);
            tpFacet.Controls.AddRange(new Control[] { txtFacetFolder, cmdBrowse });

            TabPage tpFilter = Page("Filter");
            tpFilter.Controls.Add(new CheckBox { Name = "chkSetTagFilter", Text = "Filter the files to tag by name (regular expression)", AutoSize = true, Location = new Point(10, 15) });
            RadioButton rbInclude = new RadioButton { Name = "rbInclude", Text = "Include only matching files", AutoSize = true, Location = new Point(10, 45) };
            RadioButton rbExclude = new RadioButton { Name = "rbExclude", Text = "Exclude matching files", AutoSize = true, Location = new Point(250, 45) };
            Panel pnlMode = new Panel { Name = "pnlTagFilterMode", Location = new Point(0, 0), Size = new Size(520, 70) };
            pnlMode.Controls.AddRange(new Control[] { rbInclude, rbExclude });
            tpFilter.Controls.Add(pnlMode);
            pnlMode.SendToBack();
            tpFilter.Controls.Add(new Label { Text = "Include:", AutoSize = true, Location = new Point(10, 80) });
            tpFilter.Controls.Add(new TextBox { Name = "txtSetTagFilterInclude", Location = new Point(90, 77), Size = new Size(420, 22) });
            tpFilter.Controls.Add(new Label { Text = "Exclude:", AutoSize = true, Location = new Point(10, 110) });
            tpFilter.Controls.Add(new TextBox { Name = "txtSetTagFilterExclude", Location = new Point(90, 107), Size = new Size(420, 22) });
            GroupBox gpStore = new GroupBox { Name = "gpFilterStore", Text = "Filter texts kept in", Location = new Point(10, 140), Size = new Size(500, 50) };
            gpStore.Controls.Add(new RadioButton { Name = "radioButtonLocal", Text = "Local database", AutoSize = true, Location = new Point(10, 20) });
            gpStore.Controls.Add(new RadioButton { Name = "radioButtonNetwork", Text = "Network database", AutoSize = true, Location = new Point(200, 20) });
            tpFilter.Controls.Add(gpStore);

            TabPage tpCaptions = Page("Captions");
            GroupBox gpText = new GroupBox { Name = "gpCaptionText", Text = "Caption text", Location = new Point(10, 10), Size = new Size(500, 50) };
            gpText.Controls.Add(new RadioButton { Name = "rbSingleText", Text = "Title only", AutoSize = true, Location = new Point(10, 20) });
            gpText.Controls.Add(new RadioButton { Name = "rbMultiText", Text = "Title and multi-line caption", AutoSize = true, Location = new Point(200, 20) });
            tpCaptions.Controls.Add(gpText);
            tpCaptions.Controls.Add(new CheckBox { Name = "chkPersistCaptions", Text = "Keep the caption when the next image has none", AutoSize = true, Location = new Point(10, 70) });
            tpCaptions.Controls.Add(new CheckBox { Name = "chkWindowsMeta", Text = "Show the Windows title and comments when there is no caption", AutoSize = true, Location = new Point(10, 95) });
            tpCaptions.Controls.Add(new CheckBox { Name = "chkShowVideoControls", Text = "Show video player controls", AutoSize = true, Location = new Point(10, 120) });
            GroupBox gpOut = new GroupBox { Name = "gpOutput", Text = "Captioned images are saved", Location = new Point(10, 145), Size = new Size(500, 110) };
            gpOut.Controls.Add(new RadioButton { Name = "rbSameFolder", Text = "In the image's folder", AutoSize = true, Location = new Point(10, 20) });
            gpOut.Controls.Add(new RadioButton { Name = "rbOtherFolder", Text = "In this folder:", AutoSize = true, Location = new Point(200, 20) });
            TextBox txtOtherFolder = new TextBox { Name = "txtOtherFolder", Location = new Point(10, 48), Size = new Size(390, 22) };
            Button cmdOtherFolder = new Button { Name = "cmdOtherFolder", Text = "Browse..", Location = new Point(410, 47) };
            cmdOtherFolder.Click += (s, e) => BrowseFolder(txtOtherFolder);
            gpOut.Controls.AddRange(new Control[] { txtOtherFolder, cmdOtherFolder, new CheckBox { Name = "chkOverwrite", Text = "Overwrite existing files there", AutoSize = true, Location = new Point(10, 80) } });
            tpCaptions.Controls.Add(gpOut);

            TabPage tpFonts = Page("Fonts");
            ListBox lstFonts = new ListBox { Name = "lstFonts", Location = new Point(10, 10), Size = new Size(250, 250) };
            lstFonts.Items.AddRange(FontFamily.Families.Select(f => (object)f.Name).ToArray());
            tpFonts.Controls.Add(lstFonts);
            tpFonts.Controls.Add(new CheckBox { Name = "chkBold", Text = "Bold", AutoSize = true, Location = new Point(280, 10) });
            tpFonts.Controls.Add(new CheckBox { Name = "chkItalic", Text = "Italic", AutoSize = true, Location = new Point(280, 35) });
            tpFonts.Controls.Add(new CheckBox { Name = "chkUnderline", Text = "Underline", AutoSize = true, Location = new Point(280, 60) });
            tpFonts.Controls.Add(ColourButton("FontColour", "Text colour..", new Point(280, 95), Color.White));
            tpFonts.Controls.Add(ColourButton("BackColour", "Background colour..", new Point(280, 130), Color.Black));

            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button cmdSave = new Button { Name = "cmdSave", Text = "Save" };
            cmdSave.Click += (s, e) => { SaveSettings(); Close(); };
            pnlButtons.Controls.AddRange(new Control[] { cmdCancel, cmdSave });
            Controls.Add(tabs);
            Controls.Add(pnlButtons);
            CancelButton = cmdCancel;

            LoadSettings();
            foreach (TabPage tp in tabs.TabPages) if (tp.Text == sPage) tabs.SelectedTab = tp;
        }

        private TabPage Page(string sText)
        {
            TabPage tp = new TabPage(sText) { Name = "tp" + sText.Replace(" ", "") };
            tabs.TabPages.Add(tp);
            return tp;
        }

        private static void AddRadios(Control parent, params string[] nameText)
        {
            for (int i = 0; i < nameText.Length; i++)
            {
                string[] p = nameText[i].Split('|');
                parent.Controls.Add(new RadioButton { Name = p[0], Text = p[1], AutoSize = true, Location = new Point(10, 20 + 25 * i) });
            }
        }

        private static Button ColourButton(string sName, string sText, Point pt, Color cDefault)
        {
            Button b = new Button { Name = sName, Text = sText, Location = pt, Size = new Size(160, 28), Tag = cDefault.ToArgb() };
            b.Click += (s, e) =>
            {
                using (ColorDialog cd = new ColorDialog { Color = Color.FromArgb((int)b.Tag) })
                    if (cd.ShowDialog() == DialogResult.OK) b.Tag = cd.Color.ToArgb();
            };
            return b;
        }

        private static void BrowseFolder(TextBox txt)
        {
            using (FolderBrowserDialog fd = new FolderBrowserDialog { SelectedPath = txt.Text })
                if (fd.ShowDialog() == DialogResult.OK) txt.Text = fd.SelectedPath;
        }

        // Every control, at any depth.
        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in AllControls(c)) yield return d;
            }
        }

        // A setting's control: a check or radio button, text, list or colour button with a name.
        private static bool IsSetting(Control c)
        {
            return c.Name != "" && (c is CheckBox || c is RadioButton || c is TextBox || c is ComboBox || c is ListBox || (c is Button && c.Tag is int));
        }

        // The database a setting is kept in; the filter texts follow radioButtonLocal.
        private string Store(string sName, bool bLocalFilter)
        {
            if (sName == "txtSetTagFilterInclude" || sName == "txtSetTagFilterExclude")
                return bLocalFilter ? Common.sEnv : Common.sEnvNetwork;
            return sName == "txtFacetFolder" ? Common.sEnvNetwork : Common.sEnv;
        }

        private void LoadSettings()
        {
            string sMode = Common.NullToEmpty(Common.AppNameKey.GetValue("ShortcutMode"));
            string sFilterMode = Common.GetConfig(Common.sEnv, "TagFilterMode", false);
            bool bLocalFilter = Common.GetConfig(Common.sEnv, "radioButtonLocal", false) == "True";
            foreach (Control c in AllControls(this).Where(IsSetting).ToList())
            {
                string v;
                if (c.Parent == gpShortcutMode) v = (c.Name == sMode).ToString();
                else if (c.Parent.Name == "pnlTagFilterMode") v = (c.Name == "rb" + sFilterMode).ToString();
                else if (RegistrySettings.Contains(c.Name.Substring(3))) v = Common.NullToEmpty(Common.AppNameKey.GetValue(c.Name.Substring(3)));
                else if (c.Name == "txtFacetFolder") v = Common.GetFacetFolder();
                else v = Common.GetConfig(Store(c.Name, bLocalFilter), c.Name, false);
                if (v == "") continue;
                if (c is CheckBox) ((CheckBox)c).Checked = v == "True";
                else if (c is RadioButton) ((RadioButton)c).Checked = v == "True";
                else if (c is ListBox) ((ListBox)c).SelectedItem = v;
                else if (c is Button) c.Tag = Convert.ToInt32(v);
                else c.Text = v;
            }
        }

        private void SaveSettings()
        {
            bool bLocalFilter = ((RadioButton)Controls.Find("radioButtonLocal", true)[0]).Checked;
            foreach (Control c in AllControls(this).Where(IsSetting).ToList())
            {
                string v = c is CheckBox ? ((CheckBox)c).Checked.ToString() : c is RadioButton ? ((RadioButton)c).Checked.ToString()
                    : c is ListBox ? Common.NullToEmpty(((ListBox)c).SelectedItem) : c is Button ? c.Tag.ToString() : c.Text;
                if (c.Parent == gpShortcutMode) { if (v == "True") Common.AppNameKey.SetValue("ShortcutMode", c.Name); }
                else if (c.Parent.Name == "pnlTagFilterMode") { if (v == "True") Common.SetConfig(Common.sEnv, "TagFilterMode", c.Name.Substring(2)); }
                else if (RegistrySettings.Contains(c.Name.Substring(3))) Common.AppNameKey.SetValue(c.Name.Substring(3), v);
                else
                {
                    string sStore = Store(c.Name, bLocalFilter);
                    Common.SetConfig(sStore, c.Name, v, sStore != Common.sEnv);
                    // The facet folder is read from both databases (network first).
                    if (c.Name == "txtFacetFolder" && Common.sEnvNetwork != Common.sEnv) Common.SetConfig(Common.sEnv, c.Name, v);
                }
            }
            Common.bOptionsSet = true;
        }

        /// <summary>
        /// The GPS position in the file's EXIF as "latitude,longitude" in decimal degrees (south
        /// and west negative), or "" when the file has none or cannot be read.
        /// </summary>
        public static string GetFileLatLong(string file, bool showErrors = true)
        {
            try
            {
                GpsDirectory gps = ImageMetadataReader.ReadMetadata(file).OfType<GpsDirectory>().FirstOrDefault();
                GeoLocation loc;
                if (gps == null || !gps.TryGetGeoLocation(out loc)) return "";
                return loc.Latitude.ToString(CultureInfo.InvariantCulture) + "," + loc.Longitude.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Common.LogError("GetFileLatLong Error", ex, "", "Error", showErrors);
                return "";
            }
        }
    }
}
