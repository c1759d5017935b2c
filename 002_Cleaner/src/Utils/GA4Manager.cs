// Plain stand-ins for the GA4 analytics service, which is not part of this project. They accept
// the events GAManager and GAManager2 forward and send nothing.
namespace Cleaner.Utils
{
    class GA4Manager
    {
        public static void SendEvent(string strCategory, string strAction, string strLabel, long value)
        {
        }
    }

    class GA4Manager2
    {
        public static void SendEvent(string strCategory, string strAction, string strLabel, long value)
        {
        }
    }
}
