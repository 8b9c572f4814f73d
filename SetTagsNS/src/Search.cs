using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MetadataExtractor;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Finds the next loaded file, after the one shown and wrapping round, whose name or caption
    /// text (image metadata, or a video's title and album) holds the text sought, and shows it in
    /// the owner viewer.
    /// </summary>
    public class Search : Form
    {
        private readonly TextBox txtSearch = new TextBox { Name = "txtSearch", Location = new Point(10, 12), Width = 260 };
        private readonly Button cmdFindNext = new Button { Name = "cmdFindNext", Text = "Find Next", Location = new Point(280, 10), Width = 80 };
        private readonly Label lblResult = new Label { Name = "lblResult", Location = new Point(10, 45), Size = new Size(350, 20) };

        public Search()
        {
            Name = "Search";
            Text = "Search";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(370, 70);
            Controls.AddRange(new Control[] { txtSearch, cmdFindNext, lblResult });
            AcceptButton = cmdFindNext;
            cmdFindNext.Click += cmdFindNext_Click;
        }

        /// <summary>Index of the next file that matches, or -1.</summary>
        private static int FindNext(string[] files, int iFrom, string sText)
        {
            for (int n = 1; n <= files.Length; n++)
            {
                int i = (iFrom + n) % files.Length;
                if (FileText(files[i]).IndexOf(sText, StringComparison.OrdinalIgnoreCase) >= 0) return i;
            }
            return -1;
        }

        private static string FileText(string sFile)
        {
            string sText = Path.GetFileName(sFile);
            try
            {
                if (Common.IsCaptionableVideo(sFile))
                {
                    string sCaption = "", sSubCaption = "";
                    PictureView.GetVideoCaptions(sFile, ref sCaption, ref sSubCaption);
                    return sText + "\n" + sCaption + "\n" + sSubCaption;
                }
                return sText + "\n" + string.Join("\n", ImageMetadataReader.ReadMetadata(sFile).SelectMany(d => d.Tags).Select(t => t.Description));
            }
            catch (Exception)
            {
                return sText;
            }
        }

        private void cmdFindNext_Click(object sender, EventArgs e)
        {
            if (txtSearch.Text == "") return;
            Cursor.Current = Cursors.WaitCursor;
            int i = FindNext(PictureView.LocalFilesToShow, PictureView.iSeq, txtSearch.Text);
            Cursor.Current = Cursors.Default;
            if (i == -1)
            {
                lblResult.Text = "\"" + txtSearch.Text + "\" not found";
                return;
            }
            lblResult.Text = "Found in " + Path.GetFileName(PictureView.LocalFilesToShow[i]);
            PictureView.iSeq = i;
            ((PictureView)Owner).ShowImage();
        }
    }
}
