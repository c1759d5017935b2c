/*
 * Sends Universal Analytics events through its own static SimpleTracker, separate from
 * GAManager's, gated on ConfigManager.isGAEnabledMem. It can also forward the same event to
 * GA4Manager2. Unlike GAManager, the event value defaults to 1 and the forwarding switch is named
 * continuous.
 */
using System;
using System.Threading.Tasks;

using GoogleAnalyticsTracker.Simple;
using GoogleAnalyticsTracker.Core.TrackerParameters;

namespace Cleaner.Utils
{
    class GAManager2
    {
        static SimpleTracker eventTracker;
        /// <summary>
        /// Runs once before first use and creates this class's own tracker, distinct from
        /// GAManager's, with empty environment values.
        /// </summary>
        static GAManager2()
        {
            if (eventTracker == null)
            {
                eventTracker = new SimpleTracker("UA-XXXXXXXXX-5", new SimpleTrackerEnvironment(string.Empty, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// Sends a GA event only when GA is enabled; with continuous true, a GA4 event too
        /// </summary>
        /// <param name="strCategory"></param>
        /// <param name="strAction"></param>
        /// <param name="strLabel"></param>
        /// <param name="value"></param>
        /// <param name="continuous"></param>
        public static void SendEvent(string strCategory, string strAction, string strLabel, long value = 1, bool continuous = true)
        {
            // Nothing is sent, not even the GA4 copy, while the in-memory flag is false.
            if (ConfigManager.isGAEnabledMem)
            {
                SendEventA(strCategory, strAction, strLabel, value);
                if (continuous)
                    GA4Manager2.SendEvent(strCategory, strAction, strLabel, value);
            }
        }

        /// <summary>
        /// Has no enabled check of its own; it builds the event on a background task and returns
        /// immediately.
        /// </summary>
        public static void SendEventA(string strCategory, string strAction, string strLabel, long value)
        {
            Task.Factory.StartNew(() => {
                var General = new EventTracking
                {
                    Category = strCategory,
                    Action = strAction,
                    Label = strLabel,
                    Value = value,
                    CustomDimension1 = UtilsManager.GetUUID()
                };
                // Uses the UUID as client id as well as custom dimension 1, matching GAManager.
                General.ClientId = UtilsManager.GetUUID();
                General.ApplicationName = UtilsManager.GetProductName();
                General.ApplicationId = "";
                General.ApplicationVersion = UtilsManager.GetAppVersion();
                General.ApplicationInstallerId = "";

                // Its returned task is not awaited inside the background task.
                eventTracker.TrackAsync(General);
            });
        }
    }
}
