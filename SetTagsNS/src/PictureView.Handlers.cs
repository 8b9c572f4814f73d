using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        private void splitContainer1_Panel2_Paint(object sender, PaintEventArgs e)
        {
        }

        private void splitContainer1_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void splitContainer1_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void splitContainer1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        // A drag over a playing video of more than 50 px moves to the next or previous file, as a
        // swipe over a picture does.
        private void axWindowsMediaPlayer1_MouseDownEvent(object sender, AxWMPLib._WMPOCXEvents_MouseDownEvent e)
        {
            DownX = e.fX;
            bDown = true;
        }

        private void axWindowsMediaPlayer1_MouseUpEvent(object sender, AxWMPLib._WMPOCXEvents_MouseUpEvent e)
        {
            if (!bDown) return;
            bDown = false;
            UpX = e.fX;
            if (UpX > DownX + 50) SaveAndMove(1);
            if (UpX < DownX - 50) SaveAndMove(-1);
        }

        private void skipUncaptionedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!skipUncaptionedToolStripMenuItem.Checked || !Common.ArrayNotNullorEmpty(LocalFilesToShow)) return;
            int i = 0;
            NextCaptioned(ref i);
            if (i == -1)
            {
                MessageBox.Show("No captioned files or videos loaded");
                skipUncaptionedToolStripMenuItem.Checked = false;
            }
        }

        private void helpmanualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sManual = GetExeFolder() + (Common.IsSetTags() ? @"\SetTags\SetTags User Manual.pdf" : @"\CaptionPro\Caption Pro User Manual.pdf");
            if (!File.Exists(sManual)) MessageBox.Show("User manual " + sManual + " not found");
            else Process.Start(sManual);
        }

        // Writes the caption of the shown video into the video file (the caption timer does it).
        private void cmdEmbed_Click(object sender, EventArgs e)
        {
            tmrVideoCaption.Enabled = true;
        }

        private void cmdStart_Click(object sender, EventArgs e)
        {
            SaveAndMove(0);
        }

        private void cmdEnd_Click(object sender, EventArgs e)
        {
            SaveAndMove(9999);
        }

        private void cmdClearAll_Click(object sender, EventArgs e)
        {
            if (!Common.ArrayNotNullorEmpty(LocalFilesToShow)) return;
            string sFile = LocalFilesToShow[iSeq];
            if (Common.IsFileReadOnly(sFile))
            {
                MessageBox.Show("Selected file is read-only and cannot have its caption removed");
                return;
            }
            txtTitle.Text = "";
            txtMultiLine.Text = "";
            if (Common.IsCaptionableVideo(sFile)) WriteVideoMetadata(sFile, "", "", true);
            else AddCaptionBelow(sFile, "", "", false, true);
            bCaptionEntered = false;
            ShowImage(true);
        }

        private void cmdAddToImage_Click(object sender, EventArgs e)
        {
            if (!Common.ArrayNotNullorEmpty(LocalFilesToShow)) return;
            string sFile = LocalFilesToShow[iSeq];
            if (Common.IsFileReadOnly(sFile))
            {
                MessageBox.Show("Selected file is read-only and cannot have metadata added or caption bar inserted");
                return;
            }
            if (Common.IsCaptionableVideo(sFile))
            {
                ShowImage(true);
                tmrVideoCaption.Enabled = true;
            }
            else
            {
                SetFileMetadata(sFile, txtTitle.Text, txtMultiLine.Text);
                AddCaptionBelow(sFile, txtMultiLine.Text, txtTitle.Text, false, true);
                bCaptionEntered = false;
                ShowImage(true);
            }
        }

        // Tag "0" shows the controls below the caption box, "1" hides them (as a slideshow does).
        private void cmdHideControls_Click(object sender, EventArgs e)
        {
            cmdHideControls.Tag = cmdHideControls.Tag.ToString() == "1" ? "0" : "1";
            Image arrow = (Image)Properties.Resources.Down.Clone();
            if (cmdHideControls.Tag.ToString() == "0") arrow.RotateFlip(RotateFlipType.Rotate180FlipNone);
            cmdHideControls.BackgroundImage = arrow;
            ChangeSplit();
        }

        /// <summary>
        /// Adds the chosen tag to, or removes it from, the current file or all files shown.
        /// </summary>
        private void cmdApply_Click(object sender, EventArgs e)
        {
            if (!Common.ArrayNotNullorEmpty(LocalFilesToShow)) return;
            if (Common.GetFacetFolder() == "")
            {
                MessageBox.Show("No facet folder in which to create tag folders and shortcuts set. Click File>Facet Folder.. in SetTags and set a folder location.");
                return;
            }
            if (cboTag.Text == "" || cboTag.Text == "New..")
            {
                MessageBox.Show(rbAdd.Checked ? "No tag selected to add to file" : "No tag selected to remove from file");
                return;
            }
            string sTag = cboTag.Text;
            if (rbCurrent.Checked)
            {
                if (rbAdd.Checked) AddTagSingle(LocalFilesToShow[iSeq], sTag);
                else DeleteSelectedTagSingle(LocalFilesToShow[iSeq], true);
            }
            else
            {
                if (rbRemove.Checked && MessageBox.Show("Do you really want to delete selected tag from all files?", "Confirm selected tag deletion", MessageBoxButtons.YesNo) == DialogResult.No) return;
                // Each call works on LocalFilesToShow[iSeq] and may rename the file or drop it
                // from the list, so the position is looked up afresh for each file.
                int iCurrent = iSeq;
                foreach (string sFile in LocalFilesToShow.ToArray())
                {
                    iSeq = Array.IndexOf(LocalFilesToShow, sFile);
                    if (iSeq == -1) continue;
                    if (rbAdd.Checked) AddTagSingle(sFile, sTag);
                    else DeleteSelectedTagSingle(sFile, false);
                }
                iSeq = Math.Max(0, Math.Min(iCurrent, LocalFilesToShow.GetUpperBound(0)));
            }
            ShowImage(false);
        }

        /// <summary>
        /// Batch and slideshow driver: shows the next file each tick and, in Caption Pro, captions
        /// it as the batch settings say (PlayBatch); stops after the last file.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // ShowImage lengthens the interval to a video's duration; go back to the set one.
                if (bTimerReset)
                {
                    bTimerReset = false;
                    int iInterval = Convert.ToInt32(Common.AppNameKey.GetValue("SlideShowInterval"));
                    if (iInterval > 0) timer1.Interval = iInterval;
                }
                if (!Common.ArrayNotNullorEmpty(LocalFilesToShow) || iSeq >= LocalFilesToShow.GetUpperBound(0))
                {
                    StopBatch();
                    ShowImage(false);
                    return;
                }
                iSeq++;
                ShowImage(false);
                if (!Common.IsSetTags()) PlayBatch();
            }
            catch (Exception ex)
            {
                StopBatch();
                Common.LogError("timer1_Tick Error", ex, "", "Error", true);
            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
        }

        private void PictureView_FormClosed(object sender, FormClosedEventArgs e)
        {
            tmrSlideShow.Enabled = false;
            if (timer1.Enabled) StopBatch();
            if (Image != null) Image.Dispose();
        }
    }
}
