/*
 * The body posted by the expired-password reset, forgot-password reset and token calls. AppName
 * here is a raw byte, not the AppNames enum.
 */
namespace PrisaNex.Model
{
    public class PasswordResetModel
    {
        public string UserName { get; set; }
        public byte AppName { get; set; }
        public string VerificationCode { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
