// Stand-in for Shell32 (the Shell.Application COM object), which this platform lacks. Folders and
// their items come from the file system; a .lnk item's GetLink reads the shortcut file that the
// IWshRuntimeLibrary stand-in writes, and Resolve finds a renamed or moved target by the identity
// recorded there, as the shell's link tracking does. GetDetailsOf gives a few columns (Name, Size,
// Item type, Date modified, Title; Title from the DSOFile stand-in's summary properties). Only the
// members that the program calls.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;

namespace Shell32
{
    public class Shell
    {
        // The folder at the path, or null when there is none.
        public Folder NameSpace(object vDir)
        {
            string dir = Convert.ToString(vDir);
            return Directory.Exists(dir) ? new Folder(dir) : null;
        }
    }

    public class Folder
    {
        private static readonly string[] Columns = { "Name", "Size", "Item type", "Date modified", "Title" };
        private readonly string dir;

        internal Folder(string dir) { this.dir = dir; }

        // The item of that name in this folder, or null when there is none.
        public FolderItem ParseName(string bName)
        {
            string path = Path.Combine(dir, bName);
            return File.Exists(path) || Directory.Exists(path) ? new FolderItem(path) : null;
        }

        // With no item, the column's heading ("" past the last); else the item's value in it.
        public string GetDetailsOf(object vItem, int iColumn)
        {
            if (iColumn < 0 || iColumn >= Columns.Length) return "";
            FolderItem item = vItem as FolderItem;
            if (item == null) return Columns[iColumn];
            FileInfo fi = new FileInfo(item.Path);
            switch (iColumn)
            {
                case 0: return fi.Name;
                case 1: return fi.Exists ? fi.Length.ToString() : "";
                case 2: return fi.Exists ? fi.Extension : "File folder";
                case 3: return (fi.Exists ? fi.LastWriteTime : Directory.GetLastWriteTime(item.Path)).ToString();
                default:
                    var p = new DSOFile.OleDocumentPropertiesClass();
                    p.Open(item.Path, true, DSOFile.dsoFileOpenOptions.dsoOptionDefault);
                    return p.SummaryProperties.Title;
            }
        }
    }

    public class FolderItem
    {
        internal FolderItem(string path) { Path = path; }

        public string Path { get; private set; }

        // The item's shortcut; throws when the item is not a shortcut file.
        public ShellLinkObject GetLink
        {
            get { return new ShellLinkObject(new ShortcutFile(Path)); }
        }
    }

    public class ShellLinkObject
    {
        private readonly ShortcutFile link;

        internal ShellLinkObject(ShortcutFile link) { this.link = link; }

        public string Path { get { return link.TargetPath; } set { link.TargetPath = value; } }
        public string Description { get { return link.Description; } set { link.Description = value; } }

        // Finds a target that has gone: the file or folder under the target's old folder with the
        // inode that the shortcut recorded; throws, as the shell does, when there is none. With
        // SLR_UPDATE (4) a changed link is saved.
        public void Resolve(object fFlags)
        {
            string target = Path;
            if (target == "" || File.Exists(target) || Directory.Exists(target)) return;
            string dir = System.IO.Path.GetDirectoryName(target);
            string found = link.TargetInode == "" || !Directory.Exists(dir) ? null
                : Directory.EnumerateFileSystemEntries(dir, "*", SearchOption.AllDirectories).FirstOrDefault(f => ShortcutFile.Inode(f) == link.TargetInode);
            if (found == null) throw new COMException("The target " + target + " of the shortcut " + link.FullName + " cannot be found.");
            Path = found;
            if ((Convert.ToInt32(fFlags) & 4) != 0) link.Save();
        }

        public void Save() { link.Save(); }
    }
}
