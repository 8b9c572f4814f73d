// Stand-in for IWshRuntimeLibrary (Windows Script Host's WshShell COM object), which this platform
// lacks. CreateShortcut opens a shortcut file; Save writes it as a small text file of
// "Name=value" lines under a "[Shortcut]" header, with the target's identity (its inode, which a
// rename or move keeps) as the shell records it for link tracking. The Shell32 stand-in reads the
// same file back (ShortcutFile) and resolves a moved target by that identity. Only the members
// that the program calls.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Unix;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string RelativePath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        // Opens the shortcut at the path; an existing file is read, a new one starts empty.
        public object CreateShortcut(string PathLink)
        {
            return new ShortcutFile(PathLink);
        }
    }

    /// <summary>A shortcut file: its fields, read from the file if it exists, and written by Save.</summary>
    public class ShortcutFile : IWshShortcut
    {
        public const string Header = "[Shortcut]";
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        public ShortcutFile(string path)
        {
            FullName = path;
            if (!File.Exists(path)) return;
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0] != Header) throw new IOException("Not a shortcut file: " + path);
            foreach (string line in lines)
            {
                int i = line.IndexOf('=');
                if (i > 0) fields[line.Substring(0, i)] = line.Substring(i + 1);
            }
        }

        private string Get(string name) { string v; return fields.TryGetValue(name, out v) ? v : ""; }

        public string FullName { get; private set; }
        // The shell expands environment variables in a target; %windir% is the Windows folder.
        public string TargetPath
        {
            get { return Get("TargetPath").Replace("%windir%", Environment.GetEnvironmentVariable("windir") ?? @"C:\Windows"); }
            set { fields["TargetPath"] = value; }
        }
        public string Arguments { get { return Get("Arguments"); } set { fields["Arguments"] = value; } }
        public string Description { get { return Get("Description"); } set { fields["Description"] = value; } }
        public string RelativePath { get { return Get("RelativePath"); } set { fields["RelativePath"] = value; } }
        public string WorkingDirectory { get { return Get("WorkingDirectory"); } set { fields["WorkingDirectory"] = value; } }
        public int WindowStyle
        {
            get { int i; return int.TryParse(Get("WindowStyle"), out i) ? i : 1; }
            set { fields["WindowStyle"] = value.ToString(); }
        }

        internal string TargetInode { get { return Get("TargetInode"); } }

        // The inode of an existing file or folder, else "". The native call takes "/" only
        // (MONO_IOMAP does not reach it).
        internal static string Inode(string path)
        {
            try { return UnixFileSystemInfo.GetFileSystemEntry(path.Replace('\\', '/')).Inode.ToString(); }
            catch (Exception) { return ""; }
        }

        public void Save()
        {
            string inode = Inode(TargetPath);
            if (inode != "") fields["TargetInode"] = inode;
            List<string> lines = new List<string> { Header };
            foreach (KeyValuePair<string, string> f in fields)
                lines.Add(f.Key + "=" + (f.Value ?? "").Replace("\r", " ").Replace("\n", " "));
            File.WriteAllLines(FullName, lines);
        }
    }
}
