/*
 * Sets the process culture from the first command-line argument, read as a numeric culture
 * identifier. The culture is applied to the current thread, to threads created later and to the
 * resource lookups.
 */
using Cleaner.Properties;
using System;
using System.Globalization;
using System.Windows;

namespace Cleaner.Utils
{
    public static class GlobalUtils
    {
        public static void InitCultureUInfo(string[] args)
        {
            try
            {
                // Missing args or a non-numeric argument throws here or at int.Parse, and the
                // catch below logs it and leaves the culture unchanged.
                string argument = args[0].ToString();
                if (!string.IsNullOrWhiteSpace(argument))
                {
                    CultureInfo ci = new CultureInfo(int.Parse(argument));
                    if (ci == null)
                        return;

                    CultureInfo.CurrentCulture = ci;
                    CultureInfo.CurrentUICulture = ci;

                    // The default-thread cultures make threads started afterwards pick up the same
                    // culture.
                    CultureInfo.DefaultThreadCurrentCulture = ci;
                    CultureInfo.DefaultThreadCurrentUICulture = ci;

                    // Resources.Culture makes resource-string lookups use this culture.
                    Resources.Culture = ci;
                }
            }
            catch (Exception ex)
            {
                Log.writelog(ex.Message);
            }
        }
    }
}
