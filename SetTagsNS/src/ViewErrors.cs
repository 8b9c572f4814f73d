using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>The logged errors (table Errors of the local database), newest first.</summary>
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
            cmdClose.Click += (s, e) => Close();
            pnlButtons.Controls.Add(cmdClose);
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
