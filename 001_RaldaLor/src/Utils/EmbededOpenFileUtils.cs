/*
 * Decides how a file opened from the app is handled. PDF and Office files go to the app's own
 * viewers once the in-app purchase check passes; anything else is left for Explorer. PDF detection
 * runs first, so a file that matches both tests takes the PDF route.
 */
using System.IO;
using System.Threading.Tasks;

namespace RaldaLor.Utils
{
    class EmbededOpenFileUtils
    {
        //0：explorer.exe打开，1：尝试权限，2：appmanager中打开
        public static int CheckAndOpenFile(string file, string source)
        {
            if (string.IsNullOrEmpty(file))
            {
                return 0;
            }

            //文件不存在，不能打开
            if (!File.Exists(file))
            {
                return 0;
            }

            try
            {
                if (PDFUtils.IsPDFFile(file))
                {
                    string fileName = file;

                    // The event is sent before the purchase check, so it goes out even when that
                    // check fails.
                    GAManager2.SendEvent("ZipOpenPDF", source, "Count", 1, true);
                    //检查是否允许，是否为付费模式
                    if (IAPUtils.CheckPaidOrTrialUserAndShowIAP(".pdf"))
                    {
                        PDFUtils.PDFOpenFile(fileName);
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (OfficeHelper.IsOfficeFile(file))
                {
                    //检查是否允许，是否为付费模式
                    if (IAPUtils.CheckPaidOrTrialUserAndShowIAP("Office"))
                    {
                        bool isArchileFile = (source == "DoubleClickCallArchiveFile" ? true : false);
                        // The Office file opens on a thread-pool task, so 2 is returned without
                        // waiting, and errors inside the task never reach the catch below.
                        Task.Factory.StartNew(() =>
                        {
                            AppManager.OpenOffice("Office", file, isArchileFile);
                        });
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
            catch { }
            // Also reached for files that are neither PDF nor Office, and whenever a check throws.
            return 0;
        }
    }
}
