// Stand-in for DSOFile (dsofile.dll, the OLE document summary properties COM library), which this
// platform lacks. A file's summary properties are kept in a side file of "Name=value" lines in
// the folder that the environment setting DSOFILE_STORE_DIR names (default %AppData%/DSOFile),
// one per file, named by a hash of the file's full path, so that what is saved reads back.
// Only the members that the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DSOFile
{
    public enum dsoFileOpenOptions { dsoOptionDefault = 0, dsoOptionUseMBCStringsForNewSets = 8 }

    public interface OleDocumentProperties
    {
        SummaryProperties SummaryProperties { get; }
        void Open(string sFileName, bool ReadOnly, dsoFileOpenOptions Options);
        void Save();
        void Close(bool SaveBeforeClose);
    }

    public class OleDocumentPropertiesClass : OleDocumentProperties
    {
        private string sideFile;
        private bool readOnly;

        public SummaryProperties SummaryProperties { get; private set; }

        public void Open(string sFileName, bool ReadOnly, dsoFileOpenOptions Options)
        {
            if (!File.Exists(sFileName)) throw new FileNotFoundException("The path could not be found", sFileName);
            string dir = Environment.GetEnvironmentVariable("DSOFILE_STORE_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DSOFile");
            string key = Path.GetFullPath(sFileName).Replace('\\', '/');
            using (SHA1 sha = SHA1.Create())
                sideFile = Path.Combine(dir, string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(key)).Select(b => b.ToString("x2"))) + ".txt");
            readOnly = ReadOnly;
            SummaryProperties = new SummaryProperties();
            if (!File.Exists(sideFile)) return;
            foreach (string line in File.ReadAllLines(sideFile))
            {
                int i = line.IndexOf('=');
                if (i > 0) SummaryProperties.Values[line.Substring(0, i)] = line.Substring(i + 1);
            }
        }

        public void Save()
        {
            if (readOnly) throw new IOException("Document opened read-only");
            Directory.CreateDirectory(Path.GetDirectoryName(sideFile));
            File.WriteAllLines(sideFile, SummaryProperties.Values.Select(v => v.Key + "=" + v.Value.Replace("\r", " ").Replace("\n", " ")));
        }

        public void Close(bool SaveBeforeClose)
        {
            if (SaveBeforeClose) Save();
        }
    }

    public class SummaryProperties
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        private string Get(string name) { string v; return Values.TryGetValue(name, out v) ? v : ""; }

        public string Title { get { return Get("Title"); } set { Values["Title"] = value ?? ""; } }
        public string Subject { get { return Get("Subject"); } set { Values["Subject"] = value ?? ""; } }
        public string Author { get { return Get("Author"); } set { Values["Author"] = value ?? ""; } }
        public string Keywords { get { return Get("Keywords"); } set { Values["Keywords"] = value ?? ""; } }
        public string Comments { get { return Get("Comments"); } set { Values["Comments"] = value ?? ""; } }
    }
}
