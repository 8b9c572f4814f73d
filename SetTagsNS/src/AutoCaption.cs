using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Asks for an automatic caption of the image shown: Caption hands the file to the viewer's
    /// image analysis call (PictureView.DoCaption) and starts the viewer's tmrAutoCaption, which
    /// puts Common.sTitle into the caption box once Common.bAutoCaptionFinished is set.
    /// </summary>
    public class AutoCaption : Form
    {
        private readonly Label lblFile = new Label { Name = "lblFile", Location = new Point(10, 15), Size = new Size(400, 40) };
        private readonly Button cmdCaption = new Button { Name = "cmdCaption", Text = "Caption", Location = new Point(240, 65) };
        private readonly Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(330, 65) };

        public AutoCaption(int iLargeSmall)
        {
            Name = "AutoCaption";
            Text = "Auto Caption";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 100);
            Controls.AddRange(new Control[] { lblFile, cmdCaption, cmdCancel });
            AcceptButton = cmdCaption;
            CancelButton = cmdCancel;
            lblFile.Text = "Caption " + Path.GetFileName(PictureView.LocalFilesToShow[PictureView.iSeq]) + " from an analysis of the image?";
            cmdCaption.Click += cmdCaption_Click;
            cmdCancel.Click += (s, e) => Close();
        }

        private void cmdCaption_Click(object sender, EventArgs e)
        {
            PictureView pv = (PictureView)Owner;
            Common.bAutoCaptionFinished = false;
            pv.tmrAutoCaption.Enabled = true;
            pv.DoCaption(PictureView.LocalFilesToShow[PictureView.iSeq]);
            Close();
        }
    }
}
