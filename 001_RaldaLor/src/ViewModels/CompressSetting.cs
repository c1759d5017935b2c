using RaldaLor.Utils.Compress.FFmpeg;
using System;

namespace RaldaLor.ViewModels
{
	/// <summary>
	/// Compression settings for one job. Duplicate gives an independent copy.
	/// </summary>
	public class CompressSetting
	{
		/// <summary>
		/// Gets or sets the Rate.
		/// </summary>
		public int CompressRate { get; set; }

		/// <summary>
		/// Gets or sets the bitRateKbps.
		/// 码率
		/// </summary>
		public int BitrateKB { get; set; }

		/// <summary>
		/// Gets or sets the resolution.
		/// 分辨率
		/// </summary>
		public VideoResolution Resolution { get; set; }

		/// <summary>
		/// Gets or sets the format.
		/// </summary>
		public string Format { get; set; }

		public CompressSetting Duplicate()
		{
			// Resolution is copied through its own Duplicate, so edits to the copy don't reach the
			// original.
			return new CompressSetting { BitrateKB = BitrateKB, CompressRate = CompressRate, Resolution = Resolution?.Duplicate(), Format = Format };
		}

		public CompressSetting()
		{
			// The default rate is 50. A bitrate of 0 and a null resolution are left as unset
			// values.
			CompressRate = 50;
			BitrateKB = 0;
			Resolution = null;
			Format = String.Empty;
		}
	}
}
