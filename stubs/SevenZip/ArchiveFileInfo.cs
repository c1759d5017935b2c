// Stand-in for the SevenZipSharp library (not served as a package): one archive entry and one
// archive property as the extractor lists them.
using System;

namespace SevenZip
{
    /// <summary>
    /// FileName uses '\' between folders and has no trailing '\' for folders. Index is the
    /// entry's position in the archive, the number SevenZipCompressor.ModifyArchive takes.
    /// </summary>
    public struct ArchiveFileInfo
    {
        public int Index { get; set; }
        public string FileName { get; set; }
        public DateTime LastWriteTime { get; set; }
        public ulong Size { get; set; }
        public bool IsDirectory { get; set; }
        public bool Encrypted { get; set; }
        public int Crc { get; set; }
    }

    public struct ArchiveProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
