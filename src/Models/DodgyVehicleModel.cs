/*
 * A vehicle report that SaveDodgyVichal posts as JSON to the api/ base. Make through SORN have the
 * same names as the fields of DVLAModel.
 */
namespace PrisaNex.Model
{
    /// <summary>
    /// A suspicious vehicle report.
    /// </summary>
    public class DodgyVehicleModel
    {
        public int CreatedBy { get; set; }
        public int UserID { get; set; }
        public string RegistrationNumber { get; set; }
        public bool IsManualIdentify { get; set; }
        public bool IsDVLAChecked { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Color { get; set; }
        public string MOT { get; set; }
        public string TAX { get; set; }
        public string SORN { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Newtonsoft writes this byte array into the JSON body as a base64 string.
        /// </summary>
        public byte[] Vehicleimage { get; set; }
        /// <summary>
        /// Non-nullable, so an unknown position is sent as 0, unlike the nullable coordinates of
        /// ContactOwnerModel.
        /// </summary>
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
    }
}
