using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>The logged errors (table Errors of the local database), newest first; Clear empties the table.</summary>
    public class ViewErrors : Form
    {
        private readonly DataGridView dgErrors = new DataGridView { Name = "dgErrors", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells };

        public ViewErrors()
        {
            Name = "ViewErrors";
            Text = "Errors";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(800, 400);
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            Button cmdClose = new Button { Name = "cmdClose", Text = "Close" };
            Button cmdClear = new Button { Name = "cmdClear", Text = "Clear" };
            cmdClose.Click += (s, e) => Close();
            cmdClear.Click += (s, e) =>
            {
                if (MessageBox.Show("Delete all logged errors?", "Clear errors", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                Common.RecordDelete(Common.sEnv, "Errors");
                ShowErrors();
            };
            pnlButtons.Controls.AddRange(new Control[] { cmdClose, cmdClear });
            Controls.Add(dgErrors);
            Controls.Add(pnlButtons);
            ShowErrors();
        }

        private void ShowErrors()
        {
            string sErr = "";
            DataTable dt = Common.GetFromDB(Common.sEnv, "Select * from Errors Order By ID Desc", ref sErr);
            if (sErr != "") Common.ShowUserError("Error reading errors - " + sErr, "");
            dgErrors.DataSource = dt;
        }
    }
}
