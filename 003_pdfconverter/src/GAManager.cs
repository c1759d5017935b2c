/*
 * Sends analytics events. Each SendEvent posts to the classic tracker on a background task and,
 * unless bSendGA4 is false, also forwards the event to GA4Manager2. The tracker is created once in
 * the static constructor and shared by all calls. Both the client id and the first custom
 * dimension carry the persisted user UUID.
 */
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Simple;
using System;
using System.Threading.Tasks;

namespace pdfconverter
{
    class GAManager
    {
        private static SimpleTracker eventTracker;
        static GAManager()
        {
            if (eventTracker == null)
            {
                eventTracker = new GoogleAnalyticsTracker.Simple.SimpleTracker("YOUR_GA_TRACKING_ID", new GoogleAnalyticsTracker.Simple.SimpleTrackerEnvironment("", "", ""));
            }
        }

        public static void SendEvent(string strCategory, string strAction, string strLabel, long value = 1, bool bSendGA4 = true)
        {
            SendEventA(strCategory, strAction, strLabel, value);
            if(bSendGA4 == true)
            {
                GA4Manager2.SendEvent(strCategory, strAction, strLabel, value);
            }
        }

        public static void SendEventA(string strCategory, string strAction, string strLabel, long value)
        {
            // Fire-and-forget: neither this task nor TrackAsync is awaited, so send failures never
            // reach the caller.
            Task.Factory.StartNew(() =>
            {
                GoogleAnalyticsTracker.Core.TrackerParameters.EventTracking eventTracking = new EventTracking
                {
                    Category = strCategory,
                    Action = strAction,
                    Label = strLabel,
                    Value = value,
                    CustomDimension1 = UtilsManager.GetUUID(),
                };

                // Uses the same UUID as CustomDimension1; GetUUID creates and stores one on first
                // use.
                eventTracking.ClientId = UtilsManager.GetUUID();
                eventTracking.ApplicationName = UtilsManager.GetAppName();
                eventTracking.ApplicationId = "";
                eventTracking.ApplicationVersion = UtilsManager.GetAppVersion();
                eventTracking.ApplicationInstallerId = "";

                eventTracker.TrackAsync(eventTracking);
            });
        }

    }
}
