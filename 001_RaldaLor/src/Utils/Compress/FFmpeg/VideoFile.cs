using System;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    /// <summary>
    /// A video file and the information FFConverter.GetVideoInfo reads from ffmpeg's output.
    /// </summary>
    public class VideoFile
    {
        /// <summary>
        /// Only Path is set here; the rest keep their defaults (null, zero, false) until the info
        /// is read.
        /// </summary>
        public VideoFile(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        public string RawInfo { get; set; } //ffmpeg's output about the file

        public bool infoGathered { get; set; } //whether the information has been parsed

        public bool isValid { get; set; } //whether anything could be read from the output

        public TimeSpan Duration { get; set; }

        public double BitRate { get; set; } //kb/s

        public string AudioFormat { get; set; }

        public string VideoFormat { get; set; }

        public double Framerate { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
