/*
 * The paging request that GetPossessionsList posts as JSON to the tackapi/ base.
 */
namespace PrisaNex.Model
{
    public class FilterData
    {
        public int CreatedBy { get; set; }
        public int UserID { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
