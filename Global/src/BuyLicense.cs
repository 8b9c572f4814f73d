using System.Drawing;
using System.Windows.Forms;

namespace Global
{
    /// <summary>
    /// Tells the user that the licence is about to run out (days or tag count) and that a new
    /// licence is needed. Shown once a run.
    /// </summary>
    public class BuyLicense : Form
    {
        public BuyLicense(string sMessage)
        {
            Text = "Buy License";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 150);
            Label lblMessage = new Label { Text = sMessage, Location = new Point(12, 12), Size = new Size(396, 90) };
            Button cmdOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(333, 112) };
            Controls.Add(lblMessage);
            Controls.Add(cmdOK);
            AcceptButton = cmdOK;
            Load += (s, e) => Common.bBuyLicenseShown = true;
        }
    }
}
