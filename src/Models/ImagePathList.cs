using Newtonsoft.Json;
using Xamarin.Forms;

namespace PrisaNex.ViewModels
{
    /// <summary>
    /// A picture of a record: its bytes when new or replaced, its server address once stored.
    /// </summary>
    public class ImagePathList
    {
        public int ImageID { get; set; }
        public byte[] ImageData { get; set; }
        public string ImagePath { get; set; }
        [JsonIgnore]
        public ImageSource ImageSource { get; set; }
    }
}
