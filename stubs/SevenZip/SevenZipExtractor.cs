// Stand-in for the SevenZipSharp library (not served as a package): SevenZipExtractor reads
// zip, 7z, rar and gz through SharpCompress, tar through System.Formats.Tar (which keeps PAX
// header records out of the entries). Other formats (dmg, ...) are refused in the constructor.
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Common.Rar;
using SharpCompress.Readers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Formats.Tar;
using System.IO;
using System.Linq;

namespace SevenZip
{
    /// <summary>
    /// The archive is opened anew for each listing or extraction and closed again, so nothing is
    /// held open between calls. A password comes from the constructor or from GetArchivePassword
    /// and is kept until PasswordClear.
    /// </summary>
    public sealed class SevenZipExtractor : IDisposable
    {
        private readonly string _fileName;
        private readonly InArchiveFormat _format;
        private string _password;
        // True when _password was given by GetArchivePassword. A wrong password from the
        // constructor leads to one more request; a wrong answer to a request makes the call throw.
        private bool _isPasswordFromEvent;
        private bool _isEncryptedInUse;
        private ReadOnlyCollection<ArchiveFileInfo> _archiveFileData;
        private ReadOnlyCollection<ArchiveProperty> _archiveProperties;
        private ulong _totalBytes;
        private ulong _doneBytes;
        private byte _percentDone;

        public event EventHandler<GetArchivePasswordEventArgs> GetArchivePassword;
        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>
        /// format (InArchiveFormat)(-1) detects the format from the content.
        /// </summary>
        public SevenZipExtractor(string archiveFullName, InArchiveFormat format)
            : this(archiveFullName, null, format)
        {
        }

        public SevenZipExtractor(string archiveFullName, string password, InArchiveFormat format)
        {
            _fileName = archiveFullName;
            _password = string.IsNullOrEmpty(password) ? null : password;
            _format = DetectFormat(archiveFullName, format);
        }

        public string FileName => _fileName;

        public InArchiveFormat Format => _format;

        /// <summary>
        /// Read on first use; throws when the archive cannot be read or a needed password is
        /// refused or wrong.
        /// </summary>
        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData
        {
            get
            {
                if (_archiveFileData == null)
                {
                    Run(ReadEntries);
                }
                return _archiveFileData;
            }
        }

        /// <summary>
        /// Holds "Comment" when the archive has one (zip, rar).
        /// </summary>
        public ReadOnlyCollection<ArchiveProperty> ArchiveProperties
        {
            get
            {
                if (_archiveProperties == null && ArchiveFileData != null)
                {
                    _archiveProperties = ReadProperties();
                }
                return _archiveProperties;
            }
        }

        public void ExtractArchive(string directory)
        {
            Extract(directory, null);
        }

        /// <summary>
        /// Names are matched exactly as ArchiveFileData lists them and written under directory by
        /// their path in the archive.
        /// </summary>
        public void ExtractFiles(string directory, params string[] fileNames)
        {
            Extract(directory, new HashSet<string>(fileNames.Select(n => n.Replace('/', '\\')), StringComparer.Ordinal));
        }

        /// <summary>
        /// Reads every entry without writing it. On failure errorType is 2 and errorCode an
        /// OperationResult: HeadersError when the list could not be read, DataError otherwise.
        /// </summary>
        public bool Check(ref int errorType, ref int errorCode)
        {
            try
            {
                Extract(null, null);
                return true;
            }
            catch
            {
                errorType = 2;
                errorCode = (int)(_archiveFileData == null ? OperationResult.HeadersError : OperationResult.DataError);
                return false;
            }
        }

        /// <summary>
        /// The next entry that needs a password raises GetArchivePassword again.
        /// </summary>
        public void PasswordClear()
        {
            _password = null;
            _isPasswordFromEvent = false;
        }

        /// <summary>
        /// Nothing is held open between calls, so this may run any number of times.
        /// </summary>
        public void Dispose()
        {
        }

        private static InArchiveFormat DetectFormat(string file, InArchiveFormat format)
        {
            if (format == InArchiveFormat.Dmg)
            {
                throw new NotSupportedException("No package reads " + format + " archives: " + file);
            }
            using (var stream = File.OpenRead(file))
            {
                if (ArchiveFactory.IsArchive(stream, out ArchiveType? type, 65536))
                {
                    switch (type)
                    {
                        case ArchiveType.Zip: return InArchiveFormat.Zip;
                        case ArchiveType.SevenZip: return InArchiveFormat.SevenZip;
                        case ArchiveType.Rar: return InArchiveFormat.Rar;
                        case ArchiveType.Tar: return InArchiveFormat.Tar;
                        case ArchiveType.GZip: return InArchiveFormat.GZip;
                    }
                }
            }
            throw new NotSupportedException("Not a readable archive: " + file);
        }

