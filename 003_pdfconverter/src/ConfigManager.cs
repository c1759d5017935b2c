using Microsoft.Win32;

namespace pdfconverter
{
    /// <summary>
    /// The user id and the rating flag, kept where RaldaLor's ConfigManager keeps them
    /// (HKCU\SOFTWARE\RaldaLor\Settings, values UUID and UserRatingDone), so both programs share
    /// them.
    /// </summary>
    class ConfigManager
    {
        private const string SettingsKey = "SOFTWARE\\RaldaLor\\Settings";

        /// <summary>
        /// Returns an empty string if the key or value is missing.
        /// </summary>
        public static string GetUserUUID()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                object value = rk?.GetValue("UUID");
                return value == null ? "" : value.ToString();
            }
        }

        /// <summary>
        /// Every call creates a fresh GUID, so call it only when GetUserUUID returns empty.
        /// </summary>
        public static void GenerateUserUUID()
        {
            string uuid = System.Guid.NewGuid().ToString();
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(SettingsKey, true))
            {
                rk.SetValue("UUID", uuid, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// The feedback server's address (value RequestServerUrl, the one RaldaLor's RequestHelper
        /// reads); empty when none is set.
        /// </summary>
        public static string GetFeedbackServer()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                return rk?.GetValue("RequestServerUrl") as string ?? "";
            }
        }

        public static void SetUserRatingDone(bool done)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(SettingsKey, true))
            {
                rk.SetValue("UserRatingDone", done ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
