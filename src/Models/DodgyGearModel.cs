using System;

namespace PrisaNex.Model
{
    /// <summary>
    /// An item reported lost or stolen, as listed to all users.
    /// </summary>
    public class DodgyGearModel
    {
        public int LostId { get; set; }
        public int Type { get; set; }
        public int Device_AssetsId { get; set; }
        public string ImagePath { get; set; }
        public DateTime LostDate { get; set; }
        public string ReportType { get; set; }
    }
}
