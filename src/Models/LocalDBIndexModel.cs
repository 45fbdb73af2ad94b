using System;

namespace PrisaNex.Model
{
    /// <summary>
    /// Index row of a record saved in the local database while offline.
    /// </summary>
    public class LocalDBIndexModel
    {
        [SQLite.PrimaryKey]
        public Guid? PrimaryID { get; set; }
        public int Type { get; set; }
        public string TypeStr { get; set; }
        public DateTime SavedDate { get; set; }
    }
}
