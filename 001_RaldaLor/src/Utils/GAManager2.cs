/*
 * Sends analytics events through a shared SimpleTracker, but only while
 * ConfigManager.isGAEnabledMem is set. Each event is built and sent on a background task.
 * SendEvent can also forward the same event to GA4Manager2.
 */
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Simple;
using System;
using System.Threading.Tasks;

namespace RaldaLor.Utils
{
    class GAManager2
    {

        private static SimpleTracker eventTracker;

        /// <summary>
        /// Runs once before the first use of the class, so every event shares this one tracker.
        /// </summary>
        static GAManager2()
        {
            if(eventTracker == null)
            {
                eventTracker = new SimpleTracker("UA-TRACKING-ID-PLACEHOLDER", new SimpleTrackerEnvironment("", "", ""));
            }
        }

        /// <summary>
        /// When analytics is disabled, neither tracker is called; bSendGA4 only controls the
        /// GA4Manager2 copy.
        /// </summary>
        public static void SendEvent(String strCategory, String strAction, String strLabel, Int64 value, bool bSendGA4 = true)
        {
            if (ConfigManager.isGAEnabledMem)
            {
                SendEventA(strCategory, strAction, strLabel, value);
                if (bSendGA4)
                {
                    GA4Manager2.SendEvent(strCategory, strAction, strLabel, value);
                }
            }
    }

    public static void SendEventA(String strCategory, String strAction, String strLabel, Int64 value)
        {
            // Returns to the caller at once; the event is built and TrackAsync is started on a
            // thread-pool task whose result is not observed here.
            Task.Factory.StartNew(() =>
            {
                // ClientId and CustomDimension1 both come from UtilManager.GetUUID; name and
                // version come from UtilManager.
                EventTracking eventTrackingJson = new EventTracking()
                {
                    Category = strCategory,
                    Action = strAction,
                    Label = strLabel,
                    CustomDimension1 = UtilManager.GetUUID(),
                    Value = value,
                    ClientId = UtilManager.GetUUID(),
                    ApplicationName = UtilManager.GetProductName(),
                    ApplicationId = "",
                    ApplicationVersion = UtilManager.GetAppVersion(),
                    ApplicationInstallerId = "",
                };

                eventTracker.TrackAsync(eventTrackingJson);
            });
        }

    }
}
