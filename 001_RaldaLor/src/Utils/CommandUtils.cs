/*
 * Handles the explorer context-menu extract action by opening an unzip window for the first
 * selected path, set to extract everything, and starting extraction before showing it.
 */
using RaldaLor.ViewModels;
using System;
using System.Linq;
using System.Windows;

namespace RaldaLor.Utils
{
    public static class CommandUtils
    {
        /// <summary>
        /// Returns false, after logging, if anything throws, including First() on an empty path
        /// list.
        /// </summary>
        public static bool ExtractToHere()
        {
            try
            {
                Locator.RegisterInstance();

                var window = new UnzipWindow();
                window.VM.ArchiveFileFullPath = App.ExplorerContextMenuParameters.PathList.First();
                window.VM.IsExtractAllFiles = true;

                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ResizeMode = ResizeMode.CanMinimize;
                window.VM.ExtractStatus = ArchiveExtractStatus.Extracting;
                User32.SetWindowToForegroundWithAttachThreadInput(window);
                window.VM.ExtractCmd.Execute(null);
                window.Show();

                return true;
            }
            catch(Exception ex)
            {
                Log.writelog(ex.ToString());
            }

            return false;

        }
    }
}
