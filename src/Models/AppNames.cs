namespace PrisaNex.Model
{
    /// <summary>
    /// App names.
    /// </summary>
    public enum AppNames
    {
        /// <summary>
        /// The explicit value 24 is what numeric casts or storage see, so it must not be
        /// renumbered.
        /// </summary>
        PrisaNex = 24
    }
}
