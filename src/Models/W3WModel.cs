namespace PrisaNex.Model
{
    /// <summary>
    /// Holds a what3words string, a name and GPS text, all as plain strings.
    /// </summary>
    public class W3WModel
    {
        public string what3words { get; set; }
        public string Name { get; set; }
        public string GPS { get; set; }
    }
}
