using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SetTagsNS
{
    /// <summary>
    /// Asks for the web page(s) to tag, one URL a line. OK puts them in SetTags.FilesInFolder;
    /// Cancel leaves it as it is (the caller sets it to null first).
    /// </summary>
    public class LoadWebPage : Form
    {
        private readonly TextBox txtURL = new TextBox { Name = "txtURL", Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(15, 35), Size = new Size(450, 90) };

        public LoadWebPage()
        {
            Name = "LoadWebPage";
            Text = "Tag Web Page(s)";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 170);
            Label lblURL = new Label { Name = "lblURL", Text = "Web page address(es), one a line (http:// or https://):", AutoSize = true, Location = new Point(15, 12) };
            Button cmdOK = new Button { Name = "cmdOK", Text = "OK", Location = new Point(300, 135) };
            Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(390, 135), DialogResult = DialogResult.Cancel };
            cmdOK.Click += cmdOK_Click;
            Controls.AddRange(new Control[] { lblURL, txtURL, cmdOK, cmdCancel });
            CancelButton = cmdCancel;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            string[] sURLs = txtURL.Lines.Select(l => l.Trim()).Where(l => l != "").ToArray();
            string sBad = sURLs.FirstOrDefault(u => !u.StartsWith("http", StringComparison.OrdinalIgnoreCase));
            if (sBad != null)
            {
                MessageBox.Show("'" + sBad + "' is not a web page address (http:// or https://)");
                return;
            }
            if (sURLs.Length > 0) SetTags.FilesInFolder = sURLs;
            Close();
        }
    }
}
