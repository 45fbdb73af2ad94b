/*
 * Simple holder for a tool's serial and model numbers, maker, description, keyword and image path,
 * with no behaviour.
 */
using rentaLix.ServiceConfiguration;
using PrisaNex.ViewModels;

namespace PrisaNex.Model
{
    public class ToolModel
    {
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string Maker { get; set; }
        public string description { get; set; }
        public string Keyword { get; set; }
        public string ImagePath { get; set; }


    }
}
