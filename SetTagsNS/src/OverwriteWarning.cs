using System;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Warning shown before tags are applied: Proceed sets SetTags.bApplyTags, Cancel clears it.
    /// "Don't show again" is saved as config chkDontShowAgain, which AddTagsMaster reads.
    /// </summary>
    public class OverwriteWarning : Form
    {
        private readonly CheckBox chkDontShowAgain = new CheckBox { Name = "chkDontShowAgain", Text = "Don't show again", AutoSize = true, Location = new Point(15, 95) };

        public OverwriteWarning()
        {
            Name = "OverwriteWarning";
            Text = "Apply Tags";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 135);
            Label lblWarning = new Label { Name = "lblWarning", Location = new Point(15, 15), Size = new Size(410, 75) };
            lblWarning.Text = "The selected tags are added to the names of the input items, and the items are filed in the facet folder " +
                "as shortcuts, copies or moves according to the operation mode set in Options. Items that already have tags " +
                "can have them replaced. Proceed?";
            Button cmdProceed = new Button { Name = "cmdProceed", Text = "Proceed", Location = new Point(260, 100) };
            Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(350, 100) };
            cmdProceed.Click += (s, e) => Finish(true);
            cmdCancel.Click += (s, e) => Finish(false);
            Controls.AddRange(new Control[] { lblWarning, chkDontShowAgain, cmdProceed, cmdCancel });
            AcceptButton = cmdProceed;
            CancelButton = cmdCancel;
            SetTags.bApplyTags = false;
        }

        private void Finish(bool bProceed)
        {
            SetTags.bApplyTags = bProceed;
            if (bProceed && chkDontShowAgain.Checked) Common.SetConfig(Common.sEnv, "chkDontShowAgain", "True");
            Close();
        }
    }
}
