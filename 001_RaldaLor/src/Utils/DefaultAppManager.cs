/*
 * Works out whether the current app package is the system default for archive extensions, and
 * makes it the default when asked. DefaultAppManager holds the checks and actions. DefaultAppUtils
 * is a thin layer over DefaultAppHelper and Package.Current. The package's map of extension to
 * progId is looked up from its full name. An extension counts as ours when its current default
 * progId equals any value in that map. Set calls fail with false when no package name can be read.
 */
using RaldaLor.Utils.RegHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace RaldaLor.Utils
{
    class DefaultAppManager
    {
        //检查建议改变关联的扩展名中是否有和其他程序关联的情况
        public static bool IsNeedToSetDefaultAppForSuggestExts()
        {
            if (FileExtensionsHelper.compressExtArray_ExtDefaultApp_Suggest.Length == 0)
            {
                return false;
            }

            // The map's keys are extensions and its values are progIds, as the filtering in
            // SetPackageDefaultApp shows.
            Dictionary<string, string> progIds = DefaultAppUtils.GetCurrentPackageProgIds();
            if (progIds == null || progIds.Count <= 0)
            {
                return false;
            }

            // Stops at the first suggested extension that is unset or points to a foreign progId.
            // For example, if .7z points to one of ours but .rar is unset, true comes back at
            // .rar. False results only when every suggested extension already points to one of our
            // progIds.
            foreach (var ext in FileExtensionsHelper.compressExtArray_ExtDefaultApp_Suggest)
            {
                string extDefaultProgId = DefaultAppUtils.GetDefaultAppProgId(ext);
                if (string.IsNullOrEmpty(extDefaultProgId))
                {
                    //从来没有人修改它，可以修改
                    return true;
                }
                else
                {
                    if (!progIds.Any(c => c.Value == extDefaultProgId))
                    {
                        //这个扩展名关联的程序不是我们应用，可以改变
                        return true;
                    }
                }
            }
            return false;
        }

        //设置建议的关联扩展名
        public static bool SetDefaultAppForSuggestExts()
        {
            if (FileExtensionsHelper.compressExtArray_ExtDefaultApp_Suggest.Length == 0)
            {
                return false;
            }

            string packageFullName = DefaultAppUtils.GetCurrentPackageFullName();
            if (string.IsNullOrEmpty(packageFullName))
            {
                return false;
            }
            // The true result only means a package name was found. SetPackageDefaultApp reports
            // nothing back, and it skips extensions the package does not declare.
            DefaultAppUtils.SetPackageDefaultApp(packageFullName, FileExtensionsHelper.compressExtArray_ExtDefaultApp_Suggest);
            return true;
        }


        /// <summary>
        /// Compares against every value in the map and ignores the keys, so a progId we register
        /// for a different extension still counts as ours for this one.
        /// </summary>
        public static bool IsDefaultAppForExt(string ext)
        {
            Dictionary<string, string> progIds = DefaultAppUtils.GetCurrentPackageProgIds();
            if (progIds == null || progIds.Count <= 0)
            {
                return false;
            }

            string extDefaultProgId = DefaultAppUtils.GetDefaultAppProgId(ext);
            if (string.IsNullOrEmpty(extDefaultProgId))
            {
                return false;
            }
            return progIds.Any(c => c.Value == extDefaultProgId);
        }

        public static bool SetDefaultAppForExts(params string[] exts)
        {
            if (exts == null || exts.Length == 0)
            {
                return false;
            }

            string packageFullName = DefaultAppUtils.GetCurrentPackageFullName();
            if (string.IsNullOrEmpty(packageFullName))
            {
                return false;
            }
            DefaultAppUtils.SetPackageDefaultApp(packageFullName, exts);
            return true;
        }

        public static bool ResetDefaultAppForExts(params string[] exts)
        {
            if (exts == null || exts.Length == 0)
            {
                return false;
            }

            var progIds = DefaultAppUtils.GetCurrentPackageProgIds();

            // Only extensions present as keys in the package map are reset. For example, given
            // .zip and .foo with only .zip declared, just .zip is passed on. True is returned even
            // when the filtered array is empty.
            DefaultAppUtils.ResetDefaultApp(exts.Where(c => progIds.ContainsKey(c)).ToArray());
            return true;
        }
    }



    /// <summary>
    /// Wrappers that forward to DefaultAppHelper, plus the lookup of the running package's
    /// identity.
    /// </summary>
    public static class DefaultAppUtils
    {
        public static string GetDefaultAppProgId(string ext)
        {
            return DefaultAppHelper.GetDefaultAppProgId(ext);
        }

        public static void ResetDefaultApp(params string[] exts)
        {
            DefaultAppHelper.ResetDefaultApp(exts);
        }

        public static void SetDefaultApp(string progId, string ext)
        {
            DefaultAppHelper.SetDefaultApp(progId, ext);
        }

        public static void SetPackageDefaultApp(string packageFullName, params string[] exts)
        {
            // The set makes each lookup cheap while the package map is filtered. Each surviving
            // pair is passed as (progId, extension), value first.
            HashSet<string> hash = new HashSet<string>(exts.Distinct());
            DefaultAppHelper.SetDefaultApp(DefaultAppHelper.GetProgIdFromPackageFullName(packageFullName)
                .Where(c => hash.Contains(c.Key))
                .Select(c => (c.Value, c.Key)).ToArray());
        }



        public static Dictionary<string, string> GetCurrentPackageProgIds()
        {
            return DefaultAppHelper.GetProgIdFromPackageFullName(GetCurrentPackageFullName());
        }

        public static string GetCurrentPackageFullName()
        {
            try
            {
                // Package.Current throws when the process has no package identity, and the catch
                // turns that into null.
                return Package.Current.Id.FullName;
            }
            catch
            {
            }
            return null;
        }
    }
}
