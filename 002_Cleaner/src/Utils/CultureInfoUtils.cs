using System;
using System.Globalization;

namespace Cleaner.Utils
{
    /// <summary>
    /// Applies the UI language RaldaLor passes to Cleaner as its one argument, the LCID, through
    /// GlobalUtils.InitCultureUInfo.
    /// </summary>
    public static class CultureInfoUtils
    {
        public static void Initialize()
        {
            // Element 0 is the program itself; the LCID is the first argument after it.
            GlobalUtils.InitCultureUInfo(Environment.GetCommandLineArgs()[1..]);
        }

        /// <summary>
        /// The home region chosen in the Windows region settings, or null when it cannot be read.
        /// </summary>
        public static RegionInfo GetHomeLocation()
        {
            try
            {
                return new RegionInfo(Windows.System.UserProfile.GlobalizationPreferences.HomeGeographicRegion);
            }
            catch
            {
                return null;
            }
        }
    }
}
