// Stand-in for the WindowsAPICodePack library (not served): the open dialog the apps use, shown
// through WPF's own Microsoft.Win32.OpenFolderDialog (folder picker) or OpenFileDialog (files).
using System.Collections.Generic;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        private string[] _fileNames = new string[0];

        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public bool RestoreDirectory { get; set; }

        /// <summary>
        /// The first chosen file or folder.
        /// </summary>
        public string FileName => _fileNames.Length > 0 ? _fileNames[0] : "";

        public IEnumerable<string> FileNames => _fileNames;

        public CommonFileDialogResult ShowDialog()
        {
            bool? result;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog { Multiselect = Multiselect };
                result = dialog.ShowDialog();
                if (result == true)
                {
                    _fileNames = dialog.FolderNames;
                }
            }
            else
            {
                var dialog = new OpenFileDialog { Multiselect = Multiselect, RestoreDirectory = RestoreDirectory };
                result = dialog.ShowDialog();
                if (result == true)
                {
                    _fileNames = dialog.FileNames;
                }
            }
            return result == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
