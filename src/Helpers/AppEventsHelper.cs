/*
 * Static event hub. OnLanguageChange raises LanguageChangeEvent with the language object, and does
 * nothing when no handler is subscribed.
 */
using System;

namespace rentaLix.Helpers
{
    public static class AppEventsHelper
    {
        public static event Action<object> LanguageChangeEvent;

        public static void OnLanguageChange(object language) => LanguageChangeEvent?.Invoke(language);
    }
}
