namespace PrisaNex.Model
{
    /// <summary>
    /// An entry of the help and settings list.
    /// </summary>
    public class HelpModel
    {
        /// <summary>
        /// Id picks the action in AccountAndSettingsViewModel.NextCommand, from 2 to 5.
        /// </summary>
        public int Id { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
    }
}
