/*
 * Bindable asset record on Prism's BindableBase that mixes plain data with values derived on each
 * read. ReportType turns LostOrStolen into a label and sets Height as a side effect, so reading
 * the label also resizes anything bound to Height. ImageUrl and ReceiptImageUrl are rebuilt from
 * Constants.ImageUrl and an image id, with the current time appended, so each read can return a
 * different string. RotationAngle comes from a shared app preference, not from the instance.
 */
using System;
using System.Linq;
using Xamarin.Essentials;

namespace PrisaNex.Model
{
    public class ToolsModel : Prism.Mvvm.BindableBase
    {

        /// <summary>
        /// In this class only ReportType's getter assigns Height: 20 when a Lost or Stolen label
        /// applies, otherwise 0.
        /// </summary>
        private int height;
        public int Height
        {
            get { return height; }
            set
            {

                SetProperty(ref height, value);
            }
        }
        private string reportType;
        public string ReportType
        {
            get
            {
                // Example: LostOrStolen 2 sets reportType to "Stolen" and Height to 20. A null or
                // any other value sets Height to 0 but keeps the previous reportType, so text set
                // through the setter is still returned.
                if (LostOrStolen == 1)
                {
                    reportType = "Lost";
                    // Goes through the Height setter, so reading ReportType raises a change
                    // notification for Height.
                    Height = 20;
                }
                else if (LostOrStolen == 2)
                {
                    reportType = "Stolen";
                    Height = 20;
                }
                else
                {
                    Height = 0;
                }


                return reportType;
            }
            set
            {
                SetProperty(ref reportType, value);
            }
        }
        public int Deviceasset_idx { get; set; }
        public bool IsEnable { get; set; }
        public string friendly_name { get; set; }
        public string ImageUniqueID { get; set; }
        public string RecImageUniqueID { get; set; }
        public string description { get; set; }
        public byte[] Deviceimage { get; set; }
        public string UniqueIdentification { get; set; }
        public bool Tapped { get; set; }
        private string _ImageUrl1;
        /// <summary>
        /// Plain notifying store, unlike ImageUrl, which is recomputed on every read.
        /// </summary>
        public string ImageUrl1
        {
            get
            {
                return _ImageUrl1;
            }
            set
            {
                SetProperty(ref _ImageUrl1, value);
            }
        }
        private string _ImageUrl;
        public string ImageUrl
        {
            get
            {
                // Built from Constants.ImageUrl, a fixed path, "deviceassetsthumbnail_" plus
                // ImageUniqueID, and a "v" query value taken from DateTime.Now. Because of the
                // time value, two reads a second apart give different strings, and any value set
                // through the setter is replaced at the next read.
                _ImageUrl = rentaLix.ServiceConfiguration.Constants.ImageUrl + "dornetor/common/RenderImageFromGuid?id=deviceassetsthumbnail_" + ImageUniqueID + "&v=" + DateTime.Now.ToString();
                return _ImageUrl;
            }
            set
            {
                SetProperty(ref _ImageUrl, value);
            }
        }
        string receiptImageUrl;
        public string ReceiptImageUrl
        {
            get
            {

                // Same pattern as ImageUrl, but uses the "devicereceipt_" prefix with
                // RecImageUniqueID. A null id still produces a URL that ends in the prefix.
                receiptImageUrl = rentaLix.ServiceConfiguration.Constants.ImageUrl + "dornetor/common/RenderImageFromGuid?id=devicereceipt_" + RecImageUniqueID + "&v=" + DateTime.Now.ToString();

                return receiptImageUrl;
            }
            set
            {
                SetProperty(ref receiptImageUrl, value);
            }
        }
        private string _ReceiptImageUrl1;
        /// <summary>
        /// Plain notifying store, unlike ReceiptImageUrl, which is recomputed on every read.
        /// </summary>
        public string ReceiptImageUrl1
        {
            get
            {
                return _ReceiptImageUrl1;
            }
            set
            {
                SetProperty(ref _ReceiptImageUrl1, value);
            }
        }

        public int? Device_id { get; set; }
        public byte[] Receiptimage { get; set; }
        public string SerialNumber { get; set; }
        public string TypeName { get; set; }
        public int? ToolUserReportTypeID { get; set; }
        public byte? ReceiptImageType { get; set; }
        public string Maker { get; set; }
        public string ModelNumber { get; set; }
        public string BarCodeFormat { get; set; }
        public bool? IsActive { get; set; }

        /// <summary>
        /// get the rotation value from the saved rotation preference
        /// </summary>
        public int RotationAngle
        {
            get
            {
                // Maps the "Rotation" preference to a quarter-turn index: "0" gives 0, "90" gives
                // 1, "180" gives 2 and "270" gives 3. A missing key or any other text gives 0. The
                // setter discards values, so every instance reports the same shared preference.
                switch (Preferences.Get("Rotation", ""))
                {
                    case "0":
                        return 0;
                    case "90":
                        return 1;
                    case "180":
                        return 2;
                    case "270":
                        return 3;
                    default:
                        return 0;
                }
            }

            set { }
        }

        public int? OwnerUserID { get; set; }
        public byte[] Deviceimage_thumbnail { get; set; }
        public string UploadedFilePath { get; set; }
        public string Keyword { get; set; }
        public int? TotalAssets { get; set; }
        public decimal? Longitude { get; set; }
        public decimal? Latitude { get; set; }
        public int? ViewRotation { get; set; }
        public bool IsReceiptAvailable { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? ModifyDate { get; set; }
        public int? ModifyBy { get; set; }
        public int DeviceAssetsImageID { get; set; }
        public int LostID { get; set; }
        public byte? LostOrStolen { get; set; }
        public string Address1 { get; set; }
        public string FullAddress { get; set; }
        public string Address2 { get; set; }
        public decimal? Value { get; set; }
        public long? RecordNo { get; set; }
        private bool isCheckBox;
        public bool IsCheckBox
        {
            get { return isCheckBox; }
            set
            {

                SetProperty(ref isCheckBox, value);
            }
        }
        public string ImageString { get; set; }
        public string RecieptImageString { get; set; }
    }
}
