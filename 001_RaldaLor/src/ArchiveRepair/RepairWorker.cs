using SharpCompress.Readers;
using System;
using System.IO;
using System.IO.Compression;

namespace RaldaLor.ArchiveRepair
{
    /// <summary>
    /// Repairs a zip: reads the entries one by one by their local headers (not the central directory) and writes the readable ones to a new zip
    /// </summary>
    public class RepairWorker
    {
        /// <summary>
        /// True when at least one entry was copied
        /// </summary>
        public bool RepairZipFile(string srcFile, string destFile)
        {
            // Counts only entries fully written to the output; the result is true when at least
            // one got through, even if a later step failed.
            int count = 0;
            try
            {
                // Disposing the ZipArchive writes the new central directory, so the output is
                // complete only after this block ends.
                using (var input = File.OpenRead(srcFile))
                using (var reader = ReaderFactory.Open(input, new ReaderOptions()))
                using (var output = new ZipArchive(File.Create(destFile), ZipArchiveMode.Create))
                {
                    while (true)
                    {
                        // A failure while moving to the next local header ends the walk; entries
                        // already written stay in the output.
                        try
                        {
                            if (!reader.MoveToNextEntry())
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.writelog("RepairZipFile stopped: " + ex.Message);
                            break;
                        }
                        if (reader.Entry.IsDirectory)
                        {
                            continue;
                        }

                        // The entry is read in full before anything is written, so an entry that
                        // fails halfway never gets a partial copy in the output.
                        var data = new MemoryStream();
                        try
                        {
                            using (var entryStream = reader.OpenEntryStream())
                            {
                                entryStream.CopyTo(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only this entry is dropped; the loop goes on with the next header.
                            Log.writelog("RepairZipFile skipped " + reader.Entry.Key + ": " + ex.Message);
                            continue;
                        }

                        var newEntry = output.CreateEntry(reader.Entry.Key);
                        if (reader.Entry.LastModifiedTime.HasValue)
                        {
                            newEntry.LastWriteTime = reader.Entry.LastModifiedTime.Value;
                        }
                        using (var entryStream = newEntry.Open())
                        {
                            // Rewinds the buffer that was just filled, or nothing would be copied.
                            data.Position = 0;
                            data.CopyTo(entryStream);
                        }
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Also reached when the source can't be opened or the destination can't be
                // created; then count stays 0.
                Log.writelog("RepairZipFile failed: " + ex.Message);
            }
            return count > 0;
        }
    }
}
