namespace PrisaNex.Model
{
    /// <summary>
    /// A finder's message to the owner of a lost item.
    /// </summary>
    public class ContactOwnerModel
    {
        public int CreatedBy { get; set; }
        public int ContactBy { get; set; }
        public int LostID { get; set; }
        public int DeviceAssetsId { get; set; }
        public string Name { get; set; }
        public string MobileNumber { get; set; }
        public string Note { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
    }
}
