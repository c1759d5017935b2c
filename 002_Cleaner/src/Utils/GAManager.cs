/*
 * Sends Universal Analytics events through one shared SimpleTracker, but only while
 * ConfigManager.isGAEnabledMem is true, and can forward the same event to GA4Manager. Each event
 * is built and handed to the tracker on a background task, so callers do not wait.
 */
using System;
using System.Threading.Tasks;

using GoogleAnalyticsTracker.Simple;
using GoogleAnalyticsTracker.Core.TrackerParameters;

namespace Cleaner.Utils
{
    class GAManager
    {
        static SimpleTracker eventTracker;
        /// <summary>
        /// The static constructor runs once before first use, so the null check always finds no
        /// tracker, and it creates the shared one with empty environment values.
        /// </summary>
        static GAManager()
        {
            if (eventTracker == null)
            {
                eventTracker = new SimpleTracker("UA-XXXXXXXXX-4", new SimpleTrackerEnvironment(string.Empty, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// 发送GA事件，仅在启用GA时发送；bSendGA4为true时同时发送GA4事件
        /// </summary>
        /// <param name="strCategory"></param>
        /// <param name="strAction"></param>
        /// <param name="strLabel"></param>
        /// <param name="value"></param>
        /// <param name="bSendGA4"></param>
        public static void SendEvent(string strCategory, string strAction, string strLabel, long value, bool bSendGA4 = true)
        {
            if (ConfigManager.isGAEnabledMem)
            {
                SendEventA(strCategory, strAction, strLabel, value);
                if(bSendGA4)
                    GA4Manager.SendEvent(strCategory, strAction, strLabel, value);
            }
        }

        /// <summary>
        /// Skips the enabled check, so calling it directly always sends; it returns as soon as the
        /// task is queued.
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
                // The same UUID serves as both the client id and custom dimension 1, which ties
                // events to one user.
                General.ClientId = UtilsManager.GetUUID();
                General.ApplicationName = UtilsManager.GetProductName();
                General.ApplicationId = "";
                General.ApplicationVersion = UtilsManager.GetAppVersion();
                General.ApplicationInstallerId = "";

                // The task TrackAsync returns is not awaited, so the background task ends without
                // waiting for the send.
                eventTracker.TrackAsync(General);
            });
        }
    }
}
