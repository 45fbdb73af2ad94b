/*
 * A support message: a byte Subject, description text, optional picture bytes, read and image
 * flags, and the sending app and device type. The send date is kept both as a nullable DateTime
 * and as a separate string.
 */
using System;

namespace PrisaNex.Model
{
    public class SupportMessageModel : BaseModel
    {
        public int SupportMessageID { get; set; }
        public byte Subject { get; set; }
        public string Description { get; set; }
        public byte[] BugPicture { get; set; }
        public DateTime? SendDate { get; set; }
        public string strSendDate { get; set; }
        public int CubeOrTagID { get; set; }
        public string StatusName { get; set; }
        public bool IsImageExist { get; set; }
        public int? MessageImageID { get; set; }
        public bool IsRead { get; set; }
        public AppNames AppID { get; set; }
        public string DeviceType { get; set; }
    }
}
