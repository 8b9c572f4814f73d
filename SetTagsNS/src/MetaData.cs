using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MetadataExtractor;
using Global;

namespace SetTagsNS
{
    /// <summary>Lists the metadata of the file shown (each directory's tags, read by MetadataExtractor).</summary>
    public class MetaData : Form
    {
        private readonly ListView lvMeta = new ListView { Name = "lvMeta", View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };

        public MetaData()
        {
            Name = "MetaData";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(640, 480);
            lvMeta.Columns.Add("Directory", 150);
            lvMeta.Columns.Add("Tag", 180);
            lvMeta.Columns.Add("Value", 290);
            Controls.Add(lvMeta);
            if (!Common.ArrayNotNullorEmpty(PictureView.LocalFilesToShow)) return;
            string sFile = PictureView.LocalFilesToShow[PictureView.iSeq];
            Text = "Metadata - " + Path.GetFileName(sFile);
            try
            {
                foreach (MetadataExtractor.Directory dir in ImageMetadataReader.ReadMetadata(sFile))
                    foreach (Tag tag in dir.Tags)
                        lvMeta.Items.Add(new ListViewItem(new[] { dir.Name, tag.Name, tag.Description }));
            }
            catch (Exception ex)
            {
                Common.LogError("MetaData - reading " + sFile, ex, "", "Error", true);
            }
        }
    }
}
