using System.Globalization;
using System.Threading;
using Windows.Storage;

namespace pdfconverter.Utils
{
    /// <summary>
    /// Sets the culture to the app language stored in LocalSettings "ApplicationLanugageName" (the
    /// key RaldaLor keeps it under); with none stored, or without package identity, the system
    /// culture stays.
    /// </summary>
    internal static class CultureInfoUtils
    {
        public static void Initialize()
        {
            string name = null;
            try
            {
                object value;
                if (ApplicationData.Current.LocalSettings.Values.TryGetValue("ApplicationLanugageName", out value))
                {
                    name = value as string;
                }
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            try
            {
                CultureInfo culture = new CultureInfo(name);
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
            }
        }
    }
}
