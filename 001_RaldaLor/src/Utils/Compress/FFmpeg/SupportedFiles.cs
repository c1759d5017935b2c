/*
 * Holds fixed lists of video and audio file extensions and answers whether an extension or a file
 * path belongs to either list. Matching is an exact comparison against lower-case, dot-prefixed
 * entries, so the input is lower-cased first. The path variants take the extension with
 * Path.GetExtension and reject paths that have none.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace RaldaLor.Utils.Compress.FFmpeg 
{
    public class SupportedFiles
    {
        public static string[] VideoExtensions = new string[]{ ".3gp", ".3gp2", ".3gpp", ".asf", ".avi", ".divx", ".f4v", ".flv", ".m2ts", ".m2v", ".m4v", ".mkv", ".mov", ".mp2v", ".mp4", ".mpeg", ".mpg", ".mts", ".ogm", ".rm", ".rmvb", ".ts", ".vob", ".webm", ".wm", ".wmv" };
        /// <summary>
        /// Wildcard form of VideoExtensions, joined by semicolons as a file dialog filter pattern
        /// expects. It is a separate literal, so an extension added to the array must also be added
        /// here by hand.
        /// </summary>
        public static string ExtensionsForOpenFile = "*.3gp;*.3gp2;*.3gpp;*.asf;*.avi;*.divx;*.f4v;*.flv;*.m2ts;*.m2v;*.m4v;*.mkv;*.mov;*.mp2v;*.mp4;*.mpeg;*.mpg;*.mts;*.ogm;*.rm;*.rmvb;*.ts;*.vob;*.webm;*.wm;*.wmv";
        public static string[] AudioExtensions = new string[] { ".mp3", ".wav", ".m4a", ".mka", ".wma", ".aac", ".ac3", ".ape", ".ogg", ".aiff", ".aif", ".opus", ".amr", ".au", ".flac", ".mp2", ".mpa", ".ra", ".ram", ".m4b", ".m4p", ".m4r" };
        /// <summary>
        /// Wildcard counterpart of AudioExtensions; like the video pair, it must be kept in step
        /// with the array by hand.
        /// </summary>
        public static string ExtensionsForAudioOpenFile = "*.mp3;*.wav;*.m4a;*.mka;*.wma;*.aac;*.ac3;*.ape;*.ogg;*.aiff;*.aif;*.opus;*.amr;*.au;*.flac;*.mp2;*.mpa;*.ra;*.ram;*.m4b;*.m4p;*.m4r";
        /// <summary>
        /// Takes an extension with its leading dot: ".MP4" matches ".mp4" after lower-casing, "mp4"
        /// without the dot does not, and a null argument throws on ToLower.
        /// </summary>
        public static bool IsSupportedFormat(string extension)
        {
            foreach (string ext in VideoExtensions)
            {
                if (ext == extension.ToLower())
                    return true;
            }
            return false;
        }
        public static bool IsSupportedAudioFormat(string extension)
        {
            foreach (string ext in AudioExtensions)
            {
                if (ext == extension.ToLower())
                    return true;
            }
            return false;
        }

        public static bool IsSupportedVideoFile(string filepath)
        {
            string extension = System.IO.Path.GetExtension(filepath);
            // GetExtension returns an empty string for a path such as "clip" that has no
            // extension, so such paths are rejected before the loop.
            if (string.IsNullOrEmpty(extension))
                return false;
            extension = extension.ToLower();
            foreach (string ext in VideoExtensions)
            {
                if (extension == ext)
                    return true;
            }
            return false;
        }

        public static bool IsSupportedAduioFile(string filepath)
        {
            string extension = System.IO.Path.GetExtension(filepath);
            if (string.IsNullOrEmpty(extension))
                return false;
            extension = extension.ToLower();
            foreach (string ext in AudioExtensions)
            {
                if (extension == ext)
                    return true;
            }
            return false;
        }
    }
}
