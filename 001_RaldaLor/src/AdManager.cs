/*
 * Downloads an encrypted ad configuration file, decrypts it, and turns its "eos_enable" section
 * into `PromoteAd` entries that the show methods then put on screen. `UpdateAdConfigFile` (or
 * `GetAdConfigAsync` in the background) only writes the file and records timestamps in
 * `ConfigManager`. `GetAdConfig` must run afterwards to read that file and fill
 * `adsDictionary_eos`. `CheckAndShowEOS` and `CheckAndShowADS_Startup` read the static
 * priority-sorted lists. `CheckAndShowADS_Startup` rotates through startup ads using a position
 * and a round counter that `ConfigManager` persists between calls.
 */
using RaldaLor.Controls;
using RaldaLor.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RaldaLor
{
    internal class AdManager
    {
        public enum ADPlacement
        {
            Placement_Banner_Main,
            Placement_Banner_Unzip,
            Placement_Banner_Zip,
            Placement_Banner_MainPopup,
            Placement_Banner_Exit,
        }

        /// <summary>
        /// Downloads only when `ConfigManager.NeedToGetConfig()` says so or the local file is
        /// missing. All timestamps are local-time seconds since 2000-01-01. A timeout of 0 keeps
        /// the `HttpClient` default timeout and also stops failures from being recorded, so the
        /// background call in `GetAdConfigAsync` never sets the failure timestamp.
        /// </summary>
        public static async Task UpdateAdConfigFile(long timeout)
        {
            try
            {
                byte[] responseBytes = null;
                if (ConfigManager.NeedToGetConfig() || !File.Exists(UtilManager.GetConfigFilePath()))
                {
                    // With no URL the method returns without touching the file or any timestamp.
                    string latesturl = ConfigManager.GetLatestConfigUrl();
                    if (string.IsNullOrWhiteSpace(latesturl))
                        return;

                    var httpClient = new HttpClient();
                    if (timeout != 0)
                        httpClient.Timeout = TimeSpan.FromSeconds(timeout);
                    var response = await httpClient.GetAsync(new Uri(latesturl));
                    if (response.IsSuccessStatusCode)
                    {
                        responseBytes = await response.Content.ReadAsByteArrayAsync();
                        File.WriteAllBytes(UtilManager.GetConfigFilePath(), responseBytes);
                        // On success the sync time and URL are saved and the failure timestamp is
                        // cleared to 0. `NeedToGetConfig` can then treat the file as fresh.
                        ConfigManager.SetLastConfigTimestamp((long)(DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds);
                        ConfigManager.SetConfigUrl(latesturl);
                        ConfigManager.SetConfigSyncRequestFailedTimestamp(0);
                        return;
                    }
                    else
                    {
                        if (timeout != 0)
                            ConfigManager.SetConfigSyncRequestFailedTimestamp((long)(DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds);
                    }
                }
            }
            catch (System.Exception)
            {
                // Any network, timeout or file-write exception ends up here and is swallowed. The
                // caller never sees an error; only the failure timestamp changes, and only when a
                // timeout was given.
                if (timeout != 0)
                    ConfigManager.SetConfigSyncRequestFailedTimestamp((long)(DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds);
            }
        }

        /// <summary>
        /// Decryption helper. `AD` uses `Rijndael` with its default mode and padding, the IV in
        /// `_str`, and the UTF-8 bytes of `strKey` as the key. That byte length must be a size
        /// `Rijndael` accepts, or setting `Key` throws.
        /// </summary>
        private class CAE
        {
            private static byte[] _str = new byte[]{
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

            public static byte[] AD(byte[] cipherText, string strKey)
            {
                var rijndael = System.Security.Cryptography.Rijndael.Create();
                rijndael.Key = System.Text.Encoding.UTF8.GetBytes(strKey);
                rijndael.IV = _str;
                // The output buffer is as long as the ciphertext. Padding is removed by the
                // decryptor, so the bytes after the plaintext stay zero, which is why both callers
                // `Trim('\0')` the decoded string.
                var plainText = new byte[cipherText.Length];
                MemoryStream msDecrypt = new MemoryStream(cipherText);
                System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, rijndael.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read);
                csDecrypt.Read(plainText, 0, plainText.Length);
                csDecrypt.Close();
                msDecrypt.Close();
                return plainText;
            }

            public static byte[] s = new byte[]{
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00
            };
        }

        /// <summary>
        /// Returns true only if the file exists, decrypts and parses as a JSON object. Its contents
        /// are not otherwise checked, and any exception yields false.
        /// </summary>
        private static bool isValidConfigFile(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                byte[] ad = null;
                ad = File.ReadAllBytes(path);
                // Each key byte is `s[i]` doubled plus `2*i`, wrapped into a byte by the cast.
                // `GetAdConfig` repeats the same derivation, so both must change together.
                byte[] k = new byte[CAE.s.Length];
                for (int i = 0; i < CAE.s.Length; i++)
                {
                    k[i] = (byte)((CAE.s[i] << 1) + i * 2);
                }
                byte[] json = CAE.AD(ad, System.Text.Encoding.UTF8.GetString(k));
                JObject jObject = JObject.Parse(System.Text.Encoding.UTF8.GetString(json).Trim('\0'));
                return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Returns the config path when it exists and validates, otherwise `""`. `GetAdConfig`
        /// treats the empty result as "no config".
        /// </summary>
        private static string GetLatestConfigFile()
        {
            try
            {
                string configFilePath = UtilManager.GetConfigFilePath();
                if (File.Exists(configFilePath) && isValidConfigFile(configFilePath))
                {
                    return configFilePath;
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Decrypts and parses the file a second time and loads ads from "eos_enable" only. Returns
        /// true even when that section is absent or empty. Returns false when there is no valid
        /// file or when any exception occurs; entries added before the exception stay in the list.
        /// </summary>
        public static bool GetAdConfig()
        {
            try
            {
                string configFilePath = GetLatestConfigFile();
                if (string.IsNullOrWhiteSpace(configFilePath) || !File.Exists(configFilePath))
                    return false;
                byte[] ad = null;
                ad = File.ReadAllBytes(configFilePath);
                byte[] k = new byte[CAE.s.Length];
                for(int i = 0; i < CAE.s.Length; i++)
                {
                    k[i] = (byte)((CAE.s[i] << 1) + i * 2);
                }
                byte[] json = CAE.AD(ad, System.Text.Encoding.UTF8.GetString(k));
                string jsonTest = System.Text.Encoding.UTF8.GetString(json).Trim('\0');
                // A lowercase culture name such as "zh-tw" is looked up among the `l10n` keys,
                // with "en-us" as the fallback when no entry exists for it.
                string lang = Thread.CurrentThread.CurrentUICulture.Name.ToLower();
                JObject jObject = JObject.Parse(jsonTest);
                if (jObject.ContainsKey("eos_enable"))
                {
                    JObject jobEos = (JObject)jObject["eos_enable"];
                    string adField = "eos";
                    var ads = jobEos["ads"];
                    // The section is used only if it has ads and its id is not below the stored
                    // id. For example, with stored id 3, a file id of 4 sends an event, upgrades
                    // the stored id and resets the cache before loading. A file id of 2 skips the
                    // section entirely.
                    if (ads != null && ads.Count() > 0 && (int)jobEos["id"] >= ConfigManager.getAdID(adField))
                    {
                        if ((int)jobEos["id"] > ConfigManager.getAdID(adField))
                        {
                            GAManager.SendEvent("AdConfig", "GetAdConfig." + adField, jobEos["id"].ToString());
                            ConfigManager.upgradeAdsConfigAndResetCache(adField, (uint)jobEos["id"]);
                        }
                        foreach (var it in ads)
                        {
                            var l10n = (JObject)it["l10n"];
                            // Only ads of type `IMAGE` that carry an "en-us" text block are
                            // loaded; every other entry is skipped silently.
                            if (l10n != null && l10n["en-us"] != null && (int)it["type"] == (int)AdType.IMAGE)
                            {
                                JObject joblang;
                                if (l10n[lang] == null)
                                {
                                    joblang = (JObject)l10n["en-us"];
                                }
                                else
                                {
                                    joblang = (JObject)l10n[lang];
                                }
                                var promote_ad = new PromoteAd((AdType)(int)it["type"], (string)it["link"], (int)jobEos["id"], (int)it["priority"], (int)it["count"], (string)joblang["h1"], (string)joblang["h2"], (string)joblang["h3"], (string)it["img"], (string)it["tag"]);
                                // `SortedList.Add` throws `ArgumentException` for a priority
                                // already present, whether duplicated in the file or left by an
                                // earlier call. The outer catch turns that into a false result.
                                adsDictionary_eos.Add((int)it["priority"], promote_ad);
                            }
                        }
                    }
                }

                return true;
            }
            catch (System.Exception ex)
            {
            }
            return false;
        }
        /// <summary>
        /// The lambda is async, so the new thread ends at the first await and the download
        /// continues on the thread pool. This only refreshes the file; `GetAdConfig` must still be
        /// called to change the lists.
        /// </summary>
        public static void GetAdConfigAsync()
        {
            new Thread(new ThreadStart(async () =>
            {
                await UpdateAdConfigFile(0);
            })).Start();

        }
        /// <summary>
        /// Each list is keyed by priority and iterates in ascending key order, so lower priority
        /// numbers are shown first.
        /// </summary>
        public static SortedList<int, PromoteAd> adsDictionary_eos = new SortedList<int, PromoteAd>();
        public static SortedList<int, PromoteAd> adsDictionary_startup = new SortedList<int, PromoteAd>();
        public static SortedList<int, PromoteAd> adsDictionary_mainwin = new SortedList<int, PromoteAd>();
        public static SortedList<int, PromoteAd> adsDictionary_unzipwin = new SortedList<int, PromoteAd>();
        public static SortedList<int, PromoteAd> adsDictionary_zipwin = new SortedList<int, PromoteAd>();
        /// <summary>
        /// Shows the first `IMAGE` ad in ascending priority and reports whether a window was
        /// opened. `GetAdConfig` adds only `IMAGE` ads, so any non-null entry qualifies.
        /// </summary>
        public static bool CheckAndShowEOS()
        {
            if (adsDictionary_eos == null || adsDictionary_eos.Count() <= 0)
            {
                return false;
            }

            foreach (var it in adsDictionary_eos.Keys)
            {
                PromoteAd ad = adsDictionary_eos[it];
                if (ad != null && ad.adType == AdType.IMAGE)
                {

                    EOSWindow eOSWindow = new EOSWindow(ad);
                    eOSWindow.Show();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Paid users get nothing. Otherwise the purchase prompt takes precedence over the ad
        /// window, and at most one of them is shown.
        /// </summary>
        public static bool CheckAndShowIAPorAd_Startup()
        {
            if (StoreManager.Instance.IsPaidUser())
            {
                return false;
            }
            if (IAPUtils.NeedToShowIAP())
            {
                IAPUtils.ShowPurchaseWindows("Startup");
                return true;
            }
            else if (AdUtils.NeedToShowAd())
            {
                AdUtils.ShowAdWindows("Startup");
                return true;
            }

            return false;
        }

        public static bool CheckAndShowADS_Startup()
        {
            if (adsDictionary_startup == null || adsDictionary_startup.Count() <= 0)
            {
                return false;
            }
            if (StoreManager.Instance.IsPaidUser())
            {
                return false;
            }
            
            string adfield = "startup";
            
            if (!ConfigManager.NeedToShowAds(adfield))
            {
                return false;
            }

            // The key at the last index is the highest priority. Reaching it marks the end of a
            // round.
            var max_prio = adsDictionary_startup.Count();
            var max_prio_key = adsDictionary_startup.Keys[max_prio - 1];

            // The cap is the largest `showMaxCount` among the startup ads. Rounds continue until
            // that many have completed.
            int max_show_count = 0;
            foreach (var it in adsDictionary_startup.Keys)
            {
                PromoteAd ad = adsDictionary_startup[it];
                if (ad != null && ad.showMaxCount > max_show_count)
                {
                    max_show_count = (int)ad.showMaxCount;
                }
            }
            if (ConfigManager.getRBCount(adfield) >= max_show_count)
            {
                return false;
            }

            // An ad whose `showMaxCount` is already used up is skipped but still advances the
            // position. The outer loop lets the scan carry into later rounds until an eligible ad
            // turns up or the cap is hit.
            for (int count = 0; count < max_show_count; count++)
            {
                for (int i = 0; i < adsDictionary_startup.Keys.Count(); i++)
                {
                    var prio = adsDictionary_startup.Keys[i];
                    if (prio > ConfigManager.getAdPrio(adfield))
                    {
                        uint cur_count = ConfigManager.getRBCount(adfield);
                        // Reaching the top priority increments the round count and resets the
                        // position to 0, so the next call starts again from the lowest key.
                        if (prio == max_prio_key)//最後一個adsAd
                        {
                            ConfigManager.setRBCount(adfield, cur_count + 1);
                            ConfigManager.setAdPrio(adfield, 0);
                        }
                        else
                        {
                            ConfigManager.setAdPrio(adfield, (uint)prio);
                        }

                        PromoteAd ad = adsDictionary_startup[prio];
                        // `cur_count` was read before the increment above, so the last ad of a
                        // round is judged against the round it belongs to.
                        if (ad != null && (cur_count < ad.showMaxCount))
                        {
                            // The show time is stored per field, in seconds since 2000-01-01, like
                            // the other timestamps here.
                            long lastShowTimestamp = (long)(DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds;
                            ConfigManager.SetLastShowAdsTimestamp(adfield, lastShowTimestamp);
                            EOSWindow eosWindow = new EOSWindow(ad);
                            eosWindow.Show();
                            return true;
                        }
                    }
                }

                if (ConfigManager.getRBCount(adfield) >= max_show_count)
                {
                    return false;
                }
            }

            return false;
        }
    }
}
