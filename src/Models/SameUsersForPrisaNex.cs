namespace PrisaNex.Model
{
    /// <summary>
    /// Another account of the same person.
    /// </summary>
    public class SameUsersForPrisaNex
    {
        public int CreatedBy { get; set; }
        public string UserName { get; set; }
        public string CombinedText { get; set; }
    }
}
