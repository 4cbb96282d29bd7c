// Stand-in for Firebase Analytics: events are written to the console.
using System;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventAppOpen = "app_open";

        private static bool enabled = true;

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            FirebaseAnalytics.enabled = enabled;
        }

        public static void LogEvent(string name)
        {
            if (enabled)
            {
                Console.WriteLine("[Analytics] event " + name);
            }
        }
    }
}
