using System.Collections.Generic;
using rentaLix.ServiceConfiguration;

namespace PrisaNex.Model
{
    /// <summary>
    /// Report of possessions as lost or stolen, with the place of the report.
    /// </summary>
    public class ReportModel
    {
        public int CreatedBy { get; set; }
        public Constants.ReportType ReportType { get; set; }
        public Constants.GenericToolType ToolType { get; set; }
        public List<int> DeviceIDs { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
    }
}
