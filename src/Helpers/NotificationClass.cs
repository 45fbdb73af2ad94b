/*
 * Holds one process-wide static string Id that any code can read or set.
 */
namespace rentaLix.Helpers
{
    public static class NotificationClass
    {
        public static string Id { get; set; }
    }
}
