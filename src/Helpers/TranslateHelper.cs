/*
 * Returns the AppResources string for a key, using the current AppResources culture.
 */
using PrisaNex.AppResource;

namespace PrisaNex.Helpers
{
    public static class TranslateHelper
    {
        public static string Translate(string key) => AppResources.ResourceManager.GetString(key, AppResources.Culture);
    }
}
