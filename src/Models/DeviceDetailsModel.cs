/*
 * The device registration data that CheckUserTokenAsync posts and reads back. AppId travels as the
 * number of its AppNames value.
 */
namespace PrisaNex.Model
{
    public class DeviceDetailsModel
    {
        public int CreatedBy { get; set; }
        public AppNames AppId { get; set; }
        public string DeviceToken { get; set; }
        public string Manufacturer { get; set; }
        public string PhoneModel { get; set; }
        public string SerialNo { get; set; }
    }
}
