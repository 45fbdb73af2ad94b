/*
 * Carries a heading and a list of strings; both start as null.
 */
using System.Collections.Generic;

namespace rentaLix.GlobalPopUpAndLoading
{
    public class PopupModel
    {
        public List<string> Items { get; set; }
        public string Heading { get; set; }
    }
}
