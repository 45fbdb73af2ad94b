namespace PrisaNex.Model
{
    /// <summary>
    /// Three plain strings for a user's location: GPSLocation, W3Word and Location.
    /// </summary>
    public class UserLocationDetails
    {
        public string GPSLocation { get; set; }
        public string W3Word { get; set; }
        public string Location { get; set; }
    }
}
