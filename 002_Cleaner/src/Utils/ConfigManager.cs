/*
 * Keeps app settings in the app's LocalSettings container; the GA-enabled flag is also mirrored in
 * the registry and in memory. The in-memory isGAEnabledMem is what the analytics senders check
 * before sending. The language name, UUID, paid-expiry timestamp and IAP flag are held only in
 * LocalSettings. For the GA flag, IsGAEnabled gives LocalSettings precedence and reads the
 * registry only once, to seed a missing local value.
 */
using System;

using Windows.Storage;
using Windows.ApplicationModel.Core;
using Microsoft.Win32;

namespace Cleaner.Utils
{
    /// <summary>
    /// Settings live in two stores: the app's LocalSettings and HKCU\SOFTWARE\RaldaLor\Settings in
    /// the registry.
    /// </summary>
    class ConfigManager
    {
        /// <summary>
        /// Captured once when the type initializes; the GA methods fetch
        /// ApplicationData.Current.LocalSettings again, which is the same container.
        /// </summary>
        static ApplicationDataContainer settings = Windows.Storage.ApplicationData.Current.LocalSettings;
        public static string initFileName;

        /// <summary>
        /// Starts false; SetGAEnabled updates it, but IsGAEnabled does not, so reading the stored
        /// flag leaves this copy unchanged.
        /// </summary>
        public static bool isGAEnabledMem { get; set; }

        public static void SetApplicationLanugageName(string name)
        {
            // A null name is stored as empty, so the getter cannot tell a null name from an unset
            // one.
            settings.Values["ApplicationLanugageName"] = name ?? string.Empty;
        }

        public static string GetApplicationLanugageName()
        {
            // Returns empty both when the key is missing and when the stored value is not a
            // string.
            if (settings.Values.TryGetValue("ApplicationLanugageName", out var value) && value is string text) 
                return text;
            else 
                return string.Empty;
        }

        /// <summary>
        /// Returns an empty string until GenerateUserUUID has run.
        /// </summary>
        public static string GetUserUUID()
        {
            string strkey = "UUID";
            if (!settings.Values.ContainsKey(strkey))
                return "";

            return settings.Values[strkey].ToString();
        }

        /// <summary>
        /// Each call replaces any existing UUID with a fresh one.
        /// </summary>
        public static void GenerateUserUUID()
        {
            string strkey = "UUID";
            string strUUID = Guid.NewGuid().ToString();

            settings.Values[strkey] = strUUID;
        }

        /// <summary>
        /// Reports only whether the GAEnabled value exists, so a stored false still returns true.
        /// </summary>
        public static bool IsSetGA()
        {
            string registKey = @"SOFTWARE\RaldaLor\Settings";
            string valueName = "GAEnabled";

            using (var root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (var key = root.OpenSubKey(registKey))
                {
                    if (key == null)
                        return false;

                    var value = key.GetValue(valueName);
                    if (value == null)
                        return false;

                    return true;
                }
            }
        }

        public static void SetGAEnabled(bool bEnabled)
        {
            isGAEnabledMem = bEnabled;

            string subPath = @"SOFTWARE\RaldaLor\Settings";
            var valueName = "GAEnabled";

            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                var key = root.OpenSubKey(subPath, true);
                if (key == null)
                    key = root.CreateSubKey(subPath, true);

                // The bool is written as a DWord (true becomes 1), and later reads go through
                // Convert.ToBoolean, which maps any nonzero value to true.
                key.SetValue(valueName, bEnabled, RegistryValueKind.DWord);

                key.Close();
            }

            // set local as well
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            localSettings.Values["GAEnabled"] = bEnabled;
        }

        public static bool IsGAEnabled()
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            string key = "GAEnabled";
            // The registry is consulted only when LocalSettings has no value; its result is then
            // cached locally, so later registry edits are not seen here.
            if (!localSettings.Values.ContainsKey(key))
            {
                string subPath = @"SOFTWARE\RaldaLor\Settings";
                string valueName = "GAEnabled";

                bool isEnabled = false;
                using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (var rkey = root.OpenSubKey(subPath))
                    {
                        if (rkey == null)
                        {
                            isEnabled = false;
                        }
                        else
                        {
                            var value = rkey.GetValue(valueName);
                            if (value == null)
                            {
                                isEnabled = false;
                            }
                            else
                            {
                                isEnabled = Convert.ToBoolean(value);
                            }
                        }
                    }
                }

                // A missing key or value caches false.
                localSettings.Values[key] = isEnabled;
            }

            return Convert.ToBoolean(localSettings.Values[key]);
        }

        public static long GetPaidExpireTimestamp()
        {
            var name = "PaidExpire";
            // An unset key yields null, and Convert.ToInt64(null) is 0.
            return Convert.ToInt64(settings.Values[name]);
        }

        public static void SetPaidExpireTimestamp(long timestamp)
        {
            var name = "PaidExpire";
            settings.Values[name] = timestamp;
        }

        public static void SetIAPFlag(uint flag)
        {
            var name = "IAPFlag";
            settings.Values[name] = flag;
        }
        public static uint GetIAPFlag()
        {
            var name = "IAPFlag";
            // An unset flag reads as 0, because Convert.ToUInt32(null) returns 0.
            return Convert.ToUInt32(settings.Values[name]);
        }

        /// <summary>
        /// Compares whole seconds since 2000-01-01 UTC against the stored timestamp; it is expired
        /// only when now is strictly later. An unset timestamp reads as 0, so that case always
        /// reports expired.
        /// </summary>
        public static bool IsPaidExpired()
        {
            var localTime = DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            if ((long)localTime.TotalSeconds - ConfigManager.GetPaidExpireTimestamp() > 0)
                return true;
            return false;
        }
    }
}
