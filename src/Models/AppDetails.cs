/*
 * The version-check body that CheckLatestAppVersionAsync posts; the answer comes back in the same
 * shape, with the update flags set.
 */
namespace PrisaNex.Model
{
    public class AppDetails
    {
        public int CreatedBy { get; set; }
        public AppNames AppName { get; set; }
        public string Platform { get; set; }
        public string CurrentVersion { get; set; }
        public bool UpdateAvailable { get; set; }
        public bool UpdateRequired { get; set; }
    }
}
