using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SetTagsNS
{
    /// <summary>
    /// Picks the image used as sub-caption: a file, and optionally a region of it dragged out
    /// with the mouse (the whole image when none is dragged). OK sets PictureView.ImageCaptionFile
    /// and PictureView.ImageCaption; Cancel leaves both as they were.
    /// </summary>
    public class ImageCaption : Form
    {
        private readonly PictureBox picImage = new PictureBox { Name = "picImage", SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle, Location = new Point(10, 45), Size = new Size(480, 320) };
        private readonly Button cmdSelect = new Button { Name = "cmdSelect", Text = "Select Image..", Location = new Point(10, 10), Width = 110 };
        private readonly Button cmdOK = new Button { Name = "cmdOK", Text = "OK", Location = new Point(320, 375) };
        private readonly Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(410, 375) };
        private string sFile = "";
        private Point pStart;
        private Rectangle rSelected = Rectangle.Empty;

        public ImageCaption()
        {
            Name = "ImageCaption";
            Text = "Image Caption";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(500, 410);
            Controls.AddRange(new Control[] { cmdSelect, picImage, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            cmdSelect.Click += cmdSelect_Click;
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += (s, e) => Close();
            picImage.MouseDown += (s, e) => { pStart = e.Location; rSelected = Rectangle.Empty; };
            picImage.MouseUp += (s, e) => { rSelected = Rectangle.FromLTRB(Math.Min(pStart.X, e.X), Math.Min(pStart.Y, e.Y), Math.Max(pStart.X, e.X), Math.Max(pStart.Y, e.Y)); picImage.Invalidate(); };
            picImage.Paint += (s, e) => { if (rSelected.Width > 0) e.Graphics.DrawRectangle(Pens.Red, rSelected); };
        }

        /// <summary>Opens the image on a copy so the file is not held open.</summary>
        private void LoadImage(string sPath)
        {
            using (Image img = Image.FromFile(sPath)) picImage.Image = new Bitmap(img);
            sFile = sPath;
            rSelected = Rectangle.Empty;
        }

        private void cmdSelect_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif" })
            {
                if (PictureView.ImageCaptionFile != "") dlg.InitialDirectory = Path.GetDirectoryName(PictureView.ImageCaptionFile);
                if (dlg.ShowDialog(this) == DialogResult.OK) LoadImage(dlg.FileName);
            }
        }

        /// <summary>
        /// The dragged region in image pixels: the picture box zooms the image to fit, so the
        /// region is scaled back by that factor and the centring offset taken off.
        /// </summary>
        private Rectangle GetImageRegion()
        {
            Image img = picImage.Image;
            Rectangle rAll = new Rectangle(0, 0, img.Width, img.Height);
            if (rSelected.Width < 2 || rSelected.Height < 2) return rAll;
            double dScale = Math.Min((double)picImage.ClientSize.Width / img.Width, (double)picImage.ClientSize.Height / img.Height);
            int iLeft = (int)((picImage.ClientSize.Width - img.Width * dScale) / 2);
            int iTop = (int)((picImage.ClientSize.Height - img.Height * dScale) / 2);
            Rectangle r = new Rectangle((int)((rSelected.X - iLeft) / dScale), (int)((rSelected.Y - iTop) / dScale), (int)(rSelected.Width / dScale), (int)(rSelected.Height / dScale));
            r.Intersect(rAll);
            return r.Width > 0 && r.Height > 0 ? r : rAll;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (picImage.Image == null)
            {
                MessageBox.Show("Select an image first");
                return;
            }
            PictureView.ImageCaption = ((Bitmap)picImage.Image).Clone(GetImageRegion(), picImage.Image.PixelFormat);
            PictureView.ImageCaptionFile = sFile;
            Close();
        }
    }
}
