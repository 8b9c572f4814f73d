// Image analysis of the local stand-in service: answers the vision "analyze" request (image bytes
// in the body) with a description computed from the image itself (its shape, its brightness and
// its main colour), as description.captions[0].text, the format the program parses; a body that
// is no image gets the service's error form ("code"/"message").
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WebServices
{
    public static class ImageAnalyzer
    {
        public static string Analyze(byte[] image, string key, ref int status)
        {
            if (string.IsNullOrEmpty(key))
            {
                status = 401;
                return "{\"error\":{\"code\":\"401\",\"message\":\"Access denied due to missing subscription key.\"}}";
            }
            Image img;
            try { img = Image.FromStream(new MemoryStream(image)); }
            catch (Exception)
            {
                status = 400;
                return "{\"code\":\"InvalidImageFormat\",\"requestId\":\"" + Guid.NewGuid() + "\",\"message\":\"Input data is not a valid image.\"}";
            }
            using (img)
            using (Bitmap bmp = new Bitmap(img))
            {
                string[] colours = { "red", "orange", "yellow", "green", "blue", "purple", "black", "grey", "white" };
                int[] counts = new int[colours.Length];
                double brightness = 0;
                int samples = 0;
                for (int y = 0; y < 32; y++)
                    for (int x = 0; x < 32; x++)
                    {
                        Color c = bmp.GetPixel(x * bmp.Width / 32, y * bmp.Height / 32);
                        brightness += c.GetBrightness();
                        samples++;
                        counts[Array.IndexOf(colours, ColourName(c))]++;
                    }
                brightness /= samples;
                int main = Array.IndexOf(counts, counts.Max());
                string shape = bmp.Width > bmp.Height * 1.2 ? "wide" : bmp.Height > bmp.Width * 1.2 ? "tall" : "square";
                string light = brightness < 0.3 ? "dark" : brightness > 0.7 ? "bright" : "";
                string text = "a " + (light == "" ? "" : light + " ") + shape + " picture mostly " + colours[main];
                string confidence = ((double)counts[main] / samples).ToString("0.000", CultureInfo.InvariantCulture);
                return "{\"description\":{\"tags\":[\"" + colours[main] + "\",\"" + shape + "\"" + (light == "" ? "" : ",\"" + light + "\"") +
                    "],\"captions\":[{\"text\":\"" + text + "\",\"confidence\":" + confidence + "}]},\"requestId\":\"" + Guid.NewGuid() +
                    "\",\"metadata\":{\"width\":" + bmp.Width + ",\"height\":" + bmp.Height + ",\"format\":\"" + Format(img) + "\"}}";
            }
        }

        private static string ColourName(Color c)
        {
            float b = c.GetBrightness();
            if (b < 0.15) return "black";
            if (c.GetSaturation() < 0.2) return b > 0.85 ? "white" : "grey";
            float h = c.GetHue();
            return h < 20 || h >= 340 ? "red" : h < 45 ? "orange" : h < 70 ? "yellow" : h < 170 ? "green" : h < 260 ? "blue" : "purple";
        }

        private static string Format(Image img)
        {
            if (img.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid) return "Jpeg";
            if (img.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Png.Guid) return "Png";
            return img.RawFormat.ToString();
        }
    }
}
