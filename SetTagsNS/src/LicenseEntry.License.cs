using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace LicenseEntry
{
    /// <summary>
    /// Licence entry: shows the state of the stored licence key and takes a key that the user
    /// types. The key is checked through Common.IsLicensed (CheckLicense) and is saved as config
    /// &lt;program&gt;LicenseKey only when the check answers "License OK". Callers read the
    /// result from the child label lblStatus.
    /// </summary>
    public class License : Form
    {
        private Label lblStatus = new Label { Name = "lblStatus", Location = new Point(15, 75), Size = new Size(470, 40) };
        private readonly TextBox txtLicenseKey = new TextBox { Name = "txtLicenseKey", Location = new Point(15, 35), Size = new Size(470, 22) };

        // bNewKeyOnly: true opens the form for a new key without checking the stored one first.
        public License(bool bNewKeyOnly)
        {
            Name = "License";
            Text = "License";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(500, 160);
            Label lblKey = new Label { Name = "lblKey", Text = "License key:", AutoSize = true, Location = new Point(15, 12) };
            Button cmdApply = new Button { Name = "cmdApply", Text = "Apply", Location = new Point(320, 125) };
            Button cmdClose = new Button { Name = "cmdClose", Text = "Close", Location = new Point(410, 125) };
            cmdApply.Click += cmdApply_Click;
            cmdClose.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { lblKey, txtLicenseKey, lblStatus, cmdApply, cmdClose });
            AcceptButton = cmdApply;
            lblStatus.Text = "";
            if (!bNewKeyOnly) CheckKey("");
        }

        // Checks the key ("" = the stored one) and shows the answer in lblStatus.
        private void CheckKey(string sKey)
        {
            Dictionary<string, string> details = new Dictionary<string, string>();
            Common.IsLicensed(ref lblStatus, ref details, Common.sEnv, "", sKey);
        }

        private void cmdApply_Click(object sender, EventArgs e)
        {
            string sKey = txtLicenseKey.Text.Trim();
            if (sKey == "")
            {
                MessageBox.Show("Enter a license key");
                return;
            }
            CheckKey(sKey);
            if (lblStatus.Text.IndexOf("License OK") != -1)
                Common.SetConfig(Common.sEnv, Common.CallingProgram + "LicenseKey", sKey);
        }
    }
}
