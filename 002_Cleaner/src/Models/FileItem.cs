/*
 * Takes a snapshot of a file's full path, last write time, length and attributes when it is built.
 * GetFileItem wraps the constructor and returns null instead of throwing.
 */
using System;
using System.IO;

namespace Cleaner.Models
{
    public class FileItem
    {
        public FileItem(string path)
        {
            var info = new System.IO.FileInfo(path);
            Name = info.FullName;
            ModifiedTime = info.LastWriteTime;
            // FileInfo.Length throws when the path does not exist as a file, so a missing path or
            // a directory path fails here.
            Size = info.Length;
            Attributes = info.Attributes;
        }

        public string Name { get; set; }
        public DateTime ModifiedTime { get; set; }
        public long Size { get; set; }
        public FileAttributes Attributes { get; set; }

        /// <summary>
        /// Any exception from the constructor becomes null, so callers must check the result before
        /// using it.
        /// </summary>
        public static FileItem GetFileItem(string path)
        {
            try
            {
                return new FileItem(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
