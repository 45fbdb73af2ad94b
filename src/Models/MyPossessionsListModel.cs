namespace PrisaNex.Model
{
    /// <summary>
    /// One possession of the list; also kept in the local database for offline use.
    /// </summary>
    public class MyPossessionsListModel
    {
        public int TackID { get; set; }
        public int RecordType { get; set; }
        public string ImagePath { get; set; }
        public string ReportTypeNew { get; set; }
    }
}
