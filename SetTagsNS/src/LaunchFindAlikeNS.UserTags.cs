using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace LaunchFindAlikeNS
{
    /// <summary>
    /// The tag list editor over table TagNames (network database): add a tag with its
    /// description (Common.AddNewTag), change descriptions, delete tags. System tags are not shown.
    /// </summary>
    public class UserTags : Form
    {
        private readonly DataGridView dgTags = new DataGridView { Name = "dgTags", Location = new Point(15, 15), Size = new Size(470, 250), AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly TextBox txtNewTag = new TextBox { Name = "txtNewTag", Location = new Point(15, 295), Size = new Size(150, 22) };
        private readonly TextBox txtNewDesc = new TextBox { Name = "txtNewDesc", Location = new Point(175, 295), Size = new Size(220, 22) };

        public UserTags()
        {
            Name = "UserTags";
            Text = "Edit Tag List";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(500, 370);
            Label lblNew = new Label { Name = "lblNew", Text = "New tag and description:", AutoSize = true, Location = new Point(15, 275) };
            Button cmdAdd = new Button { Name = "cmdAdd", Text = "Add", Location = new Point(405, 294) };
            Button cmdDelete = new Button { Name = "cmdDelete", Text = "Delete", Location = new Point(225, 335) };
            Button cmdSave = new Button { Name = "cmdSave", Text = "Save", Location = new Point(315, 335) };
            Button cmdClose = new Button { Name = "cmdClose", Text = "Close", Location = new Point(405, 335) };
            cmdAdd.Click += cmdAdd_Click;
            cmdDelete.Click += cmdDelete_Click;
            cmdSave.Click += cmdSave_Click;
            cmdClose.Click += (s, e) => Close();
            dgTags.Columns.Add("Tag", "Tag");
            dgTags.Columns.Add("Description", "Description");
            dgTags.Columns[0].ReadOnly = true;
            Controls.AddRange(new Control[] { dgTags, lblNew, txtNewTag, txtNewDesc, cmdAdd, cmdDelete, cmdSave, cmdClose });
            ShowTagList();
        }

        private void ShowTagList()
        {
            string sErr = "";
            DataTable dt = Common.GetFromDB(Common.sEnvNetwork, "Select ConceptNamesDisplay,Description from TagNames where [User] <> 'System' Order By ConceptNamesDisplay", ref sErr);
            dgTags.Rows.Clear();
            if (dt == null) return;
            foreach (DataRow dr in dt.Rows)
                dgTags.Rows.Add(dr[0].ToString(), Common.NullToEmpty(dr[1]));
        }

        private void cmdAdd_Click(object sender, EventArgs e)
        {
            Common.AddNewTag(txtNewTag.Text.Trim(), txtNewDesc.Text.Trim(), true, "TagNames");
            txtNewTag.Text = "";
            txtNewDesc.Text = "";
            ShowTagList();
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            if (dgTags.SelectedRows.Count == 0) return;
            if (MessageBox.Show("Delete the selected tag(s) from the tag list? Items already tagged keep their tags.", "Delete tags", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            foreach (DataGridViewRow r in dgTags.SelectedRows)
                Common.RecordDelete(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", r.Cells[0].Value.ToString());
            ShowTagList();
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow r in dgTags.Rows)
                Common.RecordUpdate(Common.sEnvNetwork, "TagNames", "ConceptNamesDisplay", r.Cells[0].Value.ToString(), "Description", Common.NullToEmpty(r.Cells[1].Value));
            ShowTagList();
        }
    }
}
