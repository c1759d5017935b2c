/*
 * Plain holder pairing a file name with an unsigned 64-bit size. Both values are set by the
 * constructor and stay writable, and no change notifications are raised.
 */
namespace RaldaLor.Models
{
    public class ExtractFileInfo
    {
        public ExtractFileInfo(string fileName,ulong fileSize)
        {
            FileName = fileName;
            FileSize = fileSize;
        }

        string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        ulong _fileSize;

        public ulong FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

    }
}
