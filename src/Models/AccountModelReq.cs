/*
 * The sign-in request body that UserAuthentication and UserLoginAsync post as JSON.
 */
namespace PrisaNex.Model
{
    public class AccountModelReq
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Platform { get; set; }
        public AppNames AppName { get; set; }
    }
}
