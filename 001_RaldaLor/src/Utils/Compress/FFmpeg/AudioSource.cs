/*
 * Describes an audio file in a conversion list: its path, format, size, parsed AudioAttributes and
 * optional conversion parameters, plus text properties for list display. ToXmlElement and
 * FromXmlElement persist it. The attributes are carried as their pipe-separated string, so they
 * round-trip through AudioAttributes.ToString and FromString.
 */
using System;
using System.Xml;
using RaldaLor.Utils.Compress.FFmpeg;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    public class AudioSource : ICloneable
    {

        /// <summary>
        /// Both samples refer to the same AudioAttributes.SampleAttribute object rather than to
        /// copies.
        /// </summary>
        public static AudioSource SampleSource = new AudioSource()
        {
            FilePath = @"c:\test\sample.mp3",
            FormatName = "mp3",
            FileSize = 5 * 1024 * 1024,
            Attributes = AudioAttributes.SampleAttribute,
            AudioParameter = null
        };

        public static AudioSource TargetSample = new AudioSource()
        {
            FilePath = @"c:\test\output.mp3",
            FormatName = "wma",
            FileSize = 5 * 1024 * 1024,
            Attributes = AudioAttributes.SampleAttribute,
            AudioParameter = AudioConvertParameter.SampleConvertParameter
        };

        public AudioAttributes Attributes { get; set; }

        /// <summary>
        /// Duration, DurationStr, AudioType and BitrateKB read Attributes directly and throw when
        /// it is null.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return Attributes.Duration;
            }
        }
        public string DurationStr
        {
            get
            {
                // Only the hour, minute and second components are shown, so 3 minutes gives
                // "00:03:00" and whole days are dropped.
                return Attributes.Duration.ToString(@"hh\:mm\:ss");
            }
        }
        public long FileSize { get; set; }
        public string FileSizeInMB
        {
            get
            {
                if (FileSize > 0)
                {
                    // For example, 5 * 1024 * 1024 bytes gives "5 MB"; a zero or negative size
                    // shows "auto".
                    return $"{Math.Round(FileSize / (1024.0 * 1024), 2)} MB";
                }
                else
                {
                    return "auto";
                }
            }
        }
        public string FilePath { get; set; }
        public string FormatName { get; set; }
        public AudioConvertParameter AudioParameter { get; set; }


        #region list data binding only

        public string PreviewImagePath
        {
            get
            {
                return @"pack://application:,,,/Images/Preview_Audio4x.png";
            }
        }

        public string AudioType
        {
            get
            {
                return Attributes.AudioType?.ToUpper();
            }
        }

        public string BitrateKB
        {
            get
            {
                // For example, 192 gives "192kb"; zero shows "auto".
                if (Attributes.BitRate != 0)
                    return $"{Attributes.BitRate}kb";
                else
                    return "auto";
            }
        }

        #endregion

        public XmlElement ToXmlElement(XmlDocument doc, string Name)
        {
            var ele = doc.CreateElement(Name);
            // Throws when the AudioType of a non-null Attributes is null.
            if (this.Attributes != null)
            {
                ele.SetAttribute("AudioType", this.AudioType.ToString());
                // The AudioType and Duration attributes are written out only; FromXmlElement
                // restores both from the Attributes string instead.
                ele.SetAttribute("Duration", this.Duration.ToString());
            }
            ele.SetAttribute("FileSize", this.FileSize.ToString());
            ele.SetAttribute("FormatName", this.FormatName);
            ele.SetAttribute("FilePath", this.FilePath);

            if (this.Attributes != null)
            {
                ele.SetAttribute("Attributes", this.Attributes.ToString());
            }

            if (this.AudioParameter != null)
            {
                ele.SetAttribute("AudioParameter", this.AudioParameter.ToString());
            }
            return ele;
        }

        public static AudioSource FromXmlElement(XmlElement element)
        {
            var source = new AudioSource();
            source.FormatName = element.GetAttribute("FormatName");
            source.FilePath = element.GetAttribute("FilePath");
            // FileSize is required: a missing attribute reads as an empty string and long.Parse
            // throws.
            source.FileSize = long.Parse(element.GetAttribute("FileSize"));

            var para = element.GetAttribute("AudioParameter");
            if (!string.IsNullOrEmpty(para))
            {
                source.AudioParameter = AudioConvertParameter.FromString(para);
            }
            else
            {
                source.AudioParameter = null;
            }

            var attr = element.GetAttribute("Attributes");
            // A missing or empty attribute string leaves the matching member null rather than a
            // default object.
            if (!string.IsNullOrEmpty(attr))
            {
                source.Attributes = AudioAttributes.FromString(attr);
            }
            else
            {
                source.Attributes = null;
            }

            return source;
        }

        public object Clone()
        {
            // Attributes are deep-copied but AudioParameter is shared with the source; a null
            // Attributes stays null.
            return new AudioSource()
            {
                Attributes = Attributes?.Duplicate(),
                FilePath = FilePath,
                FileSize = FileSize,
                FormatName = FormatName,
                AudioParameter = AudioParameter
            };
        }
    }
}
