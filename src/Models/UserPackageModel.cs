namespace PrisaNex.Model
{
    /// <summary>
    /// The package a user has bought (ToolUserBoughtPackageApi); strSubscriptionUpto is "Expired" once it has run out.
    /// </summary>
    public class UserPackageModel
    {
        public int PackageID { get; set; }
        public string DisplayPackageName { get; set; }
        public string strSubscriptionStart { get; set; }
        public string strSubscriptionUpto { get; set; }
        public string PaymentForPackage { get; set; }
        public int ToolCanBeAdded { get; set; }
    }
}
