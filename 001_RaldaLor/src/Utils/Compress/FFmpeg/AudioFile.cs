/*
 * Wraps one audio file with its size, its name parts and the attributes parsed from ffmpeg's
 * report. ParseAudioFile asks a new FFConverter for the media report, fills the file facts from
 * the file system, then parses the report into AudioAttributes. It returns null when no report is
 * produced.
 */
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    /// <summary>
    /// object that store audio files for conversion
    /// </summary>
    public class AudioFile
    {
        private string _Path = null; //path to audio file

        #region properties


        [Category("GeneralInfo"), ReadOnly(true)]
        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }

        /// <summary>
        /// Null while Attributes is unset.
        /// </summary>
        public string AudioFormat => Attributes?.AudioType;


        public string RawInfo { get; set; } //temp variable that store original information gather by FFMPEG

        public bool infoGathered { get; set; } //whether infomation of this file has been gathered

        public bool isValid { get; set; } //when obtaining video info, make sure no exception occurred

        public AudioAttributes Attributes { get; set; } //store info about video file, such as, duration, filesize, resolution, etc.

        [Category("GeneralInfo"), ReadOnly(true)]
        public string Extension { get; set; }


        [Category("GeneralInfo"), ReadOnly(true)]
        public string FileName { get; set; }


        [Category("GeneralInfo"), ReadOnly(true)]
        public string FileNameWithoutExtension
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(FileName);
            }
        }

        [Category("GeneralInfo"), ReadOnly(true)]
        public long FileSize { get; set; }


        [Category("Media Info"), ReadOnly(true)]
        public string AudioName
        {
            get
            {
                // Falls back to the file name when the report had no title or no attributes were
                // parsed.
                if (!string.IsNullOrEmpty(Attributes?.Title))
                {
                    return Attributes.Title;
                }
                else
                {
                    return FileName;
                }
            }
        }

        #endregion

        public AudioFile()
        {
        }

        public static async Task<AudioFile> ParseAudioFile(string AudioFilePath)
        {

            var ff = new FFConverter();
            // A null or empty report means ffmpeg gave nothing usable, so no object is built.
            var info = await ff.GetMediaInfo(AudioFilePath);
            if (string.IsNullOrEmpty(info))
            {
                return null;
            }
            var audioFile = new AudioFile();
            audioFile.RawInfo = info;
            var fi = new System.IO.FileInfo(AudioFilePath);
            // FileInfo.Length throws when the file does not exist, so a missing path fails here
            // rather than returning null.
            audioFile.FileSize = fi.Length;
            audioFile.Path = AudioFilePath;

            // Stays false until parsing succeeds, so a partly filled object is never marked valid.
            audioFile.isValid = false;
            audioFile.FileName = fi.Name;
            audioFile.Extension = fi.Extension;

            var attrib = new AudioAttributes();
            if (attrib.Parse(info))
            {
                audioFile.Attributes = attrib;
                (audioFile).infoGathered = true;
                (audioFile).isValid = true;
                return audioFile;
            }

            return null;
        }


    }
}
