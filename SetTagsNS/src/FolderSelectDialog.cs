using System;
using System.Windows.Forms;

namespace SetTagsNS
{
    /// <summary>
    /// Folder picker with the file dialog's shape: Title, InitialDirectory, Multiselect and the
    /// chosen FileNames (empty, not null, when cancelled). The folder browser picks one folder.
    /// </summary>
    public class FolderSelectDialog
    {
        public string Title { get; set; } = "";
        public string InitialDirectory { get; set; } = "";
        public bool Multiselect { get; set; }
        public string[] FileNames { get; private set; } = new string[0];

        public DialogResult ShowDialog()
        {
            using (FolderBrowserDialog fd = new FolderBrowserDialog())
            {
                fd.Description = Title;
                fd.SelectedPath = InitialDirectory;
                DialogResult dr = fd.ShowDialog();
                FileNames = dr == DialogResult.OK ? new string[] { fd.SelectedPath } : new string[0];
                return dr;
            }
        }
    }
}
