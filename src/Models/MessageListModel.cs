/*
 * A message row read from GetMessages, carrying its sender, recipient and contact text, an
 * optional position, and any image addresses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace PrisaNex.Model
{
    public class MessageListModel
    {
        public int MailID { get; set; }
        public int TypeID { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string From { get; set; }
        public string DisplaySendBy { get; set; }
        public string DisplaySendTo { get; set; }
        public string ContactNo { get; set; }
        public string strSendDate { get; set; }
        public bool IsRead { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        /// <summary>
        /// Starts as an empty list. WebService ignores JSON nulls, so an answer with "ImagePath":
        /// null leaves it empty rather than null.
        /// </summary>
        public List<string> ImagePath { get; set; } = new List<string>();

        /// <summary>
        /// Background of the message in the list: unread messages stand out.
        /// </summary>
        [JsonIgnore]
        public Color BackColor => IsRead ? Color.Transparent : Color.LightGray;
    }
}
