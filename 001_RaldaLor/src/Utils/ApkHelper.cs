/*
 * Reports whether a given app package is installed for the current user and whether its version
 * reaches 0.1.0, returning 0, 1 or 2 as the inline comment lists; any exception from the package
 * query gives 0.
 */
using System.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace RaldaLor.Utils
{
    public static class ApkHelper
    {
        public static int IsApkInstallerInstalled()   // 0 - 未安装, 1 - 已安装， 2 - 低版本已安装
        {
            try
            {
                var pv = new PackageVersion
                {
                    Major = 0,
                    Minor = 1,
                    Build = 0
                };

                var packageFamilyName = "29982SibistLtd.InstallAPK_rd00eeepyhwr8";
                var pm = new PackageManager();
                var pkg = pm.FindPackagesForUser("", packageFamilyName);

                if (pkg.Count() > 0)
                {
                    // Only the first package found decides the result; both versions go through
                    // the same string helper and are compared as text with string.Compare, not
                    // field by field.
                    foreach (var p in pkg)
                    {
                        var s1 = PromoteUtils.PackageVersionToString(p.Id.Version);
                        var s2 = PromoteUtils.PackageVersionToString(pv);
                        int result = string.Compare(s1, s2);
                        if (result >= 0)
                        {
                            return 1;
                        }
                        else
                        {
                            return 2;
                        }                  
                    }
                }

            }
            catch
            {
                
            }

            return 0; //未安装
        }
    }
}