        /// <summary>
        /// Opens the archive with all its volumes (null for tar, which ReadTar reads), runs
        /// operation and closes it.
        /// A missing password, or a wrong one from the constructor, raises GetArchivePassword
        /// once and runs operation again.
        /// </summary>
        private void Run(Action<IArchive> operation)
        {
            bool isAsked = false;
            while (true)
            {
                bool isOpened = false;
                _isEncryptedInUse = false;
                // The volumes are opened here so they are closed even when opening the archive
                // fails (SharpCompress leaves a file it opened itself open then).
                var volumes = _format == InArchiveFormat.Tar
                    ? new List<Stream>()
                    : ArchiveFactory.GetFileParts(_fileName).Select(p => (Stream)File.OpenRead(p)).ToList();
                try
                {
                    using (IArchive archive = volumes.Count == 0 ? null : ArchiveFactory.Open(volumes, new ReaderOptions { Password = _password }))
                    {
                        isOpened = true;
                        operation(archive);
                    }
                    return;
                }
                catch (Exception ex) when (!isAsked && IsPasswordFailure(ex, isOpened))
                {
                    AskPassword();
                    isAsked = true;
                }
                finally
                {
                    volumes.ForEach(v => v.Dispose());
                }
            }
        }

        private bool IsPasswordFailure(Exception ex, bool isOpened)
        {
            if (_password == null)
            {
                return ex is CryptographicException;
            }
            // 7z opens with the password only when its list is encrypted.
            return !_isPasswordFromEvent
                && (ex is CryptographicException || _isEncryptedInUse || (!isOpened && _format == InArchiveFormat.SevenZip));
        }

        private void AskPassword()
        {
            var e = new GetArchivePasswordEventArgs();
            GetArchivePassword?.Invoke(this, e);
            if (e.Cancel || string.IsNullOrWhiteSpace(e.Password))
            {
                throw new CryptographicException("No password was given for " + _fileName);
            }
            _password = e.Password;
            _isPasswordFromEvent = true;
        }

        private void ReadEntries(IArchive archive)
        {
            var list = new List<ArchiveFileInfo>();
            if (archive == null)
            {
                ReadTar((entry, index) => list.Add(new ArchiveFileInfo
                {
                    Index = index,
                    FileName = ToName(entry.Name, entry.EntryType == TarEntryType.Directory),
                    LastWriteTime = entry.ModificationTime.LocalDateTime,
                    Size = (ulong)entry.Length,
                    IsDirectory = entry.EntryType == TarEntryType.Directory
                }));
            }
            else
            {
                foreach (var entry in archive.Entries)
                {
                    var time = entry.LastModifiedTime;
                    list.Add(new ArchiveFileInfo
                    {
                        Index = list.Count,
                        FileName = ToName(entry.Key, entry.IsDirectory),
                        LastWriteTime = time == null || time.Value.Year <= 1970 ? File.GetLastWriteTime(_fileName)
                            : time.Value.Kind == DateTimeKind.Utc ? time.Value.ToLocalTime() : time.Value,
                        Size = (ulong)Math.Max(0, entry.Size),
                        IsDirectory = entry.IsDirectory,
                        Encrypted = entry.IsEncrypted,
                        // SharpCompress checks rar itself: a split entry stores a CRC per volume,
                        // an encrypted RAR5 one a keyed CRC.
                        Crc = _format == InArchiveFormat.Rar ? 0 : (int)entry.Crc
                    });
                }
            }
            _archiveFileData = list.AsReadOnly();
        }

        private ReadOnlyCollection<ArchiveProperty> ReadProperties()
        {
            string comment = null;
            try
            {
                if (_format == InArchiveFormat.Zip)
                {
                    using (var zip = Ionic.Zip.ZipFile.Read(_fileName))
                    {
                        comment = zip.Comment;
                    }
                }
                else if (_format == InArchiveFormat.Rar)
                {
                    Run(archive => { comment = archive.Volumes.OfType<RarVolume>().FirstOrDefault()?.Comment; });
                }
            }
            catch
            {
            }
            var properties = new List<ArchiveProperty>();
            if (!string.IsNullOrEmpty(comment))
            {
                properties.Add(new ArchiveProperty { Name = "Comment", Value = comment });
            }
            return properties.AsReadOnly();
        }

        /// <summary>
        /// '\' between folders, no trailing '\'; a gzip without a stored name gets the archive's
        /// name less its extension.
        /// </summary>
        private string ToName(string key, bool isDirectory)
        {
            string name = string.IsNullOrEmpty(key) ? Path.GetFileNameWithoutExtension(_fileName) : key.Replace('/', '\\');
            return isDirectory ? name.TrimEnd('\\') : name;
        }

