/*
 * Holds audio properties parsed from ffmpeg's text media report and converts them to and from a
 * pipe-separated string. Parse runs one regular expression per field against the whole report.
 * When a pattern or its number parse fails, the numeric field is reset to zero, so a report
 * missing a field never leaves a stale value there. ToString and FromString form the stored round
 * trip, with the duration carried as total seconds.
 */
using System;
using System.Text.RegularExpressions;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    public class AudioAttributes
    {
        /// <summary>
        /// This is one shared instance, so every holder that does not call Duplicate refers to, and
        /// can change, the same object.
        /// </summary>
        public static AudioAttributes SampleAttribute = new AudioAttributes()
        {
            AudioType = "",
            BitRate = 192,
            Duration = new TimeSpan(0, 3, 0),
            Channels = 2,
            SampleRate = 44100,
            Title = "Hotel CA"
        };

        public double BitRate { get; set; }
        public int SampleRate { get; set; }
        public int Channels { get; set; }
        public TimeSpan Duration { get; set; }
        public string AudioType { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// All fields are value types or strings, so the copy is independent of the original.
        /// </summary>
        public AudioAttributes Duplicate()
        {
            return new AudioAttributes()
            {
                AudioType = AudioType,
                BitRate = BitRate,
                Channels = Channels,
                Duration = Duration,
                SampleRate = SampleRate,
                Title = Title
            };
        }
        public bool Parse(string ffmpeginfo)
        {
            // Any non-empty input returns true even when no pattern matches, so true does not mean
            // the text described audio.
            if (string.IsNullOrEmpty(ffmpeginfo))
                return false;

            // Title
            string regexpattern = @"title\s*:(.+)";
            // Matching is case-sensitive and takes the first "title:" occurrence, capturing up to
            // the end of that line.
            var m = Regex.Match(ffmpeginfo, regexpattern);
            if (m.Success)
            {
                Title = m.Groups[1].Value.Trim();
            }
            else
            {
                Title = string.Empty;
            }

            // Duration
            regexpattern = @"Duration:\s*([0-9\:\.]+)";
            var dur = Regex.Match(ffmpeginfo, regexpattern);
            if (dur.Success)
            {
                try
                {
                    // A capture such as "00:03:12.45" parses to 3 minutes 12.45 seconds; text that
                    // TimeSpan rejects yields zero instead of an exception.
                    Duration = TimeSpan.Parse(dur.Groups[1].Value);
                }
                catch (Exception)
                {
                    Duration = TimeSpan.Zero;
                }
            }
            else
            {
                Duration = TimeSpan.Zero;
            }

            //Audio Bitrate field, for example: Audio: mp3, 44100 Hz, stereo, s16p, 33 kb/s, 0.49 dB
            regexpattern = @"Audio.+?\s*([0-9\.]+)\s*kb/s";
            var audioBitrateMatch = Regex.Match(ffmpeginfo, regexpattern);
            if (audioBitrateMatch.Success)
            {
                try
                {
                    BitRate = double.Parse(audioBitrateMatch.Groups[1].Value);
                }
                catch (Exception)
                {
                    BitRate = 0.0;
                }
            }
            else
            {
                BitRate = 0.0;
            }

            //overall bitrate field, for example: bitrate: 86072 kb/s
            if (BitRate == 0)
            {
                // A zero from the audio-stream pattern, whether it did not match or matched a
                // literal 0, falls back to the report's overall "bitrate:" value, for example
                // 86072 from "bitrate: 86072 kb/s".
                regexpattern = @"bitrate:\s*([0-9\.]+)\s*kb/s";
                var overallBitrateMatch = Regex.Match(ffmpeginfo, regexpattern);
                if (overallBitrateMatch.Success)
                {
                    try
                    {
                        BitRate = double.Parse(overallBitrateMatch.Groups[1].Value);
                    }
                    catch (Exception)
                    {
                        BitRate = 0.0;
                    }
                }
                else
                {
                    BitRate = 0.0;
                }
            }


            //Sample Rate
            regexpattern = @"([0-9]+)\s*Hz";
            // Takes the first number followed by "Hz" anywhere in the report, for example 44100
            // from "44100 Hz".
            var sampleRateMatch = Regex.Match(ffmpeginfo, regexpattern);
            if (sampleRateMatch.Success)
            {
                try
                {
                    SampleRate = int.Parse(sampleRateMatch.Groups[1].Value);
                }
                catch (Exception)
                {
                    SampleRate = 0;
                }
            }
            else
            {
                SampleRate = 0;
            }


            //Audio Type
            regexpattern = @"[A|a]udio:\s*(\S+?)[\s,]+";
            var match = Regex.Match(ffmpeginfo, regexpattern);
            // Unlike the numeric fields, AudioType keeps its previous value when no codec follows
            // "Audio:"; for example, "Audio: mp3, 44100 Hz" gives "mp3".
            if (match.Success)
            {
                AudioType = match.Groups[1].Value;
            }

            regexpattern = @"[A|a]udio:.*stereo.*";
            var stereoMatch = Regex.Match(ffmpeginfo, regexpattern);
            // Channels is only ever set to 2 here; any other layout leaves the existing value
            // untouched.
            if (stereoMatch.Success)
            {
                Channels = 2;
            }

            return true;
        }

        public override string ToString()
        {
            // Writes the six fields in the order FromString reads them, for example
            // "mp3|192|2|180|44100|Title" for three minutes.
            return $"{AudioType}|{BitRate}|{Channels}|{Duration.TotalSeconds}|{SampleRate}|{Title}";
        }

        public static AudioAttributes FromString(string attrString)
        {
            var attr = new AudioAttributes();
            var items = attrString.Split('|');
            // With fewer than five fields every property keeps its default; a sixth field, when
            // present, becomes the title.
            if (items.Length > 4)
            {
                attr.AudioType = items[0];
                attr.BitRate = int.Parse(items[1]);
                attr.Channels = int.Parse(items[2]);
                attr.Duration = TimeSpan.FromSeconds(double.Parse(items[3]));
                attr.SampleRate = int.Parse(items[4]);
            }
            if (items.Length > 5)
            {
                attr.Title = items[5];
            }
            return attr;
        }
    }
}
