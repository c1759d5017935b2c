/*
 * Derives a target video bitrate from frame size, frame rate and the bits-per-pixel value of the
 * format's first encoder.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Utils.Compress.FFmpeg
{
    public class VideoEncoding
    {
        public static int CRF = 18;
        public static string GetVideoType(string formatName)
        {
            return formatName.Replace(' ', '_').ToUpper();
        }
        public static int CalculateBitrateKB(string strVideoType, double framerate, int width, int height)
        {
            double coef = 1.0;
            if (width <= 480)
                coef = 1.30;
            else if (width <= 720)
                coef = 1.15;
            else if (width <= 1080)
                coef = 1.00;
            else
                coef = 0.90;
            // The result is bpp*fps*w*h*coef/1024, truncated. At the 0.16 default, 30 fps and
            // 1280x720 (coef 0.90), it gives 3888.
            return (int)(SupportedFormats.GetBPPByFormatName(strVideoType) * framerate * width * height * coef / 1024);
        }

    }
}
