/*
 * The password-change request that ChangePassword posts as JSON; the server answers with a bool
 * result.
 */
namespace PrisaNex.Model
{
    public class ChangePasswordModel
    {
        public int CreatedBy { get; set; }
        public int User_Idx { get; set; }
        public string UserName { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
