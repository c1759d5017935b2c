namespace RaldaLor.Utils
{
    /// <summary>
    /// Plain stand-in for the GA4 analytics service, which is not part of this build: it sends
    /// nothing and returns at once. GAManager hands every event on to it.
    /// </summary>
    public static class GA4Manager
    {
        public static void SendEvent(string strCategory, string strAction, string strLabel, long value)
        {
        }
    }
}
