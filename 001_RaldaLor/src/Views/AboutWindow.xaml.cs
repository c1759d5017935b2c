using System.Windows;

namespace RaldaLor.Views
{
    /// <summary>
    /// 关于：产品名称和版本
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
                // 没有程序包标识时使用程序集版本
                productVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
