namespace PrisaNex.Model
{
    /// <summary>
    /// A menu entry: its icon glyph, title and the page it opens.
    /// </summary>
    public class PageModel
    {
        public string Icon { get; set; }
        public string Title { get; set; }
        public string PageName { get; set; }
        public bool IsMessage { get; set; }
    }
}
