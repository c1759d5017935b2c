namespace RaldaLor.Utils
{
    /// <summary>
    /// Compression strength; the values 0, 1 and 2 are compared as numbers and passed on as the PDF level.
    /// </summary>
    public enum CompressionCustomLevel
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
