using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Global.Tests
{
    public class FileTests : CommonTest
    {
        private string Make(string name, string text = "x")
        {
            string f = Path.Combine(Dir, name);
            File.WriteAllText(f, text);
            return f;
        }

        [Fact]
        public void TagsAreReadFromTheFileName()
        {
            string name = Path.Combine(Dir, "beach[!TS!,holiday,sea].jpg");
            Assert.Equal("!TS!,holiday,sea", Common.GetDocTagsFromName(ref name, true));
            Assert.Equal(Path.Combine(Dir, "beach.jpg"), name);
            string plain = Path.Combine(Dir, "beach.jpg");
            Assert.Equal("", Common.GetDocTagsFromName(ref plain, true));
        }

        [Fact]
        public void NextFreeNumberedName()
        {
            string a = Make("a.txt");
            Make("a(1).txt");
            Make("a(3).txt");
            Make("b(7).txt");
            Assert.Equal(3, Common.GetMaxFileSequenceNumber(Dir, "a*.txt"));
            Assert.Equal(Path.Combine(Dir, "a(2).txt"), Common.getNextFileName(a));
            Assert.Equal(Path.Combine(Dir, "a(4).txt"), Common.AddFileNameSequenceNumber(Path.Combine(Dir, "a(1).txt")).Replace('\\', '/'));
            Assert.Equal(0, Common.GetMaxFileSequenceNumber(Path.Combine(Dir, "none"), "*.txt"));
        }

        [Fact]
        public void FilesAreListedInTheConfiguredOrder()
        {
            // created c, b, a (on Linux the status change time, a second apart); modified
            // b, a, c; the text file is never listed
            string c = Make("c.jpg"), b = Make("b.jpg"), a = Make("a.jpg");
            Make("notes.txt");
            File.SetLastWriteTime(c, new DateTime(2099, 1, 3));
            System.Threading.Thread.Sleep(1100);
            File.SetLastWriteTime(b, new DateTime(2099, 1, 1));
            System.Threading.Thread.Sleep(1100);
            File.SetLastWriteTime(a, new DateTime(2099, 1, 2));
            Func<string, string> order = o =>
            {
                Common.SetConfig(Common.sEnv, "cboFolderOrder", o);
                return string.Join(",", Common.GetFilesOrdered(Dir, @"\.jpg$").Select(Path.GetFileNameWithoutExtension));
            };
            Assert.Equal("b,a,c", order("Modified Date"));
            Assert.Equal("a,b,c", order("File Name"));
            Assert.Equal("c,b,a", order("Created Date"));
            Assert.Equal("a,b,c", string.Join(",", order("Custom").Split(',').OrderBy(x => x)));
        }

        [Fact]
        public void TextIsExtractedForTagRules()
        {
            // as the tag editor calls it, with the extractors in its program folder
            string exe = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SetTags\\";
            Assert.Equal("invoice for Acme", Common.GetFileContent2(Make("note.txt", "invoice for Acme"), false, exe));
            Assert.Equal("", Common.GetFileContent2(Make("drawing.vsd"), false, exe));
        }

        [Fact]
        public void FileStatusChecks()
        {
            string jpg = Make("p.jpg"), png = Make("p.png"), mp4 = Make("v.mp4");
            string gone = Path.Combine(Dir, "gone.jpg");

            Assert.True(Common.CheckFileStatus(gone, Common.FileStatus.Image));
            Assert.True(Common.CheckFileStatus("v.mov", Common.FileStatus.Video));
            Assert.False(Common.CheckFileStatus(gone, Common.FileStatus.ImageFile));
            Assert.True(Common.CheckFileStatus(mp4, Common.FileStatus.VideoFile));

            // captions are read and edited in JPEGs, and in videos by the caption viewer
            Assert.True(Common.CheckFileStatus(jpg, Common.FileStatus.Checked));
            Assert.False(Common.CheckFileStatus(mp4, Common.FileStatus.Checked));
            Assert.True(Common.CheckFileStatus(png, Common.FileStatus.Tagged));
            Common.bCaptionPro = true;
            Assert.True(Common.CheckFileStatus(mp4, Common.FileStatus.Checked));
            Assert.False(Common.CheckFileStatus(png, Common.FileStatus.Tagged));

            using (new FileStream(jpg, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.True(Common.CheckFileStatus(jpg, Common.FileStatus.FileSharingError));
        }
    }
}
