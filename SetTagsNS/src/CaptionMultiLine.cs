using System;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Multi-line caption entry. Edits Common.sMultiLineCaption; closing it clears
    /// Common.bCaptionFormOpened, which the viewer's tmrMultiLine waits for.
    /// </summary>
    public class CaptionMultiLine : Form
    {
        private readonly TextBox txtMultiLine = new TextBox { Name = "txtMultiLine", Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Location = new Point(10, 10), Size = new Size(460, 200) };
        private readonly Button cmdOK = new Button { Name = "cmdOK", Text = "OK", Location = new Point(300, 220) };
        private readonly Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(390, 220) };

        public CaptionMultiLine()
        {
            Name = "CaptionMultiLine";
            Text = "Multi-line Caption";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 255);
            Controls.AddRange(new Control[] { txtMultiLine, cmdOK, cmdCancel });
            CancelButton = cmdCancel;
            txtMultiLine.Text = Common.sMultiLineCaption;
            cmdOK.Click += (s, e) => { Common.sMultiLineCaption = txtMultiLine.Text; Close(); };
            cmdCancel.Click += (s, e) => Close();
            FormClosed += (s, e) => Common.bCaptionFormOpened = false;
        }
    }
}
