/*
 * Row model for a PDF in the merge list, including a page range to take from that file. Instances
 * come only from CreatePDFMergeItem, which reads the page count and returns null for a file whose
 * count is not positive. The range setters check each value against the page count and against
 * each other. An invalid value shows a message and re-raises PropertyChanged, so bound controls
 * re-read the unchanged value.
 */
using pdfconverter.SyncfusionFunc;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace pdfconverter
{
    internal class PDFMergeItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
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

        private bool? _isFileSelected = true;
        private int pageFrom = 1;
        private int pageTo = 1;

        public int PageFrom
        {
            get
            {
                return pageFrom;
            }
            set
            {
                // Example with 10 pages and pageTo = 6: a value of 7 is rejected because it
                // exceeds pageTo, and 0 is rejected because it is below 1. A valid value is stored
                // without raising PropertyChanged.
                if (value <= 0 || value > _pagecount || value > pageTo)
                {
                    MessageBox.Show(Properties.Resources.FileConvertMsgInvaildPageNum);
                    RaisePropertyChanged("PageFrom");
                    return;
                }
                pageFrom = value;
            }

        }

        public int PageTo
        {
            get
            {
                return pageTo;
            }
            set
            {
                // Example with 10 pages and pageFrom = 3: a value of 2 is rejected because it is
                // below pageFrom, and 11 is rejected because it exceeds the page count.
                if (value <= 0 || value > _pagecount || value < pageFrom)
                {
                    MessageBox.Show(Properties.Resources.FileConvertMsgInvaildPageNum);
                    RaisePropertyChanged("PageTo");
                    return;
                }
                pageTo = value;
            }
        }


        private FileCovertStatus _status;

        /// <summary>
        /// Private, so callers must go through the factory that validates the page count.
        /// </summary>
        private PDFMergeItem(string file, SourceFileType sourceFileType)
        {
            pageTo = 1;
            pageFrom = 1;
            _filePath = file;
            FileType = sourceFileType;
            ConvertStatus = FileCovertStatus.ConvertInit;
        }

        public static PDFMergeItem CreatePDFMergeItem(string file, SourceFileType sourceFileType = SourceFileType.PDF)
        {
            // Items are created only when the reported count is above zero; otherwise callers get
            // null and must check for it.
            int count = SyncfusionPDFConverter.GetPDFPageCount(file);
            if (count > 0)
            {
                // The initializer order matters. PageCount is assigned first so _pagecount is set
                // before PageTo is validated, and PageTo before PageFrom. With 5 pages: PageTo = 5
                // passes (5 ≤ 5 and 5 ≥ 1), then PageFrom = 1 passes (1 ≤ 5 and 1 ≤ 5). If PageTo
                // were set while _pagecount was still 0, it would be rejected and a message box
                // would appear.
                return new PDFMergeItem(file, sourceFileType)
                {
                    ConvertStatus = FileCovertStatus.ConvertInit,
                    PageCount = count,
                    PageTo = count,
                    PageFrom = 1,
                };
            }

            return null;
        }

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

        private int _pagecount;
        public int PageCount
        {
            get
            {
                return _pagecount;
            }
            set
            {
                _pagecount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// Runs on the thread pool, so the notifications are raised off the UI thread; the status
        /// jumps straight to Loaded.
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

        private string _filePath;
        public string ConvertFile
        {
            get
            {
                return _filePath;
            }
            // Unlike the single-file item, the path can change after construction, and FileName
            // follows it.
            set
            {
                _filePath = value;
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

        public SourceFileType FileType { get; set; }

    }
}
