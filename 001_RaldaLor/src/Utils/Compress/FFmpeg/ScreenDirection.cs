namespace RaldaLor.Utils.Compress.FFmpeg
{
    /// <summary>
    /// Values follow the declaration order from 0; reordering changes them.
    /// </summary>
    public enum ScreenDirection
    {
        MatchSource,
        Landscape,
        Vertical,
        Horizontal
    }
}
