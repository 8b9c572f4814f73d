using System;
using System.Drawing;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Batch settings asked for before the caption viewer runs a batch (PlayBatch): where the
    /// caption and the sub-caption come from and what the batch does. Each choice is saved in the
    /// configuration under its control's name as "True"/"False"; PictureView.bRunBatch tells the
    /// caller whether to go on (false when cancelled).
    /// </summary>
    public class SlideshowSettings : Form
    {
        private readonly RadioButton[] rbCaption;
        private readonly RadioButton[] rbSubCaption;
        private readonly RadioButton[] rbAction;
        private readonly CheckBox chkSequence = new CheckBox { Name = "chkSequence", Text = "Number file names in order", AutoSize = true };
        private readonly CheckBox chkSetToDateTaken = new CheckBox { Name = "chkSetToDateTaken", Text = "Set modified to date taken", AutoSize = true };
        private readonly Button cmdOK = new Button { Name = "cmdOK", Text = "OK" };
        private readonly Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel" };

        public SlideshowSettings(int iLargeSmall)
        {
            Name = "SlideshowSettings";
            Text = "Batch Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(720, 400);
            rbCaption = AddGroup("Caption", 10, new[] {
                "rbCaptionNone|None", "rbCaptionFolder|Folder name", "rbCaptionFile|File name", "rbCaptionLocation|Location (GPS)",
                "rbWindowsTitle|Windows title", "rbPicasaTitle|Picasa title", "rbGooglePhotosAlbum|Google Photos album",
                "rbIPTCTitle|IPTC title", "rbXMPTitle|XMP title" });
            rbSubCaption = AddGroup("Sub-caption", 250, new[] {
                "rbSubCaptionNone|None", "rbSubCaptionFolder|Folder name", "rbSubCaptionFile|File name", "rbSubCaptionLocation|Location (GPS)",
                "rbPhotoGallery|Photo Gallery", "rbPicasa|Picasa tags", "rbGooglePhotosDescription|Google Photos description",
                "rbDatePhotoTaken|Date taken", "rbIPTCDescription|IPTC description", "rbXMPDescription|XMP description" });
            rbAction = AddGroup("Batch", 490, new[] {
                "rbDisplayOnly|Display only", "rbSetCaptions|Add captions to images", "rbPersistAndApply|Apply the current captions to all",
                "rbAspectRatio|Set aspect ratio only", "rbSetFonts|Set fonts only" });
            chkSequence.Location = new Point(490, 250);
            chkSetToDateTaken.Location = new Point(490, 280);
            cmdOK.Location = new Point(540, 360);
            cmdCancel.Location = new Point(630, 360);
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { chkSequence, chkSetToDateTaken, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            chkSequence.Checked = Common.GetConfig(Common.sEnv, chkSequence.Name) == "True";
            chkSetToDateTaken.Checked = Common.GetConfig(Common.sEnv, chkSetToDateTaken.Name) == "True";
            // Until OK is pressed the batch counts as cancelled.
            PictureView.bRunBatch = false;
        }

        /// <summary>
        /// A group of radio buttons from "name|text" pairs, checked as saved; the first is
        /// checked when none is saved as "True".
        /// </summary>
        private RadioButton[] AddGroup(string sTitle, int iLeft, string[] items)
        {
            GroupBox gp = new GroupBox { Text = sTitle, Location = new Point(iLeft, 10), Size = new Size(220, 30 + items.Length * 28) };
            RadioButton[] rbs = new RadioButton[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string[] parts = items[i].Split('|');
                rbs[i] = new RadioButton { Name = parts[0], Text = parts[1], AutoSize = true, Location = new Point(10, 22 + i * 28) };
                rbs[i].Checked = Common.GetConfig(Common.sEnv, parts[0]) == "True";
                gp.Controls.Add(rbs[i]);
            }
            if (Array.TrueForAll(rbs, rb => !rb.Checked)) rbs[0].Checked = true;
            Controls.Add(gp);
            return rbs;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            foreach (RadioButton[] group in new[] { rbCaption, rbSubCaption, rbAction })
                foreach (RadioButton rb in group)
                    Common.SetConfig(Common.sEnv, rb.Name, rb.Checked.ToString());
            Common.SetConfig(Common.sEnv, chkSequence.Name, chkSequence.Checked.ToString());
            Common.SetConfig(Common.sEnv, chkSetToDateTaken.Name, chkSetToDateTaken.Checked.ToString());
            PictureView.bRunBatch = true;
            Close();
        }
    }
}
