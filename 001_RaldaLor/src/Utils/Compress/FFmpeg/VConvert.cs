/*
 * Models the settings for an FFmpeg-based video conversion: resolution, bitrate, codec, frame rate
 * and audio settings. It also defines the profiles and format descriptions that bundle those
 * settings together. ConvertProfile combines a VideoResolution, VideoBitrate, VideoFrameRate,
 * VideoCodec and an optional AudioProfile, and FileConvertProfile wraps one ConvertProfile with a
 * file format name and two indexes. Settings are saved and restored through paired
 * ToXmlElement/FromXmlElement methods, using nested XML elements for profiles and pipe- or
 * colon-separated strings for resolutions and parameters, so each writer and its reader must keep
 * the same field order. The Duplicate methods build fresh nested objects, so editing a copy leaves
 * the source profile unchanged.
 */
using System.Collections.Generic;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    public class VideoResolution
    {
        /// <summary>
        /// Shared, mutable list of built-in resolutions. GetPredefinedProfiles hands these same
        /// instances to profiles, so changing one through a profile also changes the list entry.
        /// The first entry uses 0 x 0, which ToString renders as "auto".
        /// </summary>
        public static List<VideoResolution> PredefinedResolution = new List<VideoResolution>()
        {
            new VideoResolution("Match Source","auto",0,0, ScreenDirection.MatchSource), 
            new VideoResolution("4k","4k",3840, 2160,ScreenDirection.MatchSource),
            new VideoResolution("HD 1080p","1080p",1920,1080,ScreenDirection.MatchSource),
            new VideoResolution("HD 720p","720p",1280,720,ScreenDirection.MatchSource),
            new VideoResolution("SD 480p","480p",640,480,ScreenDirection.MatchSource)
        };

        /// <summary>
        /// Builds the same 0 x 0 match-source value as the first predefined entry, except that
        /// ShortName is left null here.
        /// </summary>
        public VideoResolution()
        {
            Name = "Match Source";
            Width = 0;
            Height = 0;
            Direction = ScreenDirection.MatchSource;
        }

        public VideoResolution(string name, string shortName, int width, int height, ScreenDirection direction)
        {
            Name = name;
            Width = width;
            Height = height;
            ShortName = shortName;
            Direction = direction;
        }

        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ScreenDirection Direction { get; set; }
        public string ShortName { get; set; }

        /// <summary>
        /// Width divided by height, computed in double so integer division does not truncate it,
        /// for example 1920/1080 gives about 1.778. A zero height returns 0 instead of dividing by
        /// zero.
        /// </summary>
        public double Ratio
        {
            get
            {
                if (Height != 0)
                {
                    return (double) Width/Height;
                }

                return 0;
            }
        }

        public string Text
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Either dimension being zero means the size follows the source, so "auto" is returned.
        /// Otherwise the result is "width * height", for example "1920 * 1080".
        /// </summary>
        public override string ToString()
        {
            if (Width == 0 || Height == 0)
                return "auto";
            return string.Format("{0} * {1}", Width, Height);
        }

        /// <summary>
        /// Writes Name|ShortName|Width|Height|Direction, which is the five-cell form FromXMLString
        /// reads back. For example "HD 1080p|1080p|1920|1080|MatchSource", where the enum is
        /// written by name.
        /// </summary>
        public string ToXMLString()
        {
            return string.Format("{0}|{1}|{2}|{3}|{4}",Name,ShortName,Width,Height, Direction);
        }

        /// <summary>
        /// Starts from a match-source value, so any field missing from the string keeps that
        /// default.
        /// </summary>
        public static VideoResolution FromXMLString(string str)
        {
            var value = new VideoResolution("Match Source", "auto", 0, 0, ScreenDirection.MatchSource);
            var arrayCells = str.Split('|');
            // Four or more cells are read as Name|ShortName|Width|Height, and a fifth cell, when
            // present, as the direction name. Enum.Parse needs that cell to be a ScreenDirection
            // name, such as the ones ToXMLString writes.
            if (arrayCells.Length > 3)
            {
                value.Name = arrayCells[0];
                value.ShortName = arrayCells[1];
                value.Width = Formats.GetInt(arrayCells[2]);
                value.Height = Formats.GetInt(arrayCells[3]);
                if (arrayCells.Length > 4)
                {
                    value.Direction = (ScreenDirection)System.Enum.Parse(typeof(ScreenDirection), arrayCells[4]);
                }
            }
            else
            {
                // Fewer than four cells are read as the shorter Name|Width|Height layout, which
                // has no ShortName cell, so ShortName stays "auto".
                value.Name = arrayCells[0];
                value.Width = Formats.GetInt(arrayCells[1]);
                value.Height = Formats.GetInt(arrayCells[2]);
            }
            return value;
        }

        /// <summary>
        /// Field-by-field copy, so the caller can change the copy without touching a shared
        /// predefined instance.
        /// </summary>
        public VideoResolution Duplicate()
        {
            return new VideoResolution()
            {
                Height = this.Height,
                Name = this.Name,
                ShortName = this.ShortName,
                Width = this.Width,
                Direction = this.Direction
            };
        }

        /// <summary>
        /// Same copy as Duplicate(), but with the direction replaced by the given value.
        /// </summary>
        public VideoResolution Duplicate(ScreenDirection newDirection)
        {
            return new VideoResolution()
            {
                Height = this.Height,
                Name = this.Name,
                ShortName = this.ShortName,
                Width = this.Width,
                Direction = newDirection
            };
        }
    }

    /// <summary>
    /// Bitrate is held in units that ToString divides by 1024 for display.
    /// </summary>
    public class VideoBitrate
    {
        public VideoBitrate()
        {
            Bitrate = 0;
        }

        public VideoBitrate(int bitrate)
        {
            Bitrate = bitrate;
        }

        /// <summary>
        /// Converts a kilo value to the stored units by multiplying by 1024, for example 128.0
        /// becomes 131072. The cast truncates any fractional remainder.
        /// </summary>
        public VideoBitrate(double kbbitrate)
        {
            Bitrate = (int)(kbbitrate*1024);
        }

        public int Bitrate { get; set; }

        /// <summary>
        /// Zero means "Auto". Any other value is divided by 1024 and truncated, so 131072 prints as
        /// "128 k".
        /// </summary>
        public override string ToString()
        {
            if (Bitrate == 0)
                return "Auto";
            return string.Format("{0} k", (int)(Bitrate/ 1024.0));
        }
    }

    public class VideoCodec
    {
        /// <summary>
        /// Defaults are display name "Auto" with codec name "H264".
        /// </summary>
        public VideoCodec()
        {
            Name = "Auto";
            CodecName = "H264";
        }

        public VideoCodec(string name, string codec)
        {
            Name = name;
            CodecName = codec;
        }

        public string Name { get; set; }
        public string CodecName { get; set; }
    }

    public class VideoFrameRate
    {
        /// <summary>
        /// Built-in frame-rate choices. The table includes the fractional NTSC-style rates 23.97,
        /// 29.97 and 59.94.
        /// </summary>
        public static List<double> PredefinedFramerate = new List<double>()
        {
            12, 15, 20, 23.97, 24, 25, 29.97, 30, 50, 59.94, 60
        };

        public double FrameRate { get; set; }

        public VideoFrameRate()
        {
            FrameRate = 0;
        }

        /// <summary>
        /// Values below 0.01 are treated as unset and show as "Auto", which also covers the
        /// constructor's default of 0. Other values print as, for example, "29.97 fps".
        /// </summary>
        public override string ToString()
        {
            if (FrameRate < 0.01)
                return "Auto";
            return string.Format("{0} fps", FrameRate);
        }
    }

    /// <summary>
    /// Lists the channel, sample-rate and bitrate choices for one audio codec, each with a default
    /// index into its list.
    /// </summary>
    public class VideoAudioConfiguration
    {
        public string Name { get; set; }
        public List<int> ChannelList { get; set; }
        public int DefaultChannelIndex { get; set; }
        public List<int> SampleRateList { get; set; }
        public int DefaultSampleRateIndex { get; set; }
        public List<int> BitrateKBList { get; set; }
        public int DefaultBitrateIndex { get; set; }

        /// <summary>
        /// The default indexes pick 2 channels, 44100 Hz and 128 from their lists. Each list starts
        /// with 0.
        /// </summary>
        public static VideoAudioConfiguration AAC = new VideoAudioConfiguration()
        {
            Name = "AAC",
            ChannelList = new List<int> {0, 2, 6},
            DefaultChannelIndex = 1,
            SampleRateList = new List<int> {0, 44100, 48000},
            DefaultSampleRateIndex = 1,
            BitrateKBList = new List<int> {0, 96, 128, 192, 256, 320},
            DefaultBitrateIndex = 2
        };

        /// <summary>
        /// The default indexes pick ChannelList[2] = 2, SampleRateList[2] = 44100 and
        /// BitrateKBList[9] = 128, which is the same result as the AAC defaults.
        /// </summary>
        public static VideoAudioConfiguration AC3 = new VideoAudioConfiguration()
        {
            Name = "AC-3",
            ChannelList = new List<int> { 0, 1, 2, 6 },
            DefaultChannelIndex = 2,
            SampleRateList = new List<int> { 0, 32000, 44100, 48000 },
            DefaultSampleRateIndex = 2,
            BitrateKBList = new List<int> {  0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384, 448, 512, 576, 640 },
            DefaultBitrateIndex = 9
        };
    }

    public class AudioProfile
    {
        /// <summary>
        /// Built-in AAC settings. Name is the key that GetCodecFromName matches, and Codec is the
        /// value it returns.
        /// </summary>
        public static AudioProfile AAC_Default = new AudioProfile()
        {
            Name = "AAC",
            Codec = "aac",
            Enabled = true,
            Channel = 2,
            SampleRate = 44100,
            BitrateKB = 128
        };

        public static AudioProfile AC3_Default = new AudioProfile()
        {
            Name = "AC-3",
            Codec = "ac3",
            Enabled = true,
            Channel = 2,
            SampleRate = 44100,
            BitrateKB = 128
        };

        /// <summary>
        /// Maps a display name to its codec string, for example "AC-3" gives "ac3". Any other name,
        /// including null, falls back to "aac".
        /// </summary>
        public static string GetCodecFromName(string Name)
        {
            if (Name == AAC_Default.Name)
            {
                return AAC_Default.Codec;
            }
            else if (Name == AC3_Default.Name)
            {
                return AC3_Default.Codec;
            }

            return AAC_Default.Codec;
        }

        public string Name { get; set; }
        public string Codec { get; set; }
        public int Channel { get; set; }
        public int SampleRate { get; set; }
        public double BitrateKB { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Starts with empty name and codec, enabled, 2 channels, and zero sample rate and bitrate.
        /// </summary>
        public AudioProfile()
        {
            this.Name = "";
            this.Codec = "";
            this.Enabled = true;
            this.Channel = 2;
            this.SampleRate = 0;
            this.BitrateKB = 0;
        }

        public AudioProfile Duplicate()
        {
            return new AudioProfile()
            {
                Name = this.Name,
                Codec = this.Codec,
                Enabled = this.Enabled,
                Channel = this.Channel,
                SampleRate = this.SampleRate,
                BitrateKB = this.BitrateKB
            };
        }

        /// <summary>
        /// Every field is written as an attribute, with Enabled as the bool's "True"/"False" text,
        /// which bool.Parse in FromXmlElement accepts.
        /// </summary>
        public System.Xml.XmlElement ToXmlElement(System.Xml.XmlDocument doc)
        {
            var element = doc.CreateElement("AudioProfile");
            element.SetAttribute("Name", this.Name);
            element.SetAttribute("Codec", this.Codec);
            element.SetAttribute("Enabled", this.Enabled.ToString());
            element.SetAttribute("Channel", this.Channel.ToString());
            element.SetAttribute("SampleRate", this.SampleRate.ToString());
            element.SetAttribute("BitrateKB", this.BitrateKB.ToString());
            return element;
        }

        /// <summary>
        /// A node that is not an XmlElement, including null when ConvertProfile finds no
        /// AudioProfile child, gives a default profile with Enabled set to false rather than a null
        /// result.
        /// </summary>
        public static AudioProfile FromXmlElement(System.Xml.XmlNode node)
        {
            AudioProfile result = new AudioProfile();
            var element = node as System.Xml.XmlElement;
            if (element != null)
            {
                result.Name = element.GetAttribute("Name");
                // bool.Parse accepts only true/false text, so the Enabled attribute has to be
                // present in that form.
                result.Enabled = bool.Parse(element.GetAttribute("Enabled"));
                result.Channel = Formats.GetInt(element.GetAttribute("Channel"));
                result.SampleRate = Formats.GetInt(element.GetAttribute("SampleRate"));
                result.BitrateKB = Formats.GetDouble(element.GetAttribute("BitrateKB"));
                // GetAttribute gives an empty string for a missing attribute, so older data
                // without a Codec attribute ends up with an empty codec.
                if (!string.IsNullOrEmpty(element.GetAttribute("Codec")))
                {
                    result.Codec = element.GetAttribute("Codec");
                }
                else
                {
                    result.Codec = "";
                }
            }
            else
            {
                result.Enabled = false;
            }
            return result;
        }
    }

    /// <summary>
    /// Raises PropertyChanged for the name, predefined flag, resolution, encoder, bitrate and frame
    /// rate, but not for the audio setting.
    /// </summary>
    public class ConvertProfile : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Builds one profile per predefined resolution. The name is left empty so ProfileName
        /// falls back to the resolution's name, and Predefined stays false and Encoder stays null.
        /// </summary>
        public static List<ConvertProfile> GetPredefinedProfiles()
        {
            List<ConvertProfile> resultlist = new List<ConvertProfile>();
            foreach (var resolution in VideoResolution.PredefinedResolution)
            {
                var profile = new ConvertProfile();
                profile.Resolution = resolution;
                resultlist.Add(profile);
            }

            return resultlist;
        }

        /// <summary>
        /// Deep copy in which every nested object is rebuilt. Predefined is forced to false, so a
        /// copy of a built-in profile becomes an editable user profile. Bitrate, Resolution,
        /// Framerate and Encoder must all be non-null here, and the audio setting is copied only
        /// when present.
        /// </summary>
        public ConvertProfile Duplicate()
        {
            return new ConvertProfile()
            {
                ProfileName = this.ProfileName,
                Bitrate = new VideoBitrate(Bitrate.Bitrate),
                Resolution = this.Resolution.Duplicate(),
                Framerate = new VideoFrameRate() { FrameRate = Framerate.FrameRate },
                Predefined = false,
                AuidoConvertSetting = this.AuidoConvertSetting == null ? null : this.AuidoConvertSetting.Duplicate(),
                Encoder = new VideoCodec()
                {
                    Name = this.Encoder.Name,
                    CodecName = this.Encoder.CodecName
                }
            };
        }

        private string profilename;

        /// <summary>
        /// Encoder and the audio setting are not created here, so they must be assigned before
        /// Duplicate or ToXmlElement, which read Encoder.
        /// </summary>
        public ConvertProfile()
        {
            profilename = string.Empty;
            this.Resolution = new VideoResolution();
            this.Bitrate = new VideoBitrate();
            this.Framerate = new VideoFrameRate();
        }

        /// <summary>
        /// An empty or null stored name reads as the resolution's name, for example "HD 720p". The
        /// setter raises a change event only when the stored value differs.
        /// </summary>
        public string ProfileName
        {
            get
            {
                if (profilename == null || profilename == string.Empty)
                {
                    return Resolution.Name;
                }
                return profilename;
            }
            set
            {
                if (profilename != value)
                {
                    profilename = value;
                    NotifyPropertyChanged("ProfileName");
                }
            }
        }

        /// <summary>
        /// Built-in profiles only, and it reads the stored name, not the ProfileName fallback.
        /// "Match Source" gives "auto", and any other name gives its last space-separated word, for
        /// example "HD 1080p" gives "1080p". Profiles that are not predefined give an empty string.
        /// </summary>
        public string ShortProfileName
        {
            get
            {
                if (_predefined)
                {
                    if (profilename == "Match Source")
                    {
                        return "auto";
                    }
                    else
                    {
                        var spnames = profilename.Split(' ');
                        return spnames[spnames.Length - 1];
                    }
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Gets or sets whether the profile is one of the default one in application setting.
        /// </summary>
        public bool Predefined { 
            get
            {
                return _predefined;
            }
            set
            {
                if (_predefined != value)
                {
                    _predefined = value;
                    NotifyPropertyChanged("Predefined");
                }
            }
        }
        private bool _predefined = false;

        private VideoResolution _resolution;

        /// <summary>
        /// Equality here is by reference, so assigning a different instance with equal values still
        /// replaces the value and raises the event.
        /// </summary>
        public VideoResolution Resolution
        {
            get { return _resolution; }
            set
            {
                if (this._resolution != value)
                {
                    _resolution = value;
                    NotifyPropertyChanged("Resolution");
                }
            }
        }

        private VideoCodec _encoder;

        public VideoCodec Encoder
        {
            get { return _encoder; }
            set
            {
                if (this._encoder != value)
                {
                    _encoder = value;
                    NotifyPropertyChanged("Encoder");
                }
            }
        }

        private VideoBitrate _bitrate;

        public VideoBitrate Bitrate
        {
            get { return _bitrate; }
            set
            {
                if (this._bitrate != value)
                {
                    _bitrate = value;
                    NotifyPropertyChanged("Bitrate");
                }
            }
        }

        private VideoFrameRate _framerate;

        public VideoFrameRate Framerate
        {
            get { return _framerate; }
            set
            {
                if (this._framerate != value)
                {
                    _framerate = value;
                    NotifyPropertyChanged("Framerate");
                }
            }
        }

        /// <summary>
        /// Plain auto-property, so changing it raises no PropertyChanged event.
        /// </summary>
        public AudioProfile AuidoConvertSetting { get; set; }

        /// <summary>
        /// Writes ProfileName through its getter, so an empty stored name is saved as the
        /// resolution's name. Predefined is not written, so a profile read back always has
        /// Predefined false. The audio setting becomes a child element only when it is non-null.
        /// </summary>
        public System.Xml.XmlElement ToXmlElement(System.Xml.XmlDocument doc)
        {
            var element = doc.CreateElement("ConvertProfile");
            element.SetAttribute("Name", this.ProfileName);
            element.SetAttribute("Framerate", this.Framerate.FrameRate.ToString());
            element.SetAttribute("Bitrate", this.Bitrate.Bitrate.ToString());
            element.SetAttribute("Encoder_Name", this.Encoder.Name);
            element.SetAttribute("Encoder_CodecName", this.Encoder.CodecName);
            element.SetAttribute("Resolution", this.Resolution.ToXMLString());

            if (AuidoConvertSetting != null)
            {
                var child = AuidoConvertSetting.ToXmlElement(doc);
                element.AppendChild(child);
            }

            return element;
        }

        /// <summary>
        /// Reads back the attributes written by ToXmlElement. The stored name comes back as an
        /// explicit name, so the resolution fallback no longer applies to it.
        /// </summary>
        public static ConvertProfile FromXmlElement(System.Xml.XmlElement e)
        {
            var result = new ConvertProfile();
            result.ProfileName = e.GetAttribute("Name");
            var restr = e.GetAttribute("Resolution");
            result.Resolution = VideoResolution.FromXMLString(restr);
            result.Bitrate = new VideoBitrate()
            {
                Bitrate = Formats.GetInt(e.GetAttribute("Bitrate"))
            };
            result.Framerate = new VideoFrameRate()
            {
                FrameRate = Formats.GetDouble(e.GetAttribute("Framerate"))
            };

            var codec = new VideoCodec();
            codec.Name = e.GetAttribute("Encoder_Name");
            codec.CodecName = e.GetAttribute("Encoder_CodecName");

            result.Encoder = codec;

            // A missing AudioProfile child gives null here, and AudioProfile.FromXmlElement turns
            // that into a disabled default profile. A profile saved without audio therefore loads
            // with a non-null, disabled audio setting.
            var au = e.SelectSingleNode("AudioProfile");
            result.AuidoConvertSetting = AudioProfile.FromXmlElement(au);
            return result;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass explicit property names, so the CallerMemberName default is not relied on.
        /// Nothing is raised when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Pairs a file format name with a conversion profile and two integer indexes that are saved
    /// and restored with it.
    /// </summary>
    public class FileConvertProfile
    {
        public string FileFormatName { get; set; }
        public int Index1 { get; set; }
        public int Index2 { get; set; }

        public ConvertProfile Profile { get; set; }

        private string _profileName = string.Empty;
        /// <summary>
        /// An explicit name wins. Otherwise a predefined profile derives a name from the
        /// lower-cased format and the short profile name, for example "MP4" with "HD 720p" gives
        /// "mp4-720p". Any other profile uses Profile.ProfileName. The fallbacks need Profile, and
        /// in the predefined case FileFormatName, to be non-null.
        /// </summary>
        public string ProfileName
        {
            get
            {
                if (!string.IsNullOrEmpty(_profileName))
                {
                    return _profileName;
                }
                else if (Profile.Predefined)
                {
                    return FileFormatName.ToLower() + "-" + Profile.ShortProfileName;
                }
                return Profile.ProfileName;
            }
            set
            {
                _profileName = value;
            }
        }

        /// <summary>
        /// Format name with spaces replaced by underscores, in upper case, for example "mpeg 4"
        /// gives "MPEG_4".
        /// </summary>
        public string VideoType
        {
            get
            {
                return FileFormatName.Replace(' ', '_').ToUpper();
            }
        }

        public int GetPredictFileSize()
        {
            return 0;
        }

        /// <summary>
        /// The ProfileName attribute is written from the getter, so a derived name is saved as
        /// text. When loaded, that text becomes an explicit name and derivation stops.
        /// </summary>
        public System.Xml.XmlElement ToXmlElement(System.Xml.XmlDocument doc, string nodeName)
        {
            var root = doc.CreateElement(nodeName);
            root.SetAttribute("FileFormatName", this.FileFormatName);
            root.SetAttribute("ProfileName", this.ProfileName);
            root.SetAttribute("Index1", Index1.ToString());
            root.SetAttribute("Index2", Index2.ToString());
            var child = Profile.ToXmlElement(doc);
            root.AppendChild(child);
            return root;
        }

        public static FileConvertProfile FromXmlElement(System.Xml.XmlElement element)
        {
            var result = new FileConvertProfile();
            result.FileFormatName = element.GetAttribute("FileFormatName");
            // A missing attribute gives an empty string, which leaves ProfileName deriving its
            // value from the profile.
            result.ProfileName = element.GetAttribute("ProfileName");
            // The ConvertProfile child is needed, because ConvertProfile.FromXmlElement reads
            // attributes from the element it receives.
            var profileElement = element.SelectSingleNode("ConvertProfile") as System.Xml.XmlElement;
            var profile = ConvertProfile.FromXmlElement(profileElement);

            result.Profile = profile;

            // Missing indexes default to 0, so data written without Index1 or Index2 still loads.
            var index1 = element.GetAttribute("Index1");
            if (!string.IsNullOrEmpty(index1))
            {
                result.Index1 = Formats.GetInt(index1);
            }
            else
            {
                result.Index1 = 0;
            }

            var index2 = element.GetAttribute("Index2");
            if (!string.IsNullOrEmpty(index2))
            {
                result.Index2 = Formats.GetInt(index2);
            }
            else
            {
                result.Index2 = 0;
            }
            return result;
        }
    }

    /// <summary>
    /// Value type, so assigning it copies all fields. Clone in VideoFormat relies on this to give
    /// the copy its own parameters.
    /// </summary>
    public struct ConvertParameter
    {
        public string encoder;
        public int bitrate;
        public int width;
        public int height;
        public double framerate;

        public override string ToString()
        {
            // Writes encoder:bitrate:width:height:framerate, the order FromString reads.
            return string.Format("{0}:{1}:{2}:{3}:{4}", encoder, bitrate, width, height, framerate);
        }

        /// <summary>
        /// Fewer than four fields leave every field at its default, with a null encoder and zeros.
        /// The frame rate is read only when a fifth field exists, so four-field strings load with
        /// frame rate 0.
        /// </summary>
        public static ConvertParameter FromString(string value)
        {
            var result = new ConvertParameter();
            var words = value.Split(':');
            if (words.Length >= 4)
            {
                result.encoder = words[0];
                result.bitrate = Formats.GetInt(words[1]);
                result.width = Formats.GetInt(words[2]);
                result.height = Formats.GetInt(words[3]);
            }
            if (words.Length >= 5)
            {
                result.framerate = Formats.GetDouble(words[4]);
            }
            return result;
        }

        /// <summary>
        /// Divides by 1000 and truncates, for example 128000 gives 128.
        /// </summary>
        public int bitrateKB
        {
            get { return (int)(this.bitrate / 1000.0); }
        }
    }

    public class AudioConvertParameter
    {
        /// <summary>
        /// Sample settings: an MP3 encoder name at 128 kb, 2 channels and 44100 Hz, enabled, with
        /// no extra text.
        /// </summary>
        public static AudioConvertParameter SampleConvertParameter = new AudioConvertParameter()
        {
            bitratekb = 128,
            channel = 2,
            encoder = "libmp3lame",
            enabled = true,
            samplerate = 44100,
            additional=""
        };

        public string encoder;
        public int samplerate; //0-auto,44100
        public int channel; //0-auto, 1,2,6
        public double bitratekb;
        public bool enabled;
        public string additional;

        /// <summary>
        /// Writes encoder:channel:samplerate:bitratekb:enabled:additional, the order FromString
        /// reads. Because the split is on ':', only the extra text up to its first colon survives a
        /// round trip.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}:{3}:{4}:{5}", encoder, channel, samplerate, bitratekb,enabled, additional);
        }

        /// <summary>
        /// At least five fields are needed to fill the main values, otherwise everything stays at
        /// defaults. The fifth field goes through bool.Parse, and the extra text is read only when
        /// a sixth field exists.
        /// </summary>
        public static AudioConvertParameter FromString(string value)
        {
            var result = new AudioConvertParameter();
            var words = value.Split(':');
            if (words.Length >= 5)
            {
                result.encoder = words[0];
                result.channel = Formats.GetInt(words[1]);
                result.samplerate = Formats.GetInt(words[2]);
                result.bitratekb = Formats.GetDouble(words[3]);
                result.enabled = bool.Parse(words[4]);
            }
            if (words.Length >= 6)
            {
                result.additional = words[5];
            }
            return result;
        }
    }

    /// 
    /// Describes a video format.
    /// 
    public class VideoFormat : System.ICloneable
    {
        /// 
        /// Gets the video format name.
        /// 
        public string VideoType { get; set; }

        /// 
        /// Gets the video resoultion in readable text.
        /// 
        public string ResolutionStr
        {
            // Resolution must be non-null here. A 0-sized resolution shows as "auto".
            get { return this.Resolution.ToString(); }
        }

        public VideoResolution Resolution { get; set; }

        /// 
        /// Gets the duration of the video clip.
        /// 
        public System.TimeSpan Duration { get; set; }

        /// 
        /// Gets the framerate.
        /// 
        public double Framerate { get; set; }

        /// 
        /// Gets the video file size.
        /// 
        public long FileSize { get; set; }

        /// 
        /// Gets the video file size in readable format.
        /// 
        public string FileSizeInMB
        {
            // Converts bytes to MB by dividing by 1024 * 1024 and rounding to two places, for
            // example 5242880 gives "5 MB". A size of zero or less shows "auto".
            get
            {
                if (FileSize > 0)
                {
                    return string.Format("{0} MB", System.Math.Round(FileSize / 1048576.0, 2));
                }

                return "auto";
            }
        }

        /// 
        /// Gets the file path to the video.
        /// 
        public string FilePath { get; set; }

        /// 
        /// Gets the format name of the video.
        /// 
        public string FormatName { get; set; }

        public ConvertParameter Parameter { get; set; }

        public AudioConvertParameter AudioParameter { get; set; }

        public string PreviewImagePath { get; set; }

        /// <summary>
        /// The AudioParameter attribute is written only when an audio parameter exists, and
        /// FromXmlElement reads a missing attribute back as null. Resolution must be non-null.
        /// </summary>
        public System.Xml.XmlElement ToXmlElement(System.Xml.XmlDocument doc, string Name)
        {
            var root = doc.CreateElement(Name);
            root.SetAttribute("VideoType", this.VideoType.ToString());
            root.SetAttribute("Duration", this.Duration.ToString());
            root.SetAttribute("FileSize", this.FileSize.ToString());
            root.SetAttribute("Framerate", this.Framerate.ToString());
            root.SetAttribute("FormatName", this.FormatName);
            root.SetAttribute("FilePath", this.FilePath);
            root.SetAttribute("PreviewImagePath", this.PreviewImagePath);
            root.SetAttribute("Resolution", this.Resolution.ToXMLString());
            root.SetAttribute("Parameter", this.Parameter.ToString());
            if (AudioParameter != null)
            {
                root.SetAttribute("AudioParameter", this.AudioParameter.ToString());
            }
            return root;
        }

        public static VideoFormat FromXmlElement(System.Xml.XmlElement element)
        {
            var result = new VideoFormat();
            result.FormatName = element.GetAttribute("FormatName");
            result.PreviewImagePath = element.GetAttribute("PreviewImagePath");
            // TimeSpan.Parse reads the text written by TimeSpan.ToString in ToXmlElement. A
            // missing Duration attribute is an empty string, which it does not accept.
            result.Duration = System.TimeSpan.Parse(element.GetAttribute("Duration"));
            result.FilePath = element.GetAttribute("FilePath");
            result.FileSize = Formats.GetLong(element.GetAttribute("FileSize"));
            result.Framerate = Formats.GetDouble(element.GetAttribute("Framerate"));
            result.VideoType = element.GetAttribute("VideoType");
            var parameter = element.GetAttribute("Parameter");
            result.Parameter = ConvertParameter.FromString(parameter);
            var ap = element.GetAttribute("AudioParameter");
            if (!string.IsNullOrEmpty(ap))
            {
                result.AudioParameter = AudioConvertParameter.FromString(ap);
            }
            else
            {
                result.AudioParameter = null;
            }
            var resolution = element.GetAttribute("Resolution");
            result.Resolution = VideoResolution.FromXMLString(resolution);
            return result;
        }

        #region ICloneable 成员

        /// <summary>
        /// Parameter is a struct, so the clone gets its own copy, and Resolution is duplicated with
        /// its direction kept. AudioParameter is a class and is shared by reference, so changes to
        /// its fields show up in both objects.
        /// </summary>
        public object Clone()
        {
            return new VideoFormat()
            {
                Duration = this.Duration,
                FilePath = this.FilePath,
                FileSize = this.FileSize,
                Framerate = this.Framerate,
                FormatName = this.FormatName,
                Parameter = this.Parameter,
                AudioParameter = this.AudioParameter,
                VideoType = this.VideoType,
                Resolution = this.Resolution.Duplicate(this.Resolution.Direction),
                PreviewImagePath = this.PreviewImagePath
            };
        }

        #endregion
    }
}
