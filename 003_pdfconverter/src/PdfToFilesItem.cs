using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace pdfconverter
{
    /// <summary>
    /// One row in the PDF-to-files list: the source PDF and the files written from it.
    /// </summary>
    internal class PdfToFilesItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string name = "")
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
            catch
            {
            }
        }

        private bool? _isFileSelected = true;
        private FileCovertStatus _status;
        private readonly List<string> _outputFiles = new List<string>();

        public PdfToFilesItem(string file)
        {
            ConvertFile = file;
        }

        public string ConvertFile { get; }

        public FileCovertStatus ConvertStatus
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged();
            }
        }

        public bool? FileSelected
        {
            get { return _isFileSelected; }
            set
            {
                _isFileSelected = value;
                RaisePropertyChanged();
            }
        }

        public void parseFile()
        {
            Task.Run(() =>
            {
                ConvertStatus = FileCovertStatus.ConvertLoading;
                FileSelected = true;
                ConvertStatus = FileCovertStatus.ConvertLoaded;
            });
        }

        /// <summary>
        /// The first written file; null before a conversion succeeds.
        /// </summary>
        public string OutputFile
        {
            get { return _outputFiles.Count == 0 ? null : _outputFiles[0]; }
        }

        public List<string> OutputFiles
        {
            get { return _outputFiles; }
        }
    }
}
