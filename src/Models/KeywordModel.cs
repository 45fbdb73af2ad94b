/*
 * A text and number pair; OccupationPopUp lists these and hands back the one chosen.
 */
namespace PrisaNex.Model
{
    public class KeywordModel
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }
}
