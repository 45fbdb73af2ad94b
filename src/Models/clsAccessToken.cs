/*
 * The sign-in answer, read from the Data of UserLoginAsync. Newtonsoft binds by property name, so
 * access_token and the other names must match the server's JSON keys.
 */
namespace PrisaNex.Model
{
    /// <summary>
    /// The session and user data given at sign-in.
    /// </summary>
    public class clsAccessToken
    {
        public string access_token { get; set; }
        public int User_Idx { get; set; }
        public string FullName { get; set; }
        public int Roleid { get; set; }
        public string EmergencyNo1 { get; set; }
        public string EmergencyNo2 { get; set; }
        public bool IsPasswordChanged { get; set; }
        public bool HasMultipleAccount { get; set; }
        public bool ShiftToPrisaNex { get; set; }
    }
}
