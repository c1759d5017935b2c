// Stand-in for the SevenZipSharp library (not served as a package): the format, level, mode and
// result enums RaldaLor uses. Reading is handed on to SharpCompress, writing zip to DotNetZip.
namespace SevenZip
{
    /// <summary>
    /// Formats an extractor can be asked for. A cast of -1 means "detect from the content".
    /// Dmg is named by the callers but no served package reads it, so it is refused.
    /// </summary>
    public enum InArchiveFormat
    {
        SevenZip,
        GZip,
        Rar,
        Tar,
        Zip,
        Dmg
    }

    /// <summary>
    /// Formats a compressor can be asked for. Only Zip is written.
    /// </summary>
    public enum OutArchiveFormat
    {
        Zip
    }

    /// <summary>
    /// Fast is the only level the callers ask for.
    /// </summary>
    public enum CompressionLevel
    {
        Fast
    }

    public enum CompressionMode
    {
        Create,
        Append
    }

    /// <summary>
    /// The error codes SevenZipExtractor.Check reports.
    /// </summary>
    public enum OperationResult
    {
        DataError,
        HeadersError
    }
}
