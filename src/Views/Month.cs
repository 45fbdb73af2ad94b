/*
 * Month numbers start at one, so Jan is 1 and Dec is 12.
 */
namespace rentaLix.Views
{
    public enum Month
    {
        Jan = 1,
        Feb,
        Mar,
        Apr,
        May,
        Jun,
        Jul,
        Aug,
        Sep,
        Oct,
        Nov,
        Dec
    }
}
