/*
 * Shows a startup promotion window that reports each user action through GAManager.SendEvent and
 * saves an opt-out flag through ConfigManager. The constructor keeps the source and ext arguments
 * only when they are non-empty, so "default" is stored otherwise. It logs a Show event once the
 * XAML is loaded. The get button opens a Microsoft Store product page, and the two checkbox
 * handlers write the flag in both directions.
 */
using System;
using System.Windows;
using System.Linq.Expressions;
using System.Diagnostics;
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.Controls;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Cryptography;


namespace RaldaLor.Views
{
    /// <summary>
    /// Interaction logic for AdWindow2.xaml
    /// </summary>
    public partial class AdWindow2 : Window
    {
        String Source = "default";
        String Ext = "default";
        public AdWindow2(String source = "",String ext = "")
        {
            InitializeComponent();
            if (!String.IsNullOrEmpty(source))
            {
                this.Source = source;
            }
            if (!String.IsNullOrEmpty(ext))
            {
                this.Ext = ext;
            }
             GAManager.SendEvent("CymevexAIAds", "Startup", "Show", 1);

        }

        private void Button_Get_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("CymevexAIAds", "Startup", "DownloadBtn", 1);
            try
            {
                // UseShellExecute lets the shell resolve the ms-windows-store: protocol, because
                // Process.Start cannot launch a URI directly without it.
                Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?productid=YOUR_STORE_PRODUCT_ID&cid=zipinit10001") { UseShellExecute = true });
            }
            catch
            {

            }
        }

        private void NotShowCB_Checked(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("CymevexAIAds", "StartupNotShow", "NotShow", 1);
            // Checked stores true and Unchecked stores false, so the saved flag follows the
            // checkbox state.
            ConfigManager.SetNotShowCymevexAIStartupAdFlag(true);
        }

        private void NotShowCB_Unchecked(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("CymevexAIAds", "StartupNotShow", "Show", 1);
            ConfigManager.SetNotShowCymevexAIStartupAdFlag(false);

        }

    }

}
