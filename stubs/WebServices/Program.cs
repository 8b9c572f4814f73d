// Local stand-in host for the two web services the program calls with placeholder keys: reverse
// geocoding (Geocoder.cs, answering the geocode XML request) and image analysis (ImageAnalyzer.cs,
// answering the vision "analyze" request). It serves both on one 127.0.0.1 address; the program's
// registry values GeocodeURL and VisionURL point it here (set by Main).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace WebServices
{
    public static class Program
    {
        /// <summary>
        /// Usage: WebServices.exe [port] (default 8765). Runs until killed. Points the program's
        /// settings here: GeocodeURL and VisionURL in the registry keys the caption viewer
        /// (CaptionPro) and the tag editor (FindAlike) read them from.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8765") + "/";
            Start(prefix);
            foreach (string program in new[] { "CaptionPro", "FindAlike" })
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + program))
                {
                    key.SetValue("GeocodeURL", prefix.TrimEnd('/'));
                    key.SetValue("VisionURL", prefix + "vision/v1.0");
                }
            Console.WriteLine("Serving geocode (" + prefix + "maps/api/geocode/xml) and image analysis (" + prefix + "vision/v1.0/analyze)");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering requests under prefix on a background thread.</summary>
        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            string contentType = "application/json; charset=utf-8";
            string body;
            string path = request.Url.AbsolutePath;
            try
            {
                if (path.EndsWith("/geocode/xml"))
                {
                    contentType = "application/xml; charset=utf-8";
                    body = Geocoder.Reverse(request.QueryString["latlng"]);
                }
                else if (path.EndsWith("/analyze") && request.HttpMethod == "POST")
                {
                    byte[] image;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        request.InputStream.CopyTo(ms);
                        image = ms.ToArray();
                    }
                    body = ImageAnalyzer.Analyze(image, request.Headers["Ocp-Apim-Subscription-Key"], ref status);
                }
                else
                {
                    status = 404;
                    body = "{\"code\":\"NotFound\",\"message\":\"Resource not found\"}";
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = "{\"code\":\"InternalServerError\",\"message\":\"" + ex.Message.Replace("\\", "\\\\").Replace("\"", "'") + "\"}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
