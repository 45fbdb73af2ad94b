namespace PrisaNex.Model
{
    /// <summary>
    /// An entry of a server list (country, pet/tack/horse type); also kept in the local database.
    /// </summary>
    public class ItemModel
    {
        public string Text { get; set; }
        /// <summary>
        /// Value holds the server id as text, and callers convert it with Convert.ToInt32.
        /// </summary>
        public string Value { get; set; }
        public int Type { get; set; }
    }
}
