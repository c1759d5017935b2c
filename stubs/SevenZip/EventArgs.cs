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
        public ProgressEventArgs(byte percentDone) : base(percentDone)
        {
        }
    }

    /// <summary>
    /// Raised as an entry starts to be written; its handlers read nothing from it.
    /// </summary>
    public class FileInfoEventArgs : EventArgs
    {
    }

    public class FileNameEventArgs : PercentDoneEventArgs
    {
        public FileNameEventArgs(byte percentDone) : base(percentDone)
        {
        }
    }

    /// <summary>
    /// Raised before an existing file is overwritten; its handlers read nothing from it.
    /// </summary>
    public class FileOverwriteEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised when the entries to compress are known; its handlers read nothing from it.
    /// </summary>
    public class IntEventArgs : EventArgs
    {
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
