/*
 * Steps through a list of files in a picture viewer and saves the caption typed for the current
 * file before showing the next one. SaveAndMove first writes the caption, either as video metadata
 * or as image metadata plus a caption rendered below the image. It then adjusts iSeq for the
 * requested move, can skip to files that carry captions through NextCaptioned and PrevCaptioned,
 * and calls ShowImage. ShowImage picks a path from the file's status: JPEGs have their tags read
 * and the formatting packed in their comment applied by UnpackCaptionData, PDFs are rendered to a
 * temporary JPEG, videos play with a caption panel beneath them, and other documents open in a
 * preview host. The steps hand values to each other through form fields such as iSeq,
 * bCaptionEntered and Image, and through Common statics such as sTitleLoaded, sMultiLineLoaded,
 * BuildVersion and BadImageSize.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Media;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Global;
using System.Runtime;
using System.Linq;
using ImageMagick;
using Microsoft.Win32;
using System.Net.Http;
using WMPLib;
using System.Drawing.Text;
using System.Drawing.Printing;

namespace SetTagsNS
{
    public partial class PictureView : Form
    {
        /// <summary>
        /// Returns the text of one XP tag of an image file. It returns "" when the name lacks the
        /// XP prefix, when no matching property exists, or when the file cannot be opened. Only
        /// XPTitle, XPComment and XPSubject have a branch. A name such as "XPKeywords" passes the
        /// prefix test, matches no branch and so yields "" after the whole property list has been
        /// walked.
        /// </summary>
        public static string GetJpegTag(string sFile, string sTagName = "XPTitle", bool bShowError = false)
        {

            // An empty tag name is treated as a request for the title.
            if (sTagName == "") sTagName = "XPTitle";
            if (sTagName.StartsWith("XP") == false)
            {
                // This early return happens before the wait cursor is set, so the cursor is left
                // as it was.
                Common.ShowUserError("Tag name must start with XP", "");
                return "";
            }

            Cursor.Current = Cursors.WaitCursor;
            Image myimage = null;

            try
            {
                // A missing or unreadable file makes the Bitmap constructor throw, which lands in
                // the catch below and gives "".
                myimage = new Bitmap(sFile);
               PropertyItem[] propitems = myimage.PropertyItems;
                Encoding enc = Encoding.UTF8;
                // Properties are walked in their stored order, and the first one whose Id matches
                // the wanted tag decides the result.
                foreach (PropertyItem prop in propitems)
                {

                    // Ids are compared as lower-case hex strings produced by ToString("x"), so the
                    // literals below must be lower-case and have no leading zeros.
                    if (sTagName == "XPTitle")
                    {
                        // value of XPTitle is 9c9b

                        if (prop.Id.ToString("x") == "9c9b")
                        {
                            Cursor.Current = Cursors.Default;

                            // The bytes are decoded as UTF-16 and trailing or leading null
                            // characters are trimmed, so padding stored with the value does not
                            // reach the caption.
                            string sTagValue = Encoding.Unicode.GetString(prop.Value);

                            sTagValue = sTagValue.Trim('\0');
                           // The bitmap is disposed before every return so that the file handle it
                           // holds is released.
                           myimage.Dispose();

                            return sTagValue;
                        }
                    }
                    if (sTagName == "XPComment")
                    {
                        // value of XPComment is 9c9c

                        if (prop.Id.ToString("x") == "9c9c")
                        {
                            Cursor.Current = Cursors.Default;

                            // Decoded and trimmed the same way as the title.
                            string sTagValue = Encoding.Unicode.GetString(prop.Value);

                            sTagValue = sTagValue.Trim('\0');
                            myimage.Dispose();

                            return sTagValue;
                        }
                    }
                    if (sTagName == "XPSubject")
                    {
                        // value of XPSubject is 9c9f

                        if (prop.Id.ToString("x") == "9c9f")
                        {
                            Cursor.Current = Cursors.Default;


                            string sTagValue = Encoding.Unicode.GetString(prop.Value);

                            sTagValue = sTagValue.Trim('\0');
                            myimage.Dispose();

                            return sTagValue;
                        }
                    }
                }



               // No property matched the wanted tag, so the result is an empty string.
               myimage.Dispose();
                return "";
            }
            catch (Exception ex)
            {
                // The file name and folder are split out of the path for the log entry, and
                // bShowError is passed on to the logger.
                Common.LogError("GetJpegTag Error", ex, "", "Error", bShowError, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
                Cursor.Current = Cursors.Default;
                // myimage is still null if the Bitmap constructor itself threw, so it is disposed
                // only when it was created.
                if (myimage != null) myimage.Dispose();
                return "";
            }
        }
        /// <summary>
        /// Reports whether the image has a non-empty title or subject property. The bytes are
        /// decoded as UTF-8 and are only tested for emptiness after leading and trailing nulls are
        /// trimmed. Whichever of the two properties comes first in the list decides the answer, and
        /// the other one is not looked at. For example, an empty title stored before a filled
        /// subject gives false. Any error is logged and also gives false.
        /// </summary>
        public static bool JpegCaptionTagsPresent(string sFile, bool bShowError = false)
        {
            bool bContinue = false;
            Image myimage = null;
            try
            {
                myimage = new Bitmap(sFile);
               PropertyItem[] propitems = myimage.PropertyItems;
                Encoding enc = Encoding.UTF8;
                foreach (PropertyItem prop in propitems)
                {

                    // The first title or subject found ends the loop with a return.
                    if (prop.Id.ToString("x") == "9c9b")
                    {
                        // XPTitle

                        string sTagValue = Encoding.UTF8.GetString(prop.Value);

                        sTagValue = sTagValue.Trim('\0');
                        myimage.Dispose();
                        // A value made only of nulls, such as "\0\0", trims to "" and leaves the
                        // result false.
                        if (sTagValue != "")
                            bContinue = true;

                        return bContinue;
                    }
                    if (prop.Id.ToString("x") == "9c9f")
                    {
                        // XPSubject

                        Cursor.Current = Cursors.Default;
                        string sTagValue = Encoding.UTF8.GetString(prop.Value);

                        sTagValue = sTagValue.Trim('\0');
                        myimage.Dispose();
                        if (sTagValue != "")
                            bContinue = true;

                        return bContinue;
                    }
                }

                myimage.Dispose();
                // The file has neither property, so the result is false.
                return bContinue;
            }
            catch (Exception ex)
            {
                // bShowError is passed on, and the caller receives false, the same as for a file
                // without caption tags.
                Common.LogError("JPEGCaptionTagsPresent Error", ex, "Error in JPEGCaptionTagsPresent", "Error", bShowError, -1, Path.GetFileName(sFile), Path.GetDirectoryName(sFile));
                Cursor.Current = Cursors.Default;
                if (myimage != null) myimage.Dispose();
                return false;
            }


        }
        /// <summary>
        /// Handles media player state changes, and only the Paused state does anything. Pausing
        /// re-enables the navigation buttons. While timer1 runs, it also empties the playlist,
        /// closes the player and restores timer1's interval from the SlideShowInterval setting.
        /// That undoes the interval that ShowImage derives from the video's duration.
        /// </summary>
        private void axWindowsMediaPlayer1_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
        {
            switch (e.newState)
            {
                case -1:        // Undefined
                    break;
                case 0:        // Stopped
                    break;
                case 1:        // Paused
                    // Once playback is paused, the user can move to another file again.
                    cmdBack.Enabled = true;
                    cmdForward.Enabled = true;
                    cmdStart.Enabled = true;
                    if (timer1.Enabled)
                    {
                        axWindowsMediaPlayer1.currentPlaylist.clear();
                        axWindowsMediaPlayer1.close();
                        // The per-video interval set in ShowImage, which is the duration plus one
                        // second, is replaced by the configured slideshow interval.
                        timer1.Interval = Convert.ToInt32(Common.AppNameKey.GetValue("SlideShowInterval"));

                    }
                    break;
                case 2:        // Playing
                    break;
                case 3:        // ScanForward
                    break;
                case 4:        // ScanReverse
                    break;
                case 5:        // Buffering
                    break;
                case 6:        // Waiting
                    break;
                case 7:        // MediaEnded
                    break;
                case 8:        // Transitioning
                    break;
                case 9:        // Ready
                    break;
                case 10:        // Reconnecting
                    break;
                case 11:        // Last
                    break;
                case 12:
                    break;
            }
        }

        /// <summary>
        /// Saves the current caption and moves one file forward.
        /// </summary>
        private void cmdForward_Click(object sender, EventArgs e)
        {
            SaveAndMove(1);
        }

        /// <summary>
        /// Sets whether the title box and the add button can be used, based on the current file's
        /// status. It returns without changes when LocalFilesToShow is null or empty, and it
        /// assumes iSeq is a valid index. Both controls stay disabled while timer1 runs, except
        /// that the add button is still enabled for a file with Tagged status.
        /// </summary>
        private void SetControlsFromStatus()
        {
            if (Common.ArrayNotNullorEmpty(LocalFilesToShow) == false)
                return;


            // The title can be edited only for a file with Checked status and only while timer1 is
            // stopped.
            if (Common.CheckFileStatus(LocalFilesToShow[iSeq], Common.FileStatus.Checked) && timer1.Enabled == false)
                txtTitle.Enabled = true;
            else
                txtTitle.Enabled = false;

            // allow add tag if file is tagged

            if (Common.CheckFileStatus(LocalFilesToShow[iSeq], Common.FileStatus.Tagged) ||
                (Common.IsSetTags() == false && Common.IsCaptionableVideo(LocalFilesToShow[iSeq]) && timer1.Enabled == false))
                cmdAddToImage.Enabled = true;
            else
                cmdAddToImage.Enabled = false;
        }


        /// <summary>
        /// Fills cboTag with the display names from the TagNames table, sorted descending by the
        /// column chosen in cboTagOrder. It reads through a VistaDB adapter when
        /// Common.bNetworkVista is set and through SqlClient otherwise. The automatic location and
        /// time tags are left out, a "New.." entry is added last, and the saved selection is
        /// restored only when at least one real tag was added. Errors are logged with the flag set
        /// to true.
        /// </summary>
        private void ShowTagsAll()
        {
            //
            // get list of all tags
            //
            try
            {
                string sOrderBy = "";

                string sType = Common.AppNameKey.GetValue("cboTagOrder").ToString();
                // Any unrecognised order setting falls back to sorting by tag name, so every
                // choice sorts descending.
                switch (sType)
                {
                    case "Tag Name":
                        sOrderBy = "ConceptNamesDisplay Desc";
                        break;
                    case "Date":
                        sOrderBy = "DateAdded Desc";
                        break;
                    case "Description":
                        sOrderBy = "Description Desc";
                        break;
                    default:
                        sOrderBy = "ConceptNamesDisplay Desc";
                        break;

                }
                string sql = "SELECT ConceptNamesDisplay, Description FROM TagNames  " +
                " Order by " + sOrderBy;
                // The dataset is cleared first so that Fill does not add rows to those left from
                // an earlier call.
                dsTags.Clear();

                if (Common.bNetworkVista)
                {
                    daTagsVDB = new VistaDB.Provider.VistaDBDataAdapter(sql, Common.NetworkConnectionVDB);
                    daTagsVDB.Fill(dsTags, "TagNames");
                }
                else
                {
                    daTags = new SqlDataAdapter(sql, Common.NetworkConnection);
                    daTags.Fill(dsTags, "TagNames");
                }
                cboTag.Items.Clear();
                int iCount = 0;
                // Every table in the dataset is walked, although this method fills only TagNames.
                foreach (DataTable dtTags in dsTags.Tables)
                {
                    foreach (DataRow dr in dtTags.Rows)
                    {
                        string sConcept = dr.Field<string>("ConceptNamesDisplay");
                        string sDescription = dr.Field<string>("Description");
                        // The automatic location and time tags are hidden from the list and are
                        // not counted in iCount.
                        if (sConcept != Common.AutoLocationTag && sConcept != Common.AutoTimeTag)
                        {
                            cboTag.Items.Add(sConcept);
                            iCount++;
                        }
                    }
                }
                // "New.." is always the last entry, even when the query returned no usable tags.
                cboTag.Items.Add("New..");
                try
                {
                    // The saved selection is applied only when real tags exist, and the inner
                    // catch swallows any failure, so the list stays filled even if the saved value
                    // cannot be set.
                    if (iCount > 0)
                        cboTag.Text = Common.GetConfig(Common.sEnvNetwork, "cboTag");
                }
                catch { }

            }
            catch (Exception ex)

            {
                Common.LogError("ShowTags Error", ex, "", "Error", true, -1);
            }

        }
        /// <summary>
        /// Saves the current caption and moves one file back.
        /// </summary>
        private void cmdBack_Click(object sender, EventArgs e)
        {
            SaveAndMove(-1);

        }

        // iMove 1 - forward one
        //      -1 - back one
        // 9999 - end
        // 0 - Start
        // -2 - stay on the current file
        private void SaveAndMove(int iMove)
        {
            // Saves the current file's caption, then moves iSeq: 1 forward, -1 back, -2 not at all,
            // any other value jumps by position, and finally shows the file now at iSeq.
            try
            {
                // test for video captions as these are written here
                //
                if (Common.IsCaptionableVideo(LocalFilesToShow[iSeq]))
                {
                    axWindowsMediaPlayer1.Ctlcontrols.stop();
                    // Video metadata is written only when either box differs from the text that
                    // ShowImage recorded in sTitleLoaded and sMultiLineLoaded when it showed the
                    // file, so an untouched video is not rewritten.
                    if (Common.NullToEmpty(txtTitle.Text) != Common.sTitleLoaded || Common.NullToEmpty(txtMultiLine.Text) != Common.sMultiLineLoaded)
                    {
                        WriteVideoMetadata(LocalFilesToShow[iSeq], Common.NullToEmpty(txtTitle.Text), Common.NullToEmpty(txtMultiLine.Text), false);

                    }


                }
                else
                {

                    // save caption only if one has been entered
                    if ((Common.NullToEmpty(txtTitle.Text) != "" || Common.NullToEmpty(txtMultiLine.Text) != "") & bCaptionEntered && !Common.BadImageSize)
                    {
                            // An image caption is saved only when a box has text, bCaptionEntered
                            // is set, and the file was not flagged as too small. Metadata is
                            // written first, then AddCaptionBelow renders the caption, and it
                            // takes the multi-line text before the title.
                            SetFileMetadata(LocalFilesToShow[iSeq], Common.NullToEmpty(txtTitle.Text), Common.NullToEmpty(txtMultiLine.Text));
                                AddCaptionBelow(LocalFilesToShow[iSeq], Common.NullToEmpty(txtMultiLine.Text), Common.NullToEmpty(txtTitle.Text), false, true);
                    }
                }

                if (iMove == 1)
                {
                    //
                    // increment iSeq, however this is an array and so must not go beyond the range of the array
                    //
                    int iFrom = iSeq;
                    // The index is clamped at the upper bound. With five files (upper bound 4),
                    // being on file 4 leaves iSeq at 4, and a skip search then starts on that same
                    // file.
                    iSeq = Math.Min(iSeq + 1, LocalFilesToShow.GetUpperBound(0));
                    // and move to next captioned if startToolStripMenuItem is still running
                    if ((startToolStripMenuItem.Checked ||
                        manualToolStripMenuItem1.Checked) && skipUncaptionedToolStripMenuItem.Checked) NextCaptioned(ref iSeq);
                    // no captioned file further on: stay on the current one
                    if (iSeq == -1) iSeq = iFrom;
                }

                // Moving back is clamped at 0. PrevCaptioned returns 0 when nothing at or before
                // the index has a caption, so in that case the user lands on the first file
                // whether it is captioned or not.
                if (iMove == -1)
                {
                    //
                    // decrement iSeq, however this is an array and so must not go below the range of the array
                    //
                    iSeq = Math.Max(iSeq - 1, 0);
                    // and move to previous captioned if startToolStripMenuItem is still running
                    if ((startToolStripMenuItem.Checked ||
                        manualToolStripMenuItem1.Checked) && skipUncaptionedToolStripMenuItem.Checked) PrevCaptioned(ref iSeq);
                }


                // Any move other than 1, -1 or -2 ends up at Math.Min(iMove, upper bound): with five
                // files, 0 gives 0 and 9999 gives 4.
                if (Math.Abs(iMove) != 1 && iMove != -2)
                {
                    // move to start
                    iSeq = Math.Max(iMove, 0);
                    // and move to next captioned if startToolStripMenuItem is still running
                    if ((startToolStripMenuItem.Checked ||
                        manualToolStripMenuItem1.Checked) && skipUncaptionedToolStripMenuItem.Checked) NextCaptioned(ref iSeq);
                    // With iMove 0 and no captioned file anywhere, NextCaptioned gives -1, and
                    // this resets it to the first file.
                    if (iSeq == -1) iSeq = 0;

                    // For a positive jump such as 9999, the start search above is discarded and
                    // the clamped index is searched backwards instead.
                    if (iMove != 0)
                    {
                        // move to last
                        iSeq = Math.Min(iMove, LocalFilesToShow.GetUpperBound(0));
                        // and move to previous captioned if startToolStripMenuItem is still running
                        if ((startToolStripMenuItem.Checked ||
                            manualToolStripMenuItem1.Checked) && skipUncaptionedToolStripMenuItem.Checked) PrevCaptioned(ref iSeq);
                    }
                }

                // The flag is cleared so that the next file's caption is saved only after new text
                // has been entered for it.
                bCaptionEntered = false;

                if (slideshowToolStripMenuItem.Enabled)
                {
                    // reset timer
                    if (tmrSlideShow.Enabled)
                    {
                        // Turning the slideshow timer off and on restarts its countdown, so the
                        // newly shown file gets the full interval.
                        tmrSlideShow.Enabled = false;
                        tmrSlideShow.Enabled = true;
                    }
                }

                // ShowImage is called with error display on, whichever move was made.
                ShowImage(true);


            }
            catch (Exception ex)
            {
                // An exception during the save also skips the move and the display, so the user
                // stays on the current file.
                Common.LogError("SaveandMove Error", ex, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Searches forward from iSeq, including iSeq itself, for the first file with a caption,
        /// and writes the result back through the ref parameter. Callers pass the form's iSeq
        /// field, so the field itself changes. For an image, the title from GetJpegTags2 counts as
        /// the caption. For a video, the multi-line text and comment from GetVideoCaptions count.
        /// With upper bound 4 and a start at 2 where only file 3 is captioned, i goes 2, 3, 4, and
        /// the loop stops when file 3's title is non-empty. Taking one off gives 3.
        /// </summary>
        private void NextCaptioned(ref int iSeq)
        {
            try
            {
                int i = iSeq;
                string sTitle = "";
                string sMultiLine = "";
                string sComment = "";
                while (i <= LocalFilesToShow.GetUpperBound(0) && sTitle == "")
                {
                    // GetJpegTags2 takes comment, multi-line text and title, in that order, which
                    // differs from the order used by GetJpegTags in ShowImage. Only the title
                    // decides the search.
                    if (!Common.IsCaptionableVideo(LocalFilesToShow[i]))
                        GetJpegTags2(LocalFilesToShow[i], ref sComment, ref sMultiLine, ref sTitle);
                    else
                    {
                        // get captions for Video
                        // get from tags
                        GetVideoCaptions(LocalFilesToShow[i], ref sMultiLine, ref sComment);
                        // A video counts as captioned when either of its two caption strings is
                        // non-empty.
                        sTitle = sMultiLine + sComment;
                    }
                    i += 1;
                }
                // Takes back the step made after the last file was checked.
                i -= 1;
                // The loop ran past the end without finding a caption, so -1 tells the caller
                // nothing was found. A caption on the last file keeps that file's index because
                // sTitle is then non-empty.
                if (i == LocalFilesToShow.GetUpperBound(0) && sTitle == "") i = -1;
                iSeq = i;
            }
            catch (Exception ex)
            {
                // On an error the message is shown and iSeq keeps the value it had on entry.
                Common.ShowUserError(ex.Message);
            }

        }

        private void PrevCaptioned(ref int iSeq)
        {
            // move backwards to the previous image with a caption
            // This process terminates when i reaches -1
            try
            {
                // The search starts at the given index itself, as in NextCaptioned.
                int i = iSeq;
                string sTitle = "";
                string sMultiLine = "";
                string sComment = "";
                while (i >= 0 && sTitle == "")
                {
                    if (!Common.IsCaptionableVideo(LocalFilesToShow[i]))
                        GetJpegTags2(LocalFilesToShow[i], ref sComment, ref sMultiLine, ref sTitle);
                    else
                    {
                        // get captions for Video
                        // get from tags
                        GetVideoCaptions(LocalFilesToShow[i], ref sMultiLine, ref sComment);
                        sTitle = sMultiLine + sComment;
                    }
                    i -= 1;
                }
                // If nothing is captioned, the loop ends at -1 and this step gives 0, not -1. For
                // example, a start at 2 with no captions ends with iSeq at 0.
                i += 1;
                iSeq = i;

            }
            catch (Exception ex)
            {
                Common.ShowUserError(ex.Message);
            }


        }

        /// <summary>
        /// Reads caption formatting packed into a JPEG comment as fields separated by 'X'. Field 0
        /// must be an integer. Fields 1 to 3 hold the multi-line proportion, the title proportion
        /// and left alignment; 8 holds the aspect ratio; 9 the build version; 10 the resample
        /// percent; 13 to 16 the font name and style; 17 and 18 the colours. Each group is read
        /// only when the split reaches its index. For example, "1X30X10Xtrue" sets the proportions
        /// to 30 and 10 and left alignment. The method returns true only when the comment has
        /// several fields and the first one is not an integer.
        /// </summary>
        private bool UnpackCaptionData(string sComment, string sTitle, string sMultiLine)
        {
            // BuildVersion is reset first, so a comment without field 9 counts as build 0, and
            // build 0 reverses the argument order of SetPreviousCaptionValues below.
            Common.BuildVersion = 0;
            // first check that this is not an old format file
            string[] split = sComment.Split('X');
            // A comment with no 'X', including an empty one, skips unpacking and falls through to
            // the configured font settings.
            if (split.GetUpperBound(0) > 0)
            {
                int j;
                // This early return also skips applying the font and colours at the end, so both
                // text boxes keep what they had before.
                if (!Int32.TryParse(split[0], out j)) return true;

                // read format values and apply to caption (except for transparency and size as these wont have been written to the file)
                if (split.GetUpperBound(0) >= 3 && (!(Common.GetConfig(Common.sEnv, "rbPersistAndApply") == "True" || Common.GetConfig(Common.sEnv, "rbSetCaptions") == "True") || timer1.Enabled == false))
                {
                    // Proportions and alignment are taken from the file unless one of the two
                    // persist options is "True" while timer1 runs.
                    Common.dMultiLineProportion = Common.ToDouble(split[1]);
                    Common.dTitleProportion = Common.ToDouble(split[2]);
                    // Any value other than "true", compared without case, leaves alignment off.
                    if (split[3].ToLower() == "true") Common.bMultiLineAlignLeft = true;
                    else Common.bMultiLineAlignLeft = false;

                }


                if (!(split.GetUpperBound(0) < 8))
                {
                    if (Common.GetConfig(Common.sEnv, "rbAspectRatio") == "False" || timer1.Enabled == false)
                    {
                        // The aspect ratio is taken from field 8 when rbAspectRatio is "False" or
                        // timer1 is stopped.
                        Common.dAspectRatio = Common.ToDouble(split[8]);
                        // only use the file if not also passed by app (as app value will apply to another file)
                        if (!Common.bCommandLine)
                        {
                            // The combo box and its saved setting change only when the program was
                            // not started with a command line and neither persist option is set.
                            if (Common.GetConfig(Common.sEnv, "rbPersistAndApply") != "True" && Common.GetConfig(Common.sEnv, "rbSetCaptions") != "True")
                            {
                                SetAspectRatio(cboAspectRatio);
                                Common.SetConfig(Common.sEnv, "cboAspectRatio", cboAspectRatio.Text);
                            }
                        }

                    }
                }

                if (!(split.GetUpperBound(0) < 9))
                {
                    try
                    {
                        // A field that does not parse is ignored, and BuildVersion stays 0.
                        Common.BuildVersion = Convert.ToInt32(split[9]);

                    }
                    catch
                    {
                    }
                }
                if (!(split.GetUpperBound(0) < 10))
                {
                    try
                    {
                        // If the field does not parse, iResamplePercent keeps its previous value.
                        Common.iResamplePercent = Convert.ToInt32(split[10]);

                    }
                    catch
                    {
                    }
                }

                if (!(split.GetUpperBound(0) < 13))
                {

                    // The style flags need an exact "True". The title font is always built at size
                    // 16, and the colours are read as ARGB integers.
                    FontStyle fontStyle = FontStyle.Regular;
                    if (split[14] == "True") fontStyle |= FontStyle.Bold;
                    if (split[15] == "True") fontStyle |= FontStyle.Italic;
                    if (split[16] == "True") fontStyle |= FontStyle.Underline;
                    txtTitle.Font = new Font(split[13], 16, fontStyle);

                    FontColour = Color.FromArgb(Convert.ToInt32(split[17]));
                    BackColour = Color.FromArgb(Convert.ToInt32(split[18]));


                }


                // Builds above 0 pass the title first. Build 0 passes the two texts the other way
                // round.
                if (Common.GetConfig(Common.sEnv, "rbPersistAndApply") != "True" || timer1.Enabled == false)
                {
                    if (Common.BuildVersion > 0)
                        SetPreviousCaptionValues(sTitle, sMultiLine);
                    else
                        SetPreviousCaptionValues(sMultiLine, sTitle);

                }

            }

            // if the comment holds no font data then use the configured font settings
            if (split.GetUpperBound(0) < 13)
            {
                // This branch also runs for comments with between 2 and 13 fields, after the
                // values above have been applied. It only sets FontBold, FontItalic and
                // FontUnderline to true and never clears them.
                FontColour = Color.FromArgb(Convert.ToInt32(Common.GetConfig(Common.sEnv, "FontColour")));
                BackColour = Color.FromArgb(Convert.ToInt32(Common.GetConfig(Common.sEnv, "BackColour")));
                FontStyle fontStyle = FontStyle.Regular;
                if (Common.GetConfig(Common.sEnv, "chkBold") == "True")
                {
                    FontBold = true;
                    fontStyle |= FontStyle.Bold;
                }
                if (Common.GetConfig(Common.sEnv, "chkItalic") == "True")
                {
                    FontItalic = true;
                    fontStyle |= FontStyle.Italic;
                }
                if (Common.GetConfig(Common.sEnv, "chkUnderline") == "True")
                {
                    FontUnderline = true;
                    fontStyle |= FontStyle.Underline;
                }
                txtTitle.Font = new Font(Common.GetConfig(Common.sEnv, "lstFonts"), 16, fontStyle);

            }

            // Whichever source supplied them, the multi-line box gets the same font and colours as
            // the title box.
            txtTitle.ForeColor = FontColour;
            txtTitle.BackColor = BackColour;
            txtMultiLine.Font = txtTitle.Font;
            txtMultiLine.ForeColor = txtTitle.ForeColor;
            txtMultiLine.BackColor = txtTitle.BackColor;

            // Every path that reaches the end returns false, including the fallback to configured
            // fonts.
            return false;
        }

        /// <summary>
        /// Shows the file at iSeq and sets the controls for its kind. Images go to pictureBox1,
        /// PDFs are rendered to a JPEG and shown the same way, videos play in the media player with
        /// an optional caption panel, and any other file opens in pvHost1. For JPEGs it also reads
        /// the tags, records the loaded caption for SaveAndMove to compare, and sets BadImageSize
        /// for images below the minimum height. Controls are disabled while loading and enabled
        /// again at the end unless timer1 is running.
        /// </summary>
        public void ShowImage(bool bShowErrors = false)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Open drop-down menus are closed, except while the slideshow timer runs.
                if (tmrSlideShow.Enabled == false)
                {
                    for (int i = 0; i < menuStrip1.Items.Count; i++) ((ToolStripDropDownItem)menuStrip1.Items[i]).HideDropDown();
                }
                SetStartToolStrip();
                ShowCaret(); // for some reason this needs to be called before picturebox1.show() is called

                // The location box is cleared for each file and ticked again only if the new file
                // has GPS data.
                chkLocationPresent.Checked = false;

                // The config setting decides whether the player shows its full controls or none.
                if (Common.GetConfig(Common.sEnv, "chkShowVideoControls") == "True")
                {
                    showVideoControlsToolStripMenuItem.Checked = true;
                    axWindowsMediaPlayer1.uiMode = "Full";
                }
                else
                {
                    showVideoControlsToolStripMenuItem.Checked = false;
                    axWindowsMediaPlayer1.uiMode = "None";
                }

                if (LocalFilesToShow != null)
                {
                    // The slider appears only for two or more files. Its Maximum is the upper
                    // bound, so each position is an index into the list.
                    if (LocalFilesToShow.GetUpperBound(0) > 0)
                    {
                        hScrollSlide.Minimum = 0;
                        hScrollSlide.Maximum = LocalFilesToShow.GetUpperBound(0);
                        hScrollSlide.LargeChange = 1;
                        if (iSeq != hScrollSlide.Value)
                        {
                            // show image uses slider so do not set its values in calling routine
                            // Set flag to bypass this on value changed
                            // Set back Flag
                            bLoading = true;
                            hScrollSlide.Value = iSeq;
                            bLoading = false;
                        }

                        hScrollSlide.Visible = true;
                        lblSlide.Visible = true;

                    }
                    else
                    {
                        // from ShowImage
                        lblSlide.Visible = false;
                        hScrollSlide.Visible = false;

                    }
                }
               else
                   
                
                {
                     lblSlide.Visible = false;
                        hScrollSlide.Visible = false;
                }

              
                // Controls stay disabled while the file loads. The end of the method enables them
                // again depending on timer1.
                ChangeControls(false);


                // Show tag and caption
                if (SetTags.bOrConjunction) 
                    sTagLabel = SetTags.SelectedTags.Replace(",", " OR ");
                else
                    sTagLabel = SetTags.SelectedTags.Replace(",", " AND ");

                // With an empty list, sImage keeps whatever value it already had.
                if (Common.ArrayNotNullorEmpty(LocalFilesToShow))
                    sImage = LocalFilesToShow[iSeq];

              

                SetEmbed();


                if (LocalFilesToShow != null)
                    metaDataToolStripMenuItem.Enabled = true;
                if (LocalFilesToShow != null)
                    if (LocalFilesToShow.GetUpperBound(0) > 0)
                        slideshowToolStripMenuItem.Enabled = true;

                cmdAddToImage.Enabled = false;
                // The add button is enabled here only for a Tagged file while timer1 is stopped.
                // SetControlsFromStatus below can also enable it for videos.
                if (Common.CheckFileStatus(sImage, Common.FileStatus.Tagged) && !timer1.Enabled)
                    cmdAddToImage.Enabled = true;

                if (Common.CheckFileStatus(sImage, Common.FileStatus.Checked) && !timer1.Enabled)
                    cmdClearAll.Enabled = true;
                else
                    cmdClearAll.Enabled = false;


                // Tag removal is prepared for the new file only when remove mode is selected.
                if (rbRemove.Checked == true)
                {
                    SetRemoveTags(sImage);
                }

                ShowCaption();

                SetControlsFromStatus();

                bPreview = false;
                cmdEdit.Text = "Edit";
                // The extension is taken before a PDF's sImage gets ".jpg" added, so the later
                // checks still see ".pdf".
                string sExt = Path.GetExtension((sImage)).ToLower();
                if (Common.CheckFileStatus(sImage, Common.FileStatus.Image))
                {
                    if (!timer1.Enabled)
                        cmdEdit.Enabled = true;
                    else
                        cmdEdit.Enabled = false;

                    hScrollBar1.Enabled = true;
                    lblZoom.Visible = true;

                    //
                    // get caption
                    //
                    if (Common.CheckFileStatus(sImage, Common.FileStatus.Checked))
                    {
                        switch (sExt)
                        {
                            case ".jpg":
                            case ".jpeg":
                                // A ".jpg" or ".jpeg" file whose content is not JPEG is hidden,
                                // and the method returns early. The message, the re-enabled
                                // navigation buttons and the cursor reset happen only while timer1
                                // is stopped.
                                if (!Common.IsJpegImage(sImage))
                                {
                                    pictureBox1.Visible = false;
                                    if (!timer1.Enabled)
                                    {
                                        Common.ShowUserError("File " + sImage + " is not in JPEG format");
                                        ChangeControls(false);
                                        cmdStart.Enabled = true;
                                        cmdEnd.Enabled = true;
                                        cmdBack.Enabled = true;
                                        cmdForward.Enabled = true;
                                        if (Common.GetConfig(Common.sEnv, "rbMultiText") == "True")
                                            cmdBatch_Change(true);
                                        Cursor.Current = Cursors.Default;
                                    }
                                    return;
                                }

                                pictureBox1.Visible = true;
                                // The aspect ratio is reset so that the only way it gets a value
                                // is from field 8 of the comment in UnpackCaptionData.
                                Common.dAspectRatio = 0;
                                // show location if present and set flag to stop the loc label being reset

                                string sGPS = Options.GetFileLatLong(LocalFilesToShow[iSeq]);
                                if (sGPS != "")
                                {
                                    // bLocationSetting is set around the change so that other code
                                    // can tell this tick from one made by the user.
                                    bLocationSetting = true;
                                    chkLocationPresent.Checked = true;
                                    bLocationSetting = false;

                                }

                                string sComment = "";
                                string sTitle = "";
                                string sMultiLine = "";
                                // GetJpegTags fills the title, the multi-line text and the
                                // comment, in that order.
                                GetJpegTags(sImage, ref sTitle, ref sMultiLine, ref sComment);

                                // Windows tags are used only when the JPEG tags gave neither a
                                // title nor multi-line text and the WindowsMeta setting is "True".
                                if (Common.AppNameKey.GetValue("WindowsMeta") != null && sTitle == "" && sMultiLine == "")
                                {
                                    if (Common.AppNameKey.GetValue("WindowsMeta").ToString() == "True")
                                    {
                                        string sKeywords = "";
                                        GetWindowsTags(sImage, ref sMultiLine, ref sTitle, ref sKeywords);
                                    }
                                }

                                // These become the baseline that SaveAndMove compares against for
                                // videos, and that the video branch below compares against.
                                Common.sTitleLoaded = sTitle;
                                Common.sMultiLineLoaded = sMultiLine;
                                if (sComment != null)
                                    Common.sComment = sComment;
                                else
                                    Common.sComment = "";


                                // Unpack data must always be called because the build comment must be passed so that 
                                // the case of a file created with SetTags built = 1 can be identified
                                // and treated separately if it has no comment in the image
                                UnpackCaptionData(sComment, sTitle, sMultiLine);
                                // This second SetPreviousCaptionValues call uses its own
                                // condition, so it can run as well as the one inside
                                // UnpackCaptionData. It uses the same build-based argument order.
                                if ((Common.GetConfig(Common.sEnv, "rbPersistAndApply") == "False" && timer1.Enabled == true) ||
                                    Common.GetConfig(Common.sEnv, "chkPersistCaptions") == "False")
                                {
                                    if (Common.BuildVersion > 0)
                                        SetPreviousCaptionValues(sTitle, sMultiLine);
                                    else
                                        SetPreviousCaptionValues(sMultiLine, sTitle);

                                }
                                break;

                        }
                    }

                    // Only page 1 is rendered, at ScaleTo 400, to a JPEG next to the document with
                    // ".jpg" added, so "a.pdf" becomes "a.pdf.jpg".
                    if (sExt == ".pdf")
                    {
                        // need to convert to an image
                        NReco.PdfRenderer.PdfToImageConverter pdfConverter = new NReco.PdfRenderer.PdfToImageConverter();
                        NReco.PdfRenderer.License.SetLicenseKey("YOUR_LICENSE_OWNER", "YOUR_LICENSE_KEY");
                        pdfConverter.ScaleTo = 400;
                        pdfConverter.GenerateImage(sImage, 1, NReco.PdfRenderer.ImageFormat.Jpeg, sImage + ".jpg");
                        sImage = sImage + ".jpg";
                    }

                    // The group box state is set only for a non-empty path.
                    if (sImage != "")
                        SetStatePartGpBox(true);

                    // From here sImage may be the rendered page rather than the document itself;
                    // that page is deleted when the stream closes, on every way out.
                    using (var fs = new FileStream(sImage, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, sExt == ".pdf" ? FileOptions.DeleteOnClose : FileOptions.None))
                    {
                        //
                        // Image
                        //
                        // clear image or graph off will throw an error otherwise because it will duplicate it; it must be set to null first to prevent dual image displays
                        //
                        try 
                        {
                            pictureBox1.Image = null;
                            // The previous bitmap is disposed only after the box lets go of it.
                            // Any error here is ignored.
                            if (Image != null) Image.Dispose();
                        }
                        catch
                        {

                        }

                        // The file is copied to memory so the image does not depend on the file
                        // stream, which is closed below.
                        MemoryStream ms = new MemoryStream();
                        fs.CopyTo(ms);
                        ms.Position = 0;
                        // The MemoryStream is not disposed, because an image loaded with
                        // Image.FromStream needs its stream to stay open for as long as the image
                        // is used.
                        Image = Image.FromStream(ms);

                        // test for size of image and do not allow it to be captioned if below the minimum height
                        if(Image.Height < Common.MinHeight  && Common.AppNameKey.GetValue("NoMinHeight") == null)
                        {
                            // The box lets go of the image disposed above before the message paints over it.
                            pictureBox1.Image = null;
                            // The message and the re-enabled buttons appear only while timer1 is
                            // stopped, so a slideshow skips past a too-small image without
                            // stopping.
                            if (!timer1.Enabled)
                            {
                                MessageBox.Show("Image height less than " + Common.MinHeight.ToString() + " pixels. Images below this height cannot be successfully captioned", "Image too small to caption");
                                ChangeControls(false);
                                if (Common.GetConfig(Common.sEnv, "rbMultiText") == "True")
                                    cmdBatch_Change(true);
                                cmdStart.Enabled = true;
                                cmdForward.Enabled = true;
                                cmdBack.Enabled = true;
                                cmdEnd.Enabled = true;
                            }
                            // SaveAndMove reads this flag and writes no caption for this file. The
                            // next image that is large enough clears it.
                            Common.BadImageSize = true;
                            pictureBox1.Visible = false;
                            return;
                        }
                        EnableControlsFromLicense(true);
                        // While the slideshow runs, the batch option is turned off for each image
                        // shown.
                        if (tmrSlideShow.Enabled) cmdBatch_Change(false);
                        // in case we had a bad size just before
                        Common.BadImageSize = false;

                        pictureBox1.Image = null;
                        pictureBox1.Visible = true;
                        pvHost1.Visible = false;

                        bDown = false;
                        try
                        {
                            pictureBox1.Image = Image;
                        }
                        catch (Exception ex)
                        {
                            Common.ShowUserMessage("ShowImage - Problem loading image from " + ex.Message +
                                ". File = " + sImage);
                        }
                        // Zoom is reset to 0, so the sizes below equal the panel. With a 600-pixel
                        // panel and a 24-pixel menu, the height becomes (576 * 100) / 100 = 576.
                        hScrollBar1.Value = 0;
                        hScrollBar1.Visible = true;


                        // need to to reset to non zoomed in case they were done in the video screen
                        pictureBox1.Left = 0;
                        // Zoom is an integer percent added to 100. At a value of 50, an 800-pixel
                        // panel gives a width of 1200.
                        pictureBox1.Height = ((splitContainer1.Panel1.Height - menuStrip1.Height) * (hScrollBar1.Value + 100)) / 100;
                        pictureBox1.Width = (splitContainer1.Panel1.Width * (hScrollBar1.Value + 100)) / 100;

                        // The EXIF orientation is applied after the box has been given the image.
                        ImageHelper.RotateImageByExifOrientationData(ref Image, true);





                        pictureBox1.Show();
                        pictureBox1.Visible = true;

                        axWindowsMediaPlayer1.Visible = false;
                        panVideoCaption.Visible = false;
                        // The player is emptied so that a video shown before does not keep playing
                        // behind the image.
                        axWindowsMediaPlayer1.currentPlaylist.clear();
                        axWindowsMediaPlayer1.URL = null;

                        fs.Close();
                        fs.Dispose();
                    }
                }

                else
                {
                    if (Common.CheckFileStatus(sImage, Common.FileStatus.Video))
                    {
                        // Videos cannot be edited, so Edit is disabled for them.
                        cmdEdit.Enabled = false;




                        // find the media duration of the video file and set the timer duration accordingly
                        if (timer1.Enabled == true)
                        {
                            DateTime recorded = DateTime.Now;
                            int iDurationSeconds = 0;
                            SetTags.GetMediaData(LocalFilesToShow[iSeq], ref recorded, ref iDurationSeconds);

                            // A duration of zero leaves the interval unchanged. Otherwise a
                            // 12-second video sets 13000 ms, and bTimerReset records that the
                            // interval was changed. Pausing the player restores the configured
                            // interval.
                            if (iDurationSeconds != 0)
                            {
                                timer1.Interval = ((iDurationSeconds + 1) * 1000);
                                bTimerReset = true;
                            }
                        }

                        // This extension is not lower-cased, unlike sExt, so ".JPG" falls to the
                        // default branch.
                        string sVideoExt = Path.GetExtension(sImage);
                        switch (sVideoExt)
                        {
                            case ".jpg":
                            case ".jpeg":
                                txtTitle.Text = Common.UnicodeDisplay(GetCaption(sImage,  bShowErrors));
                                break;
                            default:
                                // sExt is passed here, while other calls pass the full path.
                                if (Common.IsSetTags() == false && Common.IsCaptionableVideo(sExt) == true)
                                {
                                    // shown below
                                }
                                else
                                    txtTitle.Text = "";
                                break;
                        }
                        axWindowsMediaPlayer1.Width = splitContainer1.Panel1.Width;
                        axWindowsMediaPlayer1.Height = ((splitContainer1.Panel1.Height - menuStrip1.Height) * (hScrollBar1.Value + 100)) / 100;

                        // The caption panel is built only when SetTags is the calling program and
                        // IsSetTags is false. Otherwise the player gets a fresh playlist.
                        if (Common.CallingProgram == "SetTags" && Common.IsSetTags() == false)
                        {
                            // caption movie here if being called from SetTags
                            double dHeightProportion = 0;

                            // get captions
                            if (Common.IsCaptionableVideo(sImage))
                            {
                                string sVideoTitle = "";
                                string sVideoMultiLine = "";
                                // Here GetVideoCaptions fills the title and then the multi-line
                                // text, while NextCaptioned passes multi-line text and comment.
                                GetVideoCaptions(sImage, ref sVideoTitle, ref sVideoMultiLine);
                                // A box is overwritten only when the stored caption differs from
                                // the baseline. The baseline is then set to the box contents, so
                                // SaveAndMove sees no change until the user edits.
                                if (sVideoTitle != Common.sTitleLoaded) txtTitle.Text = sVideoTitle;
                                if (sVideoMultiLine != Common.sMultiLineLoaded) txtMultiLine.Text = sVideoMultiLine;
                                Common.sMultiLineLoaded = txtMultiLine.Text;
                                Common.sTitleLoaded = txtTitle.Text;
                            }

                            // The combo texts are percentages of the area, which is gpBox2's
                            // height minus 80. With title 10, caption 30 and gpBox2 480 tall, the
                            // caption height is 400 * 40 / 100 = 160 and the player gets 320.
                            if (txtTitle.Text != "")
                                dHeightProportion += Convert.ToDouble(cboTitleProportion.Text);
                            if (txtMultiLine.Text != "")
                                dHeightProportion += Convert.ToDouble(cboCaptionProportion.Text);

                            int iCaptionHeight = Convert.ToInt32((gpBox2.Height - 80) * dHeightProportion / 100.0);
                            axWindowsMediaPlayer1.Height = gpBox2.Height - iCaptionHeight; ;
                            panVideoCaption.Visible = true;
                            panVideoCaption.Left = axWindowsMediaPlayer1.Left;
                            panVideoCaption.Width = axWindowsMediaPlayer1.Width;
                            // The panel sits directly under the player at the same left position
                            // and width.
                            panVideoCaption.Top = axWindowsMediaPlayer1.Height + axWindowsMediaPlayer1.Top;
                            panVideoCaption.Height = iCaptionHeight;

                            // clear panel
                            using (Graphics g = panVideoCaption.CreateGraphics())
                            g.Clear(Color.White);
                            if (sImage != "") SetStatePartGpBox(true);


                            if(Common.IsCaptionableVideo(sImage))
                            {
                                // For captionable videos the caption is drawn on the panel, the
                                // format and alignment groups are locked, and multi-text mode is
                                // selected.
                                WriteVideoCaption();

                                gpTextImage.Enabled = false;
                                gpAlign.Enabled = false;
                                cboAspectRatio.Enabled = false;

                                rbMultiText.Checked = true;
                                


                            }

                            else
                            {
                                gpTextImage.Enabled = true;
                                gpAlign.Enabled = true;
                                cboAspectRatio.Enabled = true;

                            }

                        }
                        else
                            axWindowsMediaPlayer1.currentPlaylist = axWindowsMediaPlayer1.newPlaylist("aa", "");

                        // The playlist holds only this one file.
                        axWindowsMediaPlayer1.currentPlaylist.clear();
                        axWindowsMediaPlayer1.currentPlaylist.appendItem(axWindowsMediaPlayer1.newMedia(sImage));
                        // dont play the first one as duration will not be computed in slideshow until selected
                        if ((iSeq > 0 && timer1.Enabled == true) || timer1.Enabled == false)
                        {
                            // tmrVideo starts together with playback.
                            axWindowsMediaPlayer1.Ctlcontrols.play();
                            tmrVideo.Enabled = true;
                        }
                        pictureBox1.Visible = false;
                        pvHost1.Visible = false;
                        axWindowsMediaPlayer1.Visible = true;
                        cmdEdit.Enabled = false;
                        hScrollBar1.Visible = false;
                        lblZoom.Visible = false;


                    }
                    else
                    {
                        //
                        // Show Documents
                        //
                        bPreview = true;
                        cmdEdit.Text = "View";
                        cmdEdit.Enabled = true;
                        hScrollBar1.Visible = false;
                        lblZoom.Visible = false;
                        pictureBox1.Visible = false;
                        axWindowsMediaPlayer1.Visible = false;
                        panVideoCaption.Visible = false;
                        pvHost1.Visible = true;
                        pvHost1.Width = splitContainer1.Panel1.Width;
                        pvHost1.Height = splitContainer1.Panel1.Height - menuStrip1.Height;
                        if (sExt != ".msg") pvHost1.Open(sImage);
                    }


                }
                // Controls are enabled only when timer1 is stopped, so buttons stay locked during
                // its runs.
                if (timer1.Enabled == false)
                    ChangeControls(true);
                else
                    ChangeControls(false);

                

                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                // After logging, controls are enabled again only when neither timer is running.
                Common.LogError("ShowImage Error", ex, "", "Error", true);

                if (timer1.Enabled == false && tmrSlideShow.Enabled == false) ChangeControls(true);
                else
               ChangeControls(false);
            }


        }

        /// <summary>
        /// Draws the video caption panel from the two text boxes. The title is drawn at its
        /// proportion of gpBox2's height minus 80. The multi-line text gets a font sized from the
        /// player height times its proportion, divided by the line count, and then halved. bNoTitle
        /// lets SetVideoMultiLineCaption know when no title was drawn. Both fonts are disposed once
        /// drawing is done.
        /// </summary>
        private void WriteVideoCaption()
        {
            // this is independant of preserve and persist as it only involves the caption panel itself

                        // Set title
                        SetVideoTitle(txtTitle.Text, gpBox2.Height - 80, Convert.ToDouble (cboTitleProportion.Text) / 100);
                        // checked if title is empty because if it is, the title font will not be written and so caption font size should be bigger
                        bool bNoTitle = true;
                        // An empty title means no title font is drawn, so the multi-line caption
                        // is told it can use a larger size.
                        if (Common.IsObjNullOrEmpty(txtTitle.Text) == false)
                            bNoTitle = false;
                        // Set Multiline
                        double dMultiLineProportion = Convert.ToDouble (cboCaptionProportion.Text) / 100;
                        // All three newline forms are split, and empty text still gives one line,
                        // so the division below never divides by zero.
                        string[] lines = txtMultiLine.Text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                        int iNumLines = lines.GetUpperBound(0) + 1;

                        // init font size from the possible heights; it can only decrease
                        float fHeight = Convert.ToInt32(axWindowsMediaPlayer1.Height * dMultiLineProportion / iNumLines);

                        // The full-height font only serves to derive the caption font at half its
                        // point size, and both fonts are disposed when the using blocks end.
                        using (Font fFull = SetFont(fHeight))
                        using (Font fMultiLineFont = SetFont(fFull.SizeInPoints / 2))
                        SetVideoMultiLineCaption(txtMultiLine.Text, gpBox2.Height - 80, fMultiLineFont, dMultiLineProportion, bNoTitle);


        }


    }
}
