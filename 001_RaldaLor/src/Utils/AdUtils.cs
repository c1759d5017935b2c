/*
 * Decides whether the startup promotion may appear, shows it in a modal window, and opens a
 * Windows Store page through the shell, ignoring any failure to launch it.
 */
using RaldaLor.Views;
using System.Net.Http;

namespace RaldaLor.Utils
{
    public class AdUtils
    {
        public static bool NeedToShowAd()
        {
            if (ConfigManager.GetNotShowCymevexAIStartupAdFlag()
                || ConfigManager.GetStartupShowCymevexAIAdOneDayCount() >= 3)
            {
                return false;
            }

            // Checking also records a showing: with a stored count of 2 this writes 3 and returns
            // true, and the next call returns false.
            ConfigManager.SetStartupShowCymevexAIAdOneDayCount(ConfigManager.GetStartupShowCymevexAIAdOneDayCount() + 1);
            return true;
        }

        public static void ShowAdWindows(string source)
        {
            var adWindow2 = new AdWindow2(source, "");
            adWindow2?.ShowDialog();
        }

        public static void ShowStore()
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ms-windows-store://pdp/?productid=9NXKFGFQNCXS&cid=zipbanner10001") { UseShellExecute = true });
            }
            catch
            {

            }
        }
    }
}
