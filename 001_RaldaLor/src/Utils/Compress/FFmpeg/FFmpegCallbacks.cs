namespace RaldaLor.Utils.Compress.FFmpeg
{
    /// <summary>
    /// Receives each line ffmpeg writes while it runs.
    /// </summary>
    public delegate void ScreenOutputCallback(string line);

    public delegate void LoadingProgressCallback(double progress);
}
