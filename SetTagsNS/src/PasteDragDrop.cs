using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Builds the caption viewer's file list from files pasted (file drop list or one path a line)
    /// or dropped on the list, or, with bReorder, reorders and appends to the files already
    /// loaded. OK puts the list in PictureView.LocalFilesToShow and LocalFilesToShowLoaded, starts
    /// at the first file and enables the viewer's tmrPaste; PictureView.bPasteDropCancelled tells
    /// the caller whether the list was taken.
    /// </summary>
    public class PasteDragDrop : Form
    {
        private readonly ListBox lstFiles = new ListBox { Name = "lstFiles", AllowDrop = true, HorizontalScrollbar = true, SelectionMode = SelectionMode.MultiExtended, Location = new Point(10, 10), Size = new Size(560, 300) };
        private readonly Button cmdPaste = new Button { Name = "cmdPaste", Text = "Paste", Location = new Point(580, 10) };
        private readonly Button cmdUp = new Button { Name = "cmdUp", Text = "Up", Location = new Point(580, 45) };
        private readonly Button cmdDown = new Button { Name = "cmdDown", Text = "Down", Location = new Point(580, 80) };
        private readonly Button cmdRemove = new Button { Name = "cmdRemove", Text = "Remove", Location = new Point(580, 115) };
        private readonly Button cmdOK = new Button { Name = "cmdOK", Text = "OK", Location = new Point(580, 250) };
        private readonly Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(580, 285) };

        public PasteDragDrop(bool bReorder)
        {
            Name = "PasteDragDrop";
            Text = bReorder ? "Reorder or Append Files" : "Paste or Drop Files";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(670, 320);
            Controls.AddRange(new Control[] { lstFiles, cmdPaste, cmdUp, cmdDown, cmdRemove, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            PictureView.bPasteDropCancelled = true;
            if (bReorder && Common.ArrayNotNullorEmpty(PictureView.LocalFilesToShow))
                lstFiles.Items.AddRange(PictureView.LocalFilesToShow.Where(f => !string.IsNullOrEmpty(f)).ToArray());
            cmdPaste.Click += (s, e) => AddFiles(GetClipboardFiles());
            cmdUp.Click += (s, e) => MoveSelected(-1);
            cmdDown.Click += (s, e) => MoveSelected(1);
            cmdRemove.Click += (s, e) => { foreach (int i in lstFiles.SelectedIndices.Cast<int>().OrderByDescending(i => i).ToList()) lstFiles.Items.RemoveAt(i); };
            lstFiles.DragEnter += (s, e) => e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            lstFiles.DragDrop += (s, e) => AddFiles((string[])e.Data.GetData(DataFormats.FileDrop));
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += (s, e) => Close();
        }

        private static IEnumerable<string> GetClipboardFiles()
        {
            if (Clipboard.ContainsFileDropList()) return Clipboard.GetFileDropList().Cast<string>();
            return Clipboard.GetText().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim().Trim('"'));
        }

        /// <summary>
        /// Adds the existing files named, and the files directly in a folder named, skipping any
        /// already listed.
        /// </summary>
        private void AddFiles(IEnumerable<string> files)
        {
            foreach (string f in files)
            {
                IEnumerable<string> found = Directory.Exists(f) ? Directory.GetFiles(f).OrderBy(x => x) : File.Exists(f) ? new[] { f } : new string[0];
                foreach (string file in found)
                    if (!lstFiles.Items.Contains(file)) lstFiles.Items.Add(file);
            }
        }

        private void MoveSelected(int iStep)
        {
            int i = lstFiles.SelectedIndex;
            if (i < 0 || i + iStep < 0 || i + iStep >= lstFiles.Items.Count) return;
            object item = lstFiles.Items[i];
            lstFiles.Items.RemoveAt(i);
            lstFiles.Items.Insert(i + iStep, item);
            lstFiles.ClearSelected();
            lstFiles.SelectedIndex = i + iStep;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (lstFiles.Items.Count == 0)
            {
                MessageBox.Show("No files to show");
                return;
            }
            PictureView.LocalFilesToShow = lstFiles.Items.Cast<string>().ToArray();
            PictureView.LocalFilesToShowLoaded = PictureView.LocalFilesToShow;
            PictureView.iSeq = 0;
            PictureView.bPasteDropCancelled = false;
            PictureView pv = Owner as PictureView ?? Application.OpenForms.OfType<PictureView>().FirstOrDefault();
            if (pv != null) pv.PictureViewtmrPaste.Enabled = true;
            Close();
        }
    }
}
