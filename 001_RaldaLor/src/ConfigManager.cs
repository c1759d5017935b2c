/*
 * Keeps per-user app settings as static get and set pairs over two stores: the app's local
 * settings container and the registry subkey SOFTWARE\RaldaLor\Settings under the current user.
 * Registry readers open the subkey read-only and return false, 0 or an empty string when the
 * subkey or the value is missing. Registry writers open it for writing and create it first when it
 * is absent. The origin version and the GAEnabled flag are read from the registry once and then
 * served from local settings. The install date passes from a yyyy-MM-dd string to a day count.
 * Most timed checks compare seconds since a fixed epoch against one-day (86400-second) windows.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using Windows.Storage;
using Newtonsoft.Json.Linq;
using RaldaLor.Models;
using NLog;
using System.Linq;
using Windows.Networking.PushNotifications;
using System.Collections.Generic;

namespace RaldaLor
{
    /// <summary>
    /// Static settings store. Small UI values live in ApplicationData local settings. Values that
    /// must outlive a local settings reset are kept under HKCU\SOFTWARE\RaldaLor\Settings, and some
    /// of those are cached locally after the first read.
    /// </summary>
    class ConfigManager
    {
        /// <summary>
        /// Context-menu actions that count as silent runs. IsSilenceOption checks the launch action
        /// against this list, which holds one entry.
        /// </summary>
        private static List<CMAction> silenceOptions = new List<CMAction>{ CMAction.ExtractHere};
        public static string initFileName;

        /// <summary>
        /// In-memory copy of the flag, assigned by SetGAEnabled. IsGAEnabled does not read it; it
        /// returns the local-settings copy instead.
        /// </summary>
        public static bool isGAEnabledMem { get; set; }


        /// <summary>
        /// Returns true only when the app was launched with context-menu parameters whose Action is
        /// in silenceOptions. A launch without parameters returns false before the list is checked.
        /// </summary>
        public static bool IsSilenceOption()
        {
            if (App.ExplorerContextMenuParameters == null) return false;
            if (App.ExplorerContextMenuParameters != null && silenceOptions.Contains(App.ExplorerContextMenuParameters.Action))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Captured once, when the class is first used. The
        /// ApplicationData.Current.LocalSettings.Values accesses further down reach the same local
        /// settings store, so keys written through either form share one namespace and must not
        /// collide.
        /// </summary>
        static Windows.Storage.ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;

        #region Language
        /// <summary>
        /// Null is stored as an empty string, so a value written here never reads back as null
        /// through the getter.
        /// </summary>
        public static void SetApplicationLanugageName(string name)
        {
            settings.Values["ApplicationLanugageName"] = name ?? string.Empty;
        }

        /// <summary>
        /// Returns an empty string when the key is missing or holds a value that is not a string.
        /// The as-cast below gives null for any other type, which falls through to the empty
        /// result.
        /// </summary>
        public static string GetApplicationLanugageName()
        {
            object name;
            if (settings.Values.TryGetValue("ApplicationLanugageName", out name))
            {
                string appLName = name as string;
                if (appLName != null)
                {
                    return appLName;
                }
            }
            return string.Empty;
        }
        #endregion

        #region Window
        /// <summary>
        /// The key is WindowState, or WindowState.&lt;source&gt; when a source is given, so each
        /// window kind keeps its own entry. For example, source "Viewer" reads WindowState.Viewer.
        /// A missing key yields 1.
        /// </summary>
        public static int GetWindowState(string source = null)
        {
            string name = "WindowState";
            if (!string.IsNullOrEmpty(source))
            {
                name = name + "." + source;
            }

            if (settings != null && !settings.Values.ContainsKey(name))
            {
                return 1;
            }
            // Convert.ToInt32 accepts the boxed int that SetWindowState writes, as well as a
            // numeric string.
            return Convert.ToInt32(settings.Values[name]);
        }

        /// <summary>
        /// Builds the key exactly as GetWindowState does. A state saved with a source is found only
        /// when it is read back with the same source; without one it goes to the plain WindowState
        /// key.
        /// </summary>
        public static void SetWindowState(int value, string source = null)
        {
            string name = "WindowState";
            if (!string.IsNullOrEmpty(source))
            {
                name = name + "." + source;
            }

            settings.Values[name] = value;
        }

        /// <summary>
        /// Counts successful silent runs up to a cap of 5. The first call stores "1" and later
        /// calls add one, so 3 becomes 4. Once the stored count reaches 5, further calls leave it
        /// unchanged.
        /// </summary>
        static public void AddSilenceOptionSuccCount()
        {
            string name = "SilenceOptionSuccCount";
            if (settings != null)
            {
                if (!settings.Values.ContainsKey(name))
                {
                    // The first value is written as the string "1" while increments store an int.
                    // The int.TryParse on ToString below accepts both forms.
                    settings.Values[name] = "1";
                    return;
                }

                int count;
                // Parsing the ToString form covers both the string and the int representation. An
                // unparseable value is reset to "1" instead of being incremented.
                if (int.TryParse(settings.Values[name].ToString(), out count))
                {
                    // At 5 or above nothing is written, so this method never pushes the count past
                    // 5.
                    if (count < 5)
                    {
                        count++;
                        settings.Values[name] = count;
                        return;
                    }
                }
                else
                {
                    settings.Values[name] = "1";
                }
            }
        }

        /// <summary>
        /// Returns 0 when the key is missing. It also returns 0 when the value cannot be parsed,
        /// because int.TryParse sets count to 0 on failure.
        /// </summary>
        static public int GetSilenceOptionSuccCount()
        {
            string name = "SilenceOptionSuccCount";            
            int count = 0;            
            if (settings != null && !settings.Values.ContainsKey(name))
            {
                return count;
            }
            int.TryParse(settings.Values[name].ToString(), out count);
            return count;
        }

        /// <summary>
        /// Uses the same WindowSize or WindowSize.&lt;source&gt; key scheme as GetWindowState, and
        /// returns an empty string when nothing was saved. The string's format is whatever the
        /// caller passed to SetWindowSize.
        /// </summary>
        public static string GetWindowSize(string source = null)
        {
            string name = "WindowSize";
            if (!string.IsNullOrEmpty(source))
            {
                name = name + "." + source;
            }

            if (settings != null && !settings.Values.ContainsKey(name))
            {
                return "";
            }
            return settings.Values[name].ToString();
        }

        /// <summary>
        /// Must build the key the same way as GetWindowSize, so a size saved for one source is not
        /// read back by another.
        /// </summary>
        public static void SetWindowSize(string value, string source = null)
        {
            string name = "WindowSize";
            if (!string.IsNullOrEmpty(source))
            {
                name = name + "." + source;
            }

            settings.Values[name] = value;
        }

        /// <summary>
        /// The key string itself is used as the settings key, so callers must pick names that do
        /// not collide with other keys in this class.
        /// </summary>
        public static string GetLayOutStatus(string key)
        {
            // A missing key reads as an empty string. A stored value goes through ToString, so a
            // value that is not a string comes back in its string form.
            if (settings.Values.ContainsKey(key))
            {
                return settings.Values[key].ToString();
            }
            else return string.Empty;
        }

        /// <summary>
        /// Takes the value first and the key second, the reverse of the getter's single key
        /// argument. Swapping them would store the key text under the value's name.
        /// </summary>
        public static void SetLayOutStatus(string value, string key)
        {
            settings.Values[key] = value;
        }

        #endregion

        #region OriginVersion

        /// <summary>
        /// Records the first app version seen for this user. When no local entry exists, it reads
        /// the registry value, writes the running version there if the value is absent, and caches
        /// the result locally. Later calls return the local copy. For a user who started on 1.2 and
        /// now runs 1.5, the result stays 1.2.
        /// </summary>
        public static string GetOriginVersion()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string originVersionTag = "OriginVersion";

            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(originVersionTag))
            {
                string version = UtilManager.GetAppVersion();

                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    // Opened for writing because the value may need to be created. A missing
                    // subkey is created on the next line.
                    RegistryKey Baserk = rk.OpenSubKey(subkey, true);
                    if (Baserk == null)
                    {
                        Baserk = rk.CreateSubKey(subkey, true);
                    }
                    // The value is written only when absent, so the registry keeps the earliest
                    // version even after local settings are reset.
                    if (Baserk.GetValue(originVersionTag) == null)
                    {
                        Baserk.SetValue(originVersionTag, version, RegistryValueKind.String);
                        Baserk.Close();
                    }
                    else
                    {
                        // An existing registry value wins over the running version. This is how an
                        // older origin survives into a newer build.
                        version = Baserk.GetValue(originVersionTag).ToString();
                    }

                    // Caching the value locally means later calls, including those from
                    // GetFirstInstallDate and needToShowMSAds, no longer touch the registry.
                    ApplicationData.Current.LocalSettings.Values[originVersionTag] = version;
                }
            }

            return ApplicationData.Current.LocalSettings.Values[originVersionTag].ToString();
        }
        #endregion

        #region install date

        /// <summary>
        /// Stores today's date as yyyy-MM-dd when the origin version equals the running version.
        /// When the origin is an older version, it stores an empty string. Either value is fixed on
        /// the first call and returned unchanged afterwards.
        /// </summary>
        public static string GetFirstInstallDate()
        {
            string installDateTag = "InstallDate";

            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(installDateTag))
            {
                // Calling GetOriginVersion here can create the OriginVersion registry value and
                // its local cache as a side effect.
                if (GetOriginVersion().Equals(UtilManager.GetAppVersion()))
                {
                    string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                    ApplicationData.Current.LocalSettings.Values[installDateTag] = currentDate;
                }
                else
                {
                    ApplicationData.Current.LocalSettings.Values[installDateTag] = "";
                }
            }

            return ApplicationData.Current.LocalSettings.Values[installDateTag].ToString();
        }

        /// <summary>
        /// Copies the yyyy-MM-dd InstallDate into the day-count InstallDate2 through
        /// SetInstallDate, but only for users whose origin version sorts below the threshold
        /// string. Users without InstallDate, and origins at or above the threshold, are skipped.
        /// </summary>
        public static void SyncInstallDate()
        {
            string installDateTag = "InstallDate";
            // Any exception, such as a registry failure inside GetOriginVersion, is swallowed, so
            // GetInstallDate can call this without guarding it.
            try
            {

                if (!settings.Values.ContainsKey(installDateTag))
                {
                    return;
                }
                string originalVersion = GetOriginVersion();
                // This is an ordinal string comparison, not a numeric one. For example, "1.4.4"
                // sorts after the threshold because '4' is greater than '3' at the fifth
                // character, so it is skipped. An empty origin skips this test and goes on to the
                // copy.
                if (!string.IsNullOrEmpty(originalVersion) && String.Compare(originalVersion, "1.4.32", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return;
                }

                SetInstallDate(ApplicationData.Current.LocalSettings.Values[installDateTag].ToString());

            }
            catch { }

            return;
        }



        /// <summary>
        /// Converts a yyyy-MM-dd string into days since the fixed epoch and stores the result under
        /// InstallDate2. A date three days after the epoch stores 3.0. Empty input and parse
        /// failures leave InstallDate2 untouched.
        /// </summary>
        public static void SetInstallDate(string instDateString)
        {
            string InstDateTag = "InstallDate2";
            try
            {
                if (string.IsNullOrEmpty(instDateString))
                {
                    return;
                }

                System.Globalization.DateTimeFormatInfo dtFormat = new System.Globalization.DateTimeFormatInfo();
                // The pattern matches the format GetFirstInstallDate writes, so Convert.ToDateTime
                // reads that string as year, month, day.
                dtFormat.ShortDatePattern = "yyyy-MM-dd";
                DateTime inst_date = Convert.ToDateTime(instDateString, dtFormat);

                // A pure date parses to midnight, so the difference is a whole number of days.
                Double timestamp = (inst_date - new DateTime(2000, 1, 1, 0, 0, 0)).TotalDays;

                settings.Values[InstDateTag] = timestamp;

            }
            catch { }
        }

        /// <summary>
        /// Finds InstallDate2 in three steps: the stored value if present, then a conversion from
        /// InstallDate through SyncInstallDate, then the current moment. Once written, the value is
        /// never changed by this class.
        /// </summary>
        public static double GetInstallDate()
        {

            string InstDateTag = "InstallDate2";
            if (!settings.Values.ContainsKey(InstDateTag))
            {
                SyncInstallDate();
            }

            // Reached when SyncInstallDate wrote nothing. The fallback keeps the time of day, so a
            // call at noon stores a day count ending in .5.
            if (!settings.Values.ContainsKey(InstDateTag))
            {
                settings.Values[InstDateTag] = (DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalDays;
            }

            return Convert.ToDouble(settings.Values[InstDateTag]);

        }
        #endregion

        #region LastVersion
        /// <summary>
        /// Returns "" if there is no registry entry.
        /// </summary>
        public static string GetLastVersion()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "LastVersion";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                // A missing subkey and a missing value both lead to the empty result described
                // above.
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return "";
                    }

                    object value = Subrk.GetValue(regtag);
                    if (value == null)
                    {
                        return "";
                    }

                    return value.ToString();
                }
            }
        }

        /// <summary>
        /// Returns true on the first launch (no LastVersion) and on any launch whose version string
        /// differs from the stored one. It rewrites LastVersion in both cases, so a second call in
        /// the same run returns false. The first result is the only one that reports the upgrade.
        /// </summary>
        public static bool IsFirstLaunchAfterUpgrade()
        {
            // check registry to see if this is the first time install or upgrade.
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "LastVersion";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }
                if (Subrk.GetValue(regtag) == null)
                {
                    Subrk.SetValue(regtag, UtilManager.GetAppVersion(), RegistryValueKind.String);
                    Subrk.Close();

                    return true;
                }

                // Only a non-zero CompareTo result is tested, so any difference counts, including
                // a move to a lower version.
                if (Subrk.GetValue(regtag).ToString().CompareTo(UtilManager.GetAppVersion()) != 0)
                {
                    // install upgrade case.
                    Subrk.SetValue(regtag, UtilManager.GetAppVersion(), RegistryValueKind.String);
                    Subrk.Close();

                    return true;
                }

                return false;
            }
        }
        #endregion LastVersion

        #region rating

        /// <summary>
        /// Reads only the registry copy. The local-settings copy that GenerateUserUUID also writes
        /// is not consulted here. Returns an empty string when no id exists.
        /// </summary>
        public static string GetUserUUID()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "UUID";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return "";
                    }

                    object value = Subrk.GetValue(regtag);
                    if (value == null)
                    {
                        return "";
                    }

                    return value.ToString();
                }
            }
        }

        /// <summary>
        /// Creates a new GUID every time and overwrites both the local and the registry copy. To
        /// keep a user's id stable, call it only when GetUserUUID returns an empty string.
        /// </summary>
        public static void GenerateUserUUID()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "UUID";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                string uuid = System.Guid.NewGuid().ToString();

                ApplicationData.Current.LocalSettings.Values[regtag] = uuid;

                Subrk.SetValue(regtag, uuid, RegistryValueKind.String);
                Subrk.Close();
            }
        }

        /// <summary>
        /// The flag is stored as a DWORD. Convert.ToBoolean on the int that is read back gives true
        /// for any non-zero value and false for 0.
        /// </summary>
        public static bool IsUserRatingDone()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "UserRatingDone";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return false;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return false;
                    }

                    return Convert.ToBoolean(value); ;
                }
            }
        }

        /// <summary>
        /// Writes true as a DWORD, stored as 1. No method in this class clears it, and resetRating
        /// leaves it in place.
        /// </summary>
        public static void UserRatingDone()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "UserRatingDone";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, true, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Reads the flag that FinishRating sets to true and resetRating sets back to false. A
        /// missing value reads as false.
        /// </summary>
        public static bool IsRatingFinished()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "RatingFinished";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return false;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return false;
                    }

                    return Convert.ToBoolean(value); ;
                }
            }
        }

        /// <summary>
        /// Marks the rating flow finished, which makes needToShowRatingPage return false until
        /// resetRating clears the flag.
        /// </summary>
        public static void FinishRating()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "RatingFinished";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, true, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Reads the master switch for the rating prompt. Without a stored value it is false, so
        /// needToShowRatingPage stays false on a fresh profile until SetRatingEnabled(true) is
        /// called.
        /// </summary>
        public static bool IsRatingEnabled()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "RatingEnabled";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return false;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return false;
                    }

                    return Convert.ToBoolean(value); ;
                }
            }
        }

        /// <summary>
        /// Reports only whether GAEnabled exists in the registry, not its value. A stored false
        /// therefore still returns true here.
        /// </summary>
        public static bool IsSetGA()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "GAEnabled";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return false;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Writes the flag to memory, the registry and local settings. The local write matters
        /// because IsGAEnabled returns the cached local value whenever one exists, so skipping it
        /// would leave the old answer in place.
        /// </summary>
        public static void SetGAEnabled(bool bEnabled)
        {
            isGAEnabledMem = bEnabled;

            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "GAEnabled";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, bEnabled, RegistryValueKind.DWord);
                Subrk.Close();
            }

            ApplicationData.Current.LocalSettings.Values[regtag] = bEnabled;
        }

        /// <summary>
        /// On the first call without a local entry, reads the registry value (false if it is
        /// missing) and caches it locally. After that only local settings are read, so a registry
        /// change made outside SetGAEnabled is not seen.
        /// </summary>
        public static bool IsGAEnabled()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "GAEnabled";

            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                bool bValue = false;
                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                    {
                        if (Subrk == null)
                        {
                            bValue = false;
                        }
                        else
                        {
                            object value = Subrk.GetValue(regtag); ;
                            if (value == null)
                            {
                                bValue = false;
                            }
                            else
                            {
                                bValue = Convert.ToBoolean(value);
                            }
                        }
                    }
                }

                ApplicationData.Current.LocalSettings.Values[regtag] = bValue;
            }

            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }

        /// <summary>
        /// Stores the switch as a DWORD of 1 or 0. IsRatingEnabled reads it back through
        /// Convert.ToBoolean.
        /// </summary>
        public static void SetRatingEnabled(bool bEnabled)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "RatingEnabled";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, bEnabled, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Reads the current score, adds one and writes it back, returning the new value. A missing
        /// value counts as 0, so the first call stores and returns 1, and a stored 2 becomes 3.
        /// </summary>
        public static uint addRatingScore()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "RatingScore";
            uint regvalue = getRatingScore();

            regvalue++;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, regvalue, RegistryValueKind.DWord);
                Subrk.Close();
            }

            return regvalue;
        }


        /// <summary>
        /// Returns 0 when the subkey or the value is missing. Otherwise it converts the stored
        /// DWORD to uint.
        /// </summary>
        public static uint getRatingScore()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "RatingScore";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return 0;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return 0;
                    }

                    return Convert.ToUInt32(value);
                }
            }
        }

        /// <summary>
        /// True only when rating is enabled and neither RatingFinished nor UserRatingDone is set.
        /// All three reads go to the registry on every call.
        /// </summary>
        public static bool needToShowRatingPage()
        {
            if (IsRatingEnabled() && !IsRatingFinished() && !IsUserRatingDone())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When needToShowRatingPage holds, marks RatingFinished and returns true, so an immediate
        /// second call returns false. When it does not hold, returns false without writing
        /// anything.
        /// </summary>
        public static bool checkRating()
        {
            if (needToShowRatingPage())
            {
                if (getRatingScore() >= 0)
                {
                    FinishRating();
                    return true;
                }
                else
                {
                    addRatingScore();
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when MSAdsShowed is unset and the origin version equals the running version.
        /// Once a user has upgraded, the origin differs from the running version, so this returns
        /// false from then on.
        /// </summary>
        public static bool needToShowMSAds()
        {
            if (GetMSAdsShowed())
            {
                return false;
            }

            if (!GetOriginVersion().Equals(UtilManager.GetAppVersion()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets RatingScore to 0 and RatingFinished to false. UserRatingDone and RatingEnabled are
        /// left as they are, so the prompt can come back only for users who never completed a
        /// rating and still have rating enabled.
        /// </summary>
        public static void resetRating()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "RatingScore";
            uint regvalue = getRatingScore();

            regvalue = 0;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, regvalue, RegistryValueKind.DWord);
                Subrk.Close();
            }

            subkey = "SOFTWARE\\RaldaLor\\Settings";
            regtag = "RatingFinished";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, false, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        #endregion rating


        #region WNS Channel Uri

        /// <summary>
        /// Returns an empty string when no channel URI has been saved. Otherwise it returns the
        /// stored value's ToString form.
        /// </summary>
        public static string GetWNSChannelUri()
        {
            string regtag = "WNSUri";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return "";
            }
            return ApplicationData.Current.LocalSettings.Values[regtag].ToString();
        }

        public static void SetWNSChannelUri(string uri)
        {
            string regtag = "WNSUri";
            ApplicationData.Current.LocalSettings.Values[regtag] = uri;

        }
        #endregion

        #region Ad

        /// <summary>
        /// Each ad subtype gets its own registry value, named by appending the subtype to the tag.
        /// For example, subtype "Startup" reads AdIDStartup. A missing subkey or value gives 0.
        /// </summary>
        public static uint getAdID(string subtype)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdID" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return 0;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return 0;
                    }

                    return Convert.ToUInt32(value); ;
                }
            }
        }


        /// <summary>
        /// Uses the same name scheme as getAdID, so the subtype string must match exactly between
        /// the writer and the reader. The id is stored as a DWORD.
        /// </summary>
        public static void setAdID(string subtype, uint id)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdID" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, id, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Per-subtype priority, stored as AdPrio plus the subtype. It defaults to 0 and is reset
        /// to 0 by upgradeAdsConfigAndResetCache.
        /// </summary>
        public static uint getAdPrio(string subtype)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdPrio" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return 0;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return 0;
                    }

                    return Convert.ToUInt32(value); ;
                }
            }
        }

        /// <summary>
        /// Stores the priority as a DWORD under AdPrio plus the subtype, creating the subkey if
        /// needed.
        /// </summary>
        public static void setAdPrio(string subtype, uint priority)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdPrio" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, priority, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Per-subtype counter under AdRBCount plus the subtype. It reads 0 when absent and is
        /// zeroed whenever a new ad id is applied.
        /// </summary>
        public static uint getRBCount(string subtype)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdRBCount" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return 0;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return 0;
                    }

                    return Convert.ToUInt32(value); ;
                }
            }
        }

        /// <summary>
        /// Writes the counter as a DWORD under AdRBCount plus the subtype.
        /// </summary>
        public static void setRBCount(string subtype, uint count)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdRBCount" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, count, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Per-subtype show tally under AdShowCount plus the subtype. It reads 0 when absent.
        /// </summary>
        public static uint getAdShowCount(string subtype)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdShowCount" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return 0;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return 0;
                    }

                    return Convert.ToUInt32(value); ;
                }
            }
        }

        /// <summary>
        /// Writes the show tally as a DWORD. There is no increment helper, so callers read, add and
        /// write back themselves.
        /// </summary>
        public static void setAdShowCount(string subtype, uint count)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "AdShowCount" + subtype;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, count, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Applies a new ad id for one subtype and zeroes its priority, show count and AdRBCount.
        /// The tallies then restart for the new id, while other subtypes are untouched.
        /// </summary>
        public static void upgradeAdsConfigAndResetCache(string subtype, uint id)
        {
            setAdID(subtype, id);
            setAdPrio(subtype, 0);
            setAdShowCount(subtype, 0);
            setRBCount(subtype, 0);
        }

        #endregion

        #region Banner Ad

        /// <summary>
        /// The banner uses single values without a subtype suffix. The id reads 0 when the subkey
        /// or value is missing.
        /// </summary>
        public static uint getBannerAdID()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "BannerAdID";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return 0;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return 0;
                    }

                    return Convert.ToUInt32(value); ;
                }
            }
        }


        /// <summary>
        /// Stores the banner id as a DWORD, creating the subkey if needed.
        /// </summary>
        public static void setBannerAdID(uint id)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "BannerAdID";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, id, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        /// <summary>
        /// Banner show tally, 0 when absent. It is not cleared by upgradeAdsConfigAndResetCache,
        /// which only touches subtyped values.
        /// </summary>
        public static uint getBannerAdShowCount()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "BannerAdShowCount";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return 0;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return 0;
                    }

                    return Convert.ToUInt32(value); ;
                }
            }
        }

        /// <summary>
        /// Overwrites the banner show tally with the given count.
        /// </summary>
        public static void setBannerAdShowCount(uint count)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "BannerAdShowCount";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, count, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }


        #endregion

        #region Mail

        /// <summary>
        /// Registry flag, false when absent. Any non-zero stored DWORD reads as true.
        /// </summary>
        public static bool GetMailShowed()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "MailShowed";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return false;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return false;
                    }

                    return Convert.ToBoolean(value); ;
                }
            }
        }

        /// <summary>
        /// Stores true or false as a DWORD of 1 or 0.
        /// </summary>
        public static void SetMailShowed(bool bShowed)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "MailShowed";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, bShowed, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }
        #endregion

        #region MSAds

        /// <summary>
        /// needToShowMSAds checks this flag first, so once it is true no other condition is
        /// evaluated.
        /// </summary>
        public static bool GetMSAdsShowed()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "MSAdsShowed";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return false;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return false;
                    }

                    return Convert.ToBoolean(value); ;
                }
            }
        }

        /// <summary>
        /// Setting true here makes needToShowMSAds return false from then on. Setting false allows
        /// it again, subject to the version check.
        /// </summary>
        public static void SetMSAdsShowed(bool bShowed)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "MSAdsShowed";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, bShowed, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }
        #endregion

        #region UsedFirst

        /// <summary>
        /// Registry flag that reads false until SetUsedFirst has run.
        /// </summary>
        public static bool IsSetUsedFirst()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "UsedFirst";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey(subkey))
                {
                    if (Subrk == null)
                    {
                        return false;
                    }

                    object value = Subrk.GetValue(regtag); ;
                    if (value == null)
                    {
                        return false;
                    }

                    return Convert.ToBoolean(value); ;
                }
            }
        }

        /// <summary>
        /// Only ever writes true. No method in this class sets it back to false.
        /// </summary>
        public static void SetUsedFirst()
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "UsedFirst";
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                if (Subrk == null)
                {
                    Subrk = rk.CreateSubKey(subkey, true);
                }

                Subrk.SetValue(regtag, true, RegistryValueKind.DWord);
                Subrk.Close();
            }
        }

        #endregion

        #region Config ADS
        
        /// <summary>
        /// A value of 0 means no failure has been recorded. ShouldSyncDownloadConfig treats 0 as
        /// permission to sync.
        /// </summary>
        public static long GetConfigSyncRequestFailedTimestamp()
        {
            string key = "ConfigSyncRequestFailedTimestamp";
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }
        
        /// <summary>
        /// The stamp must be seconds since the same epoch, in local time, that
        /// ShouldSyncDownloadConfig subtracts from, or the one-day window is measured wrongly.
        /// </summary>
        public static void SetConfigSyncRequestFailedTimestamp(long timestamp)
        {
            string key = "ConfigSyncRequestFailedTimestamp";
            settings.Values[key] = timestamp;
        }

        public static void SetIsOpenPdfReaderFlag(bool flag)
        {
            string key = "PdfOpened";
            settings.Values[key] = flag;
        }

        /// <summary>
        /// Defaults to false when the flag was never written.
        /// </summary>
        public static bool GetIsOpenPdfReaderFlag()
        {
            string key = "PdfOpened";
            if (!settings.Values.ContainsKey(key))
            {
                return false;
            }

            return Convert.ToBoolean(settings.Values[key]);
        }

        /// <summary>
        /// The source string is used as the whole key, so it must not match any other key in this
        /// class. For example, passing "PdfOpened" would read that flag, converted to 0 or 1.
        /// </summary>
        public static long GetIAPTrialCount(string source)
        {
            string key = source;
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }

        public static void SetIAPTrialCount(string source, long value)
        {
            string key = source;
            settings.Values[key] = value;
        }
        

        /// <summary>
        /// With a failure stamped at T seconds, syncing is blocked until the current time exceeds T
        /// + 86400. At exactly 86400 seconds later it still returns false, because the test is
        /// strictly greater than.
        /// </summary>
        public static bool ShouldSyncDownloadConfig()
        {
            // sync the config only if the previous request
            // didn't fail in the last 24 hours
            if (ConfigManager.GetConfigSyncRequestFailedTimestamp() == 0)
            {
                return true;
            }

            // DateTime.Now is local time, so the difference measures the same basis only if the
            // stamp was also taken from local time since the epoch.
            if ((DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalSeconds - ConfigManager.GetConfigSyncRequestFailedTimestamp() > 86400)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A stored ConfigUrl that differs from GetLatestConfigUrl forces a fetch regardless of
        /// time; on a first run it is empty and always differs. Otherwise a fetch is needed once at
        /// least 86400 seconds have passed since LastConfigTimeStamp.
        /// </summary>
        public static bool NeedToGetConfig()
        {
            bool bNeed = true;
            string current = GetConfigUrl();
            string latest = GetLatestConfigUrl();
            if (!current.Equals(latest))
            {
                return bNeed;
            }

            // A missing LastConfigTimeStamp reads as 0, which makes the elapsed time far larger
            // than a day, so a fetch is needed.
            if ((DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalSeconds - GetLastConfigTimestamp() < 86400)
            {
                bNeed = false;
            }

            return bNeed;
        }

        /// <summary>
        /// Seconds since the epoch at the last config fetch, or 0 when none has been recorded.
        /// </summary>
        public static long GetLastConfigTimestamp()
        {
            string key = "LastConfigTimeStamp";
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }

        public static void SetLastConfigTimestamp(long timestamp)
        {
            string key = "LastConfigTimeStamp";
            settings.Values[key] = timestamp;
        }

        /// <summary>
        /// Per-subtype daily gate. It returns true when no show has been stamped, since 0 makes the
        /// elapsed time huge, or when at least 86400 seconds have passed since the last show.
        /// </summary>
        public static bool NeedToShowAds(string subtype)
        {
            bool bNeed = true;
            if ((DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalSeconds - GetLastShowAdsTimestamp(subtype) < 86400)
            {
                bNeed = false;
            }

            return bNeed;
        }


        /// <summary>
        /// The subtype is appended to the key without a separator, so each subtype keeps its own
        /// show time.
        /// </summary>
        public static long GetLastShowAdsTimestamp(string subtype)
        {
            string key = "LastShowAdsTimeStamp" + subtype;
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }

        /// <summary>
        /// Callers stamp seconds since the epoch in local time, matching the subtraction in
        /// NeedToShowAds.
        /// </summary>
        public static void SetLastShowAdsTimestamp(string subtype, long timestamp)
        {
            string key = "LastShowAdsTimeStamp" + subtype;
            settings.Values[key] = timestamp;
        }

        /// <summary>
        /// Constant address of the current ad config. NeedToGetConfig compares it with the stored
        /// ConfigUrl, so changing this string makes the next check fetch regardless of the daily
        /// window.
        /// </summary>
        public static string GetLatestConfigUrl()
        {
            return "https://appres.vendor.example/AdConfig.6.json";
        }

        /// <summary>
        /// Base address of the feedback and push-token server, from HKCU\SOFTWARE\RaldaLor\Settings
        /// "RequestServerUrl"; empty when unset, and then nothing is posted.
        /// </summary>
        public static string GetRequestServerUrl()
        {
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey Subrk = rk.OpenSubKey("SOFTWARE\\RaldaLor\\Settings"))
                {
                    // The null-conditional covers a missing subkey. The as-cast turns a value that
                    // is not a string, such as a DWORD, into an empty string as well.
                    return Subrk?.GetValue("RequestServerUrl") as string ?? "";
                }
            }
        }

        /// <summary>
        /// Returns an empty string until SetConfigUrl has stored an address. That empty value is
        /// what makes NeedToGetConfig fetch on a first run.
        /// </summary>
        public static string GetConfigUrl()
        {
            string regtag = "ConfigUrl";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return "";
            }
            return ApplicationData.Current.LocalSettings.Values[regtag].ToString();
        }

        /// <summary>
        /// Storing GetLatestConfigUrl here ends the URL-change branch of NeedToGetConfig, leaving
        /// only the daily window to decide.
        /// </summary>
        public static void SetConfigUrl(string uri)
        {
            string regtag = "ConfigUrl";
            ApplicationData.Current.LocalSettings.Values[regtag] = uri;

        }

        #endregion

        #region Password saving options

        /// <summary>
        /// Local flag, false when never set.
        /// </summary>
        public static bool IsZipSavePassword()
        {
            string regtag = "ZipSavePassword";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return false;
            }
            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }

        public static void SetZipSavePassword(bool bSaved)
        {
            string regtag = "ZipSavePassword";
            ApplicationData.Current.LocalSettings.Values[regtag] = bSaved;
        }

        /// <summary>
        /// Kept separately from the zip flag, so the two directions can differ. It reads false when
        /// unset.
        /// </summary>
        public static bool IsUnzipSavePassword()
        {
            string regtag = "UnzipSavePassword";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return false;
            }
            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }

        public static void SetUnzipSavePassword(bool bSaved)
        {
            string regtag = "UnzipSavePassword";
            ApplicationData.Current.LocalSettings.Values[regtag] = bSaved;
        }
        #endregion

        #region AllProductPurchased

        /// <summary>
        /// Seconds since the epoch in UTC, matching the subtraction in IsPaidExpired. This getter
        /// has no missing-key branch, unlike the other getters here.
        /// </summary>
        public static long GetPaidExpireTimestamp()
        {            
            string key = "PaidExpire";
            return Convert.ToInt64(settings.Values[key]);
        }

        public static void SetPaidExpireTimestamp(long timestamp)
        {
            string key = "PaidExpire";
            settings.Values[key] = timestamp;
        }

        public static void SetIAPFlag(uint flag)
        {
            string key = "IAPFlag";
            settings.Values[key] = flag;
        }

        /// <summary>
        /// Returns the flag stored by SetIAPFlag, converted back from the stored value to uint.
        /// </summary>
        public static uint GetIAPFlag()
        {
            string key = "IAPFlag";
            return Convert.ToUInt32(settings.Values[key]);
        }

        /// <summary>
        /// Uses UTC, unlike the daily checks above, which use local time. An expiry set an hour
        /// ahead reads as not expired for that hour, and an expiry of 0 reads as expired.
        /// </summary>
        public static bool IsPaidExpired()
        {
            if ((long)(DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds - ConfigManager.GetPaidExpireTimestamp()> 0)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region MalwareScan
        /// <summary>
        /// Returns 0 until SetMalwareScanCount has stored a value.
        /// </summary>
        public static long GetMalwareScanCount()
        {
            string key = "MalwareScanCount";
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }

        public static void SetMalwareScanCount(long value)
        {
            string key = "MalwareScanCount";
            settings.Values[key] = value;
        }

        #endregion

        #region OpenInExplore
        /// <summary>
        /// Defaults to true and writes that default on the first read, so the key exists
        /// afterwards. bool.Parse accepts the "True" or "False" text that a boxed bool's ToString
        /// produces.
        /// </summary>
        public static bool GetOpenInExplore() 
        {
            string Key = "IsOpenInExplore";
            if (!settings.Values.ContainsKey(Key))
            {
                settings.Values[Key] = true;
                return true;
            }
            return bool.Parse(settings.Values[Key].ToString());
        }

        public static void SetOpenInExplore(bool openinExplore)
        {
            string Key = "IsOpenInExplore";
            if (settings != null)
            {
                settings.Values[Key] = openinExplore;
            }
        }
        #endregion

        #region CloseExeArchiverViewerOption

        /// <summary>
        /// Returns 2 when no choice has been stored. The int.Parse on ToString accepts both the
        /// boxed int and a numeric string.
        /// </summary>
        public static int GetOpenExeInArchiveWay()
        {
            string Key = "OpenExeInArchiveWay";
            if (!settings.Values.ContainsKey(Key))
            {
                return 2;
            }
            return int.Parse(settings.Values[Key].ToString());
        }

        /// <summary>
        /// On the first call without a local entry, also seeds the registry value if it is absent.
        /// The registry copy is never updated on later calls, so it keeps the first choice, while
        /// local settings always receive the latest value. GetOpenExeInArchiveWay reads only the
        /// local copy.
        /// </summary>
        public static void SetOpenExeInArchiveWay(int value)
        {
            string subkey = "SOFTWARE\\RaldaLor\\Settings";
            string regtag = "OpenExeInArchiveWay";
            if (!settings.Values.ContainsKey(regtag))
            {
                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    RegistryKey Subrk = rk.OpenSubKey(subkey, true);
                    if (Subrk == null)
                    {
                        Subrk = rk.CreateSubKey(subkey, true);
                    }
                    if (Subrk.GetValue(regtag) == null)
                    {
                        Subrk.SetValue(regtag, value, RegistryValueKind.String);
                        Subrk.Close();
                    }                    

                    ApplicationData.Current.LocalSettings.Values[regtag] = value;
                }
            }

            settings.Values[regtag] = value;
        }





        #endregion

        #region IAPShowedAtStartup

        /// <summary>
        /// Local flag, false until SetIAPShowedAtStartup stores true.
        /// </summary>
        public static bool IsIAPShowedAtStartup()
        {
            string regtag = "IAPShowedAtStartup";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return false;
            }
            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }

        public static void SetIAPShowedAtStartup(bool bShowed)
        {
            string regtag = "IAPShowedAtStartup";
            ApplicationData.Current.LocalSettings.Values[regtag] = bShowed;
        }

        #endregion

        #region ExtShowPromote

        /// <summary>
        /// The key is the tag followed directly by ext and app. For example, ".zip" and "Viewer"
        /// give ExtShowPromote.zipViewer. Each combination of values must produce a distinct
        /// string. The flag is false when unset.
        /// </summary>
        public static bool IsExtShowPromote(string ext, string app)
        {
            string regtag = "ExtShowPromote" + ext + app;
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return false;
            }
            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }

        /// <summary>
        /// Must be called with the same ext and app strings as the reader, since they form the key
        /// verbatim.
        /// </summary>
        public static void SetExtShowPromote(string ext, string app, bool bShowed)
        {
            string regtag = "ExtShowPromote" + ext + app;
            ApplicationData.Current.LocalSettings.Values[regtag] = bShowed;
        }


        #endregion

        #region  IAP timer
        /// <summary>
        /// Seconds since the epoch at the last IAP display, or 0 when none has been recorded.
        /// </summary>
        public static long GetLastShowIAPTimestamp()
        {
            string key = "LastShowIAPTimestamp";
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }

        public static void SetLastShowIAPTimestamp(long timestamp)
        {
            string key = "LastShowIAPTimestamp";
            settings.Values[key] = timestamp;
        }

        /// <summary>
        /// Count kept under its own key, 0 when absent. The setter's parameter is stored as the
        /// count.
        /// </summary>
        public static long GetStartupShowIAPOneDayCount()
        {
            string key = "StartupShowIAPOneDayCount";
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }

        public static void SetStartupShowIAPOneDayCount(long timestamp)
        {
            string key = "StartupShowIAPOneDayCount";
            settings.Values[key] = timestamp;
        }
        #endregion

        #region CreateShortcut
        public static void SetCreateShortcutFlag(bool flag)
        {
            string regtag = "CreateShortcutFlag";
            ApplicationData.Current.LocalSettings.Values[regtag] = flag;
        }

        /// <summary>
        /// False until SetCreateShortcutFlag has stored a value.
        /// </summary>
        public static bool GetCreateShortcutFlag()
        {
            string regtag = "CreateShortcutFlag";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return false;
            }
            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }
        #endregion

        #region AskSetExtDefaultApp
        public static void SetAskSetExtDefaultAppFlag(bool flag)
        {
            string regtag = "AskSetExtDefaultAppFlag";
            ApplicationData.Current.LocalSettings.Values[regtag] = flag;
        }

        /// <summary>
        /// Local flag, false when never written.
        /// </summary>
        public static bool GetAskSetExtDefaultAppFlag()
        {
            string regtag = "AskSetExtDefaultAppFlag";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return false;
            }
            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }

        #endregion

        #region ShowFenmeNexAd

        /// <summary>
        /// The key string differs from the method name, and the key is what ties the count to
        /// already stored data. Changing the string would start the count again from 0.
        /// </summary>
        public static long GetStartupShowCymevexAIAdOneDayCount()
        {
            string key = "StartupShowFenmeNexAdOneDayCount";
            if (!settings.Values.ContainsKey(key))
            {
                return 0;
            }
            return Convert.ToInt64(settings.Values[key]);
        }

        /// <summary>
        /// Overwrites the stored count under the same key the getter reads.
        /// </summary>
        public static void SetStartupShowCymevexAIAdOneDayCount(long count)
        {
            string key = "StartupShowFenmeNexAdOneDayCount";
            settings.Values[key] = count;
        }

        public static void SetNotShowCymevexAIStartupAdFlag(bool flag)
        {
            string regtag = "NotShowFenmeNexStartupAdFlag";
            ApplicationData.Current.LocalSettings.Values[regtag] = flag;
        }

        /// <summary>
        /// False until SetNotShowCymevexAIStartupAdFlag writes a value to its key.
        /// </summary>
        public static bool GetNotShowCymevexAIStartupAdFlag()
        {
            string regtag = "NotShowFenmeNexStartupAdFlag";
            if (!ApplicationData.Current.LocalSettings.Values.ContainsKey(regtag))
            {
                return false;
            }
            return Convert.ToBoolean(ApplicationData.Current.LocalSettings.Values[regtag]);
        }

        #endregion
    }
}
