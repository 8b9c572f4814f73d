// Stand-in for Microsoft.Office.Interop.Outlook (the Outlook host program over COM), which
// cannot run on this platform. A plain store on disk takes Outlook's place: the folder that the
// environment setting OUTLOOK_STORE_DIR names (default %AppData%/Outlook) holds one folder per
// mail store; their subfolders are the mail folders; each item is a text file "<EntryID>.item"
// of "Name: value" header lines (MessageClass IPM.Note or IPM.Contact, Subject, Categories),
// a blank line, then the body. The master category list is the file "Categories.txt" there.
// A store folder not there yet is created empty, as a new install's. Only the members that the
// program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlCategoryColor { olCategoryColorNone = -1 }
    public enum OlCategoryShortcutKey { olCategoryShortcutKeyNone = 0 }

    public class Application
    {
        internal readonly string Root;
        private NameSpace session;

        public Application()
        {
            Root = Environment.GetEnvironmentVariable("OUTLOOK_STORE_DIR");
            if (string.IsNullOrEmpty(Root))
                Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Outlook");
            Directory.CreateDirectory(Root);
        }

        public NameSpace Session { get { return session ?? (session = new NameSpace(this)); } }
        public NameSpace GetNamespace(string Type) { return Session; }
        public void Quit() { session = null; }
    }

    public class NameSpace
    {
        private readonly Application app;
        private readonly List<string> addedStores = new List<string>();
        internal NameSpace(Application app) { this.app = app; }

        public NameSpace Session { get { return this; } }
        public Categories Categories { get { return new Categories(Path.Combine(app.Root, "Categories.txt")); } }
        internal List<string> StorePaths
        {
            get { return Directory.GetDirectories(app.Root).OrderBy(d => d, StringComparer.Ordinal).Concat(addedStores).ToList(); }
        }
        public Stores Stores { get { return new Stores(StorePaths.Select(p => new Store(p)).ToList()); } }
        public Folders Folders { get { return new Folders(StorePaths.Select(p => (MAPIFolder)new Folder(p, Path.GetFileName(p), this)).ToList(), this); } }

        public void Logon(object Profile, object Password, object ShowDialog, object NewSession) { }
        public void Logoff() { }
        public void AddStore(object Store) { addedStores.Add((string)Store); }
        public void RemoveStore(MAPIFolder Folder) { addedStores.Remove(Folder.Path); }

        /// <summary>The item whose file is "&lt;EntryID&gt;.item" in the given store (or any store).</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            foreach (string store in StorePaths)
            {
                if (EntryIDStore != null && Path.GetFileName(store) != EntryIDStore.ToString()) continue;
                string file = Directory.GetFiles(store, EntryIDItem + ".item", SearchOption.AllDirectories).FirstOrDefault();
                if (file != null) return OutlookItem.Load(file);
            }
            throw new COMException("The item " + EntryIDItem + " could not be found.");
        }
    }

    public class Store
    {
        internal Store(string path) { FilePath = path; }
        public string FilePath { get; }
    }

    public class Stores
    {
        private readonly List<Store> list;
        internal Stores(List<Store> list) { this.list = list; }
        public int Count { get { return list.Count; } }
        public Store this[object Index] { get { return list[(int)Index - 1]; } }
    }

    public class MAPIFolder
    {
        internal readonly string Path;
        private readonly string storeID;
        internal MAPIFolder(string path, string storeID, NameSpace session) { Path = path; this.storeID = storeID; Session = session; }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }
        public string StoreID { get { return storeID; } }
        public NameSpace Session { get; }
        public Items Items { get { return new Items(Directory.GetFiles(Path, "*.item").OrderBy(f => f, StringComparer.Ordinal).ToList()); } }
        public Folders Folders
        {
            get
            {
                return new Folders(Directory.GetDirectories(Path).OrderBy(d => d, StringComparer.Ordinal)
                    .Select(d => (MAPIFolder)new Folder(d, storeID, Session)).ToList(), Session);
            }
        }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(string path, string storeID, NameSpace session) : base(path, storeID, session) { }
    }

    public class Folders
    {
        private readonly List<MAPIFolder> list;
        internal Folders(List<MAPIFolder> list, NameSpace session) { this.list = list; Session = session; }
        public NameSpace Session { get; }
        public int Count { get { return list.Count; } }
        /// <summary>By 1-based position or by name.</summary>
        public MAPIFolder this[object Index]
        {
            get
            {
                if (Index is int) return list[(int)Index - 1];
                MAPIFolder f = list.FirstOrDefault(x => string.Equals(x.Name, Index.ToString(), StringComparison.OrdinalIgnoreCase));
                if (f == null) throw new COMException("The folder " + Index + " could not be found.");
                return f;
            }
        }
        public MAPIFolder GetLast() { return list.LastOrDefault(); }
    }

    public class Items
    {
        private readonly List<string> files;
        internal Items(List<string> files) { this.files = files; }
        public int Count { get { return files.Count; } }
        public dynamic this[object Index] { get { return OutlookItem.Load(files[(int)Index - 1]); } }
    }

    /// <summary>An item file: header lines, a blank line, the body.</summary>
    public abstract class OutlookItem
    {
        private readonly string file;
        private readonly List<KeyValuePair<string, string>> header = new List<KeyValuePair<string, string>>();
        private string body = "";

        protected OutlookItem(string file)
        {
            this.file = file;
            string[] lines = File.ReadAllLines(file);
            int i = 0;
            for (; i < lines.Length && lines[i] != ""; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) header.Add(new KeyValuePair<string, string>(lines[i].Substring(0, colon), lines[i].Substring(colon + 1).Trim()));
            }
            if (i < lines.Length) body = string.Join(Environment.NewLine, lines.Skip(i + 1));
        }

        internal static OutlookItem Load(string file)
        {
            bool contact = File.ReadLines(file).TakeWhile(l => l != "").Any(l => l.Replace(" ", "").Equals("MessageClass:IPM.Contact", StringComparison.OrdinalIgnoreCase));
            return contact ? (OutlookItem)new ContactItem(file) : new MailItem(file);
        }

        private string Get(string name) { return header.Where(h => h.Key == name).Select(h => h.Value).FirstOrDefault() ?? ""; }
        private void Set(string name, string value)
        {
            header.RemoveAll(h => h.Key == name);
            header.Add(new KeyValuePair<string, string>(name, value ?? ""));
        }

        public string Subject { get { return Get("Subject"); } set { Set("Subject", value); } }
        public string Categories { get { return Get("Categories"); } set { Set("Categories", value); } }
        public DateTime LastModificationTime { get { return File.GetLastWriteTime(file); } }

        private string Text() { return string.Join(Environment.NewLine, header.Select(h => h.Key + ": " + h.Value)) + Environment.NewLine + Environment.NewLine + body; }
        public void Save() { File.WriteAllText(file, Text()); }
        public void SaveAs(string Path, object Type = null) { File.WriteAllText(Path, Text()); }
        /// <summary>Outlook would open the item in its window; there is no such window here.</summary>
        public void Display(object Modal = null) { }
    }

    public class _MailItem : OutlookItem { internal _MailItem(string file) : base(file) { } }
    public class MailItem : _MailItem { internal MailItem(string file) : base(file) { } }
    public class ContactItem : OutlookItem { internal ContactItem(string file) : base(file) { } }

    public class Category
    {
        internal Category(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The master category list, one "name&lt;TAB&gt;colour" line each.</summary>
    public class Categories
    {
        private readonly string file;
        internal Categories(string file) { this.file = file; }
        private List<Category> List()
        {
            if (!File.Exists(file)) return new List<Category>();
            return File.ReadAllLines(file).Where(l => l != "").Select(l => new Category(l.Split('\t')[0])).ToList();
        }
        public int Count { get { return List().Count; } }
        public Category this[object Index]
        {
            get { return Index is int ? List()[(int)Index - 1] : List().First(c => c.Name == Index.ToString()); }
        }
        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            if (List().Any(c => c.Name == Name)) throw new COMException("The category " + Name + " already exists.");
            int color = Color == null ? -1 : Convert.ToInt32(Color);
            File.AppendAllText(file, Name + "\t" + color + Environment.NewLine);
            return new Category(Name);
        }
    }
}
