// Stand-in for the GoogleAnalyticsTracker library (not served): the analytics server is not rebuilt,
// so this tracker accepts events and sends nothing. Only the members the three apps call are here.
using System.Threading.Tasks;
using GoogleAnalyticsTracker.Core.TrackerParameters;

namespace GoogleAnalyticsTracker.Simple
{
    /// <summary>
    /// The environment the app reports (platform, OS version); nothing is sent, so it is not kept.
    /// </summary>
    public class SimpleTrackerEnvironment
    {
        public SimpleTrackerEnvironment(string osPlatform, string osVersion, string osVersionString)
        {
        }
    }

    /// <summary>
    /// Takes a tracking id and an environment; TrackAsync sends nothing.
    /// </summary>
    public class SimpleTracker
    {
        public SimpleTracker(string trackingAccount, SimpleTrackerEnvironment environment)
        {
        }

        public Task TrackAsync(EventTracking eventTracking)
        {
            return Task.CompletedTask;
        }
    }
}

namespace GoogleAnalyticsTracker.Core.TrackerParameters
{
    /// <summary>
    /// One event: the fields the apps fill in.
    /// </summary>
    public class EventTracking
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public long? Value { get; set; }
        public string CustomDimension1 { get; set; }
        public string ClientId { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationId { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationInstallerId { get; set; }
    }
}
