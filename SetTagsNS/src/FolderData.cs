namespace SetTagsNS
{
    /// <summary>A folder found under a start folder, with its depth below it.</summary>
    public class FolderData
    {
        public string Path { get; private set; }
        public int Depth { get; private set; }

        public FolderData(string path, int depth)
        {
            Path = path;
            Depth = depth;
        }
    }
}
