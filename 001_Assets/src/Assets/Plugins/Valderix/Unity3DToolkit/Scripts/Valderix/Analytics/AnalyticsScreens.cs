/*
 * Wraps a screen name in a new AnalyticsScreen and returns it as an IAnalyticsLog.
 */
using Valderix.Amplitude;

namespace Valderix
{
    public static class AnalyticsScreens
    {
        public static IAnalyticsLog EnterScreen(string screenName)
        {
            return new AnalyticsScreen(screenName);
        }
    }
}
