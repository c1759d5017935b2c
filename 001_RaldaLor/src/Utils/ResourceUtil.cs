/*
 * Looks up localized strings from the assembly's Resources. Each call first applies the configured
 * language to the current and default thread cultures, so every lookup also changes the culture
 * settings for the whole process.
 */
using System.Globalization;
using System.Resources;
using System.Reflection;

using RaldaLor.Properties;

namespace RaldaLor.Utils
{
    class ResourceUtil
    {
        private static readonly ResourceManager rm = new ResourceManager("RaldaLor.Properties.Resources",
            Assembly.GetExecutingAssembly());

        public static string GetString(string key)
        {
            var lang = ConfigManager.GetApplicationLanugageName();
            if (!string.IsNullOrEmpty(lang))
            {
                var culture = CultureInfo.GetCultureInfo(lang);

                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            
            // Returns null when the key is missing.
            return rm.GetString(key);
        }
    }
}
