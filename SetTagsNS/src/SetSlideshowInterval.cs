using System;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Slideshow timing: how long each image shows (registry SlideShowInterval, in milliseconds,
    /// always above 0 because the slideshow timer takes it as its Interval) and how long before a
    /// video's end it pauses (registry VideoPauseInterval, in milliseconds).
    /// </summary>
    public class SetSlideshowInterval : Form
    {
        private readonly NumericUpDown nudInterval = new NumericUpDown { Name = "nudInterval", Minimum = 1, Maximum = 3600, Location = new Point(220, 15), Width = 80 };
        private readonly NumericUpDown nudVideoPause = new NumericUpDown { Name = "nudVideoPause", Minimum = 0, Maximum = 60000, Increment = 100, Location = new Point(220, 50), Width = 80 };
        private readonly Button cmdOK = new Button { Name = "cmdOK", Text = "OK", Location = new Point(130, 90) };
        private readonly Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(220, 90) };

        public SetSlideshowInterval()
        {
            Name = "SetSlideshowInterval";
            Text = "Slideshow Interval";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 130);
            Controls.Add(new Label { Text = "Seconds per image", Location = new Point(10, 18), AutoSize = true });
            Controls.Add(new Label { Text = "Pause before video end (ms)", Location = new Point(10, 53), AutoSize = true });
            Controls.AddRange(new Control[] { nudInterval, nudVideoPause, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            int iInterval = 0;
            int.TryParse(Common.NullToEmpty(Common.AppNameKey.GetValue("SlideShowInterval")), out iInterval);
            nudInterval.Value = Math.Max(1, Math.Min(3600, iInterval / 1000));
            int iPause = 0;
            int.TryParse(Common.NullToEmpty(Common.AppNameKey.GetValue("VideoPauseInterval")), out iPause);
            nudVideoPause.Value = Math.Max(0, Math.Min(60000, iPause));
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += (s, e) => Close();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            Common.AppNameKey.SetValue("SlideShowInterval", ((int)nudInterval.Value * 1000).ToString());
            Common.AppNameKey.SetValue("VideoPauseInterval", ((int)nudVideoPause.Value).ToString());
            Close();
        }
    }
}
