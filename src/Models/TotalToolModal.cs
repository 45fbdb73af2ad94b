namespace PrisaNex.Model
{
    /// <summary>
    /// Plain counts for a user's package: tools already added and how many more can be added, plus
    /// package name and active flag.
    /// </summary>
    public class TotalToolModal
    {
        public int UserID { get; set; }
        public int TotalTool { get; set; }
        public int ToolsCanbeAdded { get; set; }
        public string PackageName { get; set; }
        public bool IsActive { get; set; }
    }
}
