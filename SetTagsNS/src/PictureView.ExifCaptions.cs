/*
 * Reads caption text from video metadata and maps the shared aspect-ratio setting to a combo box
 * label for the picture viewer form. It also fills the tag list, builds the window title, copies
 * images and fits a font to a pixel height. It reads and writes EXIF profiles through Magick.NET
 * and keeps a running caption count in the config store.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ImageMagick;
using System.Drawing.Imaging;
using System.Drawing.Text;
using MetadataExtractor.Formats.Exif;
using MediaInfoDotNet;
using System.Net.Http;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        #region "VIDEO"
        public static void GetVideoCaptions(string sFile, ref string sCaption, ref string sSubCaption)
        {
            try
            {
                bool bCaption = false;
                bool bSubCaption = false;

                // The MediaInfo report is split into lines. Only the first line starting "Movie
                // name" sets the caption, and only the first starting "Album" sets the
                // sub-caption. If neither line appears, the ref values keep whatever the caller
                // passed in.
                MediaFile m = new MediaFile(sFile);
                string s = m.Inform;
                string[] stringSeparators = new string[] { Environment.NewLine };
                string[] arrStr = s.Split(stringSeparators, StringSplitOptions.None);

                for (int i = 0; i < arrStr.Count(); i++)
                {
                    if (arrStr[i].StartsWith("Movie name") && !bCaption)
                    {
                        // Takes the text from character 43 onward. A shorter matching line makes
                        // Substring throw, and the catch below then clears both outputs.
                        sCaption = arrStr[i].Substring(43);
                        bCaption = true;
                    }
                    if (arrStr[i].StartsWith("Album") && !bSubCaption)
                    {
                        // Turns the stored "X!X!X!" sequence back into line breaks, so a
                        // multi-line sub-caption can be kept in one metadata field.
                        sSubCaption = arrStr[i].Substring(43).Replace("X!X!X!", Environment.NewLine);
                        bSubCaption = true;
                    }
                }
            }
            catch (Exception )
            {
                // On any failure, only the file extension is logged, and both captions are reset
                // to empty.
                Console.WriteLine("GetVideoCaption failed: " + Path.GetExtension(sFile));
                sCaption = "";
                sSubCaption = "";
            }
        }
        #endregion
        public static void SetAspectRatio(ComboBox cbo)
        {
            #region "AspectRatio"
            // Negative stored ratios mean auto-orient and positive ones mean a fixed orientation,
            // each matched within 0.001. For example, -1.5 gives "6 x 4 (Auto-orient)" and 0.8
            // gives "8 x 10 Portrait (0.8)". A value that matches no case leaves the combo text
            // unchanged.
            if (Global.Common.dAspectRatio == 0)
                cbo.Text = "Not Set";
            else if (Math.Abs(Global.Common.dAspectRatio + 1.5) < .001)
                cbo.Text = "6 x 4 (Auto-orient)";
            else if (Math.Abs(Global.Common.dAspectRatio + 1.414) < .001)
                cbo.Text = "A4, A5 (Auto-orient)";
            else if (Math.Abs(Global.Common.dAspectRatio + 1.4) < .001)
                cbo.Text = "7 x 5 Landscape (Auto-orient)";
            else if (Math.Abs(Global.Common.dAspectRatio + 1.25) < .001)
                cbo.Text = "10 x 8 Landscape (Auto-orient)";
            else if (Math.Abs(Global.Common.dAspectRatio - 1.5) < .001)
                cbo.Text = "6 x 4 Landscape (1.5)";
            else if (Math.Abs(Global.Common.dAspectRatio - 1.414) < .001)
                cbo.Text = "A4, A5 Landscape (1.414)";
            else if (Math.Abs(Global.Common.dAspectRatio - 1.4) < .001)
                cbo.Text = "7 x 5 Landscape (1.4)";
            else if (Math.Abs(Global.Common.dAspectRatio - 1.25) < .001)
                cbo.Text = "10 x 8 Landscape (1.25)";
            else if (Math.Abs(Global.Common.dAspectRatio - 1.0) < .001)
                cbo.Text = "Square (1.0)";
            else if (Math.Abs(Global.Common.dAspectRatio - .8) < .001)
                cbo.Text = "8 x 10 Portrait (0.8)";
            else if (Math.Abs(Global.Common.dAspectRatio - .714) < .001)
                cbo.Text = "5 x 7 Portrait  (0.714)";
            else if (Math.Abs(Global.Common.dAspectRatio - .707) < .001)
                cbo.Text = "A4, A5 Portrait (0.707) ";
            else if (Math.Abs(Global.Common.dAspectRatio - .666) < .001)
                cbo.Text = "4 x 6 Portrait (0.666)";
            #endregion
        }
        private void SetRemoveTags(string sFile)
        {
            cboTag.Items.Clear();
            // The tags come back as one comma-separated string. Empty entries and the two marker
            // values "!TS!" and "!AT!" are skipped, so they can't be picked for removal.
            string s = Global.Common.GetDocTagsFromName(ref sFile, false, true);
            string[] Tags = s.Split(',');
            foreach (string sTag in Tags)
            {
                if (sTag != "!TS!" && sTag != "!AT!" && sTag != "")
                {
                    cboTag.Items.Add(sTag);
                }
            }
        }

        #region "COMMON"
        private void ShowCaption(bool bSetDatePicker = true)
        {
            // Returns with the title unchanged when no files are loaded, so LocalFilesToShow[iSeq]
            // is only read on a non-empty array.
            if (Global.Common.ArrayNotNullorEmpty(LocalFilesToShow) == false) return;
            string sCaption = "SetTags: ";
            if (Global.Common.IsSetTags() == false)
                sCaption = "Caption Pro: ";
            sCaption += "File: " + Path.GetFileName(LocalFilesToShow[iSeq]);
            DateTime d = File.GetLastWriteTime(LocalFilesToShow[iSeq]);
            sCaption += " Modified on " + d.ToString();
            // iSeq is zero-based and GetUpperBound(0)+1 is the array length. With iSeq 2 over ten
            // files, this reads "3 of 10".
            sCaption += " - " + (iSeq + 1).ToString() + " of " + (LocalFilesToShow.GetUpperBound(0) + 1).ToString();
            if (sTagLabel != "") sCaption += " with tag(s) " + sTagLabel;
            if (timer1.Enabled) sCaption += " - Slideshow";
            this.Text = sCaption;
            if (bSetDatePicker)
                dtPickerFile.Value = d;
        }
        private Image Redraw(Image InputImage)
        {
            // Drawing into a new Bitmap of the same size gives the caller its own pixel buffer,
            // separate from InputImage. The caller owns the result and must dispose it.
            Bitmap OpenImage = new Bitmap(InputImage.Width, InputImage.Height);
            Rectangle rect = new Rectangle(0, 0, InputImage.Width, InputImage.Height);
            using (Graphics gr = Graphics.FromImage(OpenImage))
            {
                gr.DrawImage(InputImage, rect, 0, 0, InputImage.Width, InputImage.Height, GraphicsUnit.Pixel);
            }
            return OpenImage;
        }
        private Font SetFontHeight(Graphics graphics, float FontPoints, double dHeight, bool bUseArialRegular = false)
        {
            double dFactor = 1.0;
            Font f = new Font("Arial", FontPoints);
            if (!bUseArialRegular) { f.Dispose(); f = SetFont(FontPoints); }
            try
            {
                // The loop shrinks the font until its line height fits dHeight. It steps by 1
                // point while the size is above 1, then by 0.1. For example, 14pt with a 12pt fit
                // steps 14, 13, 12 and stops as soon as the height fits. dFactor stays 1.0, so the
                // limit is dHeight itself.
                while (f.GetHeight(graphics) > (dHeight * (dFactor)))
                {
                    if (FontPoints > 1)
                        FontPoints--;
                    else
                        FontPoints -= (float).1;
                    // Each step keeps the face chosen above: plain Arial when bUseArialRegular
                    // is set, otherwise SetFont.
                    Font fOld = f;
                    f = bUseArialRegular ? new Font("Arial", FontPoints) : SetFont(FontPoints);
                    // The old font is disposed only after its replacement is built. If the size
                    // reaches zero and the Font constructor throws, f is still the last valid
                    // font, and the catch returns it.
                    fOld.Dispose();
                }
                return f;
            }
            catch (Exception ex)
            {
                Global.Common.ShowUserError(ex.Message);
                return f;
            }
        }

        private ExifProfile GetExifProfile(System.IO.Stream str, bool bShowError = false)
        {
            try
            {
                using (MagickImage image = new MagickImage(str))
                {
                    // An image without EXIF data gets a new empty profile. So null comes back only
                    // when the image can't be read, which also reports the error if bShowError is
                    // set.
                    ExifProfile exifProfile = (ExifProfile)image.GetExifProfile();
                    if (exifProfile == null)
                        exifProfile = new ExifProfile();
                    return exifProfile;
                }
            }
            catch (Exception ex)
            {
                if (bShowError) Global.Common.ShowUserError(ex.Message);
                return null;
            }

        }
        private void SetExifProfile2(Bitmap bitmap, string  sFileOut, ExifProfile ExifProfile1)
        {
        }
        private bool SetExifProfile(string sFileIn, string sFileOut, ExifProfile ExifProfile1)
        {
            try
            {
                // Returns true when there is no profile or when reading or writing fails. Returns
                // false once sFileIn has been written to sFileOut with the profile attached.
                if (ExifProfile1 == null)
                    return true;
                using (MagickImage image = new MagickImage(sFileIn))
                {
                    image.SetProfile(ExifProfile1);
                    image.Write(sFileOut);
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
        #endregion
        #region Common

        private void IncrementCaptionCount(int increment = 1, bool bShowError = false)
        {
            try
            {
                int iCount = increment;
                string sCount = Global.Common.GetConfig(Global.Common.sEnv, "CaptionCount");
                // A missing count is stored as the increment itself, and an existing one has the
                // increment added. Text that isn't a number makes Convert.ToInt32 throw, and the
                // stored count is left as it was.
                if (sCount != "")
                {
                    int iCurCount = Convert.ToInt32(sCount);
                    int NewCount = iCurCount + increment;
                    Global.Common.SetConfig(Global.Common.sEnv, "CaptionCount", NewCount.ToString());
                }
                else
                    Global.Common.SetConfig(Global.Common.sEnv, "CaptionCount", increment.ToString());
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so a failed count update never stops the
                // caller.
                Global.Common.LogError("SetCaptionCount Error", ex, "", "Error", bShowError);
            }
        }
        #endregion

    }
}
