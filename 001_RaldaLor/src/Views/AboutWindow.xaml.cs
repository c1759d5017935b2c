using System.Windows;

namespace RaldaLor.Views
{
    /// <summary>
    /// About: product name and version
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            productName.Text = UtilManager.GetProductName();
            try
            {
                productVersion.Text = UtilManager.GetAppVersion();
            }
            catch
            {
                // Without package identity the assembly version is used
                productVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
