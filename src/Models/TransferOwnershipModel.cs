using rentaLix.ServiceConfiguration;

namespace PrisaNex.Model
{
    /// <summary>
    /// Carries data for an ownership transfer: a creator id, a name and email, an asset id, and a
    /// tool type from Constants.GenericToolType.
    /// </summary>
    public class TransferOwnershipModel
    {
        public int? CreatedBy { get; set; }
        public string Fname { get; set; }
        public string Email { get; set; }
        public int? Deviceasset_idx { get; set; }
        public Constants.GenericToolType ToolType { get; set; }
        public int UserID { get; set; }
    }
}
