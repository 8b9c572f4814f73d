// Stand-in for NReco.PdfRenderer (a wrapper of a bundled Windows pdftoppm.exe), which no registry
// serves here. It hands on to poppler-utils' pdftoppm (Debian package poppler-utils) on the PATH.
// Only the members that the program calls.
using System;
using System.Diagnostics;
using System.IO;

namespace NReco.PdfRenderer
{
    public enum ImageFormat { Jpeg, Png, Tiff }

    public static class License
    {
        // The library's own licence key only removes its watermark; pdftoppm needs none.
        public static void SetLicenseKey(string owner, string key) { }
    }

    public class PdfToImageConverter
    {
        // Longest side of the image in pixels; 0 keeps pdftoppm's default resolution.
        public int ScaleTo { get; set; }

        // Renders one page of the PDF into the image file. The program's paths may use Windows
        // separators, which pdftoppm, a separate process, does not map.
        public void GenerateImage(string pdfFile, int pageNumber, ImageFormat format, string outputFile)
        {
            if (Path.DirectorySeparatorChar == '/') pdfFile = pdfFile.Replace('\\', '/');
            string outBase = Path.Combine(Path.GetTempPath(), "pdftoppm-" + Guid.NewGuid().ToString("N"));
            string fmt = format == ImageFormat.Jpeg ? "jpeg" : format == ImageFormat.Png ? "png" : "tiff";
            string args = "-f " + pageNumber + " -l " + pageNumber + " -" + fmt + " -singlefile"
                + (ScaleTo > 0 ? " -scale-to " + ScaleTo : "") + " \"" + pdfFile + "\" \"" + outBase + "\"";
            ProcessStartInfo psi = new ProcessStartInfo("pdftoppm", args) { UseShellExecute = false, RedirectStandardError = true, CreateNoWindow = true };
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                string made = outBase + (format == ImageFormat.Jpeg ? ".jpg" : format == ImageFormat.Png ? ".png" : ".tif");
                if (p.ExitCode != 0 || !File.Exists(made)) throw new Exception("pdftoppm failed for " + pdfFile + ": " + err);
                if (File.Exists(outputFile)) File.Delete(outputFile);
                File.Move(made, outputFile);
            }
        }
    }
}
