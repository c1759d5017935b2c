/*
 * Bindable row model for a source file queued for conversion to PDF. It holds the path fixed at
 * construction, the source type, the conversion status and the selection state. Changes to status
 * and selection raise PropertyChanged so bound controls update; the output path and directory flag
 * are plain properties that callers set without notification.
 */
using pdfconverter.SyncfusionFunc;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace pdfconverter
{
    internal class FileToPDFItem : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Exceptions thrown by subscribers are swallowed, so a failing handler cannot break a
        /// property setter.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string name = "")
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            catch
            {

            }
        }

        public SourceFileType FileType { get; set; }


        /// <summary>
        /// Starts as true, so a newly added item is already selected.
        /// </summary>
        private bool? _isFileSelected = true;

        public FileToPDFItem(string file, SourceFileType sourceFileType)
        {
            _filePath = file;
            FileType = sourceFileType;
            ConvertStatus = FileCovertStatus.ConvertInit;
        }

        private FileCovertStatus _status;
        public FileCovertStatus ConvertStatus
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("ConvertStatus");
            }
        }
        public bool? FileSelected
        {
            get
            {
                return _isFileSelected;
            }
            set
            {
                _isFileSelected = value;
                RaisePropertyChanged("FileSelected");
            }
        }

        public string FileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_filePath))
                    return "";
                else
                    return System.IO.Path.GetFileName(_filePath);

            }
        }

        /// <summary>
        /// Runs on the thread pool, so these notifications are raised off the UI thread. The status
        /// moves from Loading to Loaded immediately, without reading the file.
        /// </summary>
        public void parseFile()
        {
            Task.Run(() =>
            {
                ConvertStatus = FileCovertStatus.ConvertLoading;
                FileSelected = true;
                ConvertStatus = FileCovertStatus.ConvertLoaded;
            });
        }

        private string _filePath;
        /// <summary>
        /// Read-only; the path can only be set through the constructor.
        /// </summary>
        public string ConvertFile
        {
            get
            {
                return _filePath;
            }

        }
        public string OutputFile
        {
            get;
            set;
        }

        public bool OutputFileIsDir
        {
            get;
            set;
        }
    }
}
