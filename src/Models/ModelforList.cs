/*
 * A text and number pair; PossessionsListPopup lists these and returns the Value chosen.
 */
namespace PrisaNex.Model
{
    public class ModelforList
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }
}
