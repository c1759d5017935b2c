using Cleaner.Utils;
using System.Windows;


namespace Cleaner
{
    /// <summary>
    /// Logika interakcji dla klasy App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Culture is set before base.OnStartup and anything else that reads localized strings.
            CultureInfoUtils.Initialize();

            base.OnStartup(e);

            //Get IAP from Microsoft service.
            IAPUtils.GetIAPProductsAsync();

            //Check G&A enabale
            ConfigManager.isGAEnabledMem = ConfigManager.IsGAEnabled();

            // Sent after the enabled flag has been cached above.
            GAManager2.SendEvent("Cleaner", "Launch", "Count", 1, true);
        }
    }
}
