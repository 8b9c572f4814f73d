using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Confirms an auto-tag run: the rules (table AutoRuleName) are listed with their AutoRuleUse
    /// flag, which a check changes, and the rules in use are described. Apply sets
    /// SetTags.bAutoTag; the caller then loads the rules in use.
    /// </summary>
    public class ApplyAutoTag : Form
    {
        private readonly CheckedListBox chkRules = new CheckedListBox { Name = "chkRules", Location = new Point(15, 30), Size = new Size(200, 220), CheckOnClick = true };
        private readonly RichTextBox rtbDescription = new RichTextBox { Name = "rtbDescription", Location = new Point(225, 30), Size = new Size(360, 220), ReadOnly = true };
        private DataTable dtRules;
        private bool bLoading = true;

        public ApplyAutoTag()
        {
            Name = "ApplyAutoTag";
            Text = "Auto-Tag";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(600, 295);
            Label lblRules = new Label { Name = "lblRules", Text = "Rules to use:", AutoSize = true, Location = new Point(15, 10) };
            Button cmdApply = new Button { Name = "cmdApply", Text = "Apply", Location = new Point(420, 260) };
            Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(510, 260) };
            cmdApply.Click += (s, e) => { SetTags.bAutoTag = true; Close(); };
            cmdCancel.Click += (s, e) => { SetTags.bAutoTag = false; Close(); };
            chkRules.ItemCheck += chkRules_ItemCheck;
            Controls.AddRange(new Control[] { lblRules, chkRules, rtbDescription, cmdApply, cmdCancel });
            CancelButton = cmdCancel;

            string sErr = "";
            dtRules = Common.GetFromDB(Common.sEnvNetwork, "Select AutoRuleID,AutoRuleName,AutoRuleUse from AutoRuleName Order By AutoRuleID", ref sErr);
            if (dtRules != null)
                foreach (DataRow dr in dtRules.Rows)
                    chkRules.Items.Add(dr["AutoRuleName"].ToString(), Convert.ToBoolean(dr["AutoRuleUse"]));
            bLoading = false;
            SetTags.SetRuleDescription(rtbDescription);
        }

        private void chkRules_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (bLoading) return;
            int iRuleID = Convert.ToInt32(dtRules.Rows[e.Index]["AutoRuleID"]);
            Common.RecordUpdate(Common.sEnvNetwork, "AutoRuleName", "AutoRuleID", iRuleID, "AutoRuleUse", e.NewValue == CheckState.Checked);
            BeginInvoke((Action)(() => SetTags.SetRuleDescription(rtbDescription)));
        }
    }
}
