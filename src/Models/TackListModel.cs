/*
 * Extends the stored tack record with list state: an enable flag, a notifying checkbox flag, and
 * an Image path taken from the first ImageList entry.
 */
namespace PrisaNex.Model
{
    public class TackListModel : SaveTackModel
    {
        public bool IsEnable { get; set; }
        public string Image
        {
            get
            {
               
                    // Returns the first entry's path when ImageList has items. A null or empty
                    // list returns an empty string, and the setter ignores values.
                    if (ImageList?.Count > 0)
                    {
                        return ImageList?[0].ImagePath;
                    }
               
                return "";
            }
            set { }
        }
        private bool isCheckBox;
        public bool IsCheckBox
        {
            get { return isCheckBox; }
            set 
            { 
            
                SetProperty(ref isCheckBox, value); 
            }
        }
    }
}
