/*
 * Describes a subscription package for binding. StrPackagePrice, TotalAssetsAdded and IsVisible
 * raise change notifications through BaseModel's SetProperty.
 */
namespace PrisaNex.Model
{
    public class SubscriptionModel : BaseModel
    {
        string strPackagePrice;
        string totalAssetsAdded;
        private bool _IsVisible;
        public int ToolAppPackageID { get; set; }
        public string PackageName { get; set; }
        public string DisplayPackageName { get; set; }
        public string PackageNameID { get; set; }
        public string PackagePrice { get; set; }
        public string StrPackagePrice
        {
            get
            {
                // The getter rebuilds the value from PackagePrice on every read, so text set
                // through the setter is replaced at the next read. A null PackagePrice makes this
                // call throw a NullReferenceException.
                strPackagePrice = PackagePrice.ToString();
                return strPackagePrice;
            }
            set
            {
                SetProperty(ref strPackagePrice,value);
            }
        }
        public int? TotalAssets { get; set; }
        /// <summary>
        /// Holds its own field and is not computed from TotalAssets, so it has to be set
        /// explicitly.
        /// </summary>
        public string TotalAssetsAdded
        {
            get
            {
               
                return totalAssetsAdded;
            }
            set
            {
                SetProperty(ref totalAssetsAdded, value);
            }
        }
        public string Months { get; set; }
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                SetProperty(ref _IsVisible,value);
            }
        }
    }
}
