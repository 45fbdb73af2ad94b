namespace PrisaNex.Model
{
    /// <summary>
    /// A package purchase: what the app sends before and after the store purchase, and what the server answers.
    /// </summary>
    public class PaymentModel
    {
        public int CreatedBy { get; set; }
        public string UserName { get; set; }
        public int PackageID { get; set; }
        public string PaymentMethod { get; set; }
        public string Amount { get; set; }
        public string Currency { get; set; }
        public string State { get; set; }
        public string Id { get; set; }
        public string CreateTime { get; set; }
        public string Intent { get; set; }
        public string PackageName { get; set; }
        public string strSubscriptionUpto { get; set; }
        public int ToolCanBeAdded { get; set; }
        public string PaidAmount { get; set; }
    }
}
