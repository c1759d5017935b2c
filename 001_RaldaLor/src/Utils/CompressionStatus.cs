namespace RaldaLor.Utils
{
    /// <summary>
    /// Values follow the declaration order from 0; reordering changes them.
    /// </summary>
    public enum CompressionStatus
    {
        Prepare,
        Loading,
        Loaded,
        Compressing,
        Succeed,
        Failed,
        FileInvalid
    }
}