        /// <summary>
        /// Hands each tar entry with its position to action; global PAX records are not entries.
        /// </summary>
        private void ReadTar(Action<TarEntry, int> action)
        {
            using (var reader = new TarReader(File.OpenRead(_fileName)))
            {
                int index = 0;
                TarEntry entry;
                while ((entry = reader.GetNextEntry()) != null)
                {
                    if (entry.EntryType != TarEntryType.GlobalExtendedAttributes)
                    {
                        action(entry, index++);
                    }
                }
            }
        }

        /// <summary>
        /// directory null only reads the entries (Check).
        /// </summary>
        private void Extract(string directory, HashSet<string> names)
        {
            var wanted = ArchiveFileData.Where(i => names == null || names.Contains(i.FileName)).ToList();
            Run(archive =>
            {
                if (_password == null && wanted.Any(i => i.Encrypted))
                {
                    throw new CryptographicException("A password is needed for " + _fileName);
                }
                _totalBytes = 0;
                _doneBytes = 0;
                _percentDone = 0;
                foreach (var info in wanted)
                {
                    _totalBytes += info.Size;
                }

                if (archive == null)
                {
                    var byIndex = wanted.ToDictionary(i => i.Index);
                    ReadTar((entry, index) =>
                    {
                        if (byIndex.TryGetValue(index, out ArchiveFileInfo info))
                        {
                            WriteEntry(directory, info, () => entry.DataStream ?? Stream.Null);
                        }
                    });
                }
                else if (archive.IsSolid)
                {
                    // A solid archive is read in one pass; entries are matched by name.
                    var byName = new Dictionary<string, ArchiveFileInfo>();
                    foreach (var info in wanted)
                    {
                        byName.TryAdd(info.FileName, info);
                    }
                    using (var reader = archive.ExtractAllEntries())
                    {
                        while (reader.MoveToNextEntry())
                        {
                            if (byName.Remove(ToName(reader.Entry.Key, reader.Entry.IsDirectory), out ArchiveFileInfo info))
                            {
                                WriteEntry(directory, info, reader.OpenEntryStream);
                            }
                        }
                    }
                }
                else
                {
                    var byIndex = wanted.ToDictionary(i => i.Index);
                    int index = 0;
                    foreach (var entry in archive.Entries)
                    {
                        if (byIndex.TryGetValue(index++, out ArchiveFileInfo info))
                        {
                            WriteEntry(directory, info, entry.OpenEntryStream);
                        }
                    }
                }
                ReportProgress(0, true);
            });
            if (directory != null)
            {
                ExtractionFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private void WriteEntry(string directory, ArchiveFileInfo info, Func<Stream> open)
        {
            string path = directory == null ? null : TargetPath(directory, info.FileName);
            if (directory != null)
            {
                if (path == null)
                {
                    return;
                }
                if (info.IsDirectory)
                {
                    Directory.CreateDirectory(path);
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (File.Exists(path))
                {
                    FileExists?.Invoke(this, new FileOverwriteEventArgs());
                    File.SetAttributes(path, FileAttributes.Normal);
                }
                FileExtractionStarted?.Invoke(this, new FileInfoEventArgs());
            }
            else if (info.IsDirectory)
            {
                return;
            }

            _isEncryptedInUse = info.Encrypted;
            try
            {
                var crc = new Ionic.Crc.CRC32();
                using (var source = open())
                using (var target = path == null ? Stream.Null : File.Create(path))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        crc.SlurpBlock(buffer, 0, read);
                        ReportProgress((ulong)read, false);
                    }
                }
                // SharpCompress does not check the CRC of zip and 7z entries; AES (AE-2) zip
                // entries and tar store none (0).
                if (info.Crc != 0 && crc.Crc32Result != info.Crc)
                {
                    throw new InvalidDataException("CRC failed: " + info.FileName);
                }
            }
            catch
            {
                if (path != null && File.Exists(path))
                {
                    File.Delete(path);
                }
                throw;
            }
            _isEncryptedInUse = false;
            if (path != null)
            {
                File.SetLastWriteTime(path, info.LastWriteTime);
            }
        }

        private void ReportProgress(ulong bytes, bool isDone)
        {
            _doneBytes += bytes;
            byte percent = isDone || _totalBytes == 0 ? (byte)100 : (byte)Math.Min(100, _doneBytes * 100 / _totalBytes);
            if (percent != _percentDone)
            {
                _percentDone = percent;
                Extracting?.Invoke(this, new ProgressEventArgs(percent));
            }
        }

        /// <summary>
        /// The entry's path under directory, with characters a file name cannot hold replaced by
        /// '_'; null for an entry without a name.
        /// </summary>
        private static string TargetPath(string directory, string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var parts = name.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => new string(p.Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray()))
                .ToArray();
            return parts.Length == 0 ? null : Path.Combine(directory, Path.Combine(parts));
        }
    }
}
