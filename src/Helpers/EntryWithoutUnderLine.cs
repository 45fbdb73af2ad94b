/*
 * A subclass of Entry that declares no members of its own.
 */
using Xamarin.Forms;

namespace rentaLix
{
    public class EntryWithoutUnderLine : Entry
    {
    }
}
