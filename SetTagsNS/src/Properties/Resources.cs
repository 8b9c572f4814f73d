using System.Drawing;

namespace SetTagsNS.Properties
{
    /// <summary>
    /// The images and icons that the forms name. Each is a blank placeholder, made anew on every
    /// read as a resource manager would.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Back { get { return Blank(); } }
        internal static Bitmap Down { get { return Blank(); } }
        internal static Bitmap End1 { get { return Blank(); } }
        internal static Bitmap FileIcon { get { return Blank(); } }
        internal static Bitmap FolderIcon { get { return Blank(); } }
        internal static Bitmap Forward { get { return Blank(); } }
        internal static Bitmap InfoBig { get { return Blank(); } }
        internal static Bitmap MailIcon { get { return Blank(); } }
        internal static Bitmap Minus { get { return Blank(); } }
        internal static Bitmap Pause { get { return Blank(); } }
        internal static Bitmap Play { get { return Blank(); } }
        internal static Bitmap Play_Disabled { get { return Blank(); } }
        internal static Bitmap Plus { get { return Blank(); } }
        internal static Bitmap Shift { get { return Blank(); } }
        internal static Bitmap Slideshow { get { return Blank(); } }
        internal static Bitmap Start { get { return Blank(); } }
        internal static Bitmap Start1 { get { return Blank(); } }
        internal static Bitmap Stop { get { return Blank(); } }
        internal static Bitmap WebIcon { get { return Blank(); } }
        internal static Icon CaptionPro { get { return BlankIcon(); } }
        internal static Icon SetTags { get { return BlankIcon(); } }

        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }

        private static Icon BlankIcon()
        {
            return Icon.FromHandle(Blank().GetHicon());
        }
    }
}
