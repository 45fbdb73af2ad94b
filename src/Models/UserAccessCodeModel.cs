namespace PrisaNex.Model
{
    /// <summary>
    /// Pairs an access code with a nullable UsedBy user id.
    /// </summary>
    public class UserAccessCodeModel
    {
        public string AccessCode { get; set; }
        public int? UsedBy { get; set; }
    }
}
