namespace PrisaNex.Model
{
    /// <summary>
    /// Record types of the local database index.
    /// </summary>
    public static class LocalDBType
    {
        public const int Tool = 3;
    }
}
