/*
 * Builds an ffmpeg argument string from either a target bitrate or the shared CRF value, plus the
 * container format and any extra parameters. It then runs a blocking conversion through one static
 * FFConverter that all calls share. The converter's output folder is a static property, so it is
 * set immediately before each conversion.
 */
using System;
using RaldaLor.Utils.Compress.FFmpeg;

namespace RaldaLor.Utils.Compress
{
    public static class CompressVideoUtils
    {
        private static FFConverter _fFConverter = new FFConverter();
        public static OutputPackage CompressVideoCore(string outPutPath,string taskId, VideoFormat sourceFormat, CompressFormat formatInfo, VideoFormat targetFormat, int TargetBitrateKB)
        {
            OutputPackage result = null;
            string outputExt = formatInfo.Ext;
            string formatString = formatInfo.FF_Fmt;
            var paraString = "";
            if (!string.IsNullOrEmpty(formatString))
            {
                paraString = paraString + " -f " + formatString;
            }

            // With a null targetFormat the lifted comparison null != 0 is true, so this branch
            // runs; the else branch runs only for a non-null target whose width is 0.
            if (targetFormat?.Resolution.Width != 0)
            {
                if (TargetBitrateKB != 0)
                {
                    // Rate options are prepended; for example, TargetBitrateKB 800 with FF_Fmt
                    // "mp4" gives "-b:v 800k -f mp4", while 0 gives " -crf <CRF> -f mp4".
                    paraString = string.Format("-b:v {0}k", TargetBitrateKB) + paraString;
                }
                else
                {
                    paraString = string.Format(" -crf {0}", VideoEncoding.CRF) + paraString;
                }

                if (!string.IsNullOrEmpty(formatInfo.Parameters))
                {
                    // Parameters is appended with no separator, so it must begin with its own
                    // space.
                    paraString = paraString + formatInfo.Parameters;
                }
            }
            else
            {
                if (TargetBitrateKB != 0)
                {
                    paraString = string.Format("-b:v {0}k", TargetBitrateKB) + paraString;
                }
                else
                {
                    VideoEncoding.CalculateBitrateKB(targetFormat.VideoType,
                        targetFormat.Framerate, sourceFormat.Resolution.Width, sourceFormat.Resolution.Height);

                    paraString = string.Format(" -crf {0} ", VideoEncoding.CRF) + paraString;
                }

                if (!string.IsNullOrEmpty(formatInfo.Parameters))
                {
                    paraString = paraString + formatInfo.Parameters;
                }
            }

            try
            {
                var shortName = System.IO.Path.GetFileNameWithoutExtension(sourceFormat.FilePath);

                FFConverter.SaveFolderPath = outPutPath;

                // .Result blocks this thread until the conversion task finishes; any exception,
                // including one wrapped from the task, leaves result null for the caller.
                result = _fFConverter.ConvertVideoFile(sourceFormat.FilePath, taskId, shortName, paraString, outputExt).Result;
            }
            catch (Exception ex)
            {

            }

            return result;
        }

     
    }
}
