// Stand-in for Syncfusion.Licensing: the libraries it stands for are replaced by this project, so
// there is nothing to license; the call is accepted and nothing is checked or stored.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
