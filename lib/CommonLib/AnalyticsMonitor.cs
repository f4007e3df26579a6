// Stand-in for the outside usage-analytics service: nothing is sent anywhere; calls only go to the debug log.
using System;

namespace CommonLib
{
    public static class AnalyticsMonitor
    {
        public static void Initialize(string appId)
        {
            ApplicationLogger.Debug("Analytics (not sent): start");
        }

        public static void TrackFeature(string feature)
        {
            ApplicationLogger.Debug("Analytics (not sent): feature " + feature);
        }

        public static void TrackException(Exception ex)
        {
            TrackException(ex, null);
        }

        public static void TrackException(Exception ex, string context)
        {
            ApplicationLogger.Debug("Analytics (not sent): exception " + (ex == null ? "" : ex.GetType().Name) + " " + context);
        }
    }
}
