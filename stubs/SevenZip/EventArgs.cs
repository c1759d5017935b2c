// Stand-in for the SevenZipSharp library (not served as a package): the event arguments the
// extractor and the compressor raise.
using System;

namespace SevenZip
{
    public class PercentDoneEventArgs : EventArgs
    {
        public PercentDoneEventArgs(byte percentDone)
        {
            PercentDone = percentDone;
        }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public byte PercentDone { get; }
    }

    public class ProgressEventArgs : PercentDoneEventArgs
    {
        public ProgressEventArgs(byte percentDone, byte percentDelta) : base(percentDone)
        {
            PercentDelta = percentDelta;
        }

        public byte PercentDelta { get; }
    }

    public class FileInfoEventArgs : PercentDoneEventArgs
    {
        public FileInfoEventArgs(ArchiveFileInfo fileInfo, byte percentDone) : base(percentDone)
        {
            FileInfo = fileInfo;
        }

        public ArchiveFileInfo FileInfo { get; }
    }

    public class FileNameEventArgs : PercentDoneEventArgs
    {
        public FileNameEventArgs(string fileName, byte percentDone) : base(percentDone)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// Raised before an existing file is overwritten: Cancel skips the entry, a changed
    /// FileName writes it there instead.
    /// </summary>
    public class FileOverwriteEventArgs : EventArgs
    {
        public FileOverwriteEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
        public bool Cancel { get; set; }
    }

    public class IntEventArgs : EventArgs
    {
        public IntEventArgs(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    /// <summary>
    /// Raised when the archive needs a password the extractor does not hold. Handlers set
    /// Password, or Cancel; a cancel or a blank password makes the operation throw.
    /// </summary>
    public class GetArchivePasswordEventArgs : EventArgs
    {
        public string Password { get; set; }
        public bool Cancel { get; set; }
    }
}
