/*
 * Splits PDFs into page ranges. SplitRangeCalculate checks and parses a range setting into
 * SplitRange start/end pairs. The setting is either one number of pages per piece or a comma list
 * such as "1-3,5". PDFSplitItem holds one source file's page count, split mode and a separate
 * range text for each mode, and raises PropertyChanged so bound views refresh. Range text is
 * checked against PageCount before it is stored, so the page count has to be set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace pdfconverter
{
    /// <summary>
    /// Wraps a split mode for a mode picker. ToString gives the localized label, and Equals
    /// compares only the mode, so two separate items with the same mode count as equal.
    /// </summary>
    public class SplitTypeComboBoxItem
    {
        public SplitRangeMode SplitMode { get; set; }
        public override string ToString()
        {
            switch (SplitMode)
            {
                case SplitRangeMode.Custom: return Properties.Resources.SplitPDFRangeTypeCustom;
                case SplitRangeMode.Fixed: return Properties.Resources.SplitPDFRangeTypeFixed;
                default: return "";
            }
        }
        public override bool Equals(object obj)
        {

            return (((SplitTypeComboBoxItem)obj).SplitMode == this.SplitMode);
        }
    }

    /// <summary>
    /// Inclusive, one-based page range: splitting 10 pages by 4 ends with StartPage 9, EndPage 10.
    /// </summary>
    public class SplitRange
    {
        public int StartPage { get; set; }
        public int EndPage { get; set; }
    }

    static class SplitRangeCalculate
    {
        /// <summary>
        /// Blank text gives 0, which callers read as no page. Parsing tries the current culture
        /// first and retries with en-US only on FormatException; any other exception goes to the
        /// caller.
        /// </summary>
        static int GetPageNumber(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return 0;
            }
            try
            {
                return Int32.Parse(str, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return Int32.Parse(str, System.Globalization.NumberStyles.Integer, new System.Globalization.CultureInfo("en-US"));
            }
        }
        /// <summary>
        /// A null or empty setting counts as valid, so a cleared field is accepted. Fixed mode
        /// needs one positive whole number, the pages per piece, and does not compare it with
        /// TotalPage. Custom mode drops spaces and tabs. Each comma part must then be a page or a
        /// range inside 1..TotalPage with start not after end, and the first bad part returns
        /// false.
        /// </summary>
        public static bool IsValid(SplitRangeMode mode, int TotalPage,string Setting)
        {
            if(String.IsNullOrEmpty(Setting))
            {
                return true;
            }
            if (mode == SplitRangeMode.Fixed)
            {
                var r = new Regex(@"^([0-9]+)$");
                var m=r.Match(Setting.Trim());
                if (m.Success)
                {
                    if ( GetPageNumber(m.Groups[1].Value) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                Setting=Setting.Replace(" ","").Replace("\t","");
                var parts = Setting.Split(',');
                foreach (var part in parts)
                {
                    // Group 1 captures the start page; group 2 captures "-end" including the dash,
                    // or is empty when there is no dash.
                    var r = new Regex(@"^([0-9]+)(\-[0-9]+){0,1}$");
                    var m=r.Match(part);
                    if (!m.Success)
                    {
                        Console.WriteLine("Parsing error:" + part);
                        return false;
                    }
                    if(m.Groups.Count==2)
                    {
                        int i = GetPageNumber(m.Groups[1].Value);
                        if (i < 1 || i>TotalPage)
                        {
                            Console.WriteLine("Parsing error:" + part);
                            return false;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if(m.Groups.Count==3)
                    {
                        // For "3-7", group 1 is "3" and group 2 is "-7", which trims to 7. For a
                        // lone "5", group 2 is empty, GetPageNumber returns 0 and the next step
                        // sets end to start, giving 5-5.
                        int start = GetPageNumber(m.Groups[1].Value.Trim('-'));
                        int end = GetPageNumber(m.Groups[2].Value.Trim('-'));
                        if(end == 0)
                        {
                            end = start;
                        }
                        // With TotalPage 10, "8-12" fails on end, "7-3" fails on order and "0"
                        // fails on start.
                        if (start <= 0 || start > TotalPage || end < start || end > TotalPage)
                        {
                            Console.WriteLine("Parsing error:" + part);
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Expects a setting that already passed IsValid. Fixed mode cuts the document into equal
        /// chunks. Custom mode returns the parts in input order and keeps duplicates and overlaps
        /// as written.
        /// </summary>
        public static List<SplitRange> GetRanges(SplitRangeMode mode, int TotalPage, string Setting)
        {
            List<SplitRange> ranges = new List<SplitRange>();
            if (mode == SplitRangeMode.Fixed)
            {
                var r = new Regex(@"^([0-9]+)$");
                var m = r.Match(Setting.Trim());
                if (m.Success)
                {
                    var len = GetPageNumber(m.Groups[1].Value);
                    // Needs len of at least 1, which IsValid checks. With TotalPage 10 and len 4:
                    // page 1 gives 1-4, page 5 gives 5-8, and page 9 computes 12, which is clamped
                    // to 9-10 before the loop stops. With TotalPage 0 the list stays empty.
                    for (int page =1;page<=TotalPage;)
                    {
                        int i = page+len - 1;
                        if (i >= TotalPage)
                        {
                            i = TotalPage;
                            var range = new SplitRange() { StartPage = page, EndPage = i };
                            ranges.Add(range);
                            break;
                        }
                        else
                        {
                            var range = new SplitRange() { StartPage = page, EndPage = i };
                            ranges.Add(range);
                            page = i + 1;
                        }
                    }
                }
                return ranges;
            }
            else
            {
                Setting = Setting.Replace(" ", "").Replace("\t", "");
                var parts = Setting.Split(',');
                foreach (var part in parts)
                {
                    var r = new Regex(@"^([0-9]+)(\-[0-9]+){0,1}$");
                    var m = r.Match(part);
                    // Returns the ranges gathered before the first malformed part. An empty
                    // setting splits into one empty part, so it yields an empty list.
                    if (!m.Success)
                    {
                        Console.WriteLine("Parsing error:" + part);
                        return ranges;
                    }
                    if (m.Groups.Count == 3)
                    {
                        int start = GetPageNumber(m.Groups[1].Value.Trim('-'));
                        int end = GetPageNumber(m.Groups[2].Value.Trim('-'));
                        if (end == 0)
                        {
                            end = start;
                        }
                        // Parts outside the page count are skipped silently instead of ending the
                        // parse.
                        if (start > 0 && start<=TotalPage && end >= start && end<=TotalPage)
                        {
                            ranges.Add(new SplitRange() { StartPage = start, EndPage = end });
                        }
                    }
                }
                return ranges;
            }
        }
    }
    /// <summary>
    /// Bindable state for one file in the split list: selection, status, split mode, range texts
    /// and the output paths filled in later.
    /// </summary>
    class PDFSplitItem : INotifyPropertyChanged
    {
        bool? _isFileSelected = true;
        SplitRangeMode _splitMode = SplitRangeMode.Fixed;

        List<string> _outputFiles = new List<string>();

        private string _filePath;

        private int _pageCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public SourceFileType FileType { get; set; }

        /// <summary>
        /// Exceptions thrown by handlers are swallowed, so a failing subscriber cannot break the
        /// property setter that raised the event.
        /// </summary>
        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            catch
            { }
        }

        private FileCovertStatus _status;

        public FileCovertStatus ConvertStatus
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged();
            }
        }
        public SplitRangeMode SplitMode
        {
            get
            {
                return _splitMode;
            }
            set
            {
                _splitMode = value;
                RaisePropertyChanged();
                // SplitRangeText and SplitRangeHint both read SplitMode in their getters, so views
                // must re-read them when the mode changes.
                RaisePropertyChanged("SplitRangeText");
                RaisePropertyChanged("SplitRangeHint");
            }
        }
        /// <summary>
        /// These patterns are not anchored, so RangeTextCheck is true when the input holds at least
        /// one allowed character anywhere; "a1" passes in Fixed mode.
        /// </summary>
        static Regex reFixed = new Regex(@"[0-9]");
        static Regex reCustom = new Regex(@"[0-9,\-]");
        public bool RangeTextCheck(string input)
        {
            switch (SplitMode)
            {
                case SplitRangeMode.Custom:
                    return reCustom.IsMatch(input);
                case SplitRangeMode.Fixed:
                    return reFixed.IsMatch(input);
                default:
                    return false;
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

        /// <summary>
        /// Returns null when the file reports no pages. PageCount is set before SplitRangeText
        /// because the setter checks against it. The empty text is always valid, so it is stored as
        /// the fixed text and the custom text stays null.
        /// </summary>
        public static PDFSplitItem CreatePDFSplitItem(string file)
        {
            PDFSplitItem item = new PDFSplitItem();
            item.PageCount= pdfconverter.SyncfusionFunc.SyncfusionPDFConverter.GetPDFPageCount(file);
            if (item.PageCount <= 0)
            {
                return null;
            }
            item.SplitMode = SplitRangeMode.Fixed;
            item.SplitRangeText = "";
            item.ConvertFile = file;
            return item;
        }

        public string FileName
        {
            get
            {
                return string.IsNullOrWhiteSpace(_filePath) ? "" : Path.GetFileName(_filePath);
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread, so ConvertStatus and FileSelected handlers run off the UI
        /// thread. Loading is replaced by Loaded at once.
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

        public int PageCount { get => _pageCount; set { _pageCount = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Raises no notification, so bindings on FileName are not refreshed when the path changes.
        /// </summary>
        public string ConvertFile { get { return _filePath; } set { _filePath = value; } }

        /// <summary>
        /// First output path, or null before any output is recorded.
        /// </summary>
        public string OutputFile
        {
            get
            {
                return _outputFiles.Count == 0 ? null : _outputFiles[0];
            }
        }
        /// <summary>
        /// Returns the live list, so callers add paths to it directly and OutputFile reflects its
        /// first entry.
        /// </summary>
        public List<string> OutputFiles
        {
            get
            {
                return _outputFiles;
            }
        }
        public bool OutputFileIsDir { get; set; }

        public string SplitRangeHint
        {
            get
            {
                switch (SplitMode)
                {
                    case SplitRangeMode.Custom: return Properties.Resources.SplitCustomRangeHint.TrimStart();
                    case SplitRangeMode.Fixed: return Properties.Resources.SplitFixedRangeHint.TrimStart();
                    default: return "";
                }
            }
        }

        string _fixedRangeText;
        string _customRangeText;
        /// <summary>
        /// Each mode keeps its own text, so switching modes brings back what was last entered for
        /// that mode.
        /// </summary>
        public string SplitRangeText
        {
            get
            {
                return SplitMode == SplitRangeMode.Custom ? _customRangeText : _fixedRangeText;
            }
            set
            {
                string text = value;
                // Checked against the current SplitMode and PageCount. Invalid text shows a
                // message and returns, leaving the stored text for that mode unchanged.
                bool IsValid = SplitRangeCalculate.IsValid(SplitMode, PageCount, text);
                if (!IsValid)
                {
                    MessageBox.Show(Properties.Resources.FileMergeMsgInvalidPageRange);
                    return;
                }
                switch (SplitMode)
                {
                    case SplitRangeMode.Custom:
                        _customRangeText = text;
                        RaisePropertyChanged();
                        break;
                    case SplitRangeMode.Fixed:
                        _fixedRangeText = text;
                        RaisePropertyChanged();
                        break;
                }
            }
        }
    }
}
