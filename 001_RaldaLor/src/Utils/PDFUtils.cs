/*
 * Checks that a path is an existing .pdf file and, when IAPUtils allows it, shares the file
 * through SharedStorageAccessManager and launches a custom URI that carries the share token. A
 * successful launch sets a ConfigManager flag that ShowIAP later reads. The private helpers copy a
 * file into a folder under the user's Personal folder.
 */
using RaldaLor.Views;
using System;
using System.IO;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.System;

namespace RaldaLor.Utils
{
    class PDFUtils
    {
        /// <summary>
        /// Returns 0 when the path is not a .pdf, is null or empty, does not exist, or anything
        /// throws; 1 when IAPUtils refuses; and 2 once PDFOpenFile has been started. PDFOpenFile is
        /// async void and is not awaited, so 2 does not mean the launch succeeded.
        /// </summary>
        public static int CheckAndOpenPDFFile(String file, String source)
        {
            int result = 0;
            try
            {
                if (false == IsPDFFile(file))
                {
                    return result;
                }

                var fullName = file;
                if (string.IsNullOrEmpty(fullName) ||
                    !File.Exists(fullName))
                {
                    return result;
                }

                GAManager2.SendEvent("ZipOpenPDF", source, "Count", 1, true);

                if (IAPUtils.CheckPaidOrTrialUserAndShowIAP(".pdf"))
                {
                    PDFOpenFile(fullName);
                    result = 2;
                }
                else
                {
                    result = 1;
                }
            }
            catch
            {

            }
            return result;
        }
        public async static void PDFOpenFile(String file)
        {
            try
            {
                // The fpath value in the URI is the shared-storage token from AddFile, not the
                // path itself.
                var checkFile = await StorageFile.GetFileFromPathAsync(file);
                var token = SharedStorageAccessManager.AddFile(checkFile);

				var protocol = Windows.System.Launcher.LaunchUriAsync(new Uri(string.Format("breezipopenpdf://openfile?fpath={0}&action=view", token)));
				// The flag is set only when the launcher reports success; a failed launch or an
				// exception leaves it unchanged.
				if (await protocol)
				{
					ConfigManager.SetIsOpenPdfReaderFlag(true);
				}
			}
			catch { }
        }

        /// <summary>
        /// Returns false and shows the trial-end window only for a user who is not paid once the
        /// open flag has been set; every other case returns true.
        /// </summary>
        public static bool ShowIAP(string source)
        {
            bool isFirstCheckPdfOpen = ConfigManager.GetIsOpenPdfReaderFlag();
            if (!StoreManager.Instance.IsPaidUser())
            {
                if (isFirstCheckPdfOpen)
                {
                    IAPUtils.ShowTrialEndPurchaseWindows(source);
                    return false;
                }
            }

            return true;
        }
        public async static void PDFOpenWelcome()
        {
            try
            {
				var protocol = Windows.System.Launcher.LaunchUriAsync(new Uri(string.Format($"breezipopenpdf://showwelcome")));
				if (await protocol)
				{

				}
			}
			catch { }
        }
        /// <summary>
        /// True only when FileUtils.GetFileExt yields ".pdf" in any casing, so "a.PDF" passes and a
        /// null or empty path does not.
        /// </summary>
        public static bool IsPDFFile(String file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            var ext = FileUtils.GetFileExt(file);
            if (!string.IsNullOrEmpty(ext) &&
                ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Only the DoubleClickCallArchiveFile source, compared ignoring case, gets a copy; any
        /// other source gets the path back unchanged. Any failure while copying returns an empty
        /// string.
        /// </summary>
        private static String GetWrapperFileForRW(String file, String source)
        {
            if (!source.Equals("DoubleClickCallArchiveFile",
                StringComparison.OrdinalIgnoreCase))
            {
                return file;
            }

            try
            {
                var path = GetValidWrapperFolder();
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var sourceName = System.IO.Path.GetFileNameWithoutExtension(file);
                var ext = FileUtils.GetFileExt(file);
                var destFile = FileUtils.getValidFileName(path, sourceName, ext);

                File.Copy(file, destFile);

                // Resets the attributes so that flags such as read-only, copied over from the
                // source, do not stay on the copy.
                File.SetAttributes(destFile, System.IO.FileAttributes.Normal);

                return destFile;
            }
            catch
            {

            }

            return string.Empty;
        }
        /// <summary>
        /// File.Exists is false for a directory, so an existing folder with the first name is
        /// reused. Only a plain file with that name moves the choice to the second name, and if
        /// both names are taken by files the result is empty.
        /// </summary>
        private static String GetValidWrapperFolder()
        {
            var path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "BreeZip");
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (!File.Exists(path))
            {
                return path;
            }

            path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "BreeZip Output");
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (!File.Exists(path))
            {
                return path;
            }

            return string.Empty;
        }
    }
}
