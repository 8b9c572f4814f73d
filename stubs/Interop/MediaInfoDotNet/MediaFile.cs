// Stand-in for MediaInfoDotNet's MediaFile (the .NET wrapper of the MediaInfo library): only the
// members the program calls. Inform hands on to Debian's mediainfo command, whose default text
// report is MediaInfo's Inform text ("Name<padding>: value" lines).
using System.Diagnostics;

namespace MediaInfoDotNet
{
    public class MediaFile
    {
        private readonly string filePath;

        public MediaFile(string path)
        {
            filePath = path;
        }

        /// <summary>The full text report of the file, one "Name : value" line a field.</summary>
        public string Inform
        {
            get
            {
                ProcessStartInfo psi = new ProcessStartInfo("mediainfo") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                psi.Arguments = "\"" + filePath.Replace("\\", "/").Replace("\"", "\\\"") + "\"";
                using (Process p = Process.Start(psi))
                {
                    string s = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return s;
                }
            }
        }
    }
}
