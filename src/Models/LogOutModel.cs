/*
 * The device and app details that SavaAppToken posts, answered with an int. AppName travels as its
 * AppNames number, and IsOnProduction as a JSON boolean.
 */
namespace PrisaNex.Model
{
    /// <summary>
    /// The device of a session, as registered by SavaAppToken.
    /// </summary>
    public class LogOutModel
    {
        public int UserID { get; set; }
        public string DeviceToken { get; set; }
        public string DeviceOS { get; set; }
        public string SerialNo { get; set; }
        public bool IsOnProduction { get; set; }
        public AppNames AppName { get; set; }
        public string AppVersion { get; set; }
        public string PhoneModel { get; set; }
        public string PhoneName { get; set; }
        public string Manufacturer { get; set; }
        public string VersionString { get; set; }
        public string Idiom { get; set; }
    }
}
