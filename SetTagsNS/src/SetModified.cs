using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Global;

namespace SetTagsNS
{
    /// <summary>
    /// Sets file modified dates, which order the display by modified date: either every loaded
    /// JPEG to its EXIF date taken (SetTags.SetModDateFromExif), or the file shown to a chosen
    /// date and time.
    /// </summary>
    public class SetModified : Form
    {
        private readonly RadioButton rbDateTaken = new RadioButton { Name = "rbDateTaken", Text = "All loaded images: set to date taken", AutoSize = true, Checked = true, Location = new Point(10, 10) };
        private readonly RadioButton rbCurrent = new RadioButton { Name = "rbCurrent", Text = "File shown: set to", AutoSize = true, Location = new Point(10, 40) };
        private readonly DateTimePicker dtPicker = new DateTimePicker { Name = "dtPicker", Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Location = new Point(170, 38), Width = 170 };
        private readonly Button cmdOK = new Button { Name = "cmdOK", Text = "OK", Location = new Point(175, 80) };
        private readonly Button cmdCancel = new Button { Name = "cmdCancel", Text = "Cancel", Location = new Point(265, 80) };

        public SetModified()
        {
            Name = "SetModified";
            Text = "Set Modified Date";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(355, 115);
            Controls.AddRange(new Control[] { rbDateTaken, rbCurrent, dtPicker, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            if (Common.ArrayNotNullorEmpty(PictureView.LocalFilesToShow) && File.Exists(PictureView.LocalFilesToShow[PictureView.iSeq]))
                dtPicker.Value = File.GetLastWriteTime(PictureView.LocalFilesToShow[PictureView.iSeq]);
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += (s, e) => Close();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (!Common.ArrayNotNullorEmpty(PictureView.LocalFilesToShow))
            {
                MessageBox.Show("No files loaded");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            int iChanged = 0;
            if (rbCurrent.Checked)
            {
                File.SetLastWriteTime(PictureView.LocalFilesToShow[PictureView.iSeq], dtPicker.Value);
                iChanged = 1;
            }
            else
                foreach (string sFile in PictureView.LocalFilesToShow)
                    if (Common.HasJpegHeader(sFile) && SetTags.SetModDateFromExif(sFile)) iChanged++;
            Cursor.Current = Cursors.Default;
            MessageBox.Show(iChanged + " file modified date(s) changed");
            Close();
        }
    }
}
