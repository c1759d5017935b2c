/*
 * Code-behind for the PDF compression window, which sets a CompressPDFViewModel as its DataContext
 * and makes sure the Syncfusion license is registered. Registration is guarded by a static flag,
 * so constructing several windows calls RegisterLicense only once per process.
 */
using RaldaLor.Controls;
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.ViewModels;

using Syncfusion.Licensing;

namespace RaldaLor.Views
{
    /// <summary>
    /// Interaction logic for CompressPDFWindow.xaml
    /// </summary>

    public partial class CompressPDFWindow
    {
       
        /// <summary>
        /// Static, so every instance in the process shares it; it turns true only after
        /// registration succeeds.
        /// </summary>
        private static bool HadRegiste = false;
        
        public CompressPDFWindow(object obj)
        {

            InitializeComponent();
            DataContext = new CompressPDFViewModel();
            SyncfusionRegiste();
           
        }

        /// <summary>
        /// Public and static, so other code can register the license without opening this window;
        /// once the flag is set, repeated calls do nothing.
        /// </summary>
        public static void SyncfusionRegiste()
        {
            if (!HadRegiste)
            {
                SyncfusionLicenseProvider.RegisterLicense(@"YOUR_SYNCFUSION_LICENSE_KEY");
                // Set after the call, so if RegisterLicense throws the flag stays false and the
                // next call tries again.
                HadRegiste = true;
            }
        }

        private void OpenFileBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void OpenDirBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
        }

        private void DeleteReordBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
          
        }

        private void compressFileItemCB_Checked(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void compressFileItemCB_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        
    }
}
