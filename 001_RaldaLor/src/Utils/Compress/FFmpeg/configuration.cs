/*
 * Builds a catalog of conversion formats, encoders and compression presets from two XML documents
 * and answers lookups against it. SupportedFormats keeps everything in static dictionaries keyed
 * by name. Initializ or LoadFromXMLFile must run before any lookup. The predefined document is
 * read before the customized one because customized profiles are attached only to formats the
 * predefined document already added. VCFormat, ACFormat and CompressFormat each parse one Format
 * element, and SaveCustomizedToXMLDoc writes user profiles back in the layout
 * LoadCustomizedFromXMLDoc reads.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    // 视频转换格式
    public class VCFormat
    {
        /// <summary>
        /// Splits the stored encoders string on ',', ';' or '|' into a new list on every read, so
        /// "H264,MPEG4" gives two names. An empty string gives one empty entry, which callers
        /// taking Encoders[0] receive as the default encoder.
        /// </summary>
        public List<string> Encoders
        {
            get
            {
                return new List<string>(encoders.Split(new char[] { ',', ';', '|' }));
            }
        }
        /// <summary>
        /// name becomes the VCFormats key, so it must be unique among the predefined Format
        /// elements.
        /// </summary>
        public string name = "";
        public string ext = "";
        public string encoders = "";
        public List<ConvertProfile> Predefined { get; set; } // 预定义转换配置
        public List<ConvertProfile> Customized { get; set; } // 用户自定义转换配置
        /// <summary>
        /// Stays null until LoadLimitedResolutions runs, and is set to null rather than an empty
        /// list when the format lists no resolutions.
        /// </summary>
        public List<VCResolution> LimitedResolutions { get; set; }   // 受限制的视频分辨率
        public VCFormat()
        {
            Predefined = new List<ConvertProfile>();
            Customized = new List<ConvertProfile>();

        }
        /// <summary>
        /// Reads name, ext and encoders from a predefined Format element and replaces Predefined
        /// with one profile per Profile child, each flagged as predefined. The cast needs an
        /// element; any other node type throws InvalidCastException, and parse errors from
        /// GetConvertProfileFromXmlNode propagate to the loader.
        /// </summary>
        public void LoadPredefinedNode(XmlNode node)
        {
            XmlElement el = (XmlElement)node;
            name = el.GetAttribute("name");
            ext = el.GetAttribute("ext");
            encoders = el.GetAttribute("encoders");
            XmlNodeList xnlPredefined = node.SelectNodes("Profile");
            Predefined.Clear();
            foreach (XmlNode predefined in xnlPredefined)
            {
                Predefined.Add(GetConvertProfileFromXmlNode(predefined, true));
            }
        }

        /// <summary>
        /// Collects LimitedResolutions/Resolution entries. An entry for which Formats.GetInt throws
        /// is skipped without notice, and an empty result becomes null, so a single null check
        /// covers both an absent list and an empty one.
        /// </summary>
        public void LoadLimitedResolutions(XmlNode node) {
            XmlNodeList nl = ((XmlElement)node).SelectNodes("LimitedResolutions/Resolution");
            LimitedResolutions = new List<VCResolution>();
            if (nl != null) {
                foreach (XmlNode item in nl) {
                    XmlElement ele = item as XmlElement;
                    if (ele != null) {
                        try {
                            int w = Formats.GetInt(ele.GetAttribute("width"));
                            int h = Formats.GetInt(ele.GetAttribute("height"));
                            LimitedResolutions.Add(new VCResolution() { Height = h, Width = w });
                        }catch(Exception) { }
                    }
                }
            }
            if (LimitedResolutions.Count == 0) 
                LimitedResolutions = null;
        }

        /// <summary>
        /// Works like LoadPredefinedNode but reads no encoders and fills Customized with
        /// non-predefined profiles. The loader copies only the Customized list from this object
        /// into the matching predefined format, so name and ext read here never overwrite
        /// predefined values.
        /// </summary>
        public void LoadCustomizedNode(XmlNode node)
        {
            XmlElement el = (XmlElement)node;
            name = el.GetAttribute("name");
            ext = el.GetAttribute("ext");
            XmlNodeList xnlPredefined = node.SelectNodes("Profile");
            Customized.Clear();
            foreach (XmlNode predefined in xnlPredefined)
            {
                Customized.Add(GetConvertProfileFromXmlNode(predefined, false));
            };
        }
        /// <summary>
        /// The saved attribute is "codec"; GetConvertProfileFromXmlNode reads "encoder" and falls
        /// back to "codec", so a saved profile reloads with its encoder name.
        /// </summary>
        public static XmlElement SaveConvertProfileToXmlNode(XmlDocument doc, ConvertProfile profile, bool isPredefined = false)
        {
            XmlElement el = doc.CreateElement("Profile");
            el.SetAttribute("name", profile.ProfileName); 
            el.SetAttribute("codec", profile.Encoder.CodecName);
            // Bitrate, Resolution and Encoder are dereferenced without checks, so each must be
            // set. No framerate attribute is written, so on reload the profile receives a default
            // VideoFrameRate.
            el.SetAttribute("bitrate", profile.Bitrate.Bitrate.ToString());
            el.SetAttribute("width", profile.Resolution.Width.ToString());
            el.SetAttribute("height", profile.Resolution.Height.ToString());
            // The audio settings are stored as a child element only when ToXmlElement returns one;
            // GetConvertProfileFromXmlNode reads it back through its AudioProfile lookup.
            if(profile.AuidoConvertSetting!= null) {
                XmlElement audioElement = profile.AuidoConvertSetting.ToXmlElement(doc);
                if (audioElement != null) {
                    el.AppendChild(audioElement);
                }
            }
            return el;
        }
        /// <summary>
        /// Builds one ConvertProfile from a Profile element; the node must be an XmlElement. The
        /// profile name is passed twice to the VideoResolution constructor, and the orientation is
        /// always Horizontal.
        /// </summary>
        public static ConvertProfile GetConvertProfileFromXmlNode(XmlNode node, bool ispredefined) {
            XmlElement element = (node as XmlElement);
            ConvertProfile profile = new ConvertProfile();
            profile.ProfileName = element.GetAttribute("name");
            int nbitrate = 0;
            // A missing or non-numeric bitrate is tolerated: TryParse fails and Bitrate keeps
            // whatever ConvertProfile's own initialisation gives it.
            if (int.TryParse(element.GetAttribute("bitrate"), out nbitrate))
                profile.Bitrate = new VideoBitrate(nbitrate);
            // Unlike bitrate, width and height use int.Parse, so a missing or non-numeric value
            // throws FormatException out of the whole load.
            int width = int.Parse(element.GetAttribute("width"));
            int height = int.Parse(element.GetAttribute("height"));
            profile.Resolution = new VideoResolution(profile.ProfileName, profile.ProfileName, width, height, ScreenDirection.Horizontal);
            string strEncoder = element.GetAttribute("encoder");
            if (string.IsNullOrEmpty(strEncoder))
                strEncoder = element.GetAttribute("codec");
            profile.Encoder = new VideoCodec(strEncoder, strEncoder);

            string strFramerate = element.GetAttribute("framerate");
            if (!string.IsNullOrEmpty(strFramerate))
            {
                double dfps = 0.0;
                // Tries the current culture first, then the invariant culture. Under a culture
                // whose decimal mark is a comma, "29.97" fails the first parse because the Float
                // style allows no group separators, and the second parse gives 29.97. A value
                // neither parse accepts throws FormatException.
                try
                {
                    dfps = double.Parse(strFramerate, System.Globalization.NumberStyles.Float);
                }
                catch (FormatException)
                {
                    dfps = double.Parse(strFramerate, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                }
                profile.Framerate = new VideoFrameRate { FrameRate = dfps };
            }
            else
            {
                // Without a framerate attribute, the profile gets a VideoFrameRate with its
                // default values.
                profile.Framerate = new VideoFrameRate();
            }
            profile.Predefined = ispredefined;
            // The AudioProfile child is optional; without it AuidoConvertSetting stays at its
            // default.
            XmlElement audioProperty = (node as XmlElement).SelectSingleNode("AudioProfile") as XmlElement;
            if (audioProperty != null) {
                AudioProfile audioProfile = AudioProfile.FromXmlElement(audioProperty);
                profile.AuidoConvertSetting = audioProfile;
            }
            return profile;
        }
    }
    
    /// <summary>
    /// Describes one preset size of a compression format, with Low and High integers read and
    /// copied along with it. A zero width or height means the size is automatic.
    /// </summary>
    public class CompressResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Low { get; set; }
        public int High { get; set; }

        /// <summary>
        /// Returns def_val when the element is null, the attribute is missing or empty, or
        /// int.Parse fails; for example, "720p" gives 0 with the default. No exception leaves this
        /// method.
        /// </summary>
        private int GetAttributeInt(XmlElement element, string attr, int def_val=0)
        {
            try
            {
                if (element != null)
                {
                    string val = element.GetAttribute(attr);
                    if (!string.IsNullOrEmpty(val))
                        return int.Parse(val);
                }
                return def_val;
            }
            catch (Exception)
            {
                return def_val;
            }
        }
        /// <summary>
        /// Always returns true. A node that is not an element leaves every value at zero, which
        /// IsAuto reports as automatic.
        /// </summary>
        public bool FromXmlNode(XmlNode node)
        {
            XmlElement el = node as XmlElement;
            if (el != null)
            {
                Width = GetAttributeInt(el, "width", 0);
                Height = GetAttributeInt(el, "height", 0);
                Low = GetAttributeInt(el, "low", 0);
                High = GetAttributeInt(el, "high", 0);
            }
            return true;
        }
        /// <summary>
        /// Returns a separate copy, so a caller can change the result without altering the preset
        /// stored in its format's list.
        /// </summary>
        public CompressResolution Duplicate()
        {
            return new CompressResolution { Width = this.Width, Height = this.Height, Low = this.Low, High = this.High };
        }

        public override string ToString()
        {
            // Prints "1280*720" for a 1280 by 720 preset and "Auto" when either side is not
            // positive.
            if (Width>0 && Height>0)
                return string.Format("{0}*{1}", Width, Height);
            return "Auto";
        }
        public bool IsAuto()
        {
            if (Width == 0 || Height == 0)
                return true;
            return false;
        }
        public int Pixels
        {
            get { return Width * Height; }
        }
    }
    /// <summary>
    /// Holds one VideoCompress Format entry: its name, extension, display name, FF_Fmt and
    /// Parameters strings, and its preset resolutions.
    /// </summary>
    public class CompressFormat
    {
        public List<CompressResolution> Resolutions = new List<CompressResolution>();

        public string Name { get; set; }
        public string Ext { get; set; }
        public string DisplayName { get; set; }
        public string FF_Fmt { get; set; }
        public string Parameters { get; set; }

        /// <summary>
        /// Picks the preset whose pixel count is closest to width*height and skips presets with a
        /// zero side. For 1280x720 (921600), the candidate 854x480 (409920) is off by 511680 and
        /// 1920x1080 (2073600) is off by 1152000, so it returns 854x480. Ties keep the earlier
        /// entry because the test is strict. It returns null when both inputs are zero or no preset
        /// has a full size. A single zero input still searches, with a target of 0.
        /// </summary>
        public CompressResolution GetNearestResolution(int width, int height)
        {
            if (width == 0 && height == 0)
                return null;
            CompressResolution bestRes = null;
            int mindis = int.MaxValue;
            int target_pix = width * height;
            foreach (CompressResolution res in Resolutions)
            {
                if (res.Height == 0 || res.Width == 0)
                    continue;
                int dis = target_pix - res.Pixels;
                if (Math.Abs(dis) < mindis)
                {
                    bestRes = res.Duplicate();
                    mindis = Math.Abs(dis);
                }
            }
            if (bestRes != null)
                return bestRes;
            return null;
        }
        /// <summary>
        /// Returns null for a null element or one without a name. displayname falls back to the
        /// name, FF_Fmt and Parameters fall back to empty strings, and Ext stays null when absent.
        /// </summary>
        public static CompressFormat FromXmlElement(XmlElement element)
        {
            CompressFormat format = new CompressFormat();
            if (element == null)
                return null;

            string name = element.GetAttribute("name");
            if (!string.IsNullOrEmpty(name))
                format.Name = name;
            else
                return null;

            string ext = element.GetAttribute("ext");
            if (!string.IsNullOrEmpty(ext))
                format.Ext = ext;

            string displayname = element.GetAttribute("displayname");
            if (!string.IsNullOrEmpty(displayname))
                format.DisplayName = displayname;
            else
                format.DisplayName = format.Name;

            string ff_fmt = element.GetAttribute("ff_fmt");
            if (!string.IsNullOrEmpty(ff_fmt))
                format.FF_Fmt = ff_fmt;
            else
                format.FF_Fmt = string.Empty;


            string extrapara = element.GetAttribute("parameters");
            if (!string.IsNullOrEmpty(extrapara))
                format.Parameters = extrapara;
            else
                format.Parameters = string.Empty;

            // Every Resolution child is added, including zero-sized automatic ones, which
            // GetNearestResolution later skips.
            XmlNodeList nlResolution = element.SelectNodes("Resolution");
            foreach (XmlNode node in nlResolution)
            {
                CompressResolution resolution = new CompressResolution();
                resolution.FromXmlNode(node);
                format.Resolutions.Add(resolution);
            }
            return format;
        }


    }

    /// <summary>
    /// Describes one audio conversion format: its defaults, its allowed channel and bitrate values,
    /// and its predefined and customized profiles. The loader stores it in ACFormats under name.
    /// </summary>
    public class ACFormat
    {
        public string name = "";
        public string ext = "";
        public string encoder = "";
        public int def_samplerate = 0;
        public int def_channel = 0;
        /// <summary>
        /// def_bitrate is a double, while samplerate and channel defaults are integers. Zero in any
        /// of these means no default, and predefined profiles then keep their own values.
        /// </summary>
        public double def_bitrate = 0;
        public List<int> channels = new List<int>();
        /// <summary>
        /// bitrates and channels are replaced by null when the predefined element lacks the
        /// matching attribute, so readers must check for null rather than emptiness.
        /// </summary>
        public List<double> bitrates = new List<double>();
        public string parameters = "";
        /// <summary>
        /// Resolves the ';'-separated encoder names against SupportedFormats.AudioEncoders on each
        /// read and drops names not loaded there. Unlike VCFormat.Encoders, ',' and '|' do not
        /// separate names here. Because the lookup happens at access time, it sees encoders loaded
        /// after this format.
        /// </summary>
        public List<AudioEncoder> AudioEncoders {
            get {
                if (string.IsNullOrEmpty(encoder))
                    return new List<AudioEncoder>();
                List<AudioEncoder> list = new List<AudioEncoder>();
                string[] strlist = encoder.Split(new char[] { ';' });
                foreach (string item in strlist) {
                    if (SupportedFormats.AudioEncoders.ContainsKey(item))
                        list.Add(SupportedFormats.AudioEncoders[item]);
                }
                return list;
            }
        }
        public List<AudioConvertProfile> DefinedProfiles = new List<AudioConvertProfile>();
        public List<AudioConvertProfile> CustomizedProfiles = new List<AudioConvertProfile>();
        /// <summary>
        /// Reads a predefined audio Format element. A node that is not an element is ignored. The
        /// int.Parse calls for def_samplerate, def_channel and channels throw FormatException on
        /// non-numeric text, which ends the load.
        /// </summary>
        public void LoadPredefinedNode(XmlNode node)
        {
            XmlElement el = node as XmlElement;
            if (el != null)
            {
                string name_str = el.GetAttribute("name");
                if (!string.IsNullOrEmpty(name_str))
                    this.name = name_str;

                string ext_str = el.GetAttribute("ext");
                if (!string.IsNullOrEmpty(ext_str))
                    this.ext = ext_str;

                string para_str = el.GetAttribute("parameters");
                if (!string.IsNullOrEmpty(para_str))
                    this.parameters = para_str;
                else if (!string.IsNullOrEmpty(name_str))
                    this.ext = name_str.ToLower();

                string samplerate_str = el.GetAttribute("def_samplerate");
                if (!string.IsNullOrEmpty(samplerate_str))
                    this.def_samplerate = int.Parse(samplerate_str);

                string channel_str = el.GetAttribute("def_channel");
                if (!string.IsNullOrEmpty(channel_str))
                    this.def_channel = int.Parse(channel_str);

                string bitrate_str = el.GetAttribute("def_bitrate");
                if (!string.IsNullOrEmpty(bitrate_str))
                {
                    try
                    {
                        // def_bitrate tries the invariant culture first and the current culture
                        // second, the opposite order to the profile bitrate parsing further down.
                        this.def_bitrate = double.Parse(bitrate_str, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    }
                    catch (Exception)
                    {
                        this.def_bitrate = double.Parse(bitrate_str);
                    }
                }


                string bitrates_str = el.GetAttribute("bitrates");
                if (!string.IsNullOrEmpty(bitrates_str))
                {
                    // The list is split on commas only, so each item must use a period as its
                    // decimal mark for the invariant parse. For example, "128,192,320" gives three
                    // values.
                    foreach (string item in bitrates_str.Split(new char[] { ',' }))
                    {
                        try {
                            this.bitrates.Add(double.Parse(item, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                        }catch(Exception)
                        {
                            this.bitrates.Add(double.Parse(item));
                        }
                    }
                }
                else
                    this.bitrates = null;

                string channels_str = el.GetAttribute("channels");
                if (!string.IsNullOrEmpty(channels_str))
                {
                    foreach (string item in channels_str.Split(new char[] { ',' }))
                        this.channels.Add(int.Parse(item));
                }
                else
                    this.channels = null;

                string encoder_str = el.GetAttribute("encoder");
                if (!string.IsNullOrEmpty(encoder_str))
                    this.encoder = encoder_str;
                else
                    this.encoder = "";

                // Each Profile child becomes a predefined AudioConvertProfile that shares the
                // format's parameters and encoder string. Only its name and bitrate come from the
                // Profile element; channels and samplerate come from the format defaults.
                XmlNodeList nlPredefined = node.SelectNodes("Profile");
                foreach (XmlNode pro in nlPredefined)
                {
                    XmlElement profile = pro as XmlElement;
                    if (profile != null)
                    {
                        AudioConvertProfile aconvert = new AudioConvertProfile();
                        aconvert.FormatName = name_str;
                        aconvert.AdditionalParamters = this.parameters ?? "";
                        string profile_name = profile.GetAttribute("name");
                        if (!string.IsNullOrEmpty(profile_name)) aconvert.ProfileName = profile_name;
                        string bitrate = profile.GetAttribute("bitrate");
                        if (!string.IsNullOrEmpty(bitrate))
                        {
                            try
                            {
                                // Parsed in the current culture first, then the invariant culture,
                                // so "128.5" still reads as 128.5 under a comma-decimal culture.
                                aconvert.BitrateKB = double.Parse(bitrate);
                            }
                            catch (Exception)
                            {
                                aconvert.BitrateKB = double.Parse(bitrate, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            }
                        }
                        aconvert.Predefined = true;
                        // EncoderName receives the whole encoder attribute, which may name several
                        // encoders separated by ';'.
                        aconvert.EncoderName = encoder;
                        aconvert.TargetType = name_str;
                        // The defaults are applied only when nonzero, so a format without them
                        // leaves the profile's own channel and samplerate values in place.
                        if (def_channel != 0)
                            aconvert.Channels = def_channel;
                        if(def_samplerate != 0)
                            aconvert.Samplerate = def_samplerate;
                        DefinedProfiles.Add(aconvert);
                    }
                }
            }
        }
        /// <summary>
        /// Reads a customized audio Format element: only the format name at element level, then
        /// name, channels, bitrate, samplerate and codec from each Profile. These are the five
        /// attributes SaveConvertProfileToXmlNode writes, so saved profiles round-trip. int.Parse
        /// on channels or samplerate throws on non-numeric text.
        /// </summary>
        public void LoadCustomizedNode(XmlNode node)
        {
            XmlElement el = node as XmlElement;
            if (el != null)
            {
                string name_str = el.GetAttribute("name");
                if (!string.IsNullOrEmpty(name_str))
                    this.name = name_str;

                XmlNodeList nlPredefined = node.SelectNodes("Profile");
                foreach (XmlNode pro in nlPredefined)
                {
                    XmlElement profile = pro as XmlElement;
                    if (profile != null)
                    {
                        AudioConvertProfile aconvert = new AudioConvertProfile();
                        aconvert.FormatName = name_str;
                        string profile_name = profile.GetAttribute("name");
                        if (!string.IsNullOrEmpty(profile_name)) aconvert.ProfileName = profile_name;
                        aconvert.AdditionalParamters = this.parameters ?? "";
                        string channels = profile.GetAttribute("channels");
                        if (!string.IsNullOrEmpty(channels))
                            aconvert.Channels = int.Parse(channels);
                        string bitrate = profile.GetAttribute("bitrate");
                        if (!string.IsNullOrEmpty(bitrate))
                        {
                            try
                            {
                                aconvert.BitrateKB = double.Parse(bitrate);
                            }
                            catch (Exception)
                            {
                                aconvert.BitrateKB = double.Parse(bitrate, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            }
                        }
                        string samplerate = profile.GetAttribute("samplerate");
                        if (!string.IsNullOrEmpty(samplerate))
                            aconvert.Samplerate = int.Parse(samplerate);
                        string codec = profile.GetAttribute("codec");
                        if (!string.IsNullOrEmpty(codec))
                            aconvert.EncoderName = codec;
                        aconvert.TargetType = name_str;
                        aconvert.FormatName = name_str;
                        aconvert.Predefined = false;
                        CustomizedProfiles.Add(aconvert);
                    }
                }
            }
        }
        /// <summary>
        /// Numbers are written with ToString in the current culture. The loader's
        /// current-culture-first parse reads them back, so under a comma-decimal culture 192.5 is
        /// written as "192,5" and restored as 192.5.
        /// </summary>
        public static XmlElement SaveConvertProfileToXmlNode(XmlDocument doc, AudioConvertProfile profile, bool isPredefined = false)
        {
            XmlElement el = doc.CreateElement("Profile");
            el.SetAttribute("name", profile.ProfileName);
            el.SetAttribute("codec", profile.EncoderName);
            el.SetAttribute("bitrate", profile.BitrateKB.ToString());
            el.SetAttribute("channels", profile.Channels.ToString());
            el.SetAttribute("samplerate", profile.Samplerate.ToString());

            return el;
        }
    }
    /// <summary>
    /// Holds the loaded catalog in static dictionaries shared by the whole process and answers
    /// lookups by format or encoder name. Most lookups fall back to a fixed default when a name is
    /// unknown.
    /// </summary>
    public class SupportedFormats
    {
        /// <summary>
        /// Compares each Ext exactly with the lower-cased argument, so the stored ext and the
        /// argument must use the same form, with or without the dot. With no match it returns the
        /// format keyed "MP4", and it throws KeyNotFoundException if that key was never loaded.
        /// </summary>
        public static CompressFormat GetCompressFormat(string extension)
        {
            foreach (CompressFormat f in CompressVideoFormats.Values)
            {
                if (f.Ext == extension.ToLower())
                    return f;
            }
            return CompressVideoFormats["MP4"];
        }
        public static CompressFormat GetCompressFormatByName(string name)
        {
            if (CompressVideoFormats.ContainsKey(name))
                return CompressVideoFormats[name];
            return null;
        }
        /// <summary>
        /// These dictionaries use the default case-sensitive string keys. Lookups that must ignore
        /// case loop over Keys and lower-case both sides, while ContainsKey-based lookups need the
        /// exact case.
        /// </summary>
        public  static Dictionary<String, VCFormat> VCFormats = new Dictionary<string, VCFormat>();
        public static Dictionary<String, VCEncoder> VCEncoders = new Dictionary<string, VCEncoder>();
        public static Dictionary<String, AudioEncoder> AudioEncoders = new Dictionary<string, AudioEncoder>();
        public static Dictionary<String, ACFormat> ACFormats = new Dictionary<string, ACFormat>();
        public static Dictionary<String, CompressFormat> CompressVideoFormats = new Dictionary<string, CompressFormat>();

        /// <summary>
        /// Starts as a pack URI into the application resources; Initializ replaces it with a file
        /// path before any load.
        /// </summary>
        static string PredeinedDataFile = "pack://application:,,,/Doc/predefined.xml";
        /// <summary>
        /// Computed once when the type is initialised, inside the folder
        /// DirUtils.GetConverterAppDataPath returns. It is both the customized input for Initializ
        /// and the default output of SaveCustomizedToXMLDoc.
        /// </summary>
        static string CustomziedDataFile = System.IO.Path.Combine(DirUtils.GetConverterAppDataPath(), "customized.xml");
 
        /// <summary>
        /// Checks the predefined and customized profiles of every video format with an exact,
        /// case-sensitive comparison, so "HD" and "hd" count as different names.
        /// </summary>
        public static bool IsProfileNameInUse(string NewProfileName)
        {
            foreach (VCFormat format in VCFormats.Values)
            {
                foreach (ConvertProfile profile in format.Predefined)
                {
                    if (profile.ProfileName == NewProfileName)
                        return true;
                }
                foreach (ConvertProfile profile in format.Customized)
                {
                    if (profile.ProfileName == NewProfileName)
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Finds the format with an exact, case-sensitive key. It keeps only encoders whose
        /// MaxSupportedHeight is at least MaxHeight, so with MaxHeight 1080 an encoder capped at
        /// 720 is dropped. Every encoder the format lists must exist in VCEncoders, or the indexer
        /// throws KeyNotFoundException. An unknown format gives an empty list.
        /// </summary>
        public static List<string> GetCodecByFormatName(string format, int MaxHeight)
        {
            if (VCFormats.ContainsKey(format))
            {
                List<String> codecs = new List<string>();
                foreach (string encoder in VCFormats[format].Encoders)
                {
                    if (VCEncoders[encoder].MaxSupportedHeight >= MaxHeight)
                        codecs.Add(encoder);
                }
                return codecs;
            }
            return new List<string>();
        }

        public static bool IsAudioProfileNameInUse(string NewProfileName)
        {
            foreach (ACFormat format in ACFormats.Values)
            {
                foreach (AudioConvertProfile profile in format.DefinedProfiles)
                {
                    if (profile.ProfileName == NewProfileName)
                        return true;
                }
                foreach (AudioConvertProfile profile in format.CustomizedProfiles)
                {
                    if (profile.ProfileName == NewProfileName)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Unknown encoder names get 30.0 frames per second.
        /// </summary>
        public static double GetMaxFramerateByName(string EncoderName)
        {
            if (VCEncoders.ContainsKey(EncoderName))
                return VCEncoders[EncoderName].MaxSupportedFramerate;
            return 30.0;
        }
        /// <summary>
        /// Falls back to the "H264" encoder when the name is unknown, and returns null only when
        /// neither is loaded.
        /// </summary>
        public static VCEncoder GetVCEncoderByName(string EncoderName)
        {
            if(VCEncoders.ContainsKey(EncoderName)) {
                return VCEncoders[EncoderName];
            }else if (VCEncoders.ContainsKey("H264"))
            {
                return VCEncoders["H264"];
            }
            return null;
        }

        /// <summary>
        /// Matches the format name ignoring case and returns the format's first listed encoder, or
        /// "H264" for an unknown format.
        /// </summary>
        public static string GetDefaultEncoderNameByFormatName(string format)
        {
            foreach (string name in VCFormats.Keys)
            {
                if (name.ToLower() == format.ToLower())
                {
                    return VCFormats[name].Encoders[0];
                }
            }
            return "H264";
        }
        /// <summary>
        /// Keeps only the audio names of the video encoder that are loaded in AudioEncoders; an
        /// unknown video encoder gives an empty list.
        /// </summary>
        public static List<AudioEncoder> GetSupportedAudioForVideoEncoder(string VideoEncoderName)
        {
            List<AudioEncoder> list = new List<AudioEncoder>();
            if (VCEncoders.ContainsKey(VideoEncoderName))
            {
                foreach (string item in VCEncoders[VideoEncoderName].SupportedAudioNames)
                {
                    if (AudioEncoders.ContainsKey(item))
                        list.Add(AudioEncoders[item]);
                }
            }
            return list;
        }
        public static AudioEncoder GetAudioEncoderByName(string AudioEncoderName)
        {
            if (AudioEncoders.ContainsKey(AudioEncoderName))
                return AudioEncoders[AudioEncoderName];
            return null;
        }
        /// <summary>
        /// Resolves the format's first encoder through GetVCEncoderByName, which falls back to
        /// H264. If neither is loaded, null is returned and reading Codecs throws
        /// NullReferenceException. Unknown formats give the lower-case string "h264".
        /// </summary>
        public static string GetDefaultCodecByFormatName(string format)
        {
            foreach (string name in VCFormats.Keys)
            {
                if (name.ToLower() == format.ToLower())
                {
                    return GetVCEncoderByName(VCFormats[name].Encoders[0]).Codecs;
                }
            }
            return "h264";
        }
        
        /// <summary>
        /// Returns null both for an unknown format and for a format with no limited resolutions.
        /// </summary>
        public static List<VCResolution> GetLimitedResolutionsByFormatName(string format)
        {
            foreach (string name in VCFormats.Keys)
            {
                if (name.ToLower() == format.ToLower())
                {
                    return VCFormats[name].LimitedResolutions;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns ext exactly as stored in the predefined file. Unknown formats give "avi",
        /// written without a dot.
        /// </summary>
        public static string GetExtensionByFormatName(string format)
        {
            foreach (string name in VCFormats.Keys)
            {
                if (name.ToLower() == format.ToLower())
                {
                    return VCFormats[name].ext;
                }
            }
            return "avi";
        }

        /// <summary>
        /// A format matched ignoring case supplies its first encoder. An unknown format leaves the
        /// name empty, so GetBPPByEncoderName normally returns its 0.16 default.
        /// </summary>
        public static double GetBPPByFormatName(string format)
        {
            string encodername = "";
            foreach (string name in VCFormats.Keys)
            {
                if (name.ToLower() == format.ToLower())
                {
                    encodername = VCFormats[name].Encoders[0];
                    break;
                }
            }
            return GetBPPByEncoderName(encodername);
        }
        /// <summary>
        /// Matches encoder names ignoring case and falls back to 0.16 bits per pixel when none
        /// matches.
        /// </summary>
        public static double GetBPPByEncoderName(string encoderName)
        {
            foreach (string name in VCEncoders.Keys)
            {
                if (name.ToUpper() == encoderName.ToUpper())
                {
                    return VCEncoders[name].BPP;
                }
            }
            return 0.16;
        }

        /// <summary>
        /// Set only by Initializ, and only after at least one video format has loaded.
        /// </summary>
        public static bool bInitialzed = false;
        /// <summary>
        /// The predefined path is rebuilt as RaldaLor\Doc\predefined.xml inside the parent of the app
        /// folder, replacing the pack URI. The flag is set only if some video format loaded, so a
        /// failed load can be retried.
        /// </summary>
        public static void Initializ()
        {
            if (!bInitialzed)
            {
                // Trailing separators are trimmed first because Directory.GetParent of
                // "C:\App\bin\" returns "C:\App\bin". After trimming it returns "C:\App", which
                // gives "C:\App\RaldaLor\Doc\predefined.xml".
                char[] trimChars = { '\\', '/', ' ' };
                PredeinedDataFile = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(trimChars)).FullName + @"\RaldaLor\Doc\predefined.xml";

                LoadFromXMLFile(PredeinedDataFile, CustomziedDataFile);
                if (VCFormats.Count > 0)
                    bInitialzed = true;
            }
        }
        /// <summary>
        /// The predefined document must load first, because LoadCustomizedFromXMLDoc only attaches
        /// profiles to formats already in VCFormats and ACFormats.
        /// </summary>
        private static void LoadFromXmlDoc(XmlDocument predefined, XmlDocument customized)
        {
            LoadPredefinedFromXMLDoc(predefined);
            LoadCustomizedFromXMLDoc(customized);
        }
        /// <summary>
        /// Does nothing for a null document, leaving every dictionary as it was. VCFormats and
        /// ACFormats are added to without being cleared, while the encoder and compress
        /// dictionaries are cleared first. In all four, a name repeated in the file makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private static void LoadPredefinedFromXMLDoc(XmlDocument doc)
        {
            if (doc != null)
            {
                XmlNodeList nlFormats = doc.SelectNodes("/SupportedFormats/VideoConvert/VideoFormats/Format");
                foreach (XmlNode node in nlFormats)
                {
                    VCFormat format = new VCFormat();
                    format.LoadPredefinedNode(node);
                    format.LoadLimitedResolutions(node);
                    VCFormats.Add(format.name, format);
                }

                nlFormats = doc.SelectNodes("/SupportedFormats/AudioConvert/AudioFormats/Format");
                if (nlFormats != null)
                {
                    foreach (XmlNode node in nlFormats)
                    {
                        ACFormat format = new ACFormat();
                        format.LoadPredefinedNode(node);
                        ACFormats.Add(format.name, format);
                    }
                }
                // Video encoders are loaded after the formats that name them; the two only meet at
                // lookup time, for example in GetCodecByFormatName.
                VCEncoders.Clear();
                XmlNodeList nlEncoders = doc.SelectNodes("/SupportedFormats/Encoders/VideoEncoders/Encoder");
                foreach (XmlNode node in nlEncoders)
                {
                    VCEncoder encoder = VCEncoder.FromXmlNode(node);
                    if (encoder != null)
                    {
                        VCEncoders.Add(encoder.EncoderName, encoder);
                    }
                }
                AudioEncoders.Clear();
                XmlNodeList nlAudioEncoders = doc.SelectNodes("/SupportedFormats/Encoders/AudioEncoders/Encoder");
                foreach (XmlNode node in nlAudioEncoders)
                {
                    AudioEncoder encoder = AudioEncoder.FromXmlNode(node);
                    if (encoder != null)
                        AudioEncoders.Add(encoder.Name, encoder);
                }

                // A compress Format without a name attribute yields null from FromXmlElement and
                // is skipped.
                CompressVideoFormats.Clear();
                XmlNodeList nlCompressFormats = doc.SelectNodes("/SupportedFormats/VideoCompress/VideoFormats/Format");
                foreach (XmlNode node in nlCompressFormats)
                {
                    CompressFormat format = CompressFormat.FromXmlElement(node as XmlElement);
                    if (format != null)
                    {
                        CompressVideoFormats.Add(format.Name, format);
                    }
                }
            }
        }
        /// <summary>
        /// Customized Format entries take effect only when a predefined format with the same name
        /// exists; other entries are dropped. The XPaths match the layout SaveCustomizedToXMLDoc
        /// writes.
        /// </summary>
        private static void LoadCustomizedFromXMLDoc(XmlDocument doc)
        {
            if (doc != null)
            {
                XmlNodeList nlFormats = doc.SelectNodes("/SupportedFormats/Format");
                foreach (XmlNode node in nlFormats)
                {
                    VCFormat format = new VCFormat();
                    format.LoadCustomizedNode(node);
                    if (VCFormats.ContainsKey(format.name))
                        VCFormats[format.name].Customized = format.Customized;
                }
                nlFormats = doc.SelectNodes("/SupportedFormats/Audio/Format");
                if (nlFormats != null)
                {
                    foreach (XmlNode node in nlFormats)
                    {
                        ACFormat format = new ACFormat();
                        format.LoadCustomizedNode(node);
                        if (ACFormats.ContainsKey(format.name))
                            ACFormats[format.name].CustomizedProfiles = format.CustomizedProfiles;
                    }
                }
            }
            else
            {
                // With no customized document, every video format gets a fresh empty Customized
                // list, and audio formats keep their current CustomizedProfiles.
                foreach (string format in VCFormats.Keys)
                {
                    VCFormats[format].Customized = new List<ConvertProfile>();
                }
            }
        }
        /// <summary>
        /// Writes one Format element per video format, even when it has no customized profiles,
        /// followed by an Audio element holding one Format per audio format. Predefined profiles
        /// are not written.
        /// </summary>
        public static void SaveCustomizedToXMLDoc(string CustomSettingFile)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement eleFormats = doc.CreateElement("SupportedFormats");
            foreach (VCFormat format in VCFormats.Values)
            {
                XmlElement eleFormat = doc.CreateElement("Format");
                eleFormat.SetAttribute("name", format.name);
                eleFormat.SetAttribute("ext", format.ext);

                foreach (ConvertProfile profile in format.Customized)
                {
                    XmlElement eleProfile = VCFormat.SaveConvertProfileToXmlNode(doc, profile);
                    if (eleProfile != null)
                        eleFormat.AppendChild(eleProfile);
                }
                eleFormats.AppendChild(eleFormat);
            }
            XmlElement eleAFormats = doc.CreateElement("Audio");
            foreach (ACFormat format in ACFormats.Values)
            {
                XmlElement eleFormat = doc.CreateElement("Format");
                eleFormat.SetAttribute("name", format.name);
                eleFormat.SetAttribute("ext", format.ext);

                foreach (AudioConvertProfile profile in format.CustomizedProfiles)
                {
                    XmlElement eleProfile = ACFormat.SaveConvertProfileToXmlNode(doc, profile);
                    if (eleProfile != null)
                        eleFormat.AppendChild(eleProfile);
                }
                eleAFormats.AppendChild(eleFormat);
            }
            eleFormats.AppendChild(eleAFormats);
            doc.AppendChild(eleFormats);

            // A null or empty path saves to the default customized file. XmlDocument.Save
            // overwrites the target, and its exceptions, such as a missing directory, reach the
            // caller.
            if (string.IsNullOrEmpty(CustomSettingFile))
            {
                doc.Save(CustomziedDataFile);
            }
            else
                doc.Save(CustomSettingFile);
        }
        /// <summary>
        /// A file that is missing or not well-formed becomes a null document instead of an
        /// exception. A null predefined document leaves the catalog unchanged, and a null
        /// customized document resets the video customized profiles to empty lists.
        /// </summary>
        public static void LoadFromXMLFile(string xmlPredefined, string xmlCustomized)
        {
            XmlDocument predefined = new XmlDocument();
            try
            {
                predefined.Load(xmlPredefined);
            }
            catch (Exception)
            {
                predefined = null;
            }
            XmlDocument customized = new XmlDocument();
            try
            {
                customized.Load(xmlCustomized);
            }
            catch (Exception)
            {
                customized = null;
            }
            LoadFromXmlDoc(predefined, customized);
        }
        /// <summary>
        /// For a known encoder, returns the nonzero supported bitrate nearest to the source; for
        /// source 200 with 128, 192 and 256, the differences are 72, 8 and 56, so 192 wins.
        /// Starting the difference at 320 means a bitrate is picked only if it lies less than 320
        /// away; otherwise 0 is returned. Ties keep the earlier value.
        /// </summary>
        public static double GetNearestBitrateByAudioEncoder(string encoder, int srcBitrateKB)
        {
            if (AudioEncoders.ContainsKey(encoder))
            {
                AudioEncoder coder = AudioEncoders[encoder];
                double diff = 320;
                double nb= 0;
                foreach(double bitrate in coder.SupportedBitratesKB)
                {
                    if(bitrate!=0) {
                        double curDiff = Math.Abs(srcBitrateKB - bitrate);
                        if (curDiff < diff)
                        {
                            nb = bitrate;
                            diff = curDiff;
                        }
                    }
                }
                return nb;
            }
            else
            {
                // For an unknown encoder, returns the highest standard step not above the source,
                // with 64 as the floor: 200 gives 192 and 50 gives 64.
                if (srcBitrateKB >= 320)
                    return 320;
                if (srcBitrateKB >= 256)
                    return 256;
                if (srcBitrateKB >= 192)
                    return 192;
                if (srcBitrateKB >= 160)
                    return 160;
                if (srcBitrateKB >= 128)
                    return 128;
                if (srcBitrateKB >= 96)
                    return 96;
                return 64;
            }
        }
    }
    
}
