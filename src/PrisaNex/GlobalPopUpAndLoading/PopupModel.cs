using System.Collections.Generic;

namespace rentaLix.GlobalPopUpAndLoading
{
    public class Model
    {
        public List<string> Items { get; set; }
        public string Heading { get; set; }
    }
}
