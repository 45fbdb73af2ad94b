namespace PrisaNex.Model
{
    /// <summary>
    /// Holds two-step verification state. IsTwoStepVerificationEnabled is nullable, so an unknown
    /// state stays distinct from false.
    /// </summary>
    public class TwoStepAuthModel
    {
        public int RoleID { get; set; }
        public string email { get; set; }
        public bool IsVerificationCodeSent { get; set; }
        public bool? IsTwoStepVerificationEnabled { get; set; }
        public byte CodeSentOn { get; set; }
        public string MobileNo { get; set; }
    }
}
