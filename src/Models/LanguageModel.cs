/*
 * A language choice; LanguageChangeHelper switches culture only when CountryCode is non-empty.
 */
namespace PrisaNex.Model
{
    public class LanguageModel
    {
        public string Country { get; set; }
        public string CountryCode { get; set; }
    }
}
