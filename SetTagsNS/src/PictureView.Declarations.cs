/*
 * Declares the nested types, enums and static fields shared by the PictureView form, plus the
 * method that gets an automatic caption for an image file from a web image-analysis service.
 * DoCaption posts the raw image bytes and pulls the first caption text out of the JSON reply by
 * string search. It reports only through Global.Common fields: the title text, an error message,
 * and a finished flag that it clears at the start and sets again on each success, error and
 * exception path. The fields below are static, so every PictureView instance shares them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ExifLib;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ImageMagick;


namespace SetTagsNS
{
    #region "Classes"
    #endregion "Classes"
    public partial class PictureView : Form
    {
        #region "Function declarations"

        public class ItemCaptioned
        {
            public string sPath;
            public bool bCaptioned;

        }

        public class LoadedFile
        {
            public string sPath;
            public string sFileName;
            public DateTime modDate;
            public DateTime createdDate;
        }
        /// <summary>
        /// Being async void, this returns to its caller at the first await and cannot be awaited,
        /// so callers can tell it is done only from bAutoCaptionFinished and then read sTitle or
        /// sAutoCaptionErrMessage.
        /// </summary>
        internal async void DoCaption(string imageFilePath)
        {
            try
            {
                Global.Common.bAutoCaptionFinished = false;
                using (var client = new HttpClient())
                {
                // The subscription key goes in a request header, not in the URI.
                client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", subscriptionKey);
                // Only the Description feature is requested, with English text.
                string requestParameters = "visualFeatures=Description&language=en";
                // The registry value VisionURL, when set, stands in for the service's base address.
                string uri = (Global.Common.AppNameKey.GetValue("VisionURL") as string ?? uriBase) + "/analyze?" + requestParameters;

                HttpResponseMessage response;

                // Request body. Posts a locally stored image.
                byte[] byteData = GetImageAsByteArray(imageFilePath);

                using (ByteArrayContent content = new ByteArrayContent(byteData))
                {
                    // The body is the raw file bytes, so it is labelled as a generic binary
                    // stream.
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // Execute the REST API call.
                    response = await client.PostAsync(uri, content);

                    // Get the JSON response.
                    string contentString;
                    // The response is disposed as soon as its body is read; all parsing below
                    // works on the string.
                    using (response)
                    {
                        contentString = await response.Content.ReadAsStringAsync();
                    }
                    // The marker {"text":" is 9 characters long, so s1 lands on the first caption
                    // character and e1 on its closing quote. For example, ...{"text":"a dog on
                    // grass",... gives "a dog on grass".
                    int s1 = contentString.IndexOf("{\"text\":\"")+9;
                    int e1 = contentString.IndexOf("\"", s1);
                    // IndexOf returns -1 when the marker is absent, and -1 + 9 is 8, so this
                    // branch handles replies that carry no caption.
                    if (s1 == 8)
                    {
                        // "message": is 10 characters, and the extra 1 skips the value's opening
                        // quote. This assumes no space after the colon.
                        s1 = contentString.IndexOf("\"message\":") + 11;
                        e1 = contentString.IndexOf("\"", s1);
                        Global.Common.sAutoCaptionErrMessage = "Image Analysis Caption error: " + contentString.Substring(s1, e1 - s1);
                        Global.Common.bAutoCaptionFinished = true;

                    }
                    else
                    {  
                        string sTitle = contentString.Substring(s1, e1 - s1);
                        // Upper-cases only the first character, for example "a dog" becomes "A
                        // dog". An empty caption makes Substring(0, 1) throw
                        // ArgumentOutOfRangeException, which the catch below turns into the error
                        // message.
                        sTitle = sTitle.Substring(0, 1).ToUpper() + sTitle.Substring(1);
                        Global.Common.sTitle = sTitle;
                        Global.Common.sAutoCaptionErrMessage = "";
                        Global.Common.bAutoCaptionFinished = true;
                        
                    }
                }     

                }
            }
            catch (Exception ex)
            {
                // The flag is set here as well, so a failed request still reads as finished.
                Global.Common.sAutoCaptionErrMessage = ex.Message;
                Global.Common.bAutoCaptionFinished = true;
                
            }
        }

        #endregion "Function declarations"
        #region "Local classes"
        public class CaptionLine
        {
            public string Caption;
            public int x;
            public int y;

        }
        #endregion "Local classes"

        #region "Enums"
        public enum PicasaMetaType
        {
            Tags,
            Title
        }

        /// <summary>
        /// The explicit values 0, 1 and 2 match the Windows PROCESS_DPI_AWARENESS constants.
        /// </summary>
        enum _Process_DPI_Awareness
        {
            Process_DPI_Unaware = 0,
            Process_System_DPI_Aware = 1,
            Process_Per_Monitor_DPI_Aware = 2
        }

        #endregion "Enums"

        #region "Global Variables"
        public static int iSeq;//index in LocalFilesToShow array of current file and text
        public static string sImage = "";
        /// <summary>
        /// A static DataSet, so every PictureView instance shares the same tag tables.
        /// </summary>
        static DataSet dsTags = new DataSet();
        public static string[] LocalFilesToShow = null;
        public static string[] LocalFilesToShowLoaded = null;
        static string sWebUser = "";
        static string sIPAddress = "";
        public static bool bRunBatch = true;
        public static bool bRunSlideShow = true;
        public static bool bApplyCaption = false;
        public static bool bPreview = false;
        public static string ImageCaptionFile = "";
        public static bool bPasteDropCancelled = true;
        private static bool _FontBold = false;
        private static bool _FontItalic = false;
        private static bool _FontUnderline = false;
        public static Image ImageCaption = null;
        #endregion "Global Variables"
    }
}
