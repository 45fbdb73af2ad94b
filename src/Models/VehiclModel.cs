using System.Collections.Generic;

namespace PrisaNex.Model
{
    /// <summary>
    /// Request data with a nullable creator id, an upload string and a list of region strings.
    /// </summary>
    public class VehiclModel
    {
        public int? CreatedBy { get; set; }
        public string upload { get; set; }
        public List<string> regions { get; set; }
    }
}
