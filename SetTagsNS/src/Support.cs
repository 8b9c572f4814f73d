using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// What support asks for: program, version, licence holder, database and the log file, with
    /// buttons to copy these details and to open the log.
    /// </summary>
    public class Support : Form
    {
        public Support()
        {
            Name = "Support";
            Text = "Support";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 200);
            string sLog = Common.GetTempPath() + "SetTags Log.txt";
            TextBox txtDetails = new TextBox { Name = "txtDetails", Multiline = true, ReadOnly = true, Location = new Point(15, 15), Size = new Size(490, 130) };
            txtDetails.Text = "Program: " + Common.CallingProgram + Environment.NewLine +
                "Version: " + Assembly.GetExecutingAssembly().GetName().Version + Environment.NewLine +
                "Licensed to: " + Common.LicenseName + Environment.NewLine +
                "Database: " + Common.sEnv + Environment.NewLine +
                "Network database: " + Common.sEnvNetwork + Environment.NewLine +
                "Log file: " + sLog + Environment.NewLine +
                "See View > Errors for logged errors.";
            Button cmdCopy = new Button { Name = "cmdCopy", Text = "Copy", Location = new Point(250, 160) };
            Button cmdLog = new Button { Name = "cmdLog", Text = "Open Log", Location = new Point(340, 160) };
            Button cmdClose = new Button { Name = "cmdClose", Text = "Close", Location = new Point(430, 160) };
            cmdCopy.Click += (s, e) => Clipboard.SetText(txtDetails.Text);
            cmdLog.Click += (s, e) => { if (File.Exists(sLog)) Process.Start(sLog); else MessageBox.Show("Log file " + sLog + " not found"); };
            cmdClose.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { txtDetails, cmdCopy, cmdLog, cmdClose });
        }
    }
}
