using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Editor of the auto-tag rules (network tables AutoRuleName and AutoRuleSearch): a rule has
    /// a name, the tag it applies, what it searches (bits 1 file name or mail subject, 2 full
    /// path, 4 content), whether it is in use, and its search texts, each plain or a regular
    /// expression.
    /// </summary>
    public class AutoRule : Form
    {
        private readonly ListBox lstRules = new ListBox { Name = "lstRules", Location = new Point(15, 15), Size = new Size(180, 330) };
        private readonly TextBox txtRuleName = new TextBox { Name = "txtRuleName", Location = new Point(300, 15), Size = new Size(285, 22) };
        private readonly ComboBox cboRuleTag = new ComboBox { Name = "cboRuleTag", Location = new Point(300, 45), Size = new Size(285, 22), DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox chkFileName = new CheckBox { Name = "chkFileName", Text = "File name / mail subject", Tag = 1, AutoSize = true, Location = new Point(210, 80) };
        private readonly CheckBox chkPath = new CheckBox { Name = "chkPath", Text = "Full path", Tag = 2, AutoSize = true, Location = new Point(390, 80) };
        private readonly CheckBox chkContent = new CheckBox { Name = "chkContent", Text = "Content", Tag = 4, AutoSize = true, Location = new Point(490, 80) };
        private readonly CheckBox chkUse = new CheckBox { Name = "chkUse", Text = "Use this rule when auto-tagging", AutoSize = true, Location = new Point(210, 105) };
        private readonly DataGridView dgSearch = new DataGridView { Name = "dgSearch", Location = new Point(210, 135), Size = new Size(375, 110), AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly RichTextBox rtbDescription = new RichTextBox { Name = "rtbDescription", Location = new Point(210, 255), Size = new Size(375, 90), ReadOnly = true };
        private DataTable dtRules;
        private int iRuleID = -1;

        public AutoRule()
        {
            Name = "AutoRule";
            Text = "Auto-Tag Rules";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(600, 395);
            Button cmdNew = new Button { Name = "cmdNew", Text = "New", Location = new Point(240, 358) };
            Button cmdSave = new Button { Name = "cmdSave", Text = "Save", Location = new Point(330, 358) };
            Button cmdDelete = new Button { Name = "cmdDelete", Text = "Delete", Location = new Point(420, 358) };
            Button cmdClose = new Button { Name = "cmdClose", Text = "Close", Location = new Point(510, 358) };
            cmdNew.Click += (s, e) => ShowRule(-1);
            cmdSave.Click += cmdSave_Click;
            cmdDelete.Click += cmdDelete_Click;
            cmdClose.Click += (s, e) => Close();
            lstRules.SelectedIndexChanged += (s, e) => { if (lstRules.SelectedIndex >= 0) ShowRule(Convert.ToInt32(dtRules.Rows[lstRules.SelectedIndex]["AutoRuleID"])); };
            dgSearch.Columns.Add(new DataGridViewTextBoxColumn { Name = "AutoRuleSearch", HeaderText = "Search for" });
            dgSearch.Columns.Add(new DataGridViewCheckBoxColumn { Name = "AutoRuleRegex", HeaderText = "Regex", FillWeight = 25 });
            Controls.AddRange(new Control[] { lstRules, new Label { Text = "Rule name:", AutoSize = true, Location = new Point(210, 18) }, txtRuleName,
                new Label { Text = "Tag to apply:", AutoSize = true, Location = new Point(210, 48) }, cboRuleTag,
                chkFileName, chkPath, chkContent, chkUse, dgSearch, rtbDescription, cmdNew, cmdSave, cmdDelete, cmdClose });

            string sErr = "";
            DataTable dtTags = Common.GetFromDB(Common.sEnvNetwork, "Select ConceptNamesDisplay from TagNames where [User] <> 'System' Order By ConceptNamesDisplay", ref sErr);
            if (dtTags != null) foreach (DataRow dr in dtTags.Rows) cboRuleTag.Items.Add(dr[0].ToString());
            ShowRules(-1);
        }

        private void ShowRules(int iSelectID)
        {
            string sErr = "";
            dtRules = Common.GetFromDB(Common.sEnvNetwork, "Select AutoRuleID,AutoRuleName,AutoRuleTag,AutoRuleOperation,AutoRuleUse from AutoRuleName Order By AutoRuleID", ref sErr) ?? new DataTable();
            lstRules.Items.Clear();
            foreach (DataRow dr in dtRules.Rows) lstRules.Items.Add(dr["AutoRuleName"].ToString());
            ShowRule(iSelectID);
        }

        // Shows one rule in the fields; -1 clears them for a new rule.
        private void ShowRule(int iID)
        {
            iRuleID = iID;
            DataRow rule = dtRules.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt32(r["AutoRuleID"]) == iID);
            if (rule == null) iRuleID = -1;
            int iOp = rule == null ? 1 : Convert.ToInt32(rule["AutoRuleOperation"]);
            txtRuleName.Text = rule == null ? "" : rule["AutoRuleName"].ToString();
            cboRuleTag.Text = rule == null ? "" : Common.NullToEmpty(rule["AutoRuleTag"]);
            foreach (CheckBox chk in new[] { chkFileName, chkPath, chkContent }) chk.Checked = (iOp & (int)chk.Tag) != 0;
            chkUse.Checked = rule != null && Convert.ToBoolean(rule["AutoRuleUse"]);
            dgSearch.Rows.Clear();
            rtbDescription.Clear();
            if (rule == null) return;
            string sErr = "";
            DataTable dtSearch = Common.GetFromDB(Common.sEnvNetwork, "Select AutoRuleID,AutoRuleSearch,AutoRuleRegex from AutoRuleSearch", ref sErr);
            if (dtSearch != null)
                foreach (DataRow dr in dtSearch.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["AutoRuleID"]) == iID))
                    dgSearch.Rows.Add(dr["AutoRuleSearch"].ToString(), Convert.ToBoolean(dr["AutoRuleRegex"]));
            SetTags.SetRuleDescription(rtbDescription, iID);
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            int iOp = new[] { chkFileName, chkPath, chkContent }.Where(c => c.Checked).Sum(c => (int)c.Tag);
            if (txtRuleName.Text.Trim() == "" || cboRuleTag.Text == "" || iOp == 0)
            {
                MessageBox.Show("A rule needs a name, a tag to apply and at least one of file name, full path or content to search");
                return;
            }
            string s = Common.sEnvNetwork;
            if (iRuleID == -1)
            {
                iRuleID = Common.MaxIDFromTable(s, "AutoRuleName", "AutoRuleID") + 1;
                Common.RecordInsert3(s, "AutoRuleName", "AutoRuleID", iRuleID, "AutoRuleName", txtRuleName.Text.Trim(), "AutoRuleTag", cboRuleTag.Text);
            }
            else
            {
                Common.RecordUpdate(s, "AutoRuleName", "AutoRuleID", iRuleID, "AutoRuleName", txtRuleName.Text.Trim());
                Common.RecordUpdate(s, "AutoRuleName", "AutoRuleID", iRuleID, "AutoRuleTag", cboRuleTag.Text);
            }
            Common.RecordUpdate(s, "AutoRuleName", "AutoRuleID", iRuleID, "AutoRuleOperation", iOp);
            Common.RecordUpdate(s, "AutoRuleName", "AutoRuleID", iRuleID, "AutoRuleUse", chkUse.Checked);
            Common.RecordDelete(s, "AutoRuleSearch", "AutoRuleID", iRuleID);
            foreach (DataGridViewRow r in dgSearch.Rows)
            {
                string sSearch = Common.NullToEmpty(r.Cells[0].Value);
                if (r.IsNewRow || sSearch == "") continue;
                Common.RecordInsert3(s, "AutoRuleSearch", "AutoRuleID", iRuleID, "AutoRuleSearch", sSearch, "AutoRuleRegex", Convert.ToBoolean(r.Cells[1].Value) ? 1 : 0);
            }
            ShowRules(iRuleID);
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            if (iRuleID == -1) return;
            if (MessageBox.Show("Delete rule '" + txtRuleName.Text + "'?", "Delete rule", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            Common.RecordDelete(Common.sEnvNetwork, "AutoRuleSearch", "AutoRuleID", iRuleID);
            Common.RecordDelete(Common.sEnvNetwork, "AutoRuleName", "AutoRuleID", iRuleID);
            ShowRules(-1);
        }
    }
}
