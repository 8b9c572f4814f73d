using System.Drawing;
using System.Windows.Forms;

namespace SplashScreen
{
    /// <summary>
    /// Splash window shown while a tool loads, with a status line. It runs on the caller's thread
    /// and is repainted on each status change.
    /// </summary>
    public static class SplashScreen
    {
        private static Form frmSplash;
        private static Label lblStatus;

        public static void ShowSplashScreen()
        {
            if (frmSplash != null) return;
            frmSplash = new Form
            {
                Name = "SplashScreen",
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.CenterScreen,
                ShowInTaskbar = false,
                ClientSize = new Size(360, 120),
                BackColor = Color.White
            };
            Label lblTitle = new Label { Text = Global.Common.CallingProgram, Font = new Font(FontFamily.GenericSansSerif, 16f, FontStyle.Bold), Location = new Point(20, 20), Size = new Size(320, 35) };
            lblStatus = new Label { Name = "lblStatus", Location = new Point(20, 75), Size = new Size(320, 25) };
            frmSplash.Controls.AddRange(new Control[] { lblTitle, lblStatus });
            frmSplash.Show();
            Application.DoEvents();
        }

        public static void SetStatus(string sStatus)
        {
            if (frmSplash == null) return;
            lblStatus.Text = sStatus;
            frmSplash.Refresh();
        }

        public static void CloseForm()
        {
            if (frmSplash == null) return;
            frmSplash.Close();
            frmSplash.Dispose();
            frmSplash = null;
        }
    }
}
