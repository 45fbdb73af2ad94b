/*
 * A text and value option item; GetAppLanguageList, CountryCode and GetOrganizationList return
 * lists of it.
 */
namespace PrisaNex.Model
{
    public class CSelectItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string SelectedValue { get; set; }
        public bool chked { get; set; }
    }
}
