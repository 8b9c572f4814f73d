using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Start dialog of the tag editor. The chosen action goes to Common.SetTagsAction: 1 tag files,
    /// 2 tag a folder and 6 tag a web page (run by tmrLoad once the editor has loaded), 3 and 4 the
    /// overview and operation videos, 5 exit. Open, or closing the dialog, opens the editor with no
    /// action.
    /// </summary>
    public class WhatDoYouWantToDo : Form
    {
        public WhatDoYouWantToDo()
        {
            Name = "WhatDoYouWantToDo";
            Text = "What do you want to do?";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 335);
            Common.SetTagsAction = 0;
            AddAction(0, "cmdOpen", "Open Set Tags");
            AddAction(1, "cmdTagFiles", "Tag files");
            AddAction(2, "cmdTagFolder", "Tag a folder");
            AddAction(6, "cmdTagWebPage", "Tag a web page");
            AddAction(3, "cmdOverview", "Watch the overview video");
            AddAction(4, "cmdOperation", "Watch the operation video");
            AddAction(5, "cmdExit", "Exit");
        }

        private void AddAction(int iAction, string sName, string sText)
        {
            Button cmd = new Button { Name = sName, Text = sText, Location = new Point(30, 15 + Controls.Count * 45), Size = new Size(240, 35) };
            cmd.Click += (s, e) =>
            {
                Common.SetTagsAction = iAction;
                Close();
            };
            Controls.Add(cmd);
        }
    }
}
