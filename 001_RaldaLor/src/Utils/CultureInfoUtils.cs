using System;
using System.Globalization;

namespace RaldaLor.Utils
{
    /// <summary>
    /// The app's UI language. The choice is stored by ConfigManager ("ApplicationLanugageName"); an
    /// empty name follows Windows, a culture name sets the cultures at start.
    /// </summary>
    public static class CultureInfoUtils
    {
        /// <summary>
        /// Runs first at start, before any window or resource string is read.
        /// </summary>
        public static void Initialize()
        {
            ApplyLanguage(GetAPPLanugage());
        }

        /// <summary>
        /// Sets the current and default thread cultures and the resources' culture to the named
        /// culture. An empty or unknown name changes nothing and gives null.
        /// </summary>
        internal static CultureInfo ApplyLanguage(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            CultureInfo culture;
            try
            {
                culture = CultureInfo.GetCultureInfo(name, true);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }

            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            RaldaLor.Properties.Resources.Culture = culture;
            return culture;
        }

        public static string GetAPPLanugage()
        {
            return ConfigManager.GetApplicationLanugageName();
        }

        /// <summary>
        /// Stores the choice; it applies at the next start.
        /// </summary>
        public static void SetAPPLanugage(string name)
        {
            ConfigManager.SetApplicationLanugageName(name);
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
