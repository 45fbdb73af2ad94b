using Xamarin.Forms;
using rentaLix.ServiceConfiguration;
using PrisaNex.ViewModels;

namespace PrisaNex.Model
{
    /// <summary>
    /// User profile fields. It derives from BaseModel, but every property is a plain auto-property
    /// that never calls SetProperty, so setting one raises no change notification. Compared with
    /// SingupModel, it has no date of birth, role or access code, and adds CountryCodePreFix and
    /// WatchOrganizer.
    /// </summary>
    public class UserDetailsModel: BaseModel
    {
        public string UserName { get; set; }
        public string FName { get; set; }
        public string LName { get; set; }
        public string Email { get; set; }
        public string MobileNumber { get; set; }
        public string EmergencyNo1 { get; set; }
        public string EmergencyNo2 { get; set; }
        public string PostCode { get; set; }
        public string Address { get; set; }
        public string CountryName { get; set; }
        public int? CountryId { get; set; }
        public int? UserID { get; set; }
        public string WatchOrganizer { get; set; }
        public string Organisation { get; set; }
        public AppNames? AppName { get; set; }
        public string CountryCodePreFix { get; set; }
        public string OrganisationCode { get; set; }
    }
}
