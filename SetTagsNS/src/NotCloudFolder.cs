using System;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Notice that an item to tag lies outside a cloud-synchronised folder. Proceed sets
    /// SetTags.bNoCloudFolderProceed, Cancel clears it; "Don't show again" is saved as network
    /// config chkNotCloudFolder, which the tagging code reads.
    /// </summary>
    public class NotCloudFolder : Form
    {
        private readonly CheckBox chkNotCloudFolder = new CheckBox { Name = "chkNotCloudFolder", Text = "Don't show again", AutoSize = true, Location = new Point(15, 95) };

        public NotCloudFolder(string sMessage)
        {
            Name = "NotCloudFolder";
            Text = "Not in a cloud folder";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 135);
            Label lblMessage = new Label { Name = "lblMessage", Text = sMessage, Location = new Point(15, 15), Size = new Size(410, 75) };
            Button cmdProceed = new Button { Name = "cmdProceed", Text = "Proceed", Location = new Point(260, 100) };
            Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(350, 100) };
            cmdProceed.Click += (s, e) => Finish(true);
            cmdCancel.Click += (s, e) => Finish(false);
            Controls.AddRange(new Control[] { lblMessage, chkNotCloudFolder, cmdProceed, cmdCancel });
            AcceptButton = cmdProceed;
            CancelButton = cmdCancel;
            FormClosing += (s, e) => { if (!bAnswered) SetTags.bNoCloudFolderProceed = false; };
        }

        private bool bAnswered;

        private void Finish(bool bProceed)
        {
            bAnswered = true;
            SetTags.bNoCloudFolderProceed = bProceed;
            if (chkNotCloudFolder.Checked) Common.SetConfig(Common.sEnvNetwork, "chkNotCloudFolder", "True", true);
            Close();
        }
    }
}
