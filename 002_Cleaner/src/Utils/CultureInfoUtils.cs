using Cleaner.Properties;
using System;
using System.Globalization;

namespace Cleaner.Utils
{
    /// <summary>
    /// Applies the UI language RaldaLor passes to Cleaner, the way GlobalUtils.InitCultureUInfo
    /// describes it: the first startup argument is a numeric LCID, e.g. "1033" for en-US. A missing,
    /// non-numeric or unknown value is only logged, and the culture stays unchanged.
    /// </summary>
    public static class CultureInfoUtils
    {
        public static void Initialize()
        {
            // Element 0 is the program itself; the LCID is the first argument after it.
            string[] args = Environment.GetCommandLineArgs();
            Initialize(args.Length > 1 ? args[1] : null);
        }

        internal static void Initialize(string argument)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(argument))
                    return;

                CultureInfo ci = new CultureInfo(int.Parse(argument));

                CultureInfo.CurrentCulture = ci;
                CultureInfo.CurrentUICulture = ci;

                // Threads created later use the same language.
                CultureInfo.DefaultThreadCurrentCulture = ci;
                CultureInfo.DefaultThreadCurrentUICulture = ci;

                // Generated resource lookups read their own culture, so it is set as well.
                Resources.Culture = ci;
            }
            catch (Exception ex)
            {
                Log.writelog(ex.Message);
            }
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
