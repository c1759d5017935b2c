/*
 * Describes an audio conversion target and maps it to and from an XML element. The target covers
 * codec, container, channels, sample rate, bitrate and extra ffmpeg arguments. ToXmlElement writes
 * only non-zero and non-empty values, and FromXmlNode reads the same attribute names back, so
 * omitted values return as defaults. The EncoderName setter trims a list of codec names to its
 * first entry, and FormatName falls back to TargetType when it is not given.
 */
using System.Xml;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    public class AudioConvertProfile
    {
        private string _profileName = string.Empty; //profile name

        /// <summary>
        /// FromXmlNode returns this object itself for a null node, so changes made to that result
        /// alter this shared instance.
        /// </summary>
        public static AudioConvertProfile SampleProfile = new AudioConvertProfile()
        {
            TargetType = "MP3",
            Channels = 2,
            BitrateKB = 128,
            Samplerate = 44100,
            EncoderName = "MP3",
            FormatName = "MP3",
            ProfileName = "default-mp3",
            Predefined = true
        };


        public AudioConvertProfile Duplicate()
        {
            // A null FormatName is filled from TargetType in the copy; an empty string is copied
            // as it is.
            return new AudioConvertProfile()
            {
                EncoderName = this.EncoderName,
                BitrateKB = this.BitrateKB,
                Channels = this.Channels,
                FormatName = this.FormatName == null ? this.TargetType : this.FormatName,
                Index1 = this.Index1,
                Index2 = this.Index2,
                Predefined = this.Predefined,
                ProfileName = this.ProfileName,
                Samplerate = this.Samplerate,
                TargetType = this.TargetType,
                AdditionalParamters = this.AdditionalParamters
            };
        }


        private string _encodername;

        public string EncoderName
        {
            get { return _encodername; }
            // Only the first entry of a ';'- or ','-separated list is kept, e.g.
            // "libmp3lame;libshine" gives "libmp3lame". A null value sets it to null.
            set
            {
                //some times MP3 encoder name can be libmp3lame or libshine, since libshine is not supported yet, so skip it for now
                //also AAC can be libvo_aacenc or aac, 
                if (value == null)
                {
                    _encodername = null;
                    return;
                }
                // Split always yields at least one element, so an empty string stores an empty
                // name.
                var items = value.Split(';', ',');
                if (items.Length > 0)
                {
                    _encodername = items[0];
                }
            }
        }

        public string AdditionalParamters { get; set; } //additional_parameters

        public string TargetType { get; set; }
        public int Channels { get; set; }
        public double BitrateKB { get; set; }
        public string BitrateKBStr
        {
            get
            {
                // Zero or negative shows "Auto"; for example, 0 gives "Auto" and 128 gives
                // "128kbps".
                if (BitrateKB <= 0)
                    return "Auto";
                return $"{BitrateKB}kbps";
            }
        }

        public int Samplerate { get; set; }
        public string FormatName { get; set; }
        public string ProfileName { get; set; }
        public bool Predefined { get; set; }
        /// <summary>
        /// Predefined profiles are shown with their format in front, for example "MP3-default-mp3"
        /// for SampleProfile.
        /// </summary>
        public string DisplayName { get { return Predefined ? (FormatName + "-" + ProfileName) : ProfileName; } }

        public int Index1 { get; set; }
        public int Index2 { get; set; }



        public static AudioConvertProfile FromXmlNode(XmlNode node)
        {
            if (node == null)
            {
                return SampleProfile;
            }
            // The node must be an element; any other node type makes element null, and the first
            // GetAttribute call throws.
            var element = node as XmlElement;

            var result = new AudioConvertProfile();


            var name = element.GetAttribute("name");
            if (!string.IsNullOrEmpty(name))
            {
                result.ProfileName = name;
            }

            var codec = element.GetAttribute("codec");
            if (!string.IsNullOrEmpty(codec))
            {
                result.EncoderName = codec;
            }

            var additional = element.GetAttribute("additional");
            if (!string.IsNullOrEmpty(additional))
            {
                result.AdditionalParamters = additional;
            }


            var targettype = element.GetAttribute("targettype");
            if (!string.IsNullOrEmpty(targettype))
            {
                result.TargetType = targettype;
            }

            var channels = element.GetAttribute("channels");
            if (!string.IsNullOrEmpty(channels))
            {
                // Numeric attributes go through int.Parse, so a non-integer value throws
                // FormatException out of this method.
                result.Channels = int.Parse(channels);
            }

            var format = element.GetAttribute("format");
            if (!string.IsNullOrEmpty(format))
            {
                result.FormatName = format;
            }
            else
            {
                // Without a format attribute the target type is reused, which is an empty string
                // when targettype is also absent.
                result.FormatName = targettype;
            }

            var samplerate = element.GetAttribute("samplerate");
            if (!string.IsNullOrEmpty(samplerate))
            {
                result.Samplerate = int.Parse(samplerate);
            }

            var bitrate = element.GetAttribute("bitrate");
            if (!string.IsNullOrEmpty(bitrate))
            {
                result.BitrateKB = int.Parse(bitrate);
            }

            var index1 = element.GetAttribute("Index1");
            if (!string.IsNullOrEmpty(index1))
            {
                result.Index1 = int.Parse(index1);
            }

            var index2 = element.GetAttribute("Index2");
            if (!string.IsNullOrEmpty(index2))
            {
                result.Index2 = int.Parse(index2);
            }

            var predefined = element.GetAttribute("Predefined"); /*should be false by default, to indicate this profile can be removed*/
            // Presence alone decides: any non-empty value, including "False", marks the profile as
            // predefined.
            if (!string.IsNullOrEmpty(predefined))
            {
                result.Predefined = true;
            }
            else
            {
                result.Predefined = false;
            }

            return result;
        }

        public XmlElement ToXmlElement(XmlDocument doc, string nodename)
        {
            var xmlelement = doc.CreateElement(nodename);
            if (!string.IsNullOrEmpty(EncoderName))
            {
                xmlelement.SetAttribute("codec", EncoderName);
            }

            if (!string.IsNullOrEmpty(TargetType))
            {
                xmlelement.SetAttribute("targettype", TargetType);
            }

            // Zero counts are left out and read back as 0, so the value still survives the round
            // trip.
            if (Channels != 0)
            {
                xmlelement.SetAttribute("channels", Channels.ToString());
            }

            if (!string.IsNullOrEmpty(AdditionalParamters))
            {
                xmlelement.SetAttribute("additional", AdditionalParamters);
            }

            if (Samplerate != 0)
            {
                xmlelement.SetAttribute("samplerate", Samplerate.ToString());
            }


            if (BitrateKB != 0)
            {
                xmlelement.SetAttribute("bitrate", BitrateKB.ToString());
            }

            if (!string.IsNullOrEmpty(ProfileName))
            {
                xmlelement.SetAttribute("name", ProfileName);
            }

            if (!string.IsNullOrEmpty(FormatName))
            {
                xmlelement.SetAttribute("format", FormatName);
            }

            if (Index1 != 0)
            {
                xmlelement.SetAttribute("Index1", Index1.ToString());
            }


            if (Index2 != 0)
            {
                xmlelement.SetAttribute("Index2", Index2.ToString());
            }

            // Written only when true, which matches FromXmlNode's rule that any present value
            // means true.
            if (Predefined)
            {
                xmlelement.SetAttribute("Predefined", Predefined.ToString());
            }
            return xmlelement;
        }
    }
}
