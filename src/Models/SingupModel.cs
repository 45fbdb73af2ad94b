/*
 * Plain data holder for sign-up details, with no logic of its own. Date of birth is kept twice, as
 * a nullable DateTime and as a separate string. Nothing ties the two together, so callers must
 * keep them in step.
 */
using System;

namespace PrisaNex.Model
{
    public class SingupModel
    {
        public string FullName { get; set; }
        public string FName { get; set; }
        public string LName { get; set; }
        public DateTime? DOB { get; set; }
        public string strDOB { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string MobileNumber { get; set; }
        public int? OccupationID { get; set; }
        public string PostCode { get; set; }
        public int? CountryId { get; set; }
        public int? UserID { get; set; }
        public string Address { get; set; }
        public string CountryName { get; set; }
        public int RoleID { get; set; }
        public string EmergencyNo1 { get; set; }
        public string EmergencyNo2 { get; set; }
        /// <summary>
        /// Nullable, so an unset app name stays null instead of taking the first enum value.
        /// </summary>
        public AppNames? AppName { get; set; }
        public string Organisation { get; set; }
        public string OrganisationCode { get; set; }
        public string AccessCode { get; set; }
    }
}
