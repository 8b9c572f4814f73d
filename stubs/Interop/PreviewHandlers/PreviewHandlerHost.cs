// Stand-in for PreviewHandlers.PreviewHandlerHost, a control that hosts the Windows shell's
// preview handlers (COM renderers that do not exist here). It shows the file plainly: an image
// in a picture box, text in a read-only text box, any other file by its name.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PreviewHandlers
{
    public class PreviewHandlerHost : Panel
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".ico" };
        private static readonly string[] TextExtensions = { ".txt", ".csv", ".log", ".xml", ".htm", ".html", ".json", ".ini", ".cs", ".md", ".url" };
        private Control view;

        public void Open(string path)
        {
            if (view != null) { Controls.Remove(view); view.Dispose(); view = null; }
            string ext = Path.GetExtension(path).ToLowerInvariant();
            try
            {
                if (ImageExtensions.Contains(ext))
                {
                    // Loaded through a copy in memory, so the file stays free to rename or delete.
                    using (var stream = new MemoryStream(File.ReadAllBytes(path)))
                        view = new PictureBox { Image = new Bitmap(Image.FromStream(stream)), SizeMode = PictureBoxSizeMode.Zoom };
                }
                else if (TextExtensions.Contains(ext))
                    view = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = File.ReadAllText(path) };
            }
            catch (Exception)
            {
                view = null;
            }
            if (view == null) view = new Label { Text = Path.GetFileName(path), TextAlign = ContentAlignment.MiddleCenter };
            view.Dock = DockStyle.Fill;
            Controls.Add(view);
        }
    }
}
